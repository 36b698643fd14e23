/*
 * Parses MLLP-framed bytes arriving on one server connection and reports each stage to the owning
 * MllpServer, which supplies the framing chars, timeout and log level. ReceiveData locks, restarts
 * the receive deadline and passes each chunk to ProcessData. ProcessData keeps its state across
 * chunks: 0 waits for the start char, 1 tells an ACK/NAK frame from a message, 2 copies payload up
 * to the end char, and 3 expects EOL and sends the commit reply. WriteData routes payload to a
 * sink, a file or outputData. The server's CheckTimeout reads GetTimeoutTicks and calls
 * ResetReceiveState once the deadline passes.
 */
namespace SharePointConnector
{
internal sealed class MllpClientHandler : ClientSessionBase
{
	private MllpServer server = null;

	private ByteSource outputStream = null;

	private string outputFileName = "";

	private ByteBuffer2 outputData = new ByteBuffer2();

	/// <summary>
	/// Stays -1 until a start char arrives, is set to 0 for each message, then sums payload slices
	/// so NotifyBlockData gets a running total.
	/// </summary>
	private long bytesReceived = -1;

	private ByteSource outputFile = null;

	/// <summary>
	/// Only values above 0 are tested by CheckTimeout, so -1 means no deadline.
	/// </summary>
	private long timeoutTicks = -1;

	private int state = 0;

	private string tag = "";

	private byte[] extraData = ProtocolBase.N;

	private bool ackReceived = false;

	private bool nakReceived = false;

	private ByteBuffer2 pendingBytes = new ByteBuffer2();

	internal MllpClientHandler(MllpServer owner, System.Net.Sockets.Socket socket, object sync, string connectionId): base(owner, socket, sync, connectionId)
	{
	    server = owner;
	}

	public override void ReceiveData(byte[] data, bool last)
	{
		// The deadline is pushed forward on every chunk, so it times the gap between chunks rather
		// than the whole message.
		lock (hpi)
		{
			base.ReceiveData(data, last);
		    try
		    {
		        if (server.GetReceiveTimeout() > 0)
		            StartTimeout(server.GetReceiveTimeout());
		        ProcessData(data);
		    }
		    catch (System.Exception ex)
		    {
		        AS(ex);
		    }
		}
	}

	private void ProcessData(byte[] data)
	{
		server.LogVerbose(p(), "Receiving " + data.Length + " bytes of data.");
		for (int offset = 0; offset < data.Length;)
		{
			switch (state)
			{
				case 0:
				{
					// Bytes before the start char are reported with code 671 and dropped; if the
					// rest of the chunk has no start char, the chunk is finished.
					int startIndex = IndexOf(data, server.GetStartBlockChar(), offset);
					if (startIndex != offset)
					{
						byte[] ignored = startIndex < 0 ? ByteArrayHelper.K(data, offset, data.Length - offset) : ByteArrayHelper.K(data, offset, startIndex - offset);
						server.ReportError(p(), 671, "Data received prior to receiving a start block character; ignoring... (HexEncoded Data: " + ByteArrayHelper.vH(ignored) + ").");
						server.LogInfo(p(), "Data received prior to receiving a start block character; ignoring... (HexEncoded Data: " + ByteArrayHelper.vH(ignored) + ").");
						if (startIndex < 0)
							return;
					}
				    server.LogVerbose(p(), "Received a start block character.");
				    bytesReceived = 0;
				    outputData.K();
				    // offset stays on the start char, so state 1 counts it as the first header
				    // byte.
				    offset = startIndex;
				    state = 1;
				}
				break;
				case 1:
				{
					// Fewer than four bytes can't be told from a four-byte ACK/NAK frame, so they
					// wait in pendingBytes and the next chunk is appended before the test.
					if (pendingBytes.D() + data.Length - offset < 4)
					{
						pendingBytes.y(ByteArrayHelper.K(data, offset, data.Length - offset));
						offset = data.Length;
					}
					else
					{
				    if (pendingBytes.D() > 0)
				    {
					    pendingBytes.y(ByteArrayHelper.K(data, offset, data.Length - offset));
					    // From here the loop, including states 2 and 3, scans the joined bytes
					    // from 0.
					    data = pendingBytes.b();
					    pendingBytes.K();
					    offset = 0;
				    }
				    byte[] header = ByteArrayHelper.K(data, offset, 4);
				    // An ACK or NAK frame is consumed whole, carries no payload and returns to
				    // state 0.
				    if (ByteArrayHelper.KK(header, AckBytes()))
				    {
					    ackReceived = true;
					    state = 0;
					    server.NotifyAckStatus(p(), true);
					    offset += 4;
				    }
				    else if (ByteArrayHelper.KK(header, NakBytes()))
				    {
				        nakReceived = true;
				        state = 0;
				        server.NotifyAckStatus(p(), false);
				        offset += 4;
				    }
				    else
				    {
					    server.NotifyStartBlock(p());
					    if (GetOutputFileName().Length > 0)
						    outputFile = new WritableFile(GetOutputFileName());
				        // Only the start char is skipped; the other three header bytes are the
				        // first payload bytes.
				        offset++;
				        state = 2;
				    }
					}
				}
				break;
				case 2:
				{
					int endIndex = IndexOf(data, server.GetEndBlockChar(), offset);
					// With no end char the rest of the chunk is payload and state stays 2; e.g.
					// offset 1 with the end char at 9 gives length 8 and next offset 10.
					int length = endIndex < 0 ? data.Length - offset : endIndex - offset;
					byte[] block = ByteArrayHelper.K(data, offset, length);
					bytesReceived += length;
					server.LogVerbose(p(), "Received " + length + " bytes of data.");
					server.NotifyBlockData(p(), bytesReceived, block);
				    WriteData(block, endIndex >= 0);

				    if (endIndex >= 0)
				    {
					    server.LogVerbose(p(), "Received an end block character.");
					    state = 3;
					}
				    offset = endIndex >= 0 ? endIndex + 1 : data.Length;
				}
				break;
			case 3:
			    {
			        // An array, so a listener given it in NotifyCommit can change accepted[0] and
			        // so choose ACK or NAK.
			        bool[] accepted = new[] {true};

			        if (data[offset] != server.GetEolChar())
			        {
			            server.ReportError(p(), 671,
			                "An EOL character was not received immediately after the end block character.");
			            server.LogInfo(p(), "An EOL character was not received immediately after the end block character.");
			            // A missing EOL forces a NAK; offset isn't advanced, so that byte is
			            // scanned again in state 0.
			            accepted = new bool[1];
			        }
			        else
			        {
			            server.LogVerbose(p(), "Received an EOL character.");
			            offset++;
			        }

			        // NotifyEndBlock is called after the block is complete, and NotifyStartBlock
			        // (state 1) is called when payload starts.
			        server.NotifyEndBlock(p());

			        if (server.UsesCommitProtocol())
			        {
			            server.NotifyCommit(p(), accepted);
			            if (accepted[0])
			            {
			                server.LogInfo(p(), "MLLP version 2 protocol in use; sending positive commit acknowledgement (ACK).");
			                Ak(AckBytes());
			            }
			            else
			            {
			                server.LogInfo(p(), "MLLP version 2 protocol in use; sending negative commit acknowledgement (NAK).");
			                Ak(NakBytes());
			            }
			        }

			        server.LogInfo(p(), "Received data successfully.");
			        state = 0;
			    }
			    break;
			}
		}
		// Clearing the deadline between messages keeps CheckTimeout from flagging an idle
		// connection.
		if (state == 0)
		    timeoutTicks = -1;
	}

	private void WriteData(byte[] block, bool endOfBlock)
	{
		// Sink first, then file, then outputData; each slice goes to exactly one of them.
		if (GetOutputSink() != null)
		{
			server.LogInfo(p(), "Writing received data to the output stream.");
		    GetOutputSink().Au(block);
		}
		else if (outputFile != null)
		{
			try
			{
				server.LogInfo(p(), "Writing received data to the output file \"" + GetOutputFileName() + "\").");
			    outputFile.Au(block);
			}
			catch (System.Exception ex)
			{
				// A failed write closes and drops the file before the rethrow, so the finally
				// below sees null and skips a second close.
				try
				{
					outputFile.XA();
				}
				catch (System.Exception)
				{
				}
				finally
				{
					outputFile = null;
				}
				throw ex;
			}
			finally
			{
				// Closing at the end char means each message opens a new WritableFile in state 1.
				if (endOfBlock && outputFile != null)
				{
					try
					{
						outputFile.XA();
					}
					catch (System.Exception)
					{
					}
					finally
					{
						outputFile = null;
					}
				}
			}
		}
		else
		{
			server.LogInfo(p(), "Writing received data to OutputData.");
			outputData.y(block);
		}
	}

	public void ResetReceiveState()
	{
		timeoutTicks = -1;
		bytesReceived = -1;
		state = 0;
	}

	public override void OnDisconnected(int code, string description)
	{
		base.OnDisconnected(code, description);
		// Only a message cut off mid-transfer with an open file is reported, with code 672.
		if (state != 0 && outputFile != null)
		{
			server.ReportError(p(), 672, "A network interruption forced the closure of the file stream.");
			try
			{
				outputFile.XA();
			}
			catch (System.Exception)
			{
			}
			finally
			{
				outputFile = null;
			}
		}
	}

	public string GetOutputFileName()
	{
		return outputFileName;
	}

	public ByteSource GetOutputSink()
	{
		return outputStream;
	}

	public long GetTimeoutTicks()
	{
		return timeoutTicks;
	}

	public void StartTimeout(long seconds)
	{
		// e.g. 30 seconds sets the deadline to ArrayCopier.D() + 30000.
		timeoutTicks = ArrayCopier.D() + seconds * 1000;
	}

	private int IndexOf(byte[] data, byte value, int start)
	{
		if (data == null || data.Length == 0 || start >= data.Length)
			return -1;

		for (int index = start; index < data.Length; index++)
		{
			if (data[index] == value)
				return index;
		}

		return -1;
	}
    
	private byte[] AckBytes()
	{
		return new[] {server.GetStartBlockChar(), server.GetAckChar(), server.GetEndBlockChar(), server.GetEolChar()};
	}

	private byte[] NakBytes()
	{
		return new[] {server.GetStartBlockChar(), server.GetNakChar(), server.GetEndBlockChar(), server.GetEolChar()};
	}
}
}
