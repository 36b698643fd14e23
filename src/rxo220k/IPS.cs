/*
 * Parser that hands incoming characters to a WDS, created once in UF and then reused. UU attaches
 * only receivers implementing WBU, cast to WBz. UW copies every name and value from W into v
 * before passing v to S.vY.
 */
namespace rxo220k
{
	internal class IPS : IPt
	{
		public WDS S;

		public IPS()
		{
		}

		public IPS(IDn propertybag) : base(propertybag)
		{
		}

		public override void Us()
		{
			base.Us();
			S.u(F);
		}

		public override void Un(string ContentType)
		{
			S.g(ContentType);
		}

		public override void UF(IDn propertybag)
		{
			q(propertybag);
			if (S == null)
			{
				S = new WDS(propertybag);
			}
			J.J(Y);
		}

		public override void UU(object item)
		{
			if (item != null && item is WBU)
			{
				S.o((WBz)item);
			}
		}

		public override void UW()
		{
			S.vX(J);
			if (W.w() > 0)
			{
				JlP jlP = W.S();
				while (jlP.PmQ())
				{
					string name = (string)jlP.PmP();
					string value = (string)W.J(name);
					v.M(name, value);
				}
			}
			S.vY(v);
		}

		public override void Xk(char[] ac, int i, int j)
		{
			S.XD(ac, i, j);
		}

		/// <summary>
		/// S is still null if UF never ran, hence the check.
		/// </summary>
		public override void Uh()
		{
			if (S != null)
			{
				S.K();
			}
		}

		public override string UA()
		{
			return S.N();
		}
	}
}
