using EvdeFen.Sql;

namespace dgp220t
{
	/// <summary>
	/// A connection's transport: straight TCP or TLS (SocketTransport), or through an SSH tunnel (SshTransport).
	/// KM connects, Kv opens the tunnel's channel, KP starts TLS, KD closes; KP(byte[]) sends
	/// and received bytes go to the UxG set by Kb.
	/// </summary>
	internal interface ITransport
	{
		string Kh(string setting);

		void KF(bool value);

		void KJ(int value);

		void Eq(int storeType, string store, string password, string subject);

		void Kl(string cert);

		void KM(ILogger value);

		void KN(string name);

		void Kb(UxG handler);

		void KP(byte[] data);

		void Kv(string value);

		void Kt(string value);

		void KD(int value);

		void KK(string value);

		void Ko(string value);

		void Kx(int value);

		bool Kl();

		void Ka(bool value);

		void KM();

		void KP();

		void Kv();

		void KD();

		void Kr(string host);

		void Ku(int port);
	}
}
