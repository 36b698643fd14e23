/*
 * Base for the reply cursors: it streams a reply's bytes into a parser and checks the reply for an
 * error document before the rows are parsed.
 */
using System;
using System.Security;
using EvdeFen.Sql;

namespace dgp220t
{
	internal abstract class Utb
	{
		private readonly EngineSettings settings;

		/// <summary>
		/// Shared by every call, so one instance must not feed two replies at the same time.
		/// </summary>
		private readonly byte[] buffer = new byte[4096];

		protected internal Utb(EngineSettings settings)
		{
			this.settings = settings;
		}

		protected internal void hM(ReplyReceiver reply, ReplyParser parser, ReplyHeader header)
		{
			int read;
			// A read of 0 bytes keeps the loop going, and only -1 ends it. A parser exception is
			// rethrown as xL.
			do
			{
				read = reply.DG(buffer);
				if (read > 0)
				{
					try
					{
						parser.hM(buffer, 0, read);
					}
					catch (Exception ex)
					{
						throw new xL("feedData2Parser", StringUtil.dY(ex));
					}
				}
			}
			while (-1 != read);
			if (!reply.R())
			{
				throw ErrorFormatter.R(null, "Unable to read the documents of reply message response to {0}.", new object[]
				{
					header.U().m()
				});
			}
		}

		protected internal void R(ReplyReceiver reply, ReplyHeader header)
		{
			IRowTable errors = new MemoryRowTable();
			FieldPathNode[] columns = FieldPathNode.k("code, $err, errmsg", "code, $err, errmsg");
			UNt errorParser = new UNt(settings, errors, columns);
			// The value from reply.Q() is handed back to reply.R after the check, and the caller's
			// own hM pass follows on the same reply.
			int position = reply.Q();
			this.hM(reply, errorParser, header);
			if (errors.RowCount() != 0)
			{
				object[] error = errors.GetRow(0);
				object code = error[0];
				string errText = (string)error[1];
				string errMessage = (string)error[2];
				// $err is tested before errmsg, so if both are set, only $err is reported; if
				// neither is set, no error is raised.
				if (!StringUtil.pv(errText))
				{
					throw ErrorFormatter.R("ReplyResultSet", "Error code: [{0}] - \"{1}\".", new object[]
					{
						code,
						errText
					});
				}
				if (!StringUtil.pv(errMessage))
				{
					throw ErrorFormatter.R("ReplyResultSet", "Error code: [{0}] - \"{1}\".", new object[]
					{
						code,
						errMessage
					});
				}
			}
			reply.R(position);
		}
	}
}
