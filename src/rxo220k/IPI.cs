/*
 * Transform that resolves X from the table named by transform:tableName, then applies Wfy.d to
 * each item's nU value with the "other:internalname" key.
 */
namespace rxo220k
{
	internal class IPI : ImE
	{
		protected internal WmB X;

		protected internal bool k;

		private bool applyAlways;

		protected internal string W;

		public override void Us(IDn propertybag)
		{
			W = propertybag.nO("transform:tableName");
			X = Wfy.i((WEK)propertybag.nj("connection"), W);
		}

		public override void UA(IDt item)
		{
			Wfy.d((Jlz)item.nU(), X, "other:internalname");
			k = true;
		}

		/// <summary>
		/// Once UA has set k, further items are skipped unless applyAlways is set.
		/// </summary>
		public override bool UG()
		{
			if (applyAlways)
			{
				return true;
			}
			return !k;
		}
	}
}
