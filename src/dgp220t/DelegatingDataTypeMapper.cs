using EvdeFen.Sql;

namespace dgp220t
{
	/// <summary>
	/// Type mapper that asks another mapper first when one is given, else uses the defaults.
	/// </summary>
	internal sealed class DelegatingDataTypeMapper : DataTypeMapper
	{
		private readonly DataTypeMapper inner;

		public DelegatingDataTypeMapper(DataTypeMapper inner)
		{
			this.inner = inner;
		}

		public override ResultDataType Map(int dataType, int size, int precision, int scale)
		{
			return inner != null ? inner.Map(dataType, size, precision, scale) : base.Map(dataType, size, precision, scale);
		}
	}
}
