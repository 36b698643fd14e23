namespace rxo220k
{
	/// <summary>
	/// Implementation of adding user to group operation.
	/// </summary>
	internal class Int : IXl, avB
	{
		private avm service;
		private IDn runtime;

		public void FI(IDn sh)
		{
			runtime = sh;
			service = new avm(this);
			avf.N(sh, service);
			if (WnC.r())
			{
				WnC.Wu(sh, null);
				service.gl("UsePlatformHTTPClient=true");
			}

			avf.M("loginname", sh);
			avf.M("group", sh);

			try
			{
				service.Sy(sh.nO("group"), sh.nO("loginname"));
			}
			catch (avI spe)
			{
				avf.y(sh, service, spe);
				avf.w(sh, spe);
			}
			catch (IDH df)
			{
				avf.y(sh, service, df);
				throw;
			}

			// Ensure that some text is set in the output because
			// these operations need to merge the response with
			// some other input values.
			sh.CO("loginname", sh.nO("loginname"));
			sh.CO("Result", "True");
			sh.ns();
			avf.i(sh, service);
		}

		public string FY()
		{
			return "";
		}

		public void IX(int code, string description)
		{
		}

		public void PR(string name, string id, string loginName, string email, string notes)
		{
		}

		public void v(string id, bool flag, string name, string description, long number, string owner)
		{
		}

		public void O(string id, string name, bool isSiteAdmin, bool isDomainGroup, string loginName, string email, string notes, string sid)
		{
		}
	}
}
