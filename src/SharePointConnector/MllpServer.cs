/*
 * Holds the framing chars, receive timeout and log level that every MllpClientHandler it creates
 * reads back through its getters. Handler events and log lines are passed to the owner only when
 * the owner implements IMllpServerListener. ApplySetting reads or changes the settings, Reset
 * restores their defaults, and CheckTimeout walks the open connections and resets any whose
 * receive deadline has passed.
 */
namespace SharePointConnector
{
internal sealed class MllpServer : MllpServerBase
{
	/// <summary>
	/// Stays null when the owner isn't a listener; each notify and On method then does nothing.
	/// </summary>
	private IMllpServerListener listener = null;

	private int receiveTimeout = 0;

	private int mllpVersion = 2;

	private byte startBlockChar = 11;

	private byte endBlockChar = 28;

	private byte eolChar = 13;

	private byte ackChar = 6;

	private byte nakChar = 21;

	private int logLevel = 1;

	/// <summary>
	/// Text forms of the framing chars, returned by ApplySetting when x() holds; only ApplySetting
	/// and Reset change them alongside the byte fields.
	/// </summary>
	private string startBlockText = "0x0B";

	private string endBlockText = "0x1C";

	private string eolText = "0x0D";

	private string ackText = "0x06";

	private string nakText = "0x15";

	public MllpServer(object owner, object context): base(owner, context)
	{
		if (owner is IMllpServerListener)
			listener = (IMllpServerListener) owner;
	}

	public bool UsesCommitProtocol()
	{
		return mllpVersion == 2;
	}

	public int GetReceiveTimeout()
	{
		return receiveTimeout;
	}

	public byte GetStartBlockChar()
	{
		return startBlockChar;
	}

	public byte GetEndBlockChar()
	{
		return endBlockChar;
	}

	public byte GetEolChar()
	{
		return eolChar;
	}

	public byte GetAckChar()
	{
		return ackChar;
	}

	public byte GetNakChar()
	{
		return nakChar;
	}
    
	protected internal override string ApplySetting(EdiSettingKey setting)
	{
		if (setting.D("StartBlockChar"))
		{
			if (setting.x())
				return startBlockText;
			// Only the low byte is kept: 0x10B stores 0x0B. After a change ApplySetting returns
			// the empty string.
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
		mllpVersion = 2;
		startBlockChar = 11;
		endBlockChar = 28;
		eolChar = 13;
		ackChar = 6;
		nakChar = 21;
		receiveTimeout = 0;
		startBlockText = "0x0B";
		endBlockText = "0x1C";
		eolText = "0x0D";
		ackText = "0x06";
		nakText = "0x15";
		logLevel = 1;
	}

	protected internal override SessionCore CreateSession(System.Net.Sockets.Socket socket, string connectionId)
	{
		// Each connection gets its own handler, which receives the server's hpi as its sync
		// object.
		return new MllpClientHandler(this, socket, hpi, connectionId);
	}

	internal override void CheckTimeout(int elapsed)
	{
		base.CheckTimeout(elapsed);
		// With no server timeout set, handler deadlines aren't checked at all.
		if (GetReceiveTimeout() > 0)
		{
			System.Collections.IEnumerator keys = FileOps.T(gA());
			while (keys.MoveNext())
			{
				string connectionId = (string) keys.Current;
				MllpClientHandler handler = (MllpClientHandler) FileOps.o(gA(), connectionId);
				// A deadline of -1 means no message is in progress; on expiry the handler goes
				// back to state 0 with no deadline.
				if (handler.GetTimeoutTicks() > 0 && ArrayCopier.D() > handler.GetTimeoutTicks())
				{
					ReportError(handler.p(), 671,
                        "Receive Timeout. Client failed to send full data block; data received as part of the current incoming transfer may be invalid and will be ignored.");
					handler.ResetReceiveState();
				}
			}
		}
	}

	protected internal override void OnConnected(string connectionId, int code, string description)
	{
		LogInfo(connectionId, "Remote host connected.");
		if (listener != null)
			listener.kj(connectionId, code, description);
	}

	protected internal override void OnCommitStatus(string connectionId, int code, bool[] accepted)
	{
		if (listener != null)
			listener.kW(connectionId, code, accepted);
	}

	protected internal override void OnDisconnected(string connectionId, int code, string description)
	{
		LogInfo(connectionId, "Remote host disconnected.");
		if (listener != null)
			listener.kS(connectionId, code, description);
	}

	public void NotifyStartBlock(string connectionId)
	{
		if (listener != null)
			listener.Mz(connectionId);
	}

	public void NotifyEndBlock(string connectionId)
	{
		if (listener != null)
			listener.Yl(connectionId);
	}

	public void NotifyBlockData(string connectionId, long total, byte[] block)
	{
		if (listener != null)
			listener.ku(connectionId, total, block);
	}

	public void NotifyLog(string connectionId, int level, string message, string levelName)
	{
		if (listener != null)
			listener.IA(connectionId, level, message, levelName);
	}

	public void ReportError(string connectionId, int code, string description)
	{
		if (listener != null)
			listener.kI(connectionId, code, description);
	}

	public void NotifyAckStatus(string connectionId, bool positive)
	{
		if (listener != null)
			listener.Ou(connectionId, positive);
	}

	public void NotifyCommit(string connectionId, bool[] accepted)
	{
		if (listener != null)
			listener.Ok(connectionId, accepted);
	}

	public void LogInfo(string connectionId, string message)
	{
		WriteLog(connectionId, 1, message, "INFO");
	}

	public void LogVerbose(string connectionId, string message)
	{
		WriteLog(connectionId, 2, message, "VERBOSE");
	}

	public void WriteLog(string connectionId, int level, string message, string levelName)
	{
		// At the default logLevel 1, INFO (1) passes and VERBOSE (2) is dropped; at 0 both are
		// dropped.
		if (level > logLevel)
			return;
		
		NotifyLog(connectionId, level, message, levelName);
	}
}
}
