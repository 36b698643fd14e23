/*
 * Waits for two bytes, ignores them, then reports completion.
 */
namespace SharePointConnector
{
	internal sealed class SkipDecoder:SizedDecoder
	{
		public SkipDecoder()
		{
			this.SetRemaining(2);
		}

		public override void OnBlock(byte[] data, int offset, int count)
		{
            this.SetRemaining(0);
		}
	}
}
