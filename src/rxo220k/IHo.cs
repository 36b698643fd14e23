/*
 * IHR and IHJ run file-system operations named by IHW.DI values, each sending an IHl request built
 * from IHK options. IHR either streams the response body into an aUP target or turns it into an
 * Output value. IHJ hands a put request, a row and itself to the context's XI, and nP later
 * receives a row and reports Success. IHl picks its response handler in its constructor: a
 * StreamResponseHandler that forwards each received chunk to the target, or an IPy optionally
 * wired back to the request. IHI wraps exceptions as IDH errors with code "300", and IHW.H turns
 * DI values into upper-case operation names.
 */
using System;

namespace rxo220k
{
	internal class IHR : IXl
	{
		private IHK options = new IHK();
		private aUP outputStream;
		public void FI(IDn b)
		{
			this.options.w(b, IHW.DI.__OPEN);
			// Empty name and value arrays: unlike the other operations here, OPEN passes no extra
			// named parameters to r.
			this.options.r(new string[0], new string[0]);
			if (!WnC.mU(this.options.iQ()))
			{
				((WEK)b.nj("connection")).p(WPR.e, b.nO("operationName"));
			}
			// Streaming is chosen when iQ yields a non-empty value or a target stream is still
			// held in the field; otherwise the body is returned as text.
			bool toStream = !WnC.mU(this.options.iQ()) || this.outputStream != null;
			if (toStream)
			{
				if (!WnC.mU(this.options.iQ()))
				{
					try
					{
						// A stream opened here from iQ is closed and cleared in the finally below,
						// so the field holds no stream afterwards, even when the request throws.
						this.outputStream = aUU.e(this.options.iQ(), true);
					}
					catch (Exception ex)
					{
						throw IHI.u(ex);
					}
				}
				IHl request = new IHl(b, this.outputStream);
				request.r("", this.options.i());
				// A non-null w() value is handed to the request and forces the o path, which does
				// not return the body, instead of M.
				if (this.options.w() != null)
				{
					request.I.Sd(this.options.w());
					toStream = true;
				}
				if (toStream)
				{
					try
					{
						request.o("get");
					}
					finally
					{
						if (!WnC.mU(this.options.iQ()))
						{
							this.outputStream.UL();
							this.outputStream = null;
						}
					}
				}
				else
				{
					byte[] content = request.M("get");
					string output = (WnC.Ep(this.options.J(), "BASE64") ? WnC.Nq(content) : WnC.vx(content));
					b.CO("Output", output);
				}
				b.ns();
				return;
			}
			IHl plainRequest = new IHl(b);
			plainRequest.r("", this.options.i());
			if (this.options.w() != null)
			{
				plainRequest.I.Sd(this.options.w());
				toStream = true;
			}
			if (toStream)
			{
				plainRequest.o("get");
			}
			else
			{
				byte[] plainContent = plainRequest.M("get");
				// The body becomes Output through Nq when option J matches "BASE64", and through
				// vx otherwise.
				string plainOutput = (WnC.Ep(this.options.J(), "BASE64") ? WnC.Nq(plainContent) : WnC.vx(plainContent));
				b.CO("Output", plainOutput);
			}
			b.ns();
		}
		public string FY()
		{
			return "";
		}
	}
	internal class IHl : IPJ
	{
		private bool writeToStream;
		private aUP outputStream;
		private bool useCallback;
		public IHl()
		{
		}
		public IHl(IDn b) : base(b)
		{
		}
		public IHl(IDn b, bool c)
		{
			this.L = b;
			this.useCallback = c;
			// Fields are set before UO runs, because UO reads writeToStream and useCallback to
			// pick the handler stored in base.q.
			base.q = this.UO();
		}
		public IHl(IDn b, aUP c)
		{
			this.L = b;
			this.writeToStream = true;
			this.outputStream = c;
			base.q = this.UO();
		}
		public override void Uh(string b)
		{
			if (this.I == null)
			{
				this.I = new IPH();
			}
			this.I.i(this.L.nj());
			this.I.mu(b);
			this.I.Fr(true);
			this.UX();
			// A non-empty token is prefixed with "Bearer " and passed to I.N; Sa(true) is set only
			// for the Negotiate and Kerberos schemes.
			if (!WnC.mU(this.L.nO("token")))
			{
				this.I.N("Bearer " + this.L.nO("token"));
			}
			if (WnC.Ep(this.L.nO("AuthScheme"), "Negotiate") || WnC.Ep(this.L.nO("AuthScheme"), "Kerberos"))
			{
				this.I.Sa(true);
			}
		}
		public override IPt UO()
		{
			if (this.writeToStream)
			{
				return new IHl.StreamResponseHandler(this.L, this.outputStream);
			}
			IPy handler = new IPy(this.L, true);
			if (this.useCallback)
			{
				handler.UU(this);
			}
			return handler;
		}
		public override void QC(int b, long c, int e, byte[] h)
		{
			if (this.writeToStream)
			{
				try
				{
					// In stream mode T.x receives the chunk only while T.S() is below M(), but
					// every chunk goes to the target stream; a failure is stored in dvf rather
					// than thrown.
					if (this.T.S() < this.M())
					{
						this.T.x(h);
					}
					((IHl.StreamResponseHandler)base.q).N(h, 0, h.Length);
					return;
				}
				catch (Exception ex)
				{
					this.dvf = ex;
					return;
				}
			}
			base.QC(b, c, e, h);
		}
		private sealed class StreamResponseHandler : IPm
		{
			private aUP target;
			public StreamResponseHandler(IDn h, aUP k) : base(h)
			{
				this.B(false);
				this.target = k;
			}
			public void N(byte[] h, int k, int m)
			{
				this.target.YD(h, k, m);
			}
		}
	}
	internal class IHI : WyU
	{
		protected internal IHI()
		{
			this.nameMap = new JIR<string, string>();
		}
		public string k(string a, string b)
		{
			// The name is remapped only when a equals WSS.i and nameMap yields a non-empty value;
			// otherwise b comes back unchanged.
			string result = b;
			if (a.Equals(WSS.i))
			{
				string mapped = this.nameMap.q(b);
				if (!WnC.mU(mapped))
				{
					result = mapped;
				}
			}
			return result;
		}
		public static IDH u(Exception a)
		{
			return new IDH("300", WnC.vp(a));
		}
		public static IHI T = new IHI();
		private JIR<string, string> nameMap;
	}
	internal partial class IHW
	{
		public static string H(IHW.DI a)
		{
			switch (a)
			{
			case IHW.DI.__OPEN:
				return "OPEN";
			case IHW.DI.__GETFILESTATUS:
				return "GETFILESTATUS";
			case IHW.DI.__LISTSTATUS:
				return "LISTSTATUS";
			case IHW.DI.__GETHOMEDIRECTORY:
				return "GETHOMEDIRECTORY";
			case IHW.DI.__GETTRASHROOT:
				return "GETTRASHROOT";
			case IHW.DI.__GETFILECHECKSUM:
				return "GETFILECHECKSUM";
			case IHW.DI.__GETCONTENTSUMMARY:
				return "GETCONTENTSUMMARY";
			case IHW.DI.__CONCAT:
				return "CONCAT";
			case IHW.DI.__TRUNCATE:
				return "TRUNCATE";
			case IHW.DI.__APPEND:
				return "APPEND";
			case IHW.DI.__CREATE:
				return "CREATE";
			case IHW.DI.__SETPERMISSION:
				return "SETPERMISSION";
			case IHW.DI.__SETOWNER:
				return "SETOWNER";
			case IHW.DI.__RENAME:
				return "RENAME";
			case IHW.DI.__MKDIRS:
				return "MKDIRS";
			case IHW.DI.__CREATESYMLINK:
				return "CREATESYMLINK";
			case IHW.DI.__CREATESNAPSHOT:
				return "CREATESNAPSHOT";
			case IHW.DI.__RENAMESNAPSHOT:
				return "RENAMESNAPSHOT";
			case IHW.DI.__DELETESNAPSHOT:
				return "DELETESNAPSHOT";
			case IHW.DI.__DELETE:
				return "DELETE";
			default:
				// Values not listed map to an empty string.
				return "";
			}
		}
	}
	internal class IHa : IPv
	{
	}
	internal class IHJ : IXl, IDy
	{
		private IDn context;
		public void FI(IDn a)
		{
			this.options.w(a, IHW.DI.__MKDIRS);
			string[] names = new string[]
			{
				"Permission",
				"user.name"
			};
			string[] values = new string[]
			{
				this.options.Z(),
				this.options.iE()
			};
			this.options.r(names, values);
			this.context = a;
			IDt row = a.nL();
			WnC.LX(a.nj(), row, true);
			IHl request = new IHl(a, true);
			row.CR("url", this.options.i());
			row.CR("requesttype", "put");
			// The context is stored first because nP uses it later, reading the "boolean" column
			// of the row it receives and reporting it as Success.
			this.context.XI(request, row, this);
		}
		public string FY()
		{
			return "";
		}
		public void nP(IDt a)
		{
			bool success = WnC.Ef(a.nk("boolean"), false);
			this.context.nW().nE(new Jlz());
			this.context.CO("Success", success.ToString() ?? "");
			this.context.ns();
		}
		private IHK options = new IHK();
	}
}
