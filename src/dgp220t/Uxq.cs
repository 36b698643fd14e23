namespace dgp220t
{
	/// <summary>
	/// Creates streams for body, remaining, ignored and sharding metadata.
	/// </summary>
	internal sealed class Uxq : Uxp
	{
		private readonly UUz mBodyMeta;
		private readonly UUz mRemainMeta;

		private readonly UUz[] mIgnoreMetas;

		private readonly UUz[] mShardingMetas;

		private readonly UUz[] mShardingUniqueMetas;

		public Uxq(EngineSettings m, UUz bodyMeta, UUz remainMeta, UUz[] ignoreMetas, UUz[] shardingMetas, UUz[] shardingUniqueMetas)
		{
			c = m;
			mBodyMeta = bodyMeta;
			mRemainMeta = remainMeta;
			mIgnoreMetas = ignoreMetas;
			mShardingMetas = shardingMetas;
			mShardingUniqueMetas = shardingUniqueMetas;
		}

		internal override Utm Dc(UtW fromRS)
		{
			Utm stream = new UNp(c, fromRS, mBodyMeta, mRemainMeta, mIgnoreMetas, mShardingMetas, mShardingUniqueMetas);
			return stream;
		}

	}

}
