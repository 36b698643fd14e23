/*
 * Parser that feeds characters to l, choosing a WDy when W is empty and a WDS otherwise, unless a
 * subclass set l first. W is passed to l.vY during UF when it has entries, and UW passes J to vX
 * and v to vY.
 */
namespace rxo220k
{
	internal class IPn : IPt
	{
		public WDy l;

		public IPn()
		{
		}

		public IPn(IDn propertybag) : base(propertybag)
		{
		}

		public override void Us()
		{
			base.Us();
			l.u(F);
		}

		public override void Un(string ContentType)
		{
			l.g(ContentType);
		}

		public override void UF(IDn propertybag)
		{
			q(propertybag);
			if (l == null)
			{
				if (W.w() == 0)
				{
					l = new WDy(propertybag);
				}
				else
				{
					l = new WDS(propertybag);
				}
			}
			J.J(Y);
			if (W.w() > 0)
			{
				l.vY(W);
			}
		}

		public override void UU(object item)
		{
			if (item != null && item is WBU)
			{
				l.o((WBz)item);
			}
		}

		public override void UW()
		{
			l.vX(J);
			l.vY(v);
		}

		public override void Xk(char[] ac, int i, int j)
		{
			l.XD(ac, i, j);
		}

		public override void Uh()
		{
			if (l != null)
			{
				l.K();
			}
		}

		public override string UA()
		{
			return l.N();
		}
	}
}
