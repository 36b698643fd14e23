namespace rxo220k
{
	/// <summary>
	/// Implementation of delete folder operation.
	/// </summary>
	internal class Inn : IXl
	{

		/// <summary>
		/// Executes the delete folder operation.
		/// </summary>
		/// <param name="sh"> the execution runtime instance.</param>
		/// <exception cref="IDH"> if an error occurs while executing the operation.
		/// </exception>
		public void FI(IDn sh)
		{
			avz qd = new avz(this);
			avf.N(sh, qd);
			if (WnC.r())
			{
				WnC.Wu(sh, null);
				qd.J("UsePlatformHTTPClient=true");
			}

			string c = qd.J("HttpCookies");
			if (!WnC.mU(c))
			{
				qd.J("HttpCookies=" + c);
			}

			string url = sh.nO("url");
			string list = WnC.Es(sh.nO("list"), "");

			//Determines the library name and the remote path
			string library = "";
			if (!WnC.mU(url))
			{
				string[] parts = WnC.iD(url, true, "/");
				if (parts.Length < 4)
				{
					throw IfK.M("SharePointException", "Invalid URL: {0}", url);
				}

				if (list == "")
				{
					list = parts[parts.Length - 4];
				}

				library = parts[parts.Length - 2];
			}
			else
			{
				throw IfK.M("SharePointException", "URL is null or empty.");
			}

			try
			{
				qd.d(list);

				qd.d(library, url);

			}
			catch (avI spe)
			{
				avf.y(sh, qd, spe);
				avf.w(sh, spe);
			}
			catch (IDH df)
			{
				avf.y(sh, qd, df);
				throw;
			}
			avf.i(sh, qd);

			sh.CO("result", "Success");
			sh.ns();
		}

		public string FY()
		{
			return y();
		}

		protected internal virtual string y()
		{
			return "";
		}

		protected internal virtual string u()
		{
			return "";
		}
	}
}
