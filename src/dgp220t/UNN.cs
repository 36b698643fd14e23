/*
 * Builds fetch options from a text setting and a fetch size: mFetchSize stays 100 unless fsz is
 * positive, e reports mRecent and j reports mNone.
 */
namespace dgp220t
{
	internal class UNN
	{
		private int mFetchSize = 100;

		private bool mRecent = true;

		private bool mNone = false;

		private UNN()
		{
		}

		internal static UNN T(string s1, int fsz)
		{
			UNN wret = new UNN();
			if (fsz > 0)
			{
				wret.mFetchSize = fsz;
			}

			// Unless StringUtil.pv holds for s1, a "None" match sets mNone. Any other text clears
			// mRecent, which comes back only when the comma pieces are RowScan then Recent, so
			// "RowScan" alone leaves it false.
			if (!StringUtil.pv(s1))
			{
				if (StringUtil.wM("None", s1))
				{
					wret.mNone = true;
				}
				else
				{
					wret.mRecent = false;
					string[] ss = StringUtil.Rc(s1, ",");
					if (ss != null && ss.Length > 0)
					{
						if (StringUtil.wM("RowScan", ss[0]))
						{
							if (ss.Length > 1)
							{
								if (StringUtil.wM("Recent", ss[1]))
								{
									wret.mRecent = true;
								}
							}
						}
					}
				}
			}

			return wret;
		}

		public bool e()
		{
			bool bRet = mRecent;
			return bRet;
		}

		public bool j()
		{
			bool bRet = mNone;
			return bRet;
		}
	}

}
