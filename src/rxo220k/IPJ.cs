/*
 * Drives one request for the pipeline and receives its events. Uj, called from the base FI, loads
 * the IPH settings, builds the parser q, prepares X through Uh and Uv, and runs it in o. Body
 * bytes arrive in QC, where the first ones are captured in T and all are decoded by charDecoder,
 * whose characters reach q through Xn. Errors raised inside callbacks wait in dvf until UL raises
 * them after the request returns.
 */
using System;
namespace rxo220k
{
	internal partial class IPJ : IPl, IQB, IBa, Wyo, WBU, WBv, WBz
	{
		/// <summary>
		/// First error caught inside a callback; it is held rather than thrown so the transfer can
		/// finish, then raised by UL.
		/// </summary>
		protected internal Exception dvf;

		protected internal WSB T = new WSB();

		public WQv X;

		public WBS I;

		public IPt q;

		private int responseCaptureLimit = 1024;

		private WnW charDecoder;

		public IPJ()
		{
			ResetDecoder();
		}

		public IPJ(IDn a)
		{
			L = a;
			I = new IPH();
			q = UO();
			ResetDecoder();
		}

		/// <summary>
		/// Settings come from "OpSettings" when present, so earlier setup is kept; they are
		/// refreshed from L.nj() and stored back. A failure there is deferred in dvf, and o clears
		/// the entry when the request ends.
		/// </summary>
		public override void Uj()
		{
			if (L.nj("OpSettings") != null)
			{
				I = (IPH)L.nj("OpSettings");
			}
			else
			{
				I = new IPH();
			}
			try
			{
				((IPH)I).i(L.nj());
				L.CI("OpSettings", I);
			}
			catch (Exception e)
			{
				dvf = e;
			}
			q = UO();
			((IPH)I).c(q.B());
			r(((IPH)I).f(), I.vw());
			if (((IPH)I).r() && q != null)
			{
				q.UU(this);
			}
			ResetDecoder();
			o(((IPH)I).M());
		}

		public virtual void r(string target, string verb)
		{
			Uh(verb);
			Uv(target);
		}

		/// <summary>
		/// X.S runs and OpSettings is cleared even when X.N throws; UL(dvf) then raises any
		/// deferred error or checks the response.
		/// </summary>
		public virtual void o(string target)
		{
			try
			{
				X.N(target);
			}
			catch (IDH e)
			{
				UL(e);
				if (dvf is DD)
				{
					dvf = null;
				}
			}
			finally
			{
				L.CI("OpSettings", null);
				X.S();
			}
			UL(dvf);
		}

		public string d(string target)
		{
			return d(target, "utf-8");
		}

		public string d(string target, string encoding)
		{
			string result = null;
			try
			{
				result = new WBD().g(X, target, encoding);
			}
			catch (IDH e)
			{
				UL(e);
			}
			finally
			{
				X.S();
			}
			UL(dvf);
			return result;
		}

		public byte[] M(string target)
		{
			byte[] result = null;
			try
			{
				result = new WBD().r(X, target);
			}
			catch (IDH e)
			{
				UL(e);
			}
			finally
			{
				X.S();
			}
			UL(dvf);
			return result;
		}

		/// <summary>
		/// Content-type headers follow from the format in UX, then UY adds authorization; an error
		/// in UY stops r before Uv creates X.
		/// </summary>
		public virtual void Uh(string verb)
		{
			if (I == null)
			{
				I = new IPH();
			}
			I.i(L.nj());
			I.mu(verb);
			I.Fr(true);
			UX();
			UY();
		}

		public virtual void Uv(string target)
		{
			X = new WQv(I);
			X.x(this);
			X.K(target);
		}

		public virtual void Uv(byte[] content)
		{
			X = new WQv(I);
			X.x(this);
			X.J(content);
		}

		public virtual void a()
		{
			try
			{
				q.Uh();
			}
			catch (IDH e)
			{
				dvf = e;
			}
		}

		public virtual void UX()
		{
			switch (((IPH)I).d())
			{
			case IPE.c_json:
			case IPE.c_odata:
			case IPE.c_jsonTwoDArray:
			case IPE.c_jsonNoRoot:
			case IPE.c_odataJsonV3:
			case IPE.c_geoJson:
			case IPE.c_jsonLines:
				I.Fc("application/json");
				I.d("application/json");
				break;
			case IPE.c_xml:
			case IPE.c_soap:
			case IPE.c_odataJson:
			case IPE.c_googleJson:
			case IPE.c_json_object:
				I.Fc("application/xml");
				I.d("application/xml");
				break;
			case IPE.c_csv:
				I.d("text/csv");
				break;
			}
		}

		public virtual IPt UO()
		{
			IPt iPt = IPt.e(((IPH)I).d(), L);
			if (((IPH)I).r())
			{
				iPt.UU(this);
			}
			return iPt;
		}

		/// <summary>
		/// A non-null error always throws: WSm and IDH as they are, anything else wrapped as an IDH
		/// "ExecuteRequest". With no error, a pending error from q.F is raised; when q.F is null
		/// and q.dvr is 0 or 1, the bytes captured in T go to WBJ, and any message it reports is
		/// thrown with code "500".
		/// </summary>
		public virtual void UL(Exception error)
		{
			if (error != null)
			{
				Exception ex = error;
				if (ex is WSm)
				{
					throw (WSm)ex;
				}
				if (ex is IDH)
				{
					throw (IDH)ex;
				}
				throw new IDH("ExecuteRequest", WnC.vp(error));
			}
			if (q.F != null)
			{
				Exception pendingError = q.F.o();
				if (pendingError != null)
				{
					throw new IDH("ExecuteRequest", WnC.vp(pendingError));
				}
			}
			else if (q.dvr == 0 || q.dvr == 1)
			{
				WBJ wBJ = new WBJ(X.o(), I);
				wBJ.f(true);
				wBJ.l(T.J());
				if (!WnC.mU(L.nO("")))
				{
					T.K();
				}
				if (!WnC.mU(wBJ.S()))
				{
					throw new IDH("500", wBJ.S());
				}
			}
		}

		/// <summary>
		/// A token, read from "token" or else "authtoken", wins over user and password. For Basic,
		/// user and password are joined with ":" before WnC.Ns, and a null part joins as empty
		/// text, so user "a" with a null password gives "a:". Otherwise it throws, unless the value
		/// flag is read from equals "none"; flag picks the message.
		/// </summary>
		public virtual void UY()
		{
			string text = L.nO("token");
			if (WnC.mU(text))
			{
				text = L.nO("authtoken");
			}
			string text2 = L.nO("user");
			string text3 = L.nO("password");
			bool flag = WnC.Ep(L.nO(""), "basic");
			if (!WnC.mU(text))
			{
				I.N("Bearer " + text);
			}
			else if (flag && (text2 != null || text3 != null))
			{
				I.N("Basic " + WnC.Ns(text2 + ":" + text3));
			}
			else if (!WnC.Ep(L.nO(""), "none"))
			{
				if (flag)
				{
					throw IPC.c("500", "Username and Password must be specified.");
				}
				throw IPC.c("500", "You must provide the OAuth access token. Refer to the help documentation to obtain the access token.");
			}
		}

		public int M()
		{
			return responseCaptureLimit;
		}

		public string u()
		{
			return T.t();
		}

		/// <summary>
		/// Falls back to utf-8 when L is null, when no charset is set, or when reading it throws an
		/// IDH; the chosen name is also passed to q when q is an IPK.
		/// </summary>
		private void ResetDecoder()
		{
			string text = "utf-8";
			if (L != null)
			{
				try
				{
					string text2 = L.nO("charset");
					if (!WnC.mU(text2))
					{
						text = text2;
					}
				}
				catch (IDH)
				{
				}
			}
			charDecoder = new WnW(text, this);
			if (q is IPK)
			{
				((IPK)q).M(text);
			}
		}

		public virtual void Gk(int statusCode, string description)
		{
		}

		public virtual void OT(string connectionEvent, int statusCode, string description)
		{
		}

		public virtual void Gn(int statusCode, string description)
		{
		}

		/// <summary>
		/// Direction 1 calls a, which runs q.Uh and defers any IDH in dvf.
		/// </summary>
		public virtual void RD(int direction)
		{
			switch (direction)
			{
			case 1:
				a();
				break;
			}
		}

		public virtual void Gh(int errorCode, string description)
		{
		}

		/// <summary>
		/// Only the Content-Type header is handled. The offset passed is 8 past the start of
		/// "charset", its length plus one character, and the text is cut at its first ";";
		/// windows-31j is mapped to shift_jis. If the decoder cannot be built, the exception is
		/// logged and the decoder is reset from settings.
		/// </summary>
		public virtual void GL(string field, string value)
		{
			if (!WnC.Ep(field, "Content-Type"))
			{
				return;
			}
			q.Un(value);
			if (!value.ToLower().Contains("charset"))
			{
				return;
			}
			string text = JIt.K(value, value.IndexOf("charset") + 8);
			if (text.Contains(";"))
			{
				text = JIt.o(text, 0, text.IndexOf(";"));
			}
			if (WnC.Ep(text, "windows-31j"))
			{
				text = "shift_jis";
			}
			text = WnC.oa(text);
			try
			{
				charDecoder = new WnW(text, this);
				if (q is IPK)
				{
					((IPK)q).M(text);
				}
			}
			catch (Exception e)
			{
				try
				{
					((EvdeFen.Sql.IDataConnection)L.nj("connection")).GetLogger().LogException(3, "300", e);
				}
				catch (IDH)
				{
				}
				ResetDecoder();
			}
		}

		public virtual void OD(int logLevel, string message, string logType)
		{
		}

		public virtual void GF(string location, bool[] accept)
		{
		}

		public virtual void R(string name, string value, string expires, string domain, string path, bool secure)
		{
		}

		public virtual void PC(byte[] certificate, string subject, string issuer, string status, bool[] accept)
		{
		}

		public virtual void RT(string message)
		{
		}

		public virtual void Rb(int direction)
		{
			T.K();
		}

		public virtual void Ob(string httpVersion, int statusCode, string description)
		{
		}

		/// <summary>
		/// Only direction 1 is handled, and nothing after a deferred error. The limit is checked
		/// before appending, so a 4096-byte chunk arriving at 1000 captured bytes is kept whole,
		/// giving 5096. Decoder failures go to dvf instead of breaking the transfer.
		/// </summary>
		public virtual void QC(int direction, long bytesTransferred, int percentDone, byte[] text)
		{
			if (direction != 1 || dvf != null)
			{
				return;
			}
			try
			{
				if (T.S() < responseCaptureLimit)
				{
					T.x(text);
				}
				charDecoder.e(text, 0, text.Length);
			}
			catch (Exception error)
			{
				dvf = error;
			}
		}

		public virtual void Xn(char[] data, int start, int length)
		{
			q.Xk(data, start, length);
		}

		public virtual void UG(IDn b)
		{
			nP(b.nW());
		}

		public virtual void UW(JIa<IDt> a)
		{
		}
	}
}
