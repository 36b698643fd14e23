/*
 * An IWR item whose Clone makes a shallow memberwise copy.
 */
namespace rxo220k
{
	internal sealed class IWS : IWR
	{
		public IWS() : base()
		{
		}

		public override object Clone()
		{
			return this.MemberwiseClone();
		}
	}
}
