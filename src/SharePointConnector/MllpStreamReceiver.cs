/*
 * Runs the same MLLP receive state machine as MllpClientHandler for a single session, but keeps
 * its own framing chars, timeout and log level instead of reading them from a server. ReceiveData
 * restarts the deadline and passes each chunk to ProcessData, which moves through states 0 to 3,
 * writes payload through WriteData and, when a message ends, sends a commit ACK or NAK with Ak.
 * CheckTimeout drops a partial message once the deadline passes. Events and log lines go to the
 * owner when it implements IMllpReceiverListener.
 */
namespace SharePointConnector
{
internal sealed class MllpStreamReceiver : SessionCore
{
	private ByteSource outputStream = null;

	private ByteSource outputFile = null;

	private ByteSource sourceStream = null;

	private bool ackReceived = false;

	private bool nakReceived = false;

	private int state = 0;

	/// <summary>
	/// -1 before any message; set to 0 at each start char, then summed over payload slices for
	/// NotifyBlockData.
	/// </summary>
	private int bytesReceived = -1;

	private int receiveTimeout = 0;

	private IMllpReceiverListener listener = null;

	private string outputFileName = "";

	private ByteBuffer2 outputData = new ByteBuffer2();

	private ByteBuffer2 pendingBytes = new ByteBuffer2();

	/// <summary>
	/// Only values above 0 are tested by CheckTimeout, so -1 means no deadline.
	/// </summary>
	private long timeoutTicks = -1;

	private string tag = "";

	private byte[] extraData = ProtocolBase.N;

	private int mllpVersion = 2;

	private byte startBlockChar = 11;

	private byte endBlockChar = 28;

	private byte eolChar = 13;

	private byte ackChar = 6;

	private byte nakChar = 21;

	private int logLevel = 1;

	private string startBlockText = "0x0B";

	private string endBlockText = "0x1C";

	private string eolText = "0x0D";

	private string ackText = "0x06";

	private string nakText = "0x15";

	public MllpStreamReceiver(object owner, object context): base(owner, context)
	{
		if (owner is IMllpReceiverListener)
			listener = (IMllpReceiverListener) owner;
	}

	public string GetOutputFileName()
	{
		return outputFileName;
	}

	public ByteSource GetOutputStream()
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

	protected internal override string ApplySetting(EdiSettingKey setting)
	{
		if (setting.D("StartBlockChar"))
		{
			if (setting.x())
				return startBlockText;
			// Only the low byte is kept, so 0x10B becomes 0x0B; the text form is stored for later
			// reads through x().
			startBlockChar = (byte) (setting.D() & 0xFF);
			startBlockText = setting.n();
		}
		else if (setting.D("EndBlockChar"))
		{
			if (setting.x())
				return endBlockText;
			endBlockChar = (byte) (setting.D() & 0xFF);
			endBlockText = setting.n();
		}
		else if (setting.D("EOLChar"))
		{
			if (setting.x())
				return eolText;
			eolChar = (byte) (setting.D() & 0xFF);
			eolText = setting.n();
		}
		else if (setting.D("ACKChar"))
		{
			if (setting.x())
				return ackText;
			ackChar = (byte) (setting.D() & 0xFF);
			ackText = setting.n();
		}
		else if (setting.D("NAKChar"))
		{
			if (setting.x())
				return nakText;
			nakChar = (byte) (setting.D() & 0xFF);
			nakText = setting.n();
		}
		else if (setting.D("ReceiveTimeout"))
		{
			if (setting.x())
				return "" + receiveTimeout;
			// ReceiveData reads this on each chunk; 0 leaves the deadline unset.
			receiveTimeout = setting.D();
		}
		else if (setting.D("LogLevel"))
		{
			if (setting.x())
				return "" + logLevel;
			logLevel = setting.D();
		}
		else
		{
			// The base's return value is dropped; the empty string is returned.
			base.ApplySetting(setting);
		}
		return "";
	}

	public override void Reset()
	{
		base.Reset();
		// Besides the settings, Reset clears the output sink, file name, state, byte count and
		// deadline, so a reused receiver starts with no target and no partial message.
		sourceStream = null;
		tag = "";
		extraData = null;
		mllpVersion = 2;
		startBlockChar = 11;
		endBlockChar = 28;
		eolChar = 13;
		ackChar = 6;
		nakChar = 21;
		ackReceived = false;
		nakReceived = false;
		startBlockText = "0x0B";
		endBlockText = "0x1C";
		eolText = "0x0D";
		ackText = "0x06";
		nakText = "0x15";
		outputStream = null;
		outputFileName = "";
		outputData.K();
		state = 0;
		bytesReceived = -1;
		receiveTimeout = 0;
		timeoutTicks = -1;
		logLevel = 1;
	}

	internal override void CheckTimeout(int elapsed)
	{
		base.CheckTimeout(elapsed);
		// When the deadline passes, the partial block is dropped by going back to state 0. An open
		// output file is closed here.
		if (GetTimeoutTicks() > 0 && ArrayCopier.D() > GetTimeoutTicks())
		{
			ReportError(671, "Receive Timeout. Server failed to send full data block; data received as part of the current incoming transfer may be invalid and will be ignored.");
			state = 0;
			timeoutTicks = -1;
			pendingBytes.K();
			if (outputFile != null)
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

	public override void ReceiveData(byte[] data, bool last)
	{
		try
		{
			// Each chunk pushes the deadline forward, so it times the gap between chunks; any
			// exception goes to AS instead of escaping.
			if (receiveTimeout > 0)
				StartTimeout(receiveTimeout);
			ProcessData(data);
		}
		catch (System.Exception ex)
		{
			AS(ex);
		}
	}

	private void ProcessData(byte[] data)
	{
		LogVerbose("Receiving " + data.Length + " bytes of data.");
		for (int offset = 0; offset < data.Length;)
		{
			switch (state)
			{
				case 0:
				{
					// Bytes before the start char are reported with 671 and dropped; if the chunk
					// holds no start char, processing ends there.
					int startIndex = IndexOf(data, startBlockChar, offset);
					if (startIndex != offset)
					{
						byte[] ignored = startIndex < 0 ? ByteArrayHelper.K(data, offset, data.Length - offset) : ByteArrayHelper.K(data, offset, startIndex - offset);
						ReportError(671, "Data received prior to receiving a start block character; ignoring... (HexEncoded Data: " + ByteArrayHelper.vH(ignored) + ").");
						LogInfo("Data received prior to receiving a start block character; ignoring... (HexEncoded Data: " + ByteArrayHelper.vH(ignored) + ").");
						if (startIndex < 0)
							return;
					}
				    LogVerbose("Received a start block character.");
				    bytesReceived = 0;
				    outputData.K();
				    // offset stays on the start char so state 1 reads it as the first header byte.
				    offset = startIndex;
				    state = 1;
				}
				break;
				case 1:
				{
					// Fewer than four bytes can't be told from a four-byte ACK/NAK frame, so they
					// are held in pendingBytes and the next chunk is appended before the test.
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
					    // After the join, the rest of the loop, including states 2 and 3, scans
					    // the joined bytes from 0.
					    data = pendingBytes.b();
					    pendingBytes.K();
					    offset = 0;
				    }
				    byte[] header = ByteArrayHelper.K(data, offset, 4);
				    // An ACK or NAK frame from the peer is consumed whole and carries no payload;
				    // state goes back to 0.
				    if (ByteArrayHelper.KK(header, AckBytes()))
				    {
					    ackReceived = true;
					    state = 0;
					    NotifyAckStatus(true);
					    offset += 4;
				    }
				    else if (ByteArrayHelper.KK(header, NakBytes()))
				    {
					    nakReceived = true;
					    state = 0;
					    NotifyAckStatus(false);
					    offset += 4;
				    }
				    else
				    {
					    // Any other header begins a message; a file is opened only when an output
					    // file name is set.
					    NotifyEndOfData();
					    if (GetOutputFileName().Length > 0)
						    outputFile = new WritableFile(GetOutputFileName());
					    // Only the start char is skipped; the remaining header bytes are the first
					    // payload bytes.
					    offset++;
					    state = 2;
				    }
					}
				}
				break;
				case 2:
				{
					int endIndex = IndexOf(data, endBlockChar, offset);
                    // With no end char the rest of the chunk is payload and state stays 2; e.g.
                    // offset 1 with the end char at 9 gives length 8 and next offset 10.
                    int length = endIndex < 0 ? data.Length - offset : endIndex - offset;
					byte[] block = ByteArrayHelper.K(data, offset, length);
                    bytesReceived += length;
                    LogVerbose("Received " + length + " bytes of data.");
                    NotifyBlockData(bytesReceived, block);
                    // The flag tells WriteData to close the file after this slice.
                    WriteData(block, endIndex >= 0);

				    if (endIndex >= 0)
				    {
					    LogVerbose("Received an end block character.");
					    state = 3;
				    }
				    offset = endIndex >= 0 ? endIndex + 1 : data.Length;
				}
				break;
			case 3:
			    {
			        // An array, so the listener in NotifyCommit can change accepted[0] and so pick
			        // ACK or NAK.
			        bool[] accepted = {true};

			        if (data[offset] != eolChar)
			        {
			            ReportError(671, "An EOL character was not received immediately after the end block character.");
			            LogInfo("An EOL character was not received immediately after the end block character.");
			            // A missing EOL forces a NAK; offset isn't advanced, so that byte is
			            // scanned again in state 0.
			            accepted = new bool[1];
			        }
			        else
			        {
			            LogVerbose("Received an EOL character.");
			            offset++;
			        }

			        NotifyReceiveComplete();

			        // The reply uses the same four-byte frame layout that state 1 recognises as
			        // ACK or NAK.
			        if (mllpVersion == 2)
			        {
			            NotifyCommit(accepted);
			            if (accepted[0])
			            {
			                LogInfo("MLLP version 2 protocol in use; sending positive commit acknowledgement (ACK).");
			                Ak(new[] {startBlockChar, ackChar, endBlockChar, eolChar});
			            }
			            else
			            {
			                LogInfo("MLLP version 2 protocol in use; sending negative commit acknowledgement (NAK).");
			                Ak(new[] {startBlockChar, nakChar, endBlockChar, eolChar});
			            }
			        }

			        LogInfo("Received data successfully.");
			        state = 0;
			    }
			    break;
			}
		}
		// Clearing the deadline between messages keeps CheckTimeout from firing on an idle
		// connection.
		if (state == 0)
		    timeoutTicks = -1;
	}
    
	private void WriteData(byte[] block, bool endOfBlock)
	{
		// Sink first, then file, then outputData; each slice goes to exactly one of them.
		if (GetOutputStream() != null)
		{
			LogInfo("Writing received data to the output stream.");
		    GetOutputStream().Au(block);
		}
		else if (outputFile != null)
		{
			try
			{
				LogInfo("Writing received data to the output file \"" + GetOutputFileName() + "\".");
			    outputFile.Au(block);
			}
			catch (System.Exception ex)
			{
				// On a failed write the file is closed and dropped before the rethrow, so the
				// finally below sees null and skips a second close.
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
			LogInfo("Writing received data to OutputData.");
			outputData.y(block);
		}
	}

	public override void OnConnected(int code, string description)
	{
		LogInfo("Remote host connected.");
		if (listener != null)
			listener.Oj(code, description);
	}

	public override void OnTransferStarted(string host, int port, string name, string extra)
	{
		// extra is not passed on.
		if (listener != null)
			listener.uz(host, port, name);
	}

	public override void ReportError(int code, string description)
	{
		if (listener != null)
			listener.OS(code, description);
	}

	public override void OnDisconnected(int code, string description)
	{
		base.OnDisconnected(code, description);
		LogInfo("Remote host disconnected.");
		// Only a message cut off mid-transfer with an open file is reported, as 672; the listener
		// hears of the disconnect afterwards.
		if (state != 0 && outputFile != null)
		{
			ReportError(672, "A network interruption forced the closure of the file stream.");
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
		if (listener != null)
			listener.OW(code, description);
	}

	public override void OnLog(int level, string message, string levelName)
	{
		if (listener != null)
			listener.kl(level, message, levelName);
	}

	public void NotifyAckStatus(bool positive)
	{
		if (listener != null)
			listener.Mg(positive);
	}

	public void NotifyCommit(bool[] accepted)
	{
		if (listener != null)
			listener.MR(accepted);
	}

	public void NotifyEndOfData()
	{
		if (listener != null)
			listener.YO();
	}

	public void NotifyBlockData(long total, byte[] block)
	{
		if (listener != null)
			listener.OI(total, block);
	}

	public void NotifyReceiveComplete()
	{
		if (listener != null)
			listener.Yd();
	}

	private int IndexOf(byte[] data, byte value, int start)
	{
		// Returns -1 for null, empty, or a start at or past the end; otherwise the first match at
		// or after start.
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
		return new byte[] {startBlockChar, ackChar, endBlockChar, eolChar};
	}

	private byte[] NakBytes()
	{
		return new byte[] {startBlockChar, nakChar, endBlockChar, eolChar};
	}

	private void LogInfo(string message)
	{
		Log(1, message, "INFO");
	}

	private void LogVerbose(string message)
	{
		Log(2, message, "VERBOSE");
	}

	private void Log(int level, string message, string levelName)
	{
		// At the default logLevel 1, INFO passes and VERBOSE is dropped.
		if (level > logLevel)
			return;
		
		OnLog(level, message, levelName);
	}
}
}
