/*
 * Parser that feeds characters to a WDW created once in UF and configured from Y, W and T. A
 * single entry in Y or J goes through the one-item calls l and d, and several entries go through x
 * and c.
 */
namespace rxo220k
{
	internal class IPy : IPt
	{
		public WDW a;

		public IPy()
		{
		}

		public IPy(IDn propertybag) : base(propertybag)
		{
		}

		public IPy(IDn propertybag, bool lazyload) : base(propertybag, lazyload)
		{
		}

		public override void Us()
		{
			base.Us();
			a.w(F);
		}

		public override void Un(string contentType)
		{
			a.H(contentType);
		}

		public override void UF(IDn propertybag)
		{
			if (a == null)
			{
				a = new WDW(propertybag);
			}
			a.u(true);
			a.Qw(false);
			q(propertybag);
			if (Y.XD() == 1)
			{
				a.l(Y.XG(0));
			}
			else
			{
				a.x(Y);
			}
			a.Qa(W);
			a.QM(T);
		}

		public override void UU(object item)
		{
			if (item != null && item is WBU)
			{
				a.J((WBU)item);
			}
		}

		public override void UW()
		{
			if (J.XD() == 1)
			{
				a.d(v, J.XG(0), true);
			}
			else
			{
				a.c(v, J, true);
			}
		}

		public override void Xk(char[] data, int start, int length)
		{
			a.S(data, start, length);
		}

		/// <summary>
		/// dvr keeps the result of a.vW(), which IPJ.UL reads when deciding whether to check the
		/// captured response.
		/// </summary>
		public override void Uh()
		{
			dvr = a.vW();
			if (a != null)
			{
				a.vO();
			}
		}
	}
}
