namespace rxo220k
{
	/// <summary>
	/// Implementation of the delete list item operation.
	/// </summary>
	internal class InE : IXl
	{

		/// <summary>
		/// Executes the delete list item operation.
		/// </summary>
		/// <param name="sh"> the execution runtime instance.</param>
		/// <exception cref="IDH"> if an error occurs while executing the operation.
		/// </exception>
		public void FI(IDn sh)
		{
			azI service = new azI(this);
			avf.N(sh, service);
			if (WnC.r())
			{
				WnC.Wu(sh, null);
				service.gl("UsePlatformHTTPClient=true");
			}

			avf.M("list", sh);

			try
			{
				service.d(sh.nO("list"));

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
			avf.i(sh, service);

			sh.CO("result", "Success");
			sh.ns();
		}

		public string FY()
		{
			return "";
		}
	}
}
