/*
 * Parses a shell command of the form db, then segments, then find(args), optionally followed by
 * .json(), into a Uxo. V splits the input on dots, keeps the segments before find in order and
 * joins the find call back together. C splits the argument text at top-level commas.
 */
using System;

namespace dgp220t
{

	internal sealed class Uxd
	{
		private readonly string mInput;
		private eLF mTokens;
		private UxV mCommand;

		public Uxd(string input)
		{
			mInput = input;
		}

		private bool HasMoreTokens()
		{
			bool bRet = this.mTokens.tv();
			return bRet;
		}

		public void V()
		{
			int idx = mInput.LastIndexOf(".json()");
			bool isjson = false;
			// When .json() occurs, only SubstringUtil.X(que, 0, idx) is tokenized, and isjson is
			// passed on to the Uxo.
			if (idx != -1)
			{
				string que = (String)mInput;
				this.mTokens = new eLF(SubstringUtil.X(que, 0, idx), ".");
				isjson = true;
			}
			else
			{
				this.mTokens = new eLF(mInput, ".");
			}
			if (!(HasMoreTokens() && StringUtil.wM("db", this.mTokens.n())))
			{
				throw new xL("ShellCmdParser", "The command must start with the 'db' keyword.");
			}

			ItemList<String> retVal = new ItemList<String>();
			TextBuffer joined = new TextBuffer();
			while (HasMoreTokens())
			{
				string p = this.mTokens.n();

				// find arguments may contain dots, so tokens are joined again until one ends with
				// ')' that closes every '(' joined so far.
				if (p.StartsWith("find("))
				{
					joined.Append(p);
					if (p.EndsWith(")"))
					{
						break;
					}
				}
				else if (joined.s() > 0)
				{
					joined.Append(".").Append(p);
					string text = joined.ToString();
					// Joining stops once the text has as many '(' as ')'; for example, the pieces
					// find({a and b:1}) join back into find({a.b:1}).
					if (p.EndsWith(")") && text.Split('(').Length == text.Split(')').Length)
					{
						break;
					}
				}
				else
				{
					retVal.Add(p);
				}
			}

			// A true mTokens.U() after the loop, or no find token at all, is rejected.
			if (this.mTokens.U() || joined.s() == 0)
			{
				throw new xL("ShellCmdParser", "Only the find command is currently supported.");
			}

			string comd = joined.ToString();

			if (!comd.EndsWith(")"))
			{
				throw new xL("ShellCmdParser", StringUtil.Re("The command '{0}' is missing closing symbol ')'.", comd));
			}

			// The Uxo gets the text between the first '(' and the final ')'.
			mCommand = new Uxo(retVal, SubstringUtil.X(comd, comd.IndexOf("(") + 1, comd.Length - 1), isjson);
		}

		public UxV n()
		{
			UxV bRet = mCommand;
			return bRet;
		}

		/// <summary>
		/// Splits at commas outside braces, and only braces are counted. For example,
		/// "{a:1,b:2},{c:1}" gives "{a:1,b:2}" and "{c:1}", and a null s gives no pieces.
		/// </summary>
		public static string[] C(string s)
		{
			int braces = 0;
			ItemList<String> retVal = new ItemList<String>();

			TextBuffer buff = new TextBuffer();
			for (int i = 0; s != null && i < s.Length; i++)
			{
				char ch = s[i];

				if (ch == '{')
				{
					braces++;
				}
				if (ch == '}')
				{
					braces--;
				}

				if (',' == ch && 0 == braces)
				{
					retVal.Add(buff.ToString());
					buff.n(0);
				}
				else
				{
					buff.Append(ch);
				}
			}

			if (buff.s() > 0)
			{
				retVal.Add(buff.ToString());
			}

			string[] rs = retVal.W(typeof(String));

			return rs;
		}
	}
}
