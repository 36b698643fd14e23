namespace dgp220t
{
	/// <summary>
	/// Events of the Kerberos client: an error (iF), a log line with its kind (hv), a debug line
	/// (iJ).
	/// </summary>
	internal interface IKerberosEvents
	{
		void iF(int code, string message);

		void hv(int level, string message, string type);

		void iJ(int level, string message);
	}
}
