/*
 * Forwards written bytes to a CmsPipeline with the flag false; Finish makes one zero-count call
 * flagged true, then calls gf only when closePipeline was set.
 */
using System;

namespace SharePointConnector
{
	internal sealed class OutputStreamWrapper : ByteSource
	{
		private CmsPipeline pipeline;

		private bool closePipeline;

		public OutputStreamWrapper(CmsPipeline pipeline, bool closePipeline)
		{
			this.pipeline = pipeline;
			this.closePipeline = closePipeline;
		}

		public override void WriteByte(int value)
		{
			// The cast keeps only the low 8 bits, so 0x1FF writes 0xFF.
			Write(new byte[1] { (byte)value }, 0, 1);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			pipeline.D(buffer, offset, count, false);
		}

		public override void Finish()
		{
			try
			{
				pipeline.D(ProtocolBase.N, 0, 0, true);
			}
			catch (Exception exception)
			{
				// Any failure surfaces as CodecException, and the finally block still runs before
				// it propagates.
				throw new CodecException(exception);
			}
			finally
			{
				if (closePipeline)
				{
					pipeline.gf();
				}
			}
		}
	}
}
