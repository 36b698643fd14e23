/*
 * Drives a QxS archive object by passing it option strings through l, pointing it at an archive,
 * adding named entries from byte arrays and closing its input stream. QaL hands itself to QxS at
 * construction and implements the Qar and Qao callback methods with empty bodies.
 */
using System.IO;

namespace rxo150M
{
    internal sealed class QaL : Qar, Qao
    {
        public QaL()
        {
            this.zip = new QxS(this, new object());
            ((QxW)this.zip).S(true);
        }

        /// <summary>
        /// Closes the stream returned by sa(), if there is one, and rethrows an IOException as QSc
        /// with code 501 and the exception text.
        /// </summary>
        public void e()
        {
            QWi input = this.zip.sa();
            if (input != null)
            {
                try
                {
                    input.BN();
                }
                catch (IOException ex)
                {
                    throw new QSc(501, "Close input stream error:" + ex);
                }
            }
        }

        public void H(bool closeStream)
        {
            if (closeStream)
            {
                this.zip.l("CloseStreamAfterCompress=true");
            }
            else
            {
                this.zip.l("CloseStreamAfterCompress=false");
            }
        }

        public string G()
        {
            return this.zip.l("CloseStreamAfterCompress");
        }

        public void A()
        {
            this.zip.XN();
        }

        public void p(string archive)
        {
            this.zip.Xg(archive);
            this.zip.hZ();
        }

        public void e(string archive)
        {
            this.zip.l("WriteToFile=true");
            this.zip.Xg(archive);
        }

        /// <summary>
        /// Turns on WriteToProgressEvent before creating the Qxr stream; f() is the matching call
        /// that turns it off and then calls hE.
        /// </summary>
        public Qaz l(string entryName)
        {
            this.zip.l("WriteToProgressEvent=true");
            Qxr stream = new Qxr(this.zip);
            stream.hZ(entryName);
            return stream;
        }

        /// <summary>
        /// After Xv, the last element of sv() is given the entry name and data.
        /// </summary>
        public void V(string entryName, byte[] data)
        {
            this.zip.Xv();
            ((iiQ)this.zip.sv().U(this.zip.sv().V() - 1)).U(entryName);
            ((iiQ)this.zip.sv().U(this.zip.sv().V() - 1)).As(data);
        }

        public void f()
        {
            this.zip.l("WriteToProgressEvent=false");
            this.zip.hE();
        }

        public void O(string archive)
        {
            this.zip.CL(archive);
        }

        /// <summary>
        /// After WriteToFile is set, CL is called and bsc is cleared, and element 0 of sv() gets
        /// the archive path as its name and the data before sd runs.
        /// </summary>
        public void G(string archive, byte[] data)
        {
            this.zip.l("WriteToFile=true");
            this.zip.CL(archive);
            this.zip.bsc.Clear();
            this.zip.Xv();
            ((iiQ)this.zip.sv().U(0)).U(archive);
            ((iiQ)this.zip.sv().U(0)).As(data);
            this.zip.sd();
        }

        public bool Y(string value)
        {
            return this.zip.z(value);
        }

        /// <summary>
        /// These callbacks have empty bodies, so the cancel arrays are left as passed.
        /// </summary>
        public void Ny(int value, bool[] cancel)
        {
        }

        public void hE(int value)
        {
        }

        public void R(string name, int index, int count, string text, bool[] cancel)
        {
        }

        public void NL(string[] names, bool[] cancel)
        {
        }

        public void Nc(int value, string[] names)
        {
        }

        public void m(byte[] data, string name, long length, int count)
        {
        }

        private QxS zip = null;
    }
}
