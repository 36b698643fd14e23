/*
 * Delimited-text parser. UF reads the delimiter, trimming, row delimiter, quote, escape and
 * comment settings and builds the WnG, UU attaches a Wnn stream provider, Xk feeds characters, and
 * Uh finishes parsing.
 */
using System;
namespace rxo220k
{
	internal class IPa : IPt
	{
		private WnG parser;

		public IPa(IDn propertybag, Wnn streamprovider) : base(propertybag)
		{
			if (streamprovider != null)
			{
				this.parser.r(streamprovider);
			}
		}

		public override void Un(string contentType)
		{
		}

		public override void UF(IDn propertybag)
		{
			string text = WnC.Es(propertybag.nO("Delimiter"), ",");
			bool flag = WnC.Ef(propertybag.nO("TrimSpaces"), false);
			string text2 = propertybag.nO("RowDelimiter");
			string text3 = WnC.Es(propertybag.nO("QuoteChar"), "\"");
			string text4 = WnC.Es(propertybag.nO("QuoteEscapeChar"), "\0");
			bool flag2 = WnC.Ef(propertybag.nO("IgnoreCommentsAtStartOfFile"), true);
			// A QuoteChar matching "NONE" through WnC.Ep is replaced by "\0".
			if (WnC.Ep(WnC.Es(propertybag.nO("QuoteChar"), "\""), "NONE"))
			{
				text3 = "\0";
			}
			// The parser is built only on the first call, so settings read by later calls are
			// ignored; only the first character of the quote and escape strings is used.
			if (this.parser == null)
			{
				this.parser = new WnG(new WnS(propertybag), text, flag, text2);
				this.parser.N(flag2);
				this.parser.f(text3[0]);
				this.parser.u(text4[0]);
			}
		}

		public override void UU(object item)
		{
			if (item is Wnn)
			{
				this.parser.r((Wnn)item);
			}
		}

		public override void UW()
		{
		}

		public override void Xk(char[] data, int start, int length)
		{
			this.parser.Xv(data, start, length);
		}

		/// <summary>
		/// Any failure while finishing is rethrown as an IDH with code "300".
		/// </summary>
		public override void Uh()
		{
			try
			{
				this.parser.vQ();
			}
			catch (Exception e)
			{
				throw new IDH("300", WnC.vp(e), e);
			}
		}
	}
}
