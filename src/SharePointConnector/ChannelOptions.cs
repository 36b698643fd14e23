/*
 * Plain holder for channel settings: a byte count, a ByteSource, X11 and echo flags, terminal type
 * and modes, a command and a description.
 */
namespace SharePointConnector
{
	internal sealed class ChannelOptions
	{
		public long ByteCount;

		public ByteSource Stream;

		public bool ForwardX11 = false;

		public bool EchoEnabled = true;

		public string TerminalType = "";

		public string TerminalModes = "";

		public string Command = "";

		public string Description = "";

		public ChannelOptions()
		{
		}
	}
}
