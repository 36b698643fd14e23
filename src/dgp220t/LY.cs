using EvdeFen.Sql;

namespace dgp220t
{
	/// <summary>
	/// Type mapper that asks another mapper first when one is given, else uses the defaults.
	/// </summary>
	internal sealed class LY : LC
	{
		private readonly LC inner;

		public LY(LC inner)
		{
			this.inner = inner;
		}

		public override ResultDataType U(int dataType, int size, int precision, int scale)
		{
			return inner != null ? inner.U(dataType, size, precision, scale) : base.U(dataType, size, precision, scale);
		}
	}
}
