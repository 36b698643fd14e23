/*
 * Consumes exactly two bytes, ignores them, then reports completion by asking for zero more.
 */
namespace rxo220k
{
	internal sealed class IWf : IWn
	{
		public IWf()
		{
			y(2);
		}

		public override void Os(byte[] data, int offset, int length)
		{
			y(0);
		}
	}
}
