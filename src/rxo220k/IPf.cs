namespace rxo220k
{
	internal class IPf : IPn
	{
		public IPf(IDn propertybag) : base(propertybag)
		{
		}

		public override void UF(IDn propertybag)
		{
			l = new WDf(propertybag);
			base.UF(propertybag);
		}

		public override void UW()
		{
			l.vX(J);
		}
	}
}
