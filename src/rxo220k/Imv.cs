/*
 * Transform that holds back items with no fields. Unless showemptyrows is enabled, UG and UI both
 * report an empty item, so nP neither copies nor emits it.
 */
namespace rxo220k
{
	internal class Imv : ImE
	{
		protected internal bool F;

		protected internal bool V;

		public Imv() : base(true, true)
		{
		}

		public override void Us(IDn propertybag)
		{
			V = WnC.Ef(propertybag.nO("showemptyrows"), false);
		}

		public override void Uk(IDt currentItem)
		{
			F = currentItem.nn().Length == 0;
		}

		public override void UA(IDt currentItem)
		{
		}

		public override bool UG()
		{
			return F && !V;
		}

		public override bool UI()
		{
			return UG();
		}
	}
}
