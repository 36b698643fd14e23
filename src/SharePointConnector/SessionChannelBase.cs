/*
 * Base for session channels: it holds terminal settings, the command, the line terminator, the
 * stdin sources and the exit results, and it routes incoming channel data. OnData passes data
 * packets to DeliverStdout, and OnExtendedData passes type-1 extended data to DeliverStderr; both
 * forward to hay when it is set. HandleRequest records exit-status and exit-signal values, and
 * OnClose marks the channel finished.
 */
namespace SharePointConnector
{
	internal class SessionChannelBase : ChannelBase
	{
		private bool forwardingEnabled;

		private bool finished;

		private int exitStatus;

		protected internal long StdInBytesSent;

		protected internal ByteSource StdInStream;

		private bool interactive = true;

		private string terminalType = "vt100";

		private int terminalWidth = 80;

		private int terminalHeight = 24;

		private byte[] terminalModes = Defaults.N;

		private string command = "";

		private string lineTerminator = Defaults.Y;

		private string exitSignal = "";

		protected internal string StdInFilePath = "";

		public SessionChannelBase(string connection) : base(connection)
		{
		}

		/// <summary>
		/// Clears the run state and the command but keeps the interactive flag, the terminal
		/// settings and exitSignal; ShellChannel and ExecChannel restore what they need themselves.
		/// </summary>
		public override void Reset()
		{
			finished = false;
			exitStatus = 0;
			StdInBytesSent = 0L;
			base.B = 0;
			command = "";
			lineTerminator = Defaults.Y;
			StdInFilePath = "";
			StdInStream = null;
		}

		/// <summary>
		/// Copies configuration only: finished, exitStatus and StdInBytesSent are not taken from
		/// source, and the terminalModes array is shared by reference.
		/// </summary>
		public override void CopyFrom(ChannelBase source)
		{
			SessionChannelBase other = (SessionChannelBase)source;
			command = other.command;
			lineTerminator = other.lineTerminator;
			StdInFilePath = other.StdInFilePath;
			StdInStream = other.StdInStream;
			interactive = other.interactive;
			terminalType = other.terminalType;
			terminalWidth = other.terminalWidth;
			terminalHeight = other.terminalHeight;
			forwardingEnabled = other.forwardingEnabled;
			terminalModes = other.terminalModes;
		}

		public void SetFinished(bool value)
		{
			finished = value;
		}

		public void SetLineTerminator(string value)
		{
			lineTerminator = value;
		}

		public void SetStdInFilePath(string value)
		{
			StdInFilePath = value;
		}

		public void SetInteractive(bool value)
		{
			interactive = value;
		}

		public void SetTerminalType(string value)
		{
			terminalType = value;
		}

		public void SetTerminalWidth(int value)
		{
			terminalWidth = value;
		}

		public void SetTerminalHeight(int value)
		{
			terminalHeight = value;
		}

		public void SetForwardingEnabled(bool value)
		{
			forwardingEnabled = value;
		}

		public void SetTerminalModes(byte[] value)
		{
			terminalModes = value;
		}

		public bool IsFinished()
		{
			return finished;
		}

		public int GetExitStatus()
		{
			return exitStatus;
		}

		public string GetCommand()
		{
			return command;
		}

		public string GetLineTerminator()
		{
			return lineTerminator;
		}

		public string GetStdInFilePath()
		{
			return StdInFilePath;
		}

		public bool IsInteractive()
		{
			return interactive;
		}

		public string GetTerminalType()
		{
			return terminalType;
		}

		public int GetTerminalWidth()
		{
			return terminalWidth;
		}

		public int GetTerminalHeight()
		{
			return terminalHeight;
		}

		public bool IsForwardingEnabled()
		{
			return forwardingEnabled;
		}

		public byte[] GetTerminalModes()
		{
			return terminalModes;
		}

		public void SetCommand(string value)
		{
			// The terminator is appended at set time unless fA(value) holds or it is already
			// present, so SetLineTerminator must come first: with terminator \n, ls is stored as
			// ls\n and ls\n is stored unchanged.
			if (!ByteArrayHelper.fA(value) && !value.EndsWith(lineTerminator, System.StringComparison.Ordinal))
			{
				value += lineTerminator;
			}
			command = value;
		}

		public virtual void DeliverStderr(byte[] data)
		{
			if (hay != null)
			{
				hay.x(hax, this, data);
			}
		}

		public virtual void DeliverStdout(byte[] data)
		{
			if (hay != null)
			{
				hay.m(hax, this, data);
			}
		}

		public override void OnClose()
		{
			finished = true;
			FileOps.D(j);
			T();
		}

		public override void OnData(LabelBuilder packet)
		{
			byte[] data = packet.IC();
			this.DeliverStdout(data);
		}

		public override void OnExtendedData(LabelBuilder packet)
		{
			int dataType = packet.G();
			// Only type 1, the SSH stderr type, is delivered; any other type is reported to hay
			// with code 304, and its data is not read.
			if (dataType == 1)
			{
				byte[] data = packet.IC();
				DeliverStderr(data);
				return;
			}
			hay.K(hax, 304, "Unexpected channel extended data type: " + dataType + ".");
		}

		/// <summary>
		/// handled is a one-element out flag; requests that are not recognised are still marked
		/// handled.
		/// </summary>
		public override void HandleRequest(string request, LabelBuilder packet, bool[] handled)
		{
			if (request.Equals("exit-status"))
			{
				exitStatus = packet.G();
			}
			else
			{
				if (request.Equals("exit-signal"))
				{
					// For exit-signal, the third value read, a UTF-8 string, is stored in
					// exitSignal, and the values of the other reads are discarded.
					packet.IT();
					packet.h();
					exitSignal = packet.gQ("UTF-8");
					packet.IT();
				}
				else
				{
					// The keepalive request is left unhandled only when hay.KH() is true.
					if (hay.KH() && request.Equals("keepalive@openssh.com"))
					{
						handled[0] = false;
						return;
					}
				}
			}
			handled[0] = true;
		}
	}
}
