/*
 * Parser that writes decoded characters straight to a file, either appended to or recreated, while
 * also keeping their bytes in T. Uh flushes and closes the file; the other parser hooks do
 * nothing.
 */
using System.IO;
namespace rxo220k
{
	internal class IPK : IPt
	{
		protected internal WSB T = new WSB();

		private FileStream fileStream;

		private JWK writer;

		private string charset = "utf-8";

		public IPK(IDn propertybag, string filePath, bool append) : base(propertybag)
		{
			try
			{
				if (append)
				{
					this.fileStream = new FileStream(filePath, FileMode.Append);
				}
				else
				{
					this.fileStream = new FileStream(filePath, FileMode.Create);
				}
				writer = new JWK(this.fileStream, charset);
			}
			catch (IOException exception)
			{
				throw new WSG(exception);
			}
		}

		/// <summary>
		/// Only T and the byte conversion in Xk follow the new encoding; writer keeps the charset
		/// it was built with in the constructor.
		/// </summary>
		public void M(string encoding)
		{
			charset = encoding;
			T.p(encoding);
		}

		public override void Un(string ac)
		{
		}

		public override void UF(IDn bag)
		{
		}

		public override void UU(object item)
		{
		}

		public override void UW()
		{
		}

		public override void Xk(char[] ac, int i, int j)
		{
			writer.q(ac, i, j);
			T.x(WnC.Wg(new string(ac, i, j), charset));
		}

		public override void Uh()
		{
			try
			{
				writer.c();
				this.fileStream.Close();
			}
			catch (IOException ex)
			{
				throw new IDH("500", WnC.vp(ex), ex);
			}
		}
	}
}
