namespace dgp220t
{
	/// <summary>
	/// Events of the socket client SocketClient: connected (o), the server's TLS certificate to accept or
	/// refuse (w), data in (x), disconnected (a), a socket error (r), TLS status (P).
	/// </summary>
	internal interface ISocketEvents
	{
		void o(int code, string description);

		void w(byte[] certEncoded, string subject, string issuer, string status, bool[] accept);

		void x(byte[] data, bool endOfLine);

		void a(int code, string description);

		void r(int code, string description);

		void P(string status);
	}
}
