/*
 * Passes input 0 to output 0 unchanged in 4096-byte chunks until Read returns 0 or less; its id 0
 * is Copy in MethodNames.
 */
namespace SharePointConnector {
	/// <summary>
	/// Copy
	/// </summary>
	internal sealed class CopyCoder : Coder {
		public CopyCoder() : base(0L) {
		}

		public override void Execute() {
			IPackedSource inByCoderInstream = GetInput(0);
			IOutSink outByCoderOutstream = GetOutput(0);

			byte[] b = new byte[4096];
			int n1;
			while((n1 = inByCoderInstream.Read(b, 0, 4096)) > 0) {
				outByCoderOutstream.Write(b, 0, n1);
			}
		}
	}

}
