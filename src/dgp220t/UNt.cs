/*
 * Parses BSON reply bytes into rows. hM feeds bytes to a BsonTreeReader that calls back into this
 * handler, and each DM call with a null name turns the newest node in the reader's list into one
 * row by reading every sub-projection from it. The other callbacks do nothing.
 */
using System;

namespace dgp220t
{

	internal sealed class UNt : ReplyParser, IBsonHandler
	{
		private readonly BsonTreeReader mParser;
		private readonly FieldPathNode[] mSubProjects;

		protected internal UNt(EngineSettings mDoc, IRowTable fromRS, FieldPathNode[] subprojects) : base(mDoc, fromRS)
		{
			mParser = new BsonTreeReader(this);
			mSubProjects = subprojects;
		}

		public override void hM(byte[] b, int ofst, int leng)
		{
			mParser.B(b, ofst, leng);
		}

		public void Dl(string payload)
		{
		}

		public void DM(string col)
		{
			// A non-null name returns at once, so rows are made only when the name is null.
			if (col != null)
			{
				return;
			}
			int lastIdx = mParser.Di().Mx();
			BsonNode lst = mParser.Di().lb(lastIdx - 1);

			Object[] elements = new Object[mSubProjects.Length];
			foreach (FieldPathNode m in mSubProjects)
			{
				FieldPathReader.R(elements, lst, m, B.cpw, B.cqi, B.cqs);
			}

			n.AddRow(elements);
			// The node is released and removed from the reader's list after its row is added, so
			// the list does not keep consumed nodes.
			lst.g();
			mParser.Di().Remove(lst);
		}

		public void MS(int len, string str)
		{
		}

		public void MG(string strV, int l)
		{
		}

		public void Di(long l)
		{
		}

		public void DN(int i)
		{
		}

		public void Db(Nullable<decimal> v)
		{
		}

		public void DP(Nullable<double> v)
		{
		}

		public void Dv(bool v)
		{
		}
	}
}
