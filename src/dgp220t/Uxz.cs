/*
 * Reads column metadata for a parsed shell command. iy gives no columns. iE delegates to UNR when
 * json.W().Mx() exceeds 1 and to SampledColumnReader otherwise, passing the segments joined by
 * StringUtil.Rs as its text.
 */
using EvdeFen.Sql;

namespace dgp220t
{
	internal sealed class Uxz : ColumnReader
	{
		protected internal Uxz(ServerConnection kkxDoc, string pfx, UxV segs) : base(kkxDoc, pfx)
		{
		}

		protected internal override ColumnInfo[] iy(string prefix, string expressionString)
		{
			ColumnInfo[] columns = new ColumnInfo[0];
			return columns;
		}

		protected internal override ColumnInfo[] iE(string r, object argus)
		{
			// Anything other than a Uxo yields an empty array.
			if (!(argus is Uxo))
			{
				return new MetaInfo[0];
			}
			Uxo json = (Uxo)argus;
			ColumnReader p;
			if (((UxV)json).W().Mx() > 1)
			{
				p = new UNR(o, l);
			}
			else
			{
				p = new SampledColumnReader(o, l);
			}

			if (coj != null)
			{
				p.T(coj);
			}
			string whereString = StringUtil.Rs(Y.cpx, ((UxV)json).W().W(typeof(string)));
			ColumnInfo[] rc = InfoUtilities.ConvertToMetaInfos(p.iy(r, whereString));
			return rc;
		}
	}
}
