/*
 * Parser that sets l to a WDG before the base UF runs, so the base keeps it instead of choosing
 * its own; UW passes only J to it.
 */
namespace rxo220k
{
	internal class IPG : IPn
	{
		public IPG(IDn propertybag) : base(propertybag)
		{
		}

		public override void UF(IDn propertybag)
		{
			l = new WDG(propertybag);
			base.UF(propertybag);
		}

		public override void UW()
		{
			l.vX(J);
		}
	}
}
