/*
 * Extends UNG to a second array level. For each element of the array at arrayPath it fills the
 * item columns and finds the nested array at nestedPath. It then emits one row per nested element
 * through the base row builder.
 */
using System.Data.CData.MongoDB;
namespace dgp220t
{
	using Dialect = EvdeFen.Sql.Dialect;
	using SqlColumn = EvdeFen.Sql.SqlColumn;

	internal sealed class UNp : dgp220t.UNG
	{
		private FieldPathNode nestedPath;

		private FieldPathNode[] itemColumns;

		private FieldPathNode[] nestedColumns;

		private object[] rowValues;

		/// <summary>
		/// The base gets no child columns, so its rowValues holds only the document columns, and
		/// the parentValues passed to r have that length.
		/// </summary>
		public UNp( EngineSettings settings, IRowTable sink, FieldPathNode arrayPath, FieldPathNode nestedPath, FieldPathNode[] nestedColumns, FieldPathNode[] itemColumns, FieldPathNode[] documentColumns ) : base(settings, sink, arrayPath, new FieldPathNode[0], documentColumns)
		{
			this.nestedPath = nestedPath;
			this.itemColumns = itemColumns;
			this.nestedColumns = nestedColumns;
			rowValues = new object[this.itemColumns.Length + this.nestedColumns.Length + documentColumns.Length];
		}

		public override void r( BsonNode item, int index, IRowTable sink, FieldPathNode[] columns, object[] parentValues )
		{
			// C clears and refills every slot of rowValues, so the eLA.L step with parentValues
			// has to come after it.
			C(item, itemColumns, rowValues);
			eLA.L(parentValues, 0, rowValues, 0, parentValues.Length);
			BsonNode nested = dgp220t.FieldPathReader.f(item, nestedPath);
			// An item without the nested path adds no rows.
			if (null == nested)
			{
				return;
			}
			for (int i = 0; i < nested.ChildCount(); i++)
			{
				// Each item restarts i at 0, so _index begins at 1 again for every item.
				// nestedColumns must not be empty, since base.r reads columns[0].
				base.r(nested.R(i), i, sink, nestedColumns, rowValues);
			}
		}
	}
}
