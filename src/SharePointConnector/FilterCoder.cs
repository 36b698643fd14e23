/*
 * Runs a branch or delta filter over a coder stream. Execute picks the filter from the coder id,
 * then pumps input 0 through a 131072-byte buffer into output 0. The filter may leave the last few
 * bytes of a buffer unconverted; those are moved to the front and converted with the next read.
 * isBranch is passed to the filter as its encode flag, so true means encode.
 */
namespace SharePointConnector
{
    /// <summary>
    /// BCJ / Delta フィルタ
    /// </summary>
    internal sealed class FilterCoder : Coder
    {
        public FilterCoder(bool isBranch, long p_id) : this(isBranch, CoderInfo.MakeProp(p_id)) { }
        private byte[] iProperties = new byte[0];
        public FilterCoder(bool isBranch, CoderInfo p_prop) : base(p_prop)
        {
            byte[] buf = new byte[4 * 32768];
            bufferMain = buf;

            this.isBranch = isBranch;
        }

        private void init()
        {
            wrotePos = 0;
            loopMax = false;

            filter.Reset();
        }

        /// <summary>
        /// Id 50528515 (BCJ in MethodNames) selects X86Filter, and 3 (Delta) selects DeltaFilter.
        /// Stored properties are applied only when decoding, so an encoding DeltaFilter keeps
        /// distance 1.
        /// </summary>
        private void makePropIfImplemented()
        {
            long curId = MakeProp().Id;
            if (curId == 50528515L)
            {
                filter = new X86Filter();
            }
            else if (curId == 3L)
            {
                filter = new DeltaFilter();
            }

            // 逆フィルタも設定しておく
            if (!isBranch && filter != null)
            {
                filter.SetProperties(iProperties);
            }
        }

        public override void Execute()
        {
            makePropIfImplemented();

            do_IaImpl(0);
        }

        void doBCJImpl(IOutSink out0, int len)
        {
            // The clamp applies only when do_IaImpl was given a nonzero total. Execute passes 0,
            // so the output length then follows the input.
            if (loopMax)
            {
                // 残りのバイト数が量が実際にあるサイズより少なかったら、
                // それだけで全部です。
                long rem = totalSize - wrotePos;
                if (len > rem)
                {
                    len = (int)rem;
                }
            }
            writeImpl(out0, bufferMain, 0, len);

            wrotePos += len;
        }

        private void writeImpl(IOutSink out0, byte[] buf, int off, int len)
        {
            out0.Write(buf, off, len);
        }

        /// <summary>
        /// Example with X86Filter: when a full 131072-byte buffer converts 131068 bytes, those are
        /// written, and the last 4 are copied to the front so the next read fills from position 4.
        /// </summary>
        void do_IaImpl(long totalSize)
        {
            init();
            int endPos = 0;
            loopMax = totalSize != 0;
            if (loopMax)
            {
                this.totalSize = totalSize;
            }
            while (!loopMax || wrotePos < this.totalSize)
            {
                int size = bufferMain.Length - endPos;
                int readSize = GetInput(0).Read(bufferMain, endPos, size);

                // A read of 0 or less still runs the filter once more, so the carried tail gets
                // handled.
                if (readSize <= 0)
                {
                    readSize = 0;
                }

                int strEnd = endPos + readSize;
                endPos = filter.Filter(bufferMain, strEnd, isBranch);
                // If the filter reports more bytes than it was given, the gap is zero-filled and
                // the filter runs again over the longer range.
                if (endPos > strEnd)
                {
                    for (; strEnd < endPos; strEnd++)
                    {
                        bufferMain[strEnd] = 0;
                    }
                    endPos = filter.Filter(bufferMain, strEnd, isBranch);
                }

                IOutSink out0 = GetOutput(0);
                // A zero result ends the run: bytes still held are written unfiltered, and an
                // empty buffer means the input is finished.
                if (endPos == 0)
                {
                    if (strEnd == 0)
                    {
                        return;
                    }
                    doBCJImpl(out0, strEnd);
                    return;
                }
                doBCJImpl(out0, endPos);

                int len = 0;
                while (endPos < strEnd)
                {
                    bufferMain[len] = bufferMain[endPos];
                    endPos++;
                    len++;
                }
                endPos = len;
            }
        }

        /// <summary>
        /// Before Execute creates the filter, the stored properties are returned as given.
        /// </summary>
        public override byte[] GetProperties()
        {
            if (filter != null)
            {
                return filter.GetProperties();
            }
            return iProperties;
        }

        public override void SetProperties(byte[] prop)
        {
            this.iProperties = prop;
        }

        private bool isBranch;
        private byte[] bufferMain = null;
        private bool loopMax = false;
        private long wrotePos = 0;
        private long totalSize = 0;
        private IBranchFilter filter = null;
    }
}
