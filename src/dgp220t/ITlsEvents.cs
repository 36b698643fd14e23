namespace dgp220t
{
	/// <summary>
	/// Events of the TLS engine TlsClient: plain data in (hx), encrypted data to send (ha), the
	/// server's certificate to accept or refuse (G), an error (ib), status (oE).
	/// </summary>
	internal interface ITlsEvents
	{
		void hx(byte[] data, int offset, int length);

		void ha(byte[] data, int offset, int length);

		void G(byte[] certEncoded, string subject, string issuer, string status, bool[] accept);

		void ib(int code, string description);

		void oE(string status);
	}
}
