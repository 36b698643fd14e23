/*
 * Passes every storage operation straight to the wrapped source, except copy, which it emulates.
 * For a copy, the listener's output target is swapped to a temporary local file while the source
 * is fetched through zW. A stream opened over that same file is then uploaded to the destination
 * through hD. Afterwards the listener's previous target is restored and the temporary file is
 * deleted, whether or not the copy succeeded.
 */
namespace rxo220k
{
    using System;
    using System.IO;

    /// <summary>
    /// Wraps around a storage source to provides the ability to emulate file copy functionality.
    /// </summary>
    internal class CopyAndMovesourceWrapper : JJQ, WzU
    {
        private readonly JJQ sourceImplementation;
        private readonly JKR listener;
        private readonly JKI configSet;
        public CopyAndMovesourceWrapper(JJQ wrappedSource, JKR listener, JKI configSet)
        {
            this.sourceImplementation = wrappedSource;
            this.listener = listener; 
            this.configSet = configSet;
        }
        public void zW(JJz file)
        {
            sourceImplementation.zW(file);
        }
        public JJy zh(JJz file)
        {
            return sourceImplementation.zh(file);
        }
        public void PmC()
        {
            sourceImplementation.PmC();
        }
        public bool zL(JJz file)
        {
            return sourceImplementation.zL(file);
        }
        public void hU(JJz source, JJz dest)
        {
            // The temporary path joins WnC.N() and WnC.V() with a backslash, then "_" and the
            // source name; for source "a.txt" it ends in "_a.txt".
            string tempFileNameWithPath = WnC.N() + "\\" + WnC.V() +
                "_" + source.J();
            aUP oldTempFile = listener.o();
            JWl inputStream = null;
            aUo tempOutFile = null;
            try
            {
                tempOutFile = new aUo(tempFileNameWithPath);
                listener.t(tempOutFile);

                inputStream = new JWa(tempFileNameWithPath);
                this.zW(source);
                // This changes dest in place: dest "backup" with source "a.txt" becomes
                // "backup/a.txt", and the upload goes to that path.
                dest.x(dest.g() + "/"+ source.J());
                hD(dest, inputStream);
            }
            catch (Exception e)
            {
                JKW.p(configSet.J(), e);
                // Any failure is logged, then rethrown as WSG carrying only the message text.
                throw new WSG(WnC.vp(e));
            }
            finally
            {
                // The old target is restored before the streams are closed. A failed close is only
                // logged, and the temporary file is still deleted.
                listener.t(oldTempFile);
                try
                {
                    if (inputStream != null)
                    {
                        inputStream.zQ();
                    }
                    if (tempOutFile != null)
                    {
                        tempOutFile.UL();
                    }
                }
                catch (IOException ioe)
                {
                    JKW.p(configSet.J(), ioe);
                }
                WnC.Yq(tempFileNameWithPath);
            }
        }
        public void hv(JJz file, JJz newFile)
        {
            sourceImplementation.hv(file, newFile);
        }
        public void hD(JJz file, JWl inputStream)
        {
            sourceImplementation.hD(file, inputStream);
        }
        public void UL()
        {
            sourceImplementation.UL();
        }
    }
}
