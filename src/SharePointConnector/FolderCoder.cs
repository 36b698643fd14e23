/*
 * Drives the coders of one folder as a pipeline. Coders are connected by bindings, each backed by
 * a TempStream, and run one after another to completion, so each consumer reads everything its
 * producer wrote. Both DecodeFolder and EncodeFolder call setFolder to load coders and bindings,
 * PrepareCoders to bind streams and fix the run order, and runCoders to execute. For encoding, the
 * input and main output are set before PrepareCoders; for decoding, the packed inputs, main output
 * and declared sizes are attached after it. The lists are emptied only by ClearAll.
 */
using System;

namespace SharePointConnector
{
    /// <summary>
    /// lzma 展開・圧縮処理コントローラ
    /// </summary>
    internal sealed class FolderCoder
    {
        /// <summary>
        /// The encoding source, bound to input 0 of the first coder that no binding feeds.
        /// </summary>
        private IPackedSource mainInStream;

        public void AddCoder(Coder data)
        {
            m_myListCoder.Add(data);
        }

        public void AddBinding(int bindInCoderIndex, int bindInStreamIndex, int bindOutCoderIndex, int bindOutStreamIndex)
        {
            m_myListBind.Add(new BindPair(bindInCoderIndex, bindInStreamIndex, bindOutCoderIndex, bindOutStreamIndex));
        }

        /// <summary>
        /// Each binding gets its own TempStream, written by the producing coder and read by the
        /// consuming one. With an empty tempPath these streams hold data in memory.
        /// </summary>
        public void BindStreams()
        {
            if (m_myListBind.Count() == 0)
            {
                makeDefaultSolidBindInfo();
            }

            // コーダ間の関連を相互に追加する。
            for (int i = 0; i < m_myListBind.Count(); i++)
            {
                BindPair b = m_myListBind.Get(i);
                TempStream s = new TempStream(tempPath);

                m_myListCoder.Get(b.InCoder).BindOutput(b.InStream, s);
                m_myListCoder.Get(b.OutCoder).BindInput(b.OutStream, s);
                m_myListStream.Add(s);
            }

            // Only input 0 of the first unfed coder receives mainInStream.
            if (mainInStream != null)
            {
                IntList p = getUnbindCoderIndex();
                if (p.Count() > 0)
                {
                    m_myListCoder.Get(p.Get(0)).BindInput(0, mainInStream);
                }
            }

            // For encoding, unbound outputs become the folder's packed streams. The first goes
            // straight to the main output; each further one goes to a new TempStream that
            // mergeOutStreams appends later.
            if (m_myListEncStream.Count() > 0)
            {
                // 単純にアンバインドストリームへ出力先を設定するだけ。
                bool notNew = false;

                for (int i = 0; i < m_myListCoder.Count(); i++)
                {
                    Coder c = m_myListCoder.Get(i);
                    for (int j = 0; j < c.GetOutStreamCount(); j++)
                    {
                        if (GetBindStreamInfo(i, j) == null)
                        {
                            IOutSink os = null;
                            if (!notNew)
                            {
                                os = m_myListEncStream.Get(0);
                                c.BindOutput(j, os);
                                notNew = true;
                            }
                            else
                            {
                                os = new TempStream(tempPath);
                                m_myListStream.Add(os);
                                c.BindOutput(j, os);
                                m_myListEncStream.Add(os);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Closes only the TempStreams created here, skipping null entries; streams passed in by
        /// the caller are left open.
        /// </summary>
        public void CloseStreams()
        {
            for (int i = 0; i < m_myListStream.Count(); i++)
            {
                TempStream s = m_myListStream.Get(i);
                if (s != null)
                {
                    s.Close();
                }
            }
        }

        /// <summary>
        /// Run order is breadth-first from coders that no binding feeds: first those, then the
        /// coders they feed, and so on until a level feeds nothing. Example: a chain 0 to 1 to 2
        /// gives order 0, 1, 2.
        /// </summary>
        public void PrepareCoders()
        {
            BindStreams();

            IntList order = getUnbindCoderIndex();
            m_myCoderOrder.AddAll(order);

            IntList current = order;
            while (current != null && current.Count() > 0)
            {
                IntList next = getOutInstreamIndices(current);
                m_myCoderOrder.AddAll(next);
                current = next;
            }
        }

        public void ClearAll()
        {
            m_myListCoder.Clear();
            m_myListStream.Clear();
            m_myListBind.Clear();
            m_myCoderOrder.Clear();
            m_myListUnpackSize.Clear();
            m_myListEncStream.Clear();
        }

        /// <summary>
        /// PrepareCoders must run before the packed inputs, main output and sizes are attached,
        /// because setSizeMap walks the run order it computes.
        /// </summary>
        public void DecodeFolder(Folder p_folder, StreamInfoList p_packInfo, IByteSource p_headerStream, IOutSink mainOutStream)
        {
            setFolder(p_folder);
            PrepareCoders();
            setInputToCoder(p_folder, p_packInfo, p_headerStream);
            setMainOutput(mainOutStream);
            setSizeMap(p_folder.UnpackSizes);

            try
            {
                runCoders();
                mergeOutStreams();
            }
            catch (ArchiveAbortException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                // In an encrypted folder, any failure other than an abort is reported as a missing
                // or incorrect password with code 105.
                if (p_folder.IsEncrypted())
                {
                    throw new CodecException(105, "The password is missing or incorrect.");
                }
                throw new CodecException(ex);
            }
            finally
            {
                CloseStreams();
            }
        }

        /// <summary>
        /// 既定の直列バインド情報を作成
        /// </summary>
        private void makeDefaultSolidBindInfo()
        {
            for (int j = 0; j < m_myListCoder.Count() - 1; j++)
            {
                AddBinding(j, 0, j + 1, 0);
            }
        }

        /// <summary>
        /// Finds the binding, if any, whose producing side is output inStream of coder inCoder.
        /// </summary>
        private BindPair GetBindStreamInfo(int inCoder, int inStream)
        {
            for (int i = 0; i < m_myListBind.Count(); i++)
            {
                BindPair b = m_myListBind.Get(i);
                if (b.InCoder == inCoder && b.InStream == inStream)
                {
                    return b;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the coders fed by any of the given coders, listing each one once.
        /// </summary>
        private IntList getOutInstreamIndices(IntList coderIndices)
        {
            IntList ret = new IntList();
            for (int i = 0; i < coderIndices.Count(); i++)
            {
                int p = coderIndices.Get(i);
                IntList q = getBindPairForInCoder(p);
                for (int j = 0; j < q.Count(); j++)
                {
                    if (!ret.Contains(q.Get(j)))
                    {
                        ret.Add(q.Get(j));
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns coders that are never the consuming side of a binding, so their input comes from
        /// outside the folder.
        /// </summary>
        private IntList getUnbindCoderIndex()
        {
            IntList ret = new IntList();
            for (int i = 0; i < m_myListCoder.Count(); i++)
            {
                if (getBindPairForOutcoder(i).Count() == 0)
                {
                    ret.Add(i);
                }
            }
            return ret;
        }

        // アンバインドストリームを取得する。
        private IntList getUnbindStreamIndex()
        {
            // Returns coders that are never the producing side of a binding, so their output
            // leaves the folder.
            IntList ret = new IntList();
            for (int i = 0; i < m_myListCoder.Count(); i++)
            {
                if (getBindPairForInCoder(i).Count() == 0)
                {
                    ret.Add(i);
                }
            }
            return ret;
        }

        /// <summary>
        /// For each binding consumed by outCoderIndex, returns its producing coder.
        /// </summary>
        private IntList getBindPairForOutcoder(int outCoderIndex)
        {
            IntList indices = new IntList();
            for (int i = 0; i < m_myListBind.Count(); i++)
            {
                if (m_myListBind.Get(i).OutCoder == outCoderIndex)
                {
                    indices.Add(m_myListBind.Get(i).InCoder);
                }
            }
            return indices;
        }

        /// <summary>
        /// For each binding produced by inCoderIndex, returns its consuming coder.
        /// </summary>
        private IntList getBindPairForInCoder(int inCoderIndex)
        {
            IntList indices = new IntList();
            for (int i = 0; i < m_myListBind.Count(); i++)
            {
                if (m_myListBind.Get(i).InCoder == inCoderIndex)
                {
                    indices.Add(m_myListBind.Get(i).OutCoder);
                }
            }
            return indices;
        }

        /// <summary>
        /// 各コーダの実行
        /// </summary>
        private void runCoders()
        {
            // Each coder runs to completion before the next starts. Afterwards, the byte count of
            // each of its inputs is appended to m_myListUnpackSize in run order, which
            // GetUnpackSizes returns.
            for (int i = 0; i < m_myCoderOrder.Count(); i++)
            {
                Coder c = m_myListCoder.Get(m_myCoderOrder.Get(i));
                c.Execute();
                c.Finish();
                long size = 0;
                for (int j = 0; j < c.MakeProp().NumInStreams; j++)
                {
                    size = c.GetInput(j).GetBytesWritten();
                    m_myListUnpackSize.Add(size);
                }
            }
        }

        private void mergeOutStreams()
        {
            // Appends each extra packed stream, in order, to the first one, reading each
            // TempStream from its start.
            if (m_myListEncStream.Count() > 1)
            {
                IOutSink otherOut = m_myListEncStream.Get(0);
                for (int i = 1; i < m_myListEncStream.Count(); i++)
                {
                    TempStream os = (TempStream)m_myListEncStream.Get(i);
                    writeFully(os, otherOut);
                    os.Close();
                }
            }
            CloseStreams();
        }

        private static void writeFully(TempStream input, IOutSink output)
        {
            byte[] buf = new byte[4096];
            while (true)
            {
                int n = input.Read(buf, 0, buf.Length);
                if (n <= 0)
                {
                    break;
                }
                output.Write(buf, 0, n);
            }
        }

        private void setMainOutput(IOutSink mainOutStream)
        {
            IntList takenOut = getUnbindStreamIndex();
            // Exactly one coder may have its output leave the folder, and its output 0 receives
            // the decoded data.
            if (takenOut.Count() != 1)
            {
                throw new CodecException("Destination coder is not unique.");
            }
            m_myListCoder.Get(takenOut.Get(0)).BindOutput(0, mainOutStream);
        }

        private void setInputToCoder(Folder p_folder, StreamInfoList p_unpackSize, IByteSource p_headerStream)
        {
            IntList outIndices = getUnbindCoderIndex();
            int pCnt = 0;
            // Packed streams are handed out in folder order. The folder's PackedStreams entry at
            // each running count selects a StreamInfo, whose Position and Size define the
            // SliceStream read from the header stream.
            for (int i = 0; (i < outIndices.Count()); i++)
            {
                Coder outCoder = m_myListCoder.Get(outIndices.Get(i));
                CoderInfo outProp = outCoder.MakeProp();
                for (int j = 0; (j < outProp.NumInStreams); j++)
                {
                    StreamInfo p = p_unpackSize.Get(p_folder.PackedStreams.Get(pCnt));
                    pCnt++;
                    SliceStream s = new SliceStream(p_headerStream, p.Position, p.Size);
                    outCoder.BindInput(j, s);
                    s.SetPositionSynced(outProp.NumInStreams == 1);
                }
            }
        }

        private void setOutStreams(IOutSink oStream)
        {
            m_myListEncStream.Add(oStream);
        }

        /// <summary>
        /// Records the CRC and byte count of each packed output. EncodeFolder calls this before
        /// mergeOutStreams, which would otherwise add the extra streams' bytes to the first.
        /// </summary>
        private StreamInfoList getOutUnpackSize()
        {
            StreamInfoList unpackSize = new StreamInfoList();
            for (int i = 0; i < m_myListEncStream.Count(); i++)
            {
                IOutSink os = m_myListEncStream.Get(i);
                StreamInfo p = new StreamInfo();
                p.Crc = os.GetCrc();
                p.Size = os.GetBytesWritten();
                unpackSize.Add(p);
            }
            return unpackSize;
        }

        private void setFolder(Folder p_folder)
        {
            CoderList coders = p_folder.Coders;
            for (int i = 0; i < coders.Count(); i++)
            {
                AddCoder(coders.Get(i));
            }

            if (p_folder.BindPairs != null)
            {
                m_myListBind.AddAll(p_folder.BindPairs);
            }
        }

        /// <summary>
        /// Declared sizes are taken in run order, one per output stream, not in coder index order;
        /// having fewer entries than outputs throws.
        /// </summary>
        private void setSizeMap(UnpackSizes s)
        {
            int index = 0;
            for (int i = 0; i < m_myCoderOrder.Count(); i++)
            {
                Coder c = m_myListCoder.Get(m_myCoderOrder.Get(i));
                for (int j = 0; j < c.MakeProp().NumOutStreams; j++)
                {
                    if (index >= s.Count())
                    {
                        throw new CodecException("unpacked size invalid");
                    }
                    c.GetOutput(j).SetDeclaredLength(s.Get(index));
                    index++;
                }
            }
        }

        /// <summary>
        /// Turns each binding into flat stream indices. OutIndex counts the output streams of all
        /// coders before InCoder, plus InStream; InIndex counts the input streams before OutCoder,
        /// plus OutStream. Example: with output counts 1 and 4, a binding from coder 1 stream 2
        /// gives OutIndex 3.
        /// </summary>
        public StreamMapList BuildStreamMap()
        {
            StreamMapList r = new StreamMapList();

            for (int i = 0; i < m_myListBind.Count(); i++)
            {
                StreamMap p = new StreamMap();
                BindPair b = m_myListBind.Get(i);
                for (int j = 0; j < b.InCoder; j++)
                {
                    p.OutIndex += m_myListCoder.Get(j).MakeProp().NumOutStreams;
                }
                p.OutIndex += b.InStream;
                for (int j = 0; j < b.OutCoder; j++)
                {
                    p.InIndex += m_myListCoder.Get(j).MakeProp().NumInStreams;
                }
                p.InIndex += b.OutStream;
                r.Add(p);
            }

            return r;
        }

        public UnpackSizes GetUnpackSizes()
        {
            UnpackSizes r = new UnpackSizes();
            r.AddAll(m_myListUnpackSize);

            return r;
        }
        
        /// <summary>
        /// An empty path keeps every TempStream in memory.
        /// </summary>
        public void SetTempPath(string tempPath)
        {
            this.tempPath = tempPath;
        }

        public void Reset()
        {
        }

        /// <summary>
        /// The input and main output are set before PrepareCoders because BindStreams binds them.
        /// Sizes and maps are read before mergeOutStreams changes the first stream.
        /// </summary>
        public void EncodeFolder(Folder folder, IPackedSource inStream, IOutSink mainOutStream)
        {
            setFolder(folder);
            SetInput(inStream);
            setOutStreams(mainOutStream);
            PrepareCoders();
            try
            {
                runCoders();
                mainOutStream.Flush();
                folder.StreamInfos = getOutUnpackSize();
                folder.StreamMaps = BuildStreamMap();
                folder.UnpackSizes = GetUnpackSizes();
                mergeOutStreams();
            }
            finally
            {
                CloseStreams();
            }
        }

        public void SetInput(IPackedSource inStream)
        {
            mainInStream = inStream;
        }

        CoderList m_myListCoder = new CoderList();
        /// <summary>
        /// Temp streams created and closed by this class.
        /// </summary>
        StreamList m_myListStream = new StreamList();
        BindPairList m_myListBind = new BindPairList();
        UnpackSizes m_myListUnpackSize = new UnpackSizes();
        IntList m_myCoderOrder = new IntList();
        /// <summary>
        /// Packed outputs for encoding: entry 0 is the caller's main output, and later entries are
        /// TempStreams.
        /// </summary>
        OutStreamList m_myListEncStream = new OutStreamList();
        string tempPath = "";
    }
}
