/*
 * Keeps per-stream send and receive state for a QUIC-style connection, along with the key material
 * that protects its packets. QuicStream queues application bytes in a ChunkBuffer and cuts them
 * into StreamFrame objects bounded by its FlowController and a 1048576-byte buffer cap. It
 * remembers sent frames by offset and re-queues lost ones, while incoming frames pass through a
 * StreamReassembler that delivers contiguous bytes and parks out-of-order segments in a
 * SortedNodeList built on a DoublyLinkedList. StreamManager allocates stream ids whose two low
 * bits encode initiator and direction, and enforces per-type stream limits. TlsSession drives a
 * TlsConnection, derives initial, handshake and application PacketProtection objects and tracks
 * key updates, while PacketProtection builds the AEAD and header-protection transforms from a
 * secret.
 */
using SharePointConnector;
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Text;
namespace SharePointConnector
{
	internal sealed partial class QuicStream : PgpKeyComponent
	{
		/// <summary>
		/// The stream type is the two low bits of the id, so id 9 gives 9 &amp; 3 = 1. The flow
		/// controller's initial limit comes from the transport parameters, and only types 0 and 1
		/// override the default parameters.s. Those types use G when (type 0 and connection.a()) or
		/// (type 1 and not connection.a()), and ddl otherwise.
		/// </summary>
		public QuicStream(QuicConnection connection, long streamId)
		{
			this.sendBuffer = new ChunkBuffer();
			this.lostFrames = new CertificateList();
			this.sentFrames = new Hashtable();
			this.reassembler = new StreamReassembler();
			this.streamType = (int)(streamId & 3L);
			this.streamId = streamId;
			this.dfa = connection;
			BAR parameters = connection.uC().GetTransportParams();
			long maxData = parameters.s;
			if (this.streamType == 0 || this.streamType == 1)
			{
				maxData = ((this.streamType == 0 && connection.a()) || (this.streamType == 1 && !connection.a()) ? parameters.G : parameters.ddl);
			}
			this.dez = new FlowController(connection, this.streamId, connection.K(), connection.i(), maxData);
		}
		/// <summary>
		/// Accepts as many bytes as GetAvailableSendWindow allows. On a short write the accepted
		/// prefix is still buffered and counted before CodecException 135 is thrown, so the caller
		/// must read GetWrittenCount to learn how much went in. active and finPending change only
		/// on a complete write. Example: count 5000 with a window of 2000 buffers 2000 bytes, then
		/// throws.
		/// </summary>
		public int Write(byte[] buffer, int offset, int count, bool fin)
		{
			this.CheckWritable();
			this.lastWritten = (int)Math.Min((long)count, this.GetAvailableSendWindow());
			if (this.lastWritten > 0)
			{
				this.sendBuffer.Append(buffer, offset, this.lastWritten);
			}
			this.bufferedBytes += this.lastWritten;
			if (this.lastWritten < count)
			{
				// blocked is set when dfa.XS() returns 0; OnFrameAcked later clears it and calls
				// dfa.Xj with this stream id.
				this.blocked = (this.dfa.XS() == 0);
				throw new CodecException(135, "Operation would block.");
			}
			this.active = true;
			this.finPending = fin;
			return this.lastWritten;
		}
		/// <summary>
		/// Returns only bytes that became contiguous with this frame. ReceiveSegment clears
		/// readyData first and sets it only when it returns 0, so a duplicate (-1) or out-of-order
		/// (1) frame returns null after being logged. A frame without an offset is treated as
		/// starting at 0.
		/// </summary>
		public byte[] ReceiveFrame(StreamFrame frame)
		{
			this.active = true;
			// finReceived latches: once any frame carries FIN it stays true.
			this.finReceived = this.finReceived || frame.IsFin();
			long offset = frame.HasOffset() ? frame.Offset : 0L;
			int result = this.reassembler.ReceiveSegment(offset, frame.data);
			if (result == -1)
			{
				this.dfa.L(string.Concat(new object[]
				{
					"Duplicated Stream Frame received: stream id: ",
					frame.StreamId,
					", offset: ",
					offset,
					", expected offset: ",
					this.reassembler.GetReadOffset()
				}));
			}
			else
			{
				if (result == 1)
				{
					this.dfa.L(string.Concat(new object[]
					{
						"Out of order Stream Frame received: stream id: ",
						frame.StreamId,
						", offset: ",
						offset,
						", expected offset: ",
						this.reassembler.GetReadOffset()
					}));
				}
			}
			return this.reassembler.GetReadyData();
		}
		/// <summary>
		/// Drops everything still to be sent or awaiting acknowledgement and zeroes bufferedBytes
		/// so the buffer cap no longer counts it. stopSending makes CheckWritable reject later
		/// writes. The frame argument is not read.
		/// </summary>
		public void HandleStopSending(StopSendingFrame frame)
		{
			this.sendBuffer = new ChunkBuffer();
			this.lostFrames.Clear();
			this.sentFrames.Clear();
			this.bufferedBytes = 0;
			this.stopSending = true;
		}
		/// <summary>
		/// Returns the reassembler to offset 0 and discards parked segments; the send side is
		/// untouched.
		/// </summary>
		public void HandleResetStream(ResetStreamFrame frame)
		{
			this.reassembler.Reset();
			this.reset = true;
		}
		/// <summary>
		/// Marks the stream closed in both directions. IsClosed then makes GetNextFrame return
		/// null, and errorCode decides which frame CreateControlFrames builds.
		/// </summary>
		public void Abort(long errorCode)
		{
			this.reset = true;
			this.stopSending = true;
			this.closed = true;
			this.errorCode = errorCode;
		}
		/// <summary>
		/// Builds the next frame to transmit, retransmissions first. maxLength is capped by the
		/// flow controller's tB(). The first lost frame that fits is reused unchanged with its
		/// original offset; otherwise up to maxLength new bytes are cut from sendBuffer at
		/// sendOffset. Example: sendOffset 0, 3000 bytes buffered and maxLength 1200 yield a frame
		/// at offset 0 with 1200 bytes, and sendOffset becomes 1200.
		/// </summary>
		public StreamFrame GetNextFrame(int maxLength)
		{
			if (this.IsClosed() || !this.HasDataToSend())
			{
				return null;
			}
			if (maxLength > this.dez.tB())
			{
				maxLength = (int)this.dez.tB();
			}
			StreamFrame frame = null;
			if (this.lostFrames.Count > 0)
			{
				for (int i = 0; i < this.lostFrames.Count; i++)
				{
					StreamFrame lostFrame = (StreamFrame)this.lostFrames[i];
					// A lost frame larger than maxLength is skipped, not split, so it waits for a
					// call with more room.
					if (maxLength >= lostFrame.data.Length)
					{
						this.lostFrames.RemoveAt(i);
						frame = lostFrame;
						break;
					}
				}
			}
			if (frame == null && this.sendBuffer.GetLength() > 0)
			{
				byte[] chunk = this.sendBuffer.Read(maxLength);
				frame = new StreamFrame(this.streamId, this.sendOffset, chunk.Length, chunk, false);
				this.sendOffset += (long)chunk.Length;
			}
			if (frame != null)
			{
				// Every frame handed out, fresh or retransmitted, is charged to the flow
				// controller through XE and passed with its offset to FileOps.D for sentFrames;
				// OnFrameLost undoes the charge with a negative length.
				this.dez.XE(frame.data.Length);
				FileOps.D(this.sentFrames, frame.Offset, frame);
			}
			// FIN is attached only when the caller asked for it and sendBuffer is now empty, which
			// also applies to a retransmitted lost frame sent after the buffer drained.
			if (frame != null && this.finPending && this.sendBuffer.GetLength() == 0)
			{
				frame.SetFin(true);
			}
			return frame;
		}
		public bool HasDataToSend()
		{
			return this.sendBuffer.GetLength() > 0 || this.lostFrames.Count > 0;
		}
		/// <summary>
		/// Counts bytes not yet handed out: the unsent buffer plus the payload of every queued lost
		/// frame. Frames in flight are not included.
		/// </summary>
		public int GetPendingBytes()
		{
			int pending = this.sendBuffer.GetLength();
			if (this.lostFrames.Count > 0)
			{
				for (int i = 0; i < this.lostFrames.Count; i++)
				{
					StreamFrame lostFrame = (StreamFrame)this.lostFrames[i];
					pending += lostFrame.data.Length;
				}
			}
			return pending;
		}
		/// <summary>
		/// Builds the frames that end the stream. If this side may still send, errorCode 0 yields
		/// an empty StreamFrame with FIN at sendOffset, and any other code yields a
		/// ResetStreamFrame carrying code and offset. If this side may receive, a StopSendingFrame
		/// is added, so a bidirectional stream can get two frames. CanSend is false once finPending
		/// is set.
		/// </summary>
		public CertificateList CreateControlFrames()
		{
			CertificateList frames = new CertificateList();
			if (this.CanSend())
			{
				if (this.errorCode == 0L)
				{
					frames.Add(new StreamFrame(this.streamId, this.sendOffset, 0, ProtocolBase.N, true));
				}
				else
				{
					frames.Add(new ResetStreamFrame(this.streamId, this.errorCode, this.sendOffset));
				}
			}
			if (this.CanReceive())
			{
				frames.Add(new StopSendingFrame(this.streamId, this.errorCode));
			}
			return frames;
		}
		/// <summary>
		/// The acknowledgement removes the frame from sentFrames and subtracts its length from
		/// bufferedBytes, reopening room under the 1048576-byte cap. A writer that was blocked is
		/// signalled once through dfa.Xj.
		/// </summary>
		public void OnFrameAcked(StreamFrame frame)
		{
			this.sentFrames.Remove(frame.Offset);
			this.bufferedBytes -= frame.data.Length;
			if (this.blocked)
			{
				this.blocked = false;
				this.dfa.Xj(this.streamId);
			}
		}
		/// <summary>
		/// The frame moves from sentFrames to lostFrames so GetNextFrame resends it. The charge
		/// made when it was sent is undone so the resend can be charged again.
		/// </summary>
		public void OnFrameLost(StreamFrame frame)
		{
			this.sentFrames.Remove(frame.Offset);
			this.lostFrames.Add(frame);
			this.dez.XE(-1 * frame.data.Length);
		}
		public FlowController GetFlowController()
		{
			return this.dez;
		}
		/// <summary>
		/// Types 0 and 1 allow sending; type 2 allows it only when dfa.a() is true and type 3 only
		/// when it is false. CanReceive mirrors this for types 2 and 3.
		/// </summary>
		private bool CanSend()
		{
			if (this.finPending)
			{
				return false;
			}
			if (this.streamType == 0 || this.streamType == 1)
			{
				return true;
			}
			if (this.streamType == 2)
			{
				return this.dfa.a();
			}
			return this.streamType == 3 && !this.dfa.a();
		}
		private bool CanReceive()
		{
			if (this.streamType == 0 || this.streamType == 1)
			{
				return true;
			}
			if (this.streamType == 2)
			{
				return !this.dfa.a();
			}
			return this.streamType == 3 && this.dfa.a();
		}
		/// <summary>
		/// Throws CodecException 1003 for a closed or stop-sending stream. It also throws for a
		/// unidirectional stream this side may not write: type 2 when dfa.a() is false, type 3 when
		/// it is true.
		/// </summary>
		private void CheckWritable()
		{
			if (this.closed)
			{
				throw new CodecException(1003, "Cannot write to a closed stream");
			}
			if (this.stopSending)
			{
				throw new CodecException(1003, "Cannot write to a stop sending stream");
			}
			switch (this.streamType)
			{
			case 2:
				if (!this.dfa.a())
				{
					throw new CodecException(1003, "Server cannot write to a Client-Initiated Unidirectional Stream");
				}
				break;
			case 3:
				if (this.dfa.a())
				{
					throw new CodecException(1003, "Client cannot write to a Server-Initiated Unidirectional Stream");
				}
				break;
			}
		}
		/// <summary>
		/// Takes the smaller of the stream and connection limits, subtracts bytes still pending,
		/// caps the result by the room left under 1048576 buffered bytes, and never returns below
		/// 0. Example: stream 5000, dfa.qu() 3000, pending 1000 and bufferedBytes 1047576 give
		/// min(3000 - 1000, 1000) = 1000.
		/// </summary>
		public long GetAvailableSendWindow()
		{
			long streamWindow = this.dez.tB();
			int pending = this.GetPendingBytes();
			int bufferRoom = 1048576 - this.bufferedBytes;
			long window = this.dfa.qu();
			window = Math.Min(streamWindow, window);
			window -= (long)pending;
			window = Math.Min(window, (long)bufferRoom);
			return Math.Max(window, 0L);
		}
		public long GetStreamId()
		{
			return this.streamId;
		}
		public int GetStreamType()
		{
			return this.streamType;
		}
		public int GetWrittenCount()
		{
			return this.lastWritten;
		}
		public bool IsClosed()
		{
			return this.closed;
		}
		/// <summary>
		/// True only when dfa.uy() holds and at least one byte of window remains.
		/// </summary>
		public bool HasSendWindow()
		{
			return this.dfa.uy() && this.GetAvailableSendWindow() > 0L;
		}
		public bool HasActivity()
		{
			return this.active;
		}
		public bool HasPendingBytes()
		{
			return this.bufferedBytes > 0;
		}
		public bool HasFin()
		{
			return this.finReceived;
		}
		/// <summary>
		/// Leaves dfa and dez null and the stream id 0; only the buffers from the field
		/// initializers exist.
		/// </summary>
		public QuicStream()
		{
		}
		private long streamId;
		private int streamType;
		private bool closed;
		private int lastWritten;
		private bool active;
		private bool blocked;
		/// <summary>
		/// Bytes accepted by Write and not yet acknowledged; HandleStopSending resets it to 0.
		/// </summary>
		private int bufferedBytes;
		/// <summary>
		/// Stream offset of the next new byte cut from sendBuffer; retransmitted frames keep their
		/// own offsets.
		/// </summary>
		private long sendOffset;
		private bool stopSending;
		private bool finPending;
		private bool reset;
		private bool finReceived;
		private long errorCode;
		private ChunkBuffer sendBuffer = new ChunkBuffer();
		private CertificateList lostFrames = new CertificateList();
		/// <summary>
		/// Frames handed out and not yet acknowledged or lost, keyed by stream offset.
		/// </summary>
		private Hashtable sentFrames = new Hashtable();
		private StreamReassembler reassembler = new StreamReassembler();
	}
	internal sealed partial class StreamManager
	{
		public StreamManager(QuicConnection connection)
		{
			this.streams = new Hashtable();
			this.closedStreams = new CertificateList();
			this.dfc = connection;
		}
		/// <summary>
		/// Allocates the next id of the requested kind and registers a stream for it; null means
		/// the per-type limit refused it.
		/// </summary>
		public QuicStream OpenStream(bool bidirectional, bool clientInitiated)
		{
			long streamId = this.NextStreamId(bidirectional, clientInitiated);
			return this.CreateStream(streamId);
		}
		/// <summary>
		/// Returns null when CanCreateStream rejects the id; otherwise the new stream is stored
		/// under its id.
		/// </summary>
		public QuicStream CreateStream(long streamId)
		{
			if (!this.CanCreateStream(streamId))
			{
				return null;
			}
			QuicStream stream = new QuicStream(this.dfc, streamId);
			FileOps.D(this.streams, streamId, stream);
			return stream;
		}
		public QuicStream FindStream(long streamId)
		{
			return (QuicStream)FileOps.o(this.streams, streamId);
		}
		/// <summary>
		/// Builds a new list, so later changes to the manager do not alter a list already returned.
		/// </summary>
		public CertificateList GetStreams()
		{
			CertificateList result = new CertificateList();
			IEnumerator keys = FileOps.T(this.streams);
			while (keys.MoveNext())
			{
				result.Add(FileOps.o(this.streams, keys.Current));
			}
			return result;
		}
		/// <summary>
		/// Removed ids are remembered in closedStreams so WasStreamClosed can tell a closed stream
		/// from one never opened; RemoveAllStreams does the same for every id.
		/// </summary>
		public void RemoveStream(long streamId)
		{
			this.streams.Remove(streamId);
			this.closedStreams.Add(streamId);
		}
		public void RemoveAllStreams()
		{
			IEnumerator keys = FileOps.T(this.streams);
			while (keys.MoveNext())
			{
				this.closedStreams.Add(keys.Current);
			}
			this.streams.Clear();
		}
		/// <summary>
		/// Linear scan over every id ever removed.
		/// </summary>
		public bool WasStreamClosed(long streamId)
		{
			for (int i = 0; i < this.closedStreams.Count; i++)
			{
				if ((long)this.closedStreams[i] == streamId)
				{
					return true;
				}
			}
			return false;
		}
		public long GetBidiStreamLimit()
		{
			return this.bidiStreamLimit;
		}
		public void SetBidiStreamLimit(long limit)
		{
			this.bidiStreamLimit = limit;
		}
		public long GetUniStreamLimit()
		{
			return this.uniStreamLimit;
		}
		public void SetUniStreamLimit(long limit)
		{
			this.uniStreamLimit = limit;
		}
		public long GetPeerBidiStreamLimit()
		{
			return this.peerBidiStreamLimit;
		}
		public void SetPeerBidiStreamLimit(long limit)
		{
			this.peerBidiStreamLimit = limit;
		}
		public long GetPeerUniStreamLimit()
		{
			return this.peerUniStreamLimit;
		}
		public void SetPeerUniStreamLimit(long limit)
		{
			this.peerUniStreamLimit = limit;
		}
		/// <summary>
		/// The limit depends on the stream type and on dfc.a(). With a() true, types 0 and 2 use
		/// the peer limits and types 1 and 3 the local ones; with a() false the roles swap. All
		/// limits start at 0, so nothing can be created until the matching setter runs. Example: a
		/// limit of 2 with two type-0 streams registered rejects a third.
		/// </summary>
		private bool CanCreateStream(long streamId)
		{
			int streamType = (int)(streamId & 3L);
			int count = this.CountStreams(streamType);
			long limit = 0L;
			if (streamType == 0)
			{
				limit = (this.dfc.a() ? this.GetPeerBidiStreamLimit() : this.GetBidiStreamLimit());
			}
			else if (streamType == 1)
			{
				limit = (this.dfc.a() ? this.GetBidiStreamLimit() : this.GetPeerBidiStreamLimit());
			}
			else if (streamType == 2)
			{
				limit = (this.dfc.a() ? this.GetPeerUniStreamLimit() : this.GetUniStreamLimit());
			}
			else
			{
				limit = (this.dfc.a() ? this.GetUniStreamLimit() : this.GetPeerUniStreamLimit());
			}
			return (long)count < limit;
		}
		private int CountStreams(int streamType)
		{
			int count = 0;
			IEnumerator keys = FileOps.T(this.streams);
			while (keys.MoveNext())
			{
				if (((long)keys.Current & 3L) == (long)streamType)
				{
					count++;
				}
			}
			return count;
		}
		/// <summary>
		/// One index is shared by all four kinds and shifted left two bits, with the mask keeping
		/// the value non-negative. The low bits are then set: +1 when not client-initiated and +2
		/// when unidirectional. Example: index 2 for a server-initiated unidirectional stream gives
		/// 8 + 1 + 2 = 11, and 11 &amp; 3 = 3.
		/// </summary>
		private long NextStreamId(bool bidirectional, bool clientInitiated)
		{
			long streamId = this.nextStreamIndex << 2 & 9223372036854775807L;
			if (!clientInitiated)
			{
				streamId += 1L;
			}
			if (!bidirectional)
			{
				streamId += 2L;
			}
			this.nextStreamIndex += 1L;
			return streamId;
		}
		private Hashtable streams;
		private long nextStreamIndex;
		private CertificateList closedStreams;
		private long bidiStreamLimit;
		private long uniStreamLimit;
		private long peerBidiStreamLimit;
		private long peerUniStreamLimit;
	}
	internal sealed partial class TlsSession : ITlsCallbacks, ITlsKeyEvents, ITlsCertEvents
	{
		/// <summary>
		/// Starts with isClient true, the static DefaultSalt, DefaultKey and DefaultIv, and
		/// keyUpdatePacketNumber -1, the same idle value EndKeyUpdate and Reset restore.
		/// </summary>
		public TlsSession(QuicConnection connection)
		{
			this.isClient = true;
			this.sessionData = ProtocolBase.N;
			this.resumptionData = ProtocolBase.N;
			this.serverName = "";
			this.handshakeOutput = new ByteComparer();
			this.postHandshakeOutput = new ByteComparer();
			this.initialSalt = TlsSession.DefaultSalt;
			this.retryKey = TlsSession.DefaultKey;
			this.retryIv = TlsSession.DefaultIv;
			this.initialConnectionId = ProtocolBase.N;
			this.keyUpdatePacketNumber = -1L;
			this.dfr = connection;
		}
		public PacketProtection GetInitialSecrets()
		{
			return this.earlySecrets;
		}
		public PacketProtection GetEarlySecrets()
		{
			return this.earlySecrets;
		}
		public PacketProtection GetClientSecrets()
		{
			return this.clientInitialSecrets;
		}
		public PacketProtection GetServerSecrets()
		{
			return this.serverInitialSecrets;
		}
		public PacketProtection GetClientHandshakeSecrets()
		{
			return this.clientHandshakeSecrets;
		}
		public PacketProtection GetServerHandshakeSecrets()
		{
			return this.serverHandshakeSecrets;
		}
		public PacketProtection GetClientAppSecrets()
		{
			return this.clientAppSecrets;
		}
		public PacketProtection GetServerAppSecrets()
		{
			return this.serverAppSecrets;
		}
		public void SetServerName(string name)
		{
			this.serverName = name;
		}
		public int GetKeyPhase()
		{
			return this.keyPhase;
		}
		public bool IsKeyUpdating()
		{
			return this.keyUpdating;
		}
		public long GetKeyUpdatePacketNumber()
		{
			return this.keyUpdatePacketNumber;
		}
		public PacketProtection GetPreviousSecrets()
		{
			return this.previousSecrets;
		}
		public long GetKeyUpdateDeadline()
		{
			return this.keyUpdateDeadline;
		}
		public Hashtable GetPeerParameters()
		{
			return this.tls.QO();
		}
		/// <summary>
		/// Returns null when tls.DL() yields null; otherwise it parses those bytes into a new BAR
		/// through U.
		/// </summary>
		public BAR GetTransportParams()
		{
			byte[] data = this.tls.DL();
			if (data == null)
			{
				return null;
			}
			BAR parameters = new BAR();
			parameters.U(data);
			return parameters;
		}
		/// <summary>
		/// Picks the protection for level 0, 1 or 2. When sending, dfr.a() selects the client set
		/// and otherwise the server set; receiving takes the opposite one. Its largestPacketNumber
		/// is then overwritten. No other level is mapped.
		/// </summary>
		public void SetSecretPacketNumber(int level, bool sending, long packetNumber)
		{
			PacketProtection protection = null;
			switch (level)
			{
			case 0:
				if (sending)
				{
					protection = (this.dfr.a() ? this.GetClientSecrets() : this.GetServerSecrets());
				}
				else
				{
					protection = (this.dfr.a() ? this.GetServerSecrets() : this.GetClientSecrets());
				}
				break;
			case 1:
				if (sending)
				{
					protection = (this.dfr.a() ? this.GetClientHandshakeSecrets() : this.GetServerHandshakeSecrets());
				}
				else
				{
					protection = (this.dfr.a() ? this.GetServerHandshakeSecrets() : this.GetClientHandshakeSecrets());
				}
				break;
			case 2:
				if (sending)
				{
					protection = (this.dfr.a() ? this.GetClientAppSecrets() : this.GetServerAppSecrets());
				}
				else
				{
					protection = (this.dfr.a() ? this.GetServerAppSecrets() : this.GetClientAppSecrets());
				}
				break;
			}
			protection.largestPacketNumber = packetNumber;
		}
		public bool HasHandshakeKeys()
		{
			return this.tls.DD() != null && this.tls.DB() != null;
		}
		public bool HasAppKeys()
		{
			return this.tls.DA() != null && this.tls.DR() != null;
		}
		/// <summary>
		/// Re-derives the initial keys only when ByteComparer.n reports the id differs from the one
		/// last used. Both directions come from one value computed from initialSalt and the id,
		/// expanded with "client in" and "server in" to 32 bytes and built without a suite, so
		/// CreateFromSecret applies its defaults. Handshake and application secrets are nulled so
		/// the Derive methods, which act only while these are null, rebuild them.
		/// </summary>
		public void UpdateTrafficSecrets(byte[] connectionId)
		{
			if (!ByteComparer.n(connectionId, this.initialConnectionId))
			{
				try
				{
					byte[] initialSecret = CipherSuite.K(3, this.initialSalt, connectionId);
					byte[] clientSecret = PacketProtection.HkdfExpandLabel(3, initialSecret, "client in", 32);
					byte[] serverSecret = PacketProtection.HkdfExpandLabel(3, initialSecret, "server in", 32);
					this.clientInitialSecrets = PacketProtection.CreateFromSecret(clientSecret, null);
					this.serverInitialSecrets = PacketProtection.CreateFromSecret(serverSecret, null);
					this.initialConnectionId = connectionId;
					this.clientHandshakeSecrets = null;
					this.serverHandshakeSecrets = null;
					this.clientAppSecrets = null;
					this.serverAppSecrets = null;
				}
				catch (Exception)
				{
				}
			}
		}
		/// <summary>
		/// Builds both directions together with the suite from tls.Dj() and leaves them alone on
		/// later calls until UpdateTrafficSecrets or Reset nulls them.
		/// </summary>
		public void DeriveHandshakeSecrets()
		{
			if (this.clientHandshakeSecrets == null)
			{
				this.clientHandshakeSecrets = PacketProtection.CreateFromSecret(this.tls.DD(), this.tls.Dj());
				this.serverHandshakeSecrets = PacketProtection.CreateFromSecret(this.tls.DB(), this.tls.Dj());
			}
		}
		/// <summary>
		/// Same once-only pattern as DeriveHandshakeSecrets, for the application secrets.
		/// </summary>
		public void DeriveAppSecrets()
		{
			if (this.clientAppSecrets == null)
			{
				this.clientAppSecrets = PacketProtection.CreateFromSecret(this.tls.DA(), this.tls.Dj());
				this.serverAppSecrets = PacketProtection.CreateFromSecret(this.tls.DR(), this.tls.Dj());
			}
		}
		/// <summary>
		/// Wraps any failure from the TLS connection in a CodecException, so callers see a single
		/// exception type.
		/// </summary>
		public void ProcessHandshakeData(byte[] data)
		{
			try
			{
				this.tls.qU(data);
			}
			catch (Exception ex)
			{
				throw new CodecException(ex);
			}
		}
		/// <summary>
		/// handshakeState is 1 while the TlsConnection is configured and started, and 2 afterwards.
		/// The connection receives this session through cS and cW. Whatever ReceiveCryptoData
		/// buffered before state 2 is returned here and cleared. On any exception the method
		/// returns null and the state stays 1.
		/// </summary>
		public byte[] StartHandshake(BAR parameters)
		{
			try
			{
				this.handshakeState = 1;
				this.tls = new TlsConnection(this.isClient, 0);
				this.tls.Xg(this.dfr.ng());
				this.tls.cS(this);
				this.tls.qr(true);
				this.tls.XP(12288);
				this.tls.XR("TLS_AES_128_GCM_SHA256;TLS_AES_256_GCM_SHA384;TLS_CHACHA20_POLY1305_SHA256");
				this.tls.T("ecdhe_x25519,ecdhe_secp256r1,ecdhe_secp384r1,ecdhe_secp521r1");
				this.tls.v(this.serverName);
				this.tls.qK(parameters.p());
				this.tls.cW(this);
				byte[] output = this.handshakeOutput.a();
				this.handshakeOutput.n();
				this.handshakeState = 2;
				return output;
			}
			catch (Exception)
			{
			}
			return null;
		}
		/// <summary>
		/// Lays out the connection id length, the id and the packet in a LabelBuilder. It then runs
		/// an AES-128-GCM suite keyed with retryKey, with retryIv as nonce and the laid-out bytes
		/// as associated data, and returns what f yields. A failure in either stage returns
		/// ProtocolBase.N.
		/// </summary>
		public byte[] ComputeVerifyData(byte[] connectionId, byte[] packet)
		{
			LabelBuilder builder;
			try
			{
				builder = new LabelBuilder();
				builder.gA(connectionId.Length);
				builder.p(connectionId);
				builder.p(packet);
			}
			catch (Exception)
			{
				return ProtocolBase.N;
			}
			try
			{
				CipherSuite suite = PacketProtection.CreateAes128GcmSuite();
				if (suite.D() is CipherParameters)
				{
					((CipherParameters)suite.D()).J(false);
				}
				suite.r(this.retryKey, ProtocolBase.N);
				suite.s(this.retryIv, builder.a(), null);
				return suite.f(ProtocolBase.N);
			}
			catch (Exception)
			{
				return ProtocolBase.N;
			}
		}
		/// <summary>
		/// Advances both application secrets one generation. Only the old server set is kept, in
		/// previousSecrets, until EndKeyUpdate discards it.
		/// </summary>
		public void RotateSecrets()
		{
			this.clientAppSecrets = PacketProtection.NextGeneration(this.clientAppSecrets);
			this.previousSecrets = this.serverAppSecrets;
			this.serverAppSecrets = PacketProtection.NextGeneration(this.serverAppSecrets);
		}
		/// <summary>
		/// Only one key update may run at a time, so a second start throws. The deadline is
		/// ArrayCopier.D() plus dfr.ur().s(0); the packet number and phase are stored and the start
		/// is logged.
		/// </summary>
		public void StartKeyUpdate(long packetNumber, int keyPhase)
		{
			if (this.keyUpdating)
			{
				throw new CodecException("startKeyUpdating: IsKeyUpdating is true");
			}
			this.keyUpdating = true;
			this.keyUpdateDeadline = ArrayCopier.D() + this.dfr.ur().s(0L);
			this.keyUpdatePacketNumber = packetNumber;
			this.keyPhase = keyPhase;
			this.dfr.J(string.Concat(new object[]
			{
				"KeyUpdate Start: PktNum(",
				packetNumber,
				"), KeyPhase(",
				keyPhase,
				")"
			}));
		}
		/// <summary>
		/// Requires a running update, then restores the idle values: deadline 0, packet number -1
		/// and no previous secrets.
		/// </summary>
		public void EndKeyUpdate()
		{
			if (!this.keyUpdating)
			{
				throw new CodecException("endKeyUpdating: IsKeyUpdating is false");
			}
			this.keyUpdating = false;
			this.keyUpdateDeadline = 0L;
			this.keyUpdatePacketNumber = -1L;
			this.previousSecrets = null;
			this.dfr.J("KeyUpdate End");
		}
		/// <summary>
		/// Drops the TLS connection, all secrets, buffered output and the peer certificate, and
		/// restores salt, retry key and IV. isClient, serverName and both certificate-acceptance
		/// fields are kept.
		/// </summary>
		public void Reset()
		{
			this.sessionData = ProtocolBase.N;
			this.resumptionData = ProtocolBase.N;
			this.transportParameters = null;
			this.tls = null;
			this.handshakeOutput.n();
			this.postHandshakeOutput.n();
			this.handshakeState = 0;
			this.earlySecrets = null;
			this.clientInitialSecrets = null;
			this.serverInitialSecrets = null;
			this.clientHandshakeSecrets = null;
			this.serverHandshakeSecrets = null;
			this.clientAppSecrets = null;
			this.serverAppSecrets = null;
			this.initialSalt = TlsSession.DefaultSalt;
			this.retryKey = TlsSession.DefaultKey;
			this.retryIv = TlsSession.DefaultIv;
			this.initialConnectionId = ProtocolBase.N;
			this.keyUpdating = false;
			this.keyPhase = 0;
			this.keyUpdateDeadline = 0L;
			this.previousSecrets = null;
			this.keyUpdatePacketNumber = -1L;
			this.peerCertificate = null;
		}
		public int ReadPlaintext(byte[] buffer, int offset, int count)
		{
			return 0;
		}
		/// <summary>
		/// Before StartHandshake reaches state 2, data is gathered for it to return; from then on
		/// each piece goes straight to dfr.G. offset, length, level and flags are not read.
		/// </summary>
		public void ReceiveCryptoData(byte[] data, int offset, int length, int level, int flags)
		{
			if (this.handshakeState == 2)
			{
				this.dfr.G(data);
				return;
			}
			this.handshakeOutput.h(data);
		}
		public void OnNewSessionTicket(byte[] ticket)
		{
		}
		public void OnError(CodecException error)
		{
		}
		public void OnHandshakeComplete()
		{
			this.dfr.qK();
		}
		public void OnEarlyDataStatus(bool accepted)
		{
		}
		public void OnEndOfEarlyData()
		{
		}
		public void OnApplicationProtocol(string protocol)
		{
			this.dfr.XI(protocol);
		}
		/// <summary>
		/// accept is a one-element in/out flag, set true when acceptAnyCertificate is set.
		/// Otherwise, with a trustedCertificate whose v() bytes are non-empty and no earlier
		/// acceptance, it becomes true when ByteArrayHelper.KK(trusted, HashConstants.A) holds,
		/// else it takes ByteArrayHelper.Ko(trusted, certificate.v()). The certificate is kept as
		/// peerCertificate, and the flag goes on to dfr.jl.
		/// </summary>
		public void VerifyCertificate(byte[] certificateData, string subject, string issuer, string reason, bool[] accept)
		{
			Certificate certificate = new Certificate(certificateData);
			if (this.acceptAnyCertificate)
			{
				accept[0] = true;
			}
			else if (this.trustedCertificate != null)
			{
				byte[] trusted = this.trustedCertificate.v();
				if (!accept[0] && trusted.Length != 0)
				{
					if (ByteArrayHelper.KK(trusted, HashConstants.A))
					{
						accept[0] = true;
					}
					else
					{
						accept[0] = ByteArrayHelper.Ko(trusted, certificate.v());
					}
				}
			}
			this.peerCertificate = certificate;
			this.dfr.jl(certificateData, subject, issuer, reason, accept);
		}
		public void SignHandshake(string algorithm, byte[] data, string hashName, string keyName, string certName, bool[] handled)
		{
			this.dfr.B(algorithm, data, hashName, keyName, certName, handled);
		}
		public void SetProtocolNames(string first, string second)
		{
			this.dfr.p(first, second);
		}
		public void SendExtensions(string first, string second, string third, int[] codes, string[] names, string[] values, string[] extra)
		{
			this.dfr.p(first, second, third, codes, names, values, extra);
		}
		private bool isClient;
		private byte[] sessionData;
		private byte[] resumptionData;
		private string serverName;
		private BAR transportParameters;
		private TlsConnection tls;
		private ByteComparer handshakeOutput;
		private ByteComparer postHandshakeOutput;
		private int handshakeState;
		private PacketProtection earlySecrets;
		private PacketProtection clientInitialSecrets;
		private PacketProtection serverInitialSecrets;
		private PacketProtection clientHandshakeSecrets;
		private PacketProtection serverHandshakeSecrets;
		private PacketProtection clientAppSecrets;
		private PacketProtection serverAppSecrets;
		private byte[] initialSalt;
		private byte[] retryKey;
		private byte[] retryIv;
		private byte[] initialConnectionId;
		private bool keyUpdating;
		private int keyPhase;
		private long keyUpdateDeadline;
		private PacketProtection previousSecrets;
		private long keyUpdatePacketNumber;
		private bool acceptAnyCertificate;
		private Certificate trustedCertificate;
		private Certificate peerCertificate;
		public static byte[] SeedA = new byte[16];
		public static byte[] SeedB = new byte[12];
		public static byte[] SeedC = new byte[16];
		public static byte[] SeedD = new byte[12];
		public static byte[] SeedE = new byte[20];
		private static byte[] SeedF = new byte[20];
		/// <summary>
		/// These arrays seed retryKey, retryIv and initialSalt in the constructor and in Reset;
		/// each session holds a reference to the same static array.
		/// </summary>
		public static byte[] DefaultKey = new byte[16];
		public static byte[] DefaultIv = new byte[12];
		public static byte[] DefaultSalt = new byte[20];
	}
	internal sealed class PacketProtection
	{
		/// <summary>
		/// Instances come only from CreateFromSecret and NextGeneration.
		/// </summary>
		private PacketProtection()
		{
		}
		/// <summary>
		/// Produces the header-protection mask for a sample. For cipher 4867 the first 4 sample
		/// bytes form the counter and the next 12 the nonce, the ChaCha20 transform is rekeyed with
		/// them, and five zero bytes are encrypted so the result is five bytes of keystream. Other
		/// ciphers encrypt the sample directly with the AES-ECB transform. 4867 is refused while
		/// ProtocolBase.B is set.
		/// </summary>
		public byte[] DecryptPayload(byte[] sample)
		{
			if (ProtocolBase.B && this.cipherSuite.Ko() == 4867)
			{
				throw new CodecException("ChaCha is not supported in FIPS compliance mode.");
			}
			if (this.cipherSuite.Ko() == 4867)
			{
				long counter = ByteArrayHelper.U(sample, 0, 4, true);
				byte[] nonce = ByteArrayHelper.K(sample, 4, 12);
				((ChaCha20Cipher)this.headerProtector).D(this.headerProtectionKey, nonce, counter);
				sample = new byte[5];
			}
			return this.headerProtector.TransformFinalBlock(sample, 0, sample.Length);
		}
		/// <summary>
		/// Encrypt and Decrypt both load nonce and associated data into the one shared suite before
		/// running it, so calls on the same object must not overlap.
		/// </summary>
		public byte[] Encrypt(byte[] plaintext, byte[] associatedData, byte[] nonce, byte[] extra)
		{
			this.cipherSuite.s(nonce, associatedData, extra);
			return this.cipherSuite.VQ(plaintext);
		}
		public byte[] Decrypt(byte[] ciphertext, byte[] associatedData, byte[] nonce)
		{
			this.cipherSuite.s(nonce, associatedData, null);
			return this.cipherSuite.f(ciphertext);
		}
		/// <summary>
		/// Without a suite the defaults are a 16-byte key, hash id 3, a 12-byte IV and cipher 4865.
		/// Key, IV and header key are expanded from the secret with "quic key", "quic iv" and "quic
		/// hp", and the header key has the key's length. 4865 and 4866 get an AES-ECB header
		/// transform and an AES-GCM suite chosen by key length (16 gives 128); 4867 gets ChaCha20;
		/// any other id throws CodecException 202.
		/// </summary>
		public static PacketProtection CreateFromSecret(byte[] secret, CipherSuite suite)
		{
			PacketProtection protection = new PacketProtection();
			int keyLength = (suite == null) ? 16 : suite.w();
			int hashId = (suite == null) ? 3 : suite.KH();
			int ivLength = (suite == null) ? 12 : suite.f();
			protection.secret = secret;
			protection.keyBytes = PacketProtection.HkdfExpandLabel(hashId, secret, "quic key", keyLength);
			protection.ivBytes = PacketProtection.HkdfExpandLabel(hashId, secret, "quic iv", ivLength);
			protection.headerProtectionKey = PacketProtection.HkdfExpandLabel(hashId, secret, "quic hp", keyLength);
			int cipherId = (suite == null) ? 4865 : suite.Ko();
			if (cipherId == 4865 || cipherId == 4866)
			{
				SymmetricAlgorithm aes = CryptoFactory.h("AES");
				aes.Mode = CipherMode.ECB;
				aes.KeySize = keyLength * 8;
				aes.Key = protection.headerProtectionKey;
				protection.headerProtector = aes.CreateEncryptor();
				protection.cipherSuite = ((keyLength == 16) ? PacketProtection.CreateAes128GcmSuite() : PacketProtection.CreateAes256GcmSuite());
				protection.cipherSuite.r(protection.keyBytes, ProtocolBase.N);
				return protection;
			}
			if (cipherId != 4867)
			{
				// suite is non-null here, because a null suite always selects 4865.
				throw new CodecException(202, "Unsupported cipher: " + suite.Kw());
			}
			SymmetricAlgorithm chacha = CryptoFactory.h("chacha20");
			chacha.KeySize = keyLength * 8;
			chacha.Key = protection.headerProtectionKey;
			protection.headerProtector = chacha.CreateEncryptor();
			protection.cipherSuite = PacketProtection.CreateChaCha20Suite();
			protection.cipherSuite.r(protection.keyBytes, ProtocolBase.N);
			return protection;
		}
		/// <summary>
		/// Expands the next secret from the previous one with "quic ku" at the same length and
		/// hash, reusing the previous suite parameters. The header key and transform are carried
		/// over, so header protection stays the same across generations.
		/// </summary>
		public static PacketProtection NextGeneration(PacketProtection previous)
		{
			PacketProtection next = PacketProtection.CreateFromSecret(PacketProtection.HkdfExpandLabel(previous.cipherSuite.KH(), previous.secret, "quic ku", previous.secret.Length), previous.cipherSuite);
			next.headerProtectionKey = ByteArrayHelper.r(previous.headerProtectionKey);
			next.headerProtector = previous.headerProtector;
			return next;
		}
		public static byte[] HkdfExpandLabel(int hashId, byte[] secret, string label, int length)
		{
			return CipherSuite.p(hashId, secret, ByteArrayHelper.vQ(label), ProtocolBase.N, length, HashConstants.gN);
		}
		/// <summary>
		/// Each factory builds a fresh suite; ids 4865, 4866 and 4867 are the values
		/// CreateFromSecret and DecryptPayload branch on.
		/// </summary>
		public static CipherSuite CreateAes128GcmSuite()
		{
			CipherSuite suite = new CipherSuite("TLS_AES_128_GCM_SHA256", 4865, 0, 3, "AES-GCM", 128, 1, 0, 772);
			suite.p(true);
			return suite;
		}
		public static CipherSuite CreateAes256GcmSuite()
		{
			CipherSuite suite = new CipherSuite("TLS_AES_256_GCM_SHA384", 4866, 0, 4, "AES-GCM", 256, 1, 0, 772);
			suite.p(true);
			return suite;
		}
		public static CipherSuite CreateChaCha20Suite()
		{
			CipherSuite suite = new CipherSuite("TLS_CHACHA20_POLY1305_SHA256 ", 4867, 0, 3, "CHACHA20-POLY1305", 256, 1, 0, 772);
			suite.p(false);
			return suite;
		}
		public byte[] secret = ProtocolBase.N;
		public byte[] keyBytes = ProtocolBase.N;
		public byte[] ivBytes = ProtocolBase.N;
		public byte[] headerProtectionKey = ProtocolBase.N;
		/// <summary>
		/// Stays -1 until SetSecretPacketNumber stores a value.
		/// </summary>
		public long largestPacketNumber = -1L;
		private ICryptoTransform headerProtector;
		private CipherSuite cipherSuite;
	}
	internal sealed class RandomHex
	{
		/// <summary>
		/// Returns a value from 0 to max - 1 drawn from the one static Random.
		/// </summary>
		public static int NextRandomInt(int max)
		{
			return RandomHex.random.Next(0, max);
		}
		/// <summary>
		/// Writes two upper-case digits per byte, high nibble first, so 0x3C becomes "3C"; an empty
		/// array yields an empty string.
		/// </summary>
		public static string ToHexString(byte[] data)
		{
			StringBuilder builder = new StringBuilder();
			for (int i = 0; i < data.Length; i++)
			{
				builder.Append(RandomHex.hexDigits[(data[i] & 255) >> 4]);
				builder.Append(RandomHex.hexDigits[(int)(data[i] & 15)]);
			}
			return builder.ToString();
		}
		private static char[] hexDigits = new char[]
		{
			'0', 
			'1', 
			'2', 
			'3', 
			'4', 
			'5', 
			'6', 
			'7', 
			'8', 
			'9', 
			'A', 
			'B', 
			'C', 
			'D', 
			'E', 
			'F'
		};
		private static Random random = new Random();
	}
	internal sealed class DoublyLinkedList
	{
		public DoublyLinkedList.Node GetHead()
		{
			return this.head;
		}
		public DoublyLinkedList.Node GetTail()
		{
			return this.tail;
		}
		public bool IsEmpty()
		{
			return this.head == null;
		}
		/// <summary>
		/// An empty list gets one node that is both head and tail; otherwise the value goes after
		/// the tail.
		/// </summary>
		public DoublyLinkedList.Node AddLast(object value)
		{
			if (this.tail == null)
			{
				this.head = new DoublyLinkedList.Node(value);
				this.tail = this.head;
				return this.head;
			}
			return this.InsertAfter(this.tail, value);
		}
		/// <summary>
		/// Links a new node in front of target, which must belong to this list; inserting before
		/// the head makes the new node the head.
		/// </summary>
		public DoublyLinkedList.Node InsertBefore(DoublyLinkedList.Node target, object value)
		{
			DoublyLinkedList.Node node = new DoublyLinkedList.Node(value);
			if (target == this.head)
			{
				if (this.head == this.tail)
				{
					this.head = node;
					this.head.next = this.tail;
					this.tail.previous = this.head;
				}
				else
				{
					this.head.previous = node;
					node.next = this.head;
					this.head = node;
				}
			}
			else
			{
				DoublyLinkedList.Node previous = target.previous;
				node.next = target;
				target.previous = node;
				previous.next = node;
				node.previous = previous;
			}
			return node;
		}
		/// <summary>
		/// Mirror of InsertBefore; inserting after the tail makes the new node the tail.
		/// </summary>
		public DoublyLinkedList.Node InsertAfter(DoublyLinkedList.Node target, object value)
		{
			DoublyLinkedList.Node node = new DoublyLinkedList.Node(value);
			if (target == this.tail)
			{
				if (this.head == this.tail)
				{
					this.tail = node;
					this.head.next = this.tail;
					this.tail.previous = this.head;
				}
				else
				{
					this.tail.next = node;
					node.previous = this.tail;
					this.tail = node;
				}
			}
			else
			{
				DoublyLinkedList.Node next = target.next;
				target.next = node;
				node.previous = target;
				node.next = next;
				next.previous = node;
			}
			return node;
		}
		/// <summary>
		/// Unlinks node, moving head or tail when it sat at either end, clears its links and
		/// returns its value. The node must belong to this list.
		/// </summary>
		public object RemoveNode(DoublyLinkedList.Node node)
		{
			if (node == this.head)
			{
				this.head = this.head.next;
				if (this.head == null)
				{
					this.tail = null;
				}
				else
				{
					this.head.previous = null;
				}
			}
			else if (node == this.tail)
			{
				this.tail = node.previous;
				if (this.tail == null)
				{
					this.head = null;
				}
				else
				{
					this.tail.next = null;
				}
			}
			else
			{
				DoublyLinkedList.Node previous = node.previous;
				DoublyLinkedList.Node next = node.next;
				previous.next = next;
				next.previous = previous;
			}
			node.previous = (node.next = null);
			return node.value;
		}
		/// <summary>
		/// Removes nodes from the front until node is the head; a node not in the list empties it.
		/// </summary>
		public void RemoveUpTo(DoublyLinkedList.Node node)
		{
			while (this.head != null && this.head != node)
			{
				this.RemoveNode(this.head);
			}
		}
		/// <summary>
		/// Cuts the chain from first through last in constant time by relinking their neighbours.
		/// first must not come after last, and the removed nodes keep their own links.
		/// </summary>
		public void RemoveRange(DoublyLinkedList.Node first, DoublyLinkedList.Node last)
		{
			if (this.head == first)
			{
				this.head = last.next;
			}
			if (this.tail == last)
			{
				this.tail = first.previous;
			}
			if (first.previous != null)
			{
				first.previous.next = last.next;
			}
			if (last.next != null)
			{
				last.next.previous = first.previous;
			}
		}
		/// <summary>
		/// Drops only head and tail; nodes stay linked to each other.
		/// </summary>
		public void Clear()
		{
			this.head = null;
			this.tail = null;
		}
		public CertificateList ToList()
		{
			CertificateList values = new CertificateList();
			for (DoublyLinkedList.Node node = this.head; node != null; node = node.next)
			{
				values.Add(node.value);
			}
			return values;
		}
		public DoublyLinkedList()
		{
		}
		private DoublyLinkedList.Node head;
		private DoublyLinkedList.Node tail;
		internal sealed class Node
		{
			public DoublyLinkedList.Node previous;
			public DoublyLinkedList.Node next;
			public object value;
			/// <summary>
			/// Free slot for callers; SortedNodeList stores each node's boxed long sort key here.
			/// </summary>
			public object tag;

			public Node(object value)
			{
				this.value = value;
			}
		}
	}
	internal sealed class SortedNodeList
	{
		public DoublyLinkedList.Node GetFirst()
		{
			return this.list.GetHead();
		}
		public bool IsEmpty()
		{
			return this.list.IsEmpty();
		}
		/// <summary>
		/// Walks back from the tail to the last node whose key is below key and inserts after it,
		/// keeping tags ascending and placing a new entry before existing equal keys. Example: with
		/// keys 10, 20, 20, 30, key 20 goes between 10 and the first 20, and a key below all of
		/// them goes to the front.
		/// </summary>
		public DoublyLinkedList.Node InsertSorted(long key, object value)
		{
			DoublyLinkedList.Node node = this.list.GetTail();
			for (; node != null; node = node.previous)
			{
				if ((long)node.tag < key)
				{
					break;
				}
			}
			DoublyLinkedList.Node inserted;
			if (node == null)
			{
				inserted = (this.list.IsEmpty() ? this.list.AddLast(value) : this.list.InsertBefore(this.list.GetHead(), value));
			}
			else
			{
				inserted = this.list.InsertAfter(node, value);
			}
			inserted.tag = key;
			return inserted;
		}
		public object RemoveNodeValue(DoublyLinkedList.Node node)
		{
			return this.list.RemoveNode(node);
		}
		public void RemoveUpTo(DoublyLinkedList.Node node)
		{
			this.list.RemoveUpTo(node);
		}
		public void RemoveRange(DoublyLinkedList.Node first, DoublyLinkedList.Node last)
		{
			this.list.RemoveRange(first, last);
		}
		public void Clear()
		{
			this.list.Clear();
		}
		public CertificateList ToList()
		{
			return this.list.ToList();
		}
		private DoublyLinkedList list = new DoublyLinkedList();
	}
	internal sealed class ChunkBuffer
	{
		public ChunkBuffer()
		{
		}
		public int GetLength()
		{
			return this.length;
		}
		/// <summary>
		/// Takes up to count bytes from the front chunks, advancing each chunk's offset and
		/// removing chunks once fully read. It stops at a chunk with bytes left only when count is
		/// reached, so a shorter result means the buffer ran out. Example: with chunks of 3 and 5
		/// bytes, Read(4) takes 3 then 1, removes the first chunk and leaves the second at offset
		/// 1.
		/// </summary>
		public byte[] Read(int count)
		{
			int remaining = count;
			this.readBuffer.h();
			DoublyLinkedList.Node node = this.chunks.GetHead();
			while (remaining > 0 && node != null)
			{
				ChunkBuffer.Chunk chunk = (ChunkBuffer.Chunk)node.value;
				int take = Math.Min(chunk.data.Length - chunk.offset, remaining);
				this.readBuffer.x(chunk.data, chunk.offset, chunk.offset + take);
				chunk.offset += take;
				remaining -= take;
				if (chunk.offset != chunk.data.Length)
				{
					break;
				}
				DoublyLinkedList.Node consumed = node;
				node = node.next;
				this.chunks.RemoveNode(consumed);
			}
			this.length -= this.readBuffer.e();
			if (this.readBuffer.U().Length == count)
			{
				return this.readBuffer.U();
			}
			return this.readBuffer.a();
		}
		/// <summary>
		/// Each call adds one chunk of count bytes filled by ArrayCopier.D from buffer at offset,
		/// and raises length by count.
		/// </summary>
		public void Append(byte[] buffer, int offset, int count)
		{
			ChunkBuffer.Chunk chunk = new ChunkBuffer.Chunk();
			chunk.data = new byte[count];
			ArrayCopier.D(buffer, offset, chunk.data, 0, count);
			this.chunks.AddLast(chunk);
			this.length += count;
		}
		private DoublyLinkedList chunks = new DoublyLinkedList();
		private ByteComparer readBuffer = new ByteComparer();
		private int length;

		internal sealed class Chunk
		{
			public byte[] data;
			/// <summary>
			/// Read position inside data; Read removes the chunk once it reaches data.Length.
			/// </summary>
			public int offset;

			public Chunk()
			{
			}
		}
	}
	internal sealed class StreamReassembler
	{
		public long GetReadOffset()
		{
			return this.readOffset;
		}
		public byte[] GetReadyData()
		{
			return this.readyData;
		}
		/// <summary>
		/// Returns -1 when the segment lies wholly before readOffset, 1 when it starts beyond
		/// readOffset and is parked, and 0 when contiguous bytes are ready in readyData. A segment
		/// straddling readOffset is trimmed first. Example: with readOffset 100, a segment at 90
		/// with 20 bytes is cut to 10 bytes starting at 100.
		/// </summary>
		public int ReceiveSegment(long offset, byte[] data)
		{
			this.readyData = null;
			long start = offset;
			long length = (long)data.Length;
			if (start + length <= this.readOffset)
			{
				return -1;
			}
			if (start < this.readOffset)
			{
				int overlap = (int)(this.readOffset - start);
				length -= (long)overlap;
				data = ByteArrayHelper.K(data, overlap, (int)length);
				start = this.readOffset;
			}
			if (start == this.readOffset)
			{
				// Fast path, taken when nothing is parked or the first parked segment starts after
				// this segment's end; one starting exactly at the end goes to the merge instead.
				if (this.pending.IsEmpty() || ((StreamReassembler.PendingSegment)this.pending.GetFirst().value).offset > start + length)
				{
					this.readOffset += length;
					this.readyData = data;
					return 0;
				}
				ByteComparer merged = new ByteComparer();
				merged.h(data);
				long end = start + length;
				DoublyLinkedList.Node node = this.pending.GetFirst();
				while (node != null)
				{
					StreamReassembler.PendingSegment segment = (StreamReassembler.PendingSegment)node.value;
					if (end < segment.offset)
					{
						break;
					}
					// A parked segment reaching past end contributes only its bytes beyond end.
					// Example: merged bytes 100 to 110 and a parked segment at 110 with 10 bytes
					// gives skip 0 and a new end of 120. One lying wholly inside the merged range
					// adds nothing.
					if (end >= segment.offset && end < segment.GetEndOffset())
					{
						int skip = (int)(end - segment.offset);
						merged.x(segment.data, skip, segment.data.Length);
						end = segment.GetEndOffset();
					}
					node = node.next;
				}
				// Segments before the stopping node were merged or covered and are dropped; if the
				// walk ran off the end, every segment is dropped.
				if (node != null)
				{
					this.pending.RemoveUpTo(node);
				}
				else
				{
					this.pending.Clear();
				}
				this.readOffset = end;
				this.readyData = merged.a();
				return 0;
			}
			// Parked segments may overlap one another; the overlap is resolved when they are
			// merged.
			StreamReassembler.PendingSegment newSegment = new StreamReassembler.PendingSegment(start, data);
			this.pending.InsertSorted(start, newSegment);
			return 1;
		}
		public void Reset()
		{
			this.readOffset = 0L;
			this.pending.Clear();
			this.readyData = null;
		}
		private SortedNodeList pending = new SortedNodeList();
		private long readOffset;
		private byte[] readyData;

		private sealed class PendingSegment
		{
			public long offset;
			public byte[] data;
			public PendingSegment(long offset, byte[] data)
			{
				this.offset = offset;
				this.data = data;
			}
			public long GetEndOffset()
			{
				// Null data counts as zero length.
				return this.offset + (long)((this.data == null) ? 0 : this.data.Length);
			}
		}
	}
}
