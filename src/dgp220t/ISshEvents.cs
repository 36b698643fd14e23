namespace dgp220t
{
	/// <summary>
	/// Events of the SSH client SshTunnelClient: connected (il), disconnected (iM), an error (ii), a channel
	/// opened (Kc), closed (KS) or at its end (KG), channel data (iN), the server's host key to
	/// accept or refuse (w), status (oy).
	/// </summary>
	internal interface ISshEvents
	{
		void il(int code, string description);

		void iM(int code, string description);

		void ii(int code, string description);

		void Kc(string channel);

		void KS(string channel);

		void KG(string channel);

		void iN(string channel, byte[] data);

		void w(byte[] hostKey, string keyFingerprint, string keyAlgorithm, string certSubject, string certIssuer, string status, bool[] accept);

		void oy(string status);
	}
}
