/*
 * Collects DELETE statements into one BSON delete command and sends it in a single request. The
 * first AddBatch opens the document with the target table and a "deletes" array. Each call then
 * adds one numbered entry holding the statement's query and a limit. ExecuteBatch closes the
 * document, sends it and returns per-statement results.
 */
using System;
using System.Security;
using EvdeFen.Sql;

namespace dgp220t
{
	internal sealed class Utp : Ute, IBatchOperationMgr, eoF
	{
		public Utp(IDataConnection connection, ServerConnection session) : base(connection, session)
		{
		}

		public void AddBatch(SqlParser parser)
		{
			this.AddBatch(parser, null);
		}

		public void AddBatch(SqlParser parser, QueryParameterCollection parameters)
		{
			if (this.N == null)
			{
				this.Y = StatementUtil.T(parser.GetDelete().GetTable(), this.y);
				this.N = new BsonWriter(this);
				this.N.R();
				this.N.BeginElement("delete", 2);
				this.N.WriteValue(parser.GetDelete().GetTable().GetName());
				this.N.EndElement();
				this.N.BeginElement("deletes", 4);
				parser.GetDelete().Accept(new UUo(this.S, this.y.u, parser.GetDelete().GetTableName()));
			}
			this.N.BeginElement(this.coo.ToString(), 3);
			this.R(parser.GetDelete(), parameters);
			this.N.BeginElement("limit", 1);
			// y.W selects a limit of 1; otherwise 0 is written.
			if (this.y.W)
			{
				this.N.WriteValue("1");
			}
			else
			{
				this.N.WriteValue("0");
			}
			this.N.EndElement();
			this.N.EndElement();
			// coo names the next array entry and later sets the size of the result arrays.
			this.coo++;
		}

        public int[] ExecuteBatch()
        {
            // N is created only by AddBatch, so ExecuteBatch assumes at least one prior call. An
            // xL from n.n is reported as a missing database.
            try
            {
                this.n.n(this.Y);
            }
            catch (xL)
            {
                throw ErrorFormatter.R("executeQuery", "The database '{0}' doesn't exist.", new object[]
                {
                this.Y
                });
            }
            this.N.EndElement();
            this.N.d();
            QueryRequest uxA = new QueryRequest(this.Y, WireMessageBuilder.cpr, this.y.y);
            uxA.j = -1;
            uxA.h = this.N;
            uxA.Q = new byte[0];
            ReplyParserFactory handler = new Uxm(this.y, FieldPathNode.g("ok,n", "ok,n"));
            UxY uxY = new UxY(this.n, uxA, handler);
            uxY.DP();
            uxY.Dt();
            this.B = new int[this.coo];
            this.L = new Exception[this.coo];
            UUL.m(this.B, this.L, null);
            return this.B;
        }
	}
}
