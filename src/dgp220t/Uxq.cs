/*
 * Factory whose Dc builds a new UNp for each row table from the settings c and the five meta
 * values given to the constructor, passed in the same order.
 */
namespace dgp220t
{
	internal sealed class Uxq : ReplyParserFactory
	{
		private readonly FieldPathNode mBodyMeta;
		private readonly FieldPathNode mRemainMeta;

		private readonly FieldPathNode[] mIgnoreMetas;

		private readonly FieldPathNode[] mShardingMetas;

		private readonly FieldPathNode[] mShardingUniqueMetas;

		public Uxq(EngineSettings m, FieldPathNode bodyMeta, FieldPathNode remainMeta, FieldPathNode[] ignoreMetas, FieldPathNode[] shardingMetas, FieldPathNode[] shardingUniqueMetas)
		{
			c = m;
			mBodyMeta = bodyMeta;
			mRemainMeta = remainMeta;
			mIgnoreMetas = ignoreMetas;
			mShardingMetas = shardingMetas;
			mShardingUniqueMetas = shardingUniqueMetas;
		}

		internal override ReplyParser Dc(IRowTable fromRS)
		{
			ReplyParser stream = new UNp(c, fromRS, mBodyMeta, mRemainMeta, mIgnoreMetas, mShardingMetas, mShardingUniqueMetas);
			return stream;
		}

	}

}
