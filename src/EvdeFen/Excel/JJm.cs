/*
 * Sets up an SFTP client from connection properties: host, port (default 22), and user (user, then
 * SSHUser, then "anonymous"). It adds optional public-key credentials, a password, the timeout and
 * fixed options. Log events are written to Logfile only when one is set. zk, zs and zA forward to
 * the base client, and zn returns null.
 */
namespace EvdeFen.Excel {
	sealed class JJm :IBU, JaS.Ec, JaS.Ev, JaS.EA
	{
		readonly string _logfile;

		public JJm(JKI conn)
		{
			_logfile = conn.zD("Logfile");

			this.c(true);
			this.q(conn.g("host",""));
			// int.Parse throws when the port value is not numeric.
			this.o(int.Parse(conn.g("port","22")));
			this.e(WnC.Es(WnC.Es(conn.zb("user"),conn.zb("SSHUser")),"anonymous"));

			string authMode = conn.zb("SSHAuthMode");

			// With SSHAuthMode "None", neither a certificate nor a password is set. A certificate
			// is used only in Public_Key mode with SSHClientCert given, and a type for which
			// WnC.oo returns -1 throws.
			if (!WnC.Ep(authMode,"None")) {
				if (WnC.Ep(authMode,"Public_Key") && !WnC.mU(conn.zb("SSHClientCert"))) {
					int certificateType = WnC.oo(conn.zb("SSHClientCertType"));
					if (certificateType == -1) {
						throw new IDH("500","The SSHClientCertType value '" + conn.zb("SSHClientCertType") + "' is invalid.");
					}

					string certificate = conn.zb("SSHClientCert");

					if (WnC.p(certificate)) {
						conn.c().p(WPR.e, "ReadFromLocalFile");
					}

					string passphrase = WnC.Es(conn.zb("SSHClientCertPassword"),"");
					this.t(certificateType,certificate,passphrase,"*");
				}
				this.y(WnC.Es(WnC.Es(conn.zb("password"),conn.zb("SSHPassword")),"anonymous"));
			}

			// The timeout defaults to 60 when Timeout is absent.
			this.f(WnC.EC(conn.zb("Timeout"),60));
			kW("IgnoreEntries=.,..");
			kW("FileTimeFormat=yyyy-MM-dd'T'HH:mm:sszzzz");
			kW("LogSFTPFileData=true");
			kW("MaskSensitive=true");
			JaS.w(this,conn);
			JaS.S(this,conn);
		}

		public void zR(object channel)
		{
			K((IBt)channel);
		}

		public string zk(int direction)
		{
			return p(direction);
		}

		public string zn(int direction)
		{
			return null;
		}

		public void zs(JWl stream)
		{
			r(stream);
		}

		public void zA(JWl stream)
		{
			u(stream);
		}

		public override void Oh(int direction,string label,string message)
		{
			if (!WnC.mU(_logfile)) {
				WXv.x(_logfile).e(JaS.l(direction),label,"SFTP", null);
			}
		}

		public override void Y(byte[] data,string businessId,string doctype,string tradingPartner,string typeVersion,string sender,bool[] changed)
		{
		}
	}
}
