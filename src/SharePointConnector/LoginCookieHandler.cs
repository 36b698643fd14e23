/*
 * Obtains an authentication cookie by running LoginCookieCommand with this handler as the row
 * receiver. ReceiveRow turns each returned row into a PropertyBag, and Authenticate reads cookie
 * and expires from the first one, then clears the rows.
 */
using System;

namespace SharePointConnector
{
	internal class LoginCookieHandler : CommandBase, IConnectionCommand
	{
		/// <summary>
		/// Authentication-Cookie value </summary>
		public string Cookie;
		/// <summary>
		/// Expires </summary>
		public string Expires;

		private ObjectList rows = new ObjectList(); // Authentication-Cookie value list

		public LoginCookieHandler()
		{
		}

		public virtual void Authenticate(ConnectionContext cStatement, JsonNodeBuilder cParam)
		{
			Connection = (ConnectionContext2)cStatement.GetObject("connection");

			((ContextWrapper)cStatement).ExecuteCommand(new LoginCookieCommand(), cParam, this);

			try
			{
				if (rows.o() > 0)
				{
					PropertyBag cRow = (PropertyBag)rows.T(0);

					if (cRow.a("cookie") > 0)
					{
						this.Cookie = cRow.x("cookie");
					}

					if (cRow.a("expires") > 0)
					{
						Expires = cRow.x("expires");
					}
					else
					{
						// Without an expires value, Expires becomes one day from now in UTC,
						// counted in whole minutes since the Unix epoch.
						DateTime cDateTime = DateTime.UtcNow;
						cDateTime = cDateTime.AddDays(1);
						long cTicks = cDateTime.Ticks;
						cDateTime = new DateTime(1970, 1, 1);
						long cMimuts = (long)TimeSpan.FromTicks(cTicks - cDateTime.Ticks).TotalMinutes;
						Expires = string.Concat(cMimuts);
					}
				}
			}
			catch (Exception)
			{
				// Any failure while reading the row is replaced by this generic message.
				throw SharePointErrorMessages.CreateException("SharePoint Exception", "Connection set property failed.");
			}

			rows.Clear();
		}

		public virtual void ReceiveRow(JsonNodeBuilder cParam)
		{
			PropertyBag row = new PropertyBag();
			foreach (string name in cParam.GetNames())
			{
				row.HX(name, cParam.jlu(name));
			}

			rows.Add(row);
		}
	}
}
