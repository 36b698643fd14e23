namespace rxo220k
{
	/// <summary>
	/// Implementation of the delete site operation.
	/// </summary>
	internal class InP : IXl
	{
		private avm service;

		public void FI(IDn sh)
		{
			service = new avm();
			avf.N(sh, service);

			if (WnC.r())
			{
				WnC.Wu(sh, null);
				service.gl("UsePlatformHTTPClient=true");
			}

			avf.M("name", sh);

			try
			{
				service.ii(sh.nO("name"));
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
			sh.CO("@affectedrows", "1");
			sh.CO("name", sh.nO("name"));
			sh.ns();
			avf.i(sh, service);
		}

		public string FY()
		{
			return "";
		}
	}
}
