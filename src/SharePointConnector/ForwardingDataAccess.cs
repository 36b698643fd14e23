/*
 * Passes each data-access call straight on to A, exposing the same IDataAccess surface with a few
 * steps added. When A is null, methods that return a value throw a ParseException saying the
 * feature is not supported, while void methods quietly do nothing. Connect runs T before
 * forwarding. TestConnection runs s with the test-connection mode first and can call itself again
 * after one particular kind of failure. GetNext hands back A itself.
 */
using EvdeFen.Sql;

namespace SharePointConnector
{
    internal sealed class ForwardingDataAccess : WrapperBase, IDataAccess
    {
        public bool GetAutoCommit()
        {
            // A null A makes this read fail with a ParseException, unlike SetAutoCommit below,
            // which ignores the call.
            if (A != null)
            {
                return A.GetAutoCommit();
            }
            throw new ParseException("", MessageFormatter.J("Feature is not supported."));
        }

        public void SetAutoCommit(bool autoCommit)
        {
            if (A != null)
            {
                A.SetAutoCommit(autoCommit);
            }
        }

        public void BeginTransaction()
        {
            // Begin, commit and rollback forward only when A is set. With A null all three are
            // silent no-ops, and nothing signals that no transaction took place.
            if (A != null)
            {
                A.BeginTransaction();
            }
        }

        public void CommitTransaction()
        {
            if (A != null)
            {
                A.CommitTransaction();
            }
        }

        public void RollbackTransaction()
        {
            if (A != null)
            {
                A.RollbackTransaction();
            }
        }

        /// <summary>
        /// Returns A as is, including null, without the not-supported check the other getters
        /// apply.
        /// </summary>
        public IDataAccess GetNext() => this.A;

        public int GetIsolationLevel()
        {
            if (this.A != null)
            {
                return this.A.GetIsolationLevel();
            }
            throw new ParseException("", MessageFormatter.J("Feature is not supported."));
        }

        public void SetIsolationLevel(int level)
        {
            if (this.A != null)
            {
                this.A.SetIsolationLevel(level);
            }
        }

        public void CancelQuery(IDataStatement statement)
        {
            // A null A means the cancel request is ignored. Otherwise the statement is passed
            // along unchanged.
            if (this.A != null)
            {
                this.A.CancelQuery(statement);
            }
        }

        public void Reset()
        {
        }

        /// <summary>
        /// Each metadata lookup from here on passes its filter arguments to A unchanged and returns
        /// A's array reference directly.
        /// </summary>
        public CatalogInfo[] GetCatalogs()
        {
            if (this.A != null)
            {
                return this.A.GetCatalogs();
            }
            throw new ParseException("", MessageFormatter.J("Feature is not supported."));
        }

        public SchemaInfo[] GetSchemas(string catalog)
        {
            if (this.A != null)
            {
                return this.A.GetSchemas(catalog);
            }
            throw new ParseException("", MessageFormatter.J("Feature is not supported."));
        }

        public EvdeFen.Sql.TableInfo[] GetTables(string catalog, string schema, string table, string[] tableTypes)
        {
            if (this.A != null)
            {
                return this.A.GetTables(catalog, schema, table, tableTypes);
            }
            throw new ParseException("", MessageFormatter.J("Feature is not supported."));
        }

        public EvdeFen.Sql.ColumnInfo[] GetColumns(string catalog, string schema, string table, string column)
        {
            if (this.A != null)
            {
                return this.A.GetColumns(catalog, schema, table, column);
            }
            throw new ParseException("", MessageFormatter.J("Feature is not supported."));
        }

        public EvdeFen.Sql.PrimaryKeyInfo[] GetPrimaryKeys(string catalog, string schema, string table)
        {
            if (this.A != null)
            {
                return this.A.GetPrimaryKeys(catalog, schema, table);
            }
            throw new ParseException("", MessageFormatter.J("Feature is not supported."));
        }

        public EvdeFen.Sql.ForeignKeyInfo[] GetForeignKeys(string catalog, string schema, string table, int kind)
        {
            if (this.A != null)
            {
                return this.A.GetForeignKeys(catalog, schema, table, kind);
            }
            throw new ParseException("", MessageFormatter.J("Feature is not supported."));
        }

        public EvdeFen.Sql.IndexInfo[] GetIndexes(string catalog, string schema, string table)
        {
            if (this.A != null)
            {
                return this.A.GetIndexes(catalog, schema, table);
            }
            throw new ParseException("", MessageFormatter.J("Feature is not supported."));
        }

        public EvdeFen.Sql.SpInfo[] GetProcedures(string catalog, string schema, string procedure)
        {
            if (this.A != null)
            {
                return this.A.GetProcedures(catalog, schema, procedure);
            }
            throw new ParseException("", MessageFormatter.J("Feature is not supported."));
        }

        public EvdeFen.Sql.SpParameterInfo[] GetProcedureParameters(string catalog, string schema, string procedure)
        {
            if (this.A != null)
            {
                return this.A.GetProcedureParameters(catalog, schema, procedure);
            }
            throw new ParseException("", MessageFormatter.J("Feature is not supported."));
        }

        /// <summary>
        /// Creating, preparing and executing statements follow the same rule: a null A throws the
        /// not-supported ParseException.
        /// </summary>
        public IDataStatement CreateStatement(SQLQuery query)
        {
            if (this.A != null)
            {
                return this.A.CreateStatement(query);
            }
            throw new ParseException("", MessageFormatter.J("Feature is not supported."));
        }

        public PreparedResult PrepareQuery(IDataStatement statement)
        {
            if (this.A != null)
            {
                return this.A.PrepareQuery(statement);
            }
            throw new ParseException("", MessageFormatter.J("Feature is not supported."));
        }

        /// <summary>
        /// The parameters and limit reach A untouched, so any meaning given to limit is decided
        /// there.
        /// </summary>
        public IResultSet ExecuteQuery(IDataStatement statement, QueryParameterCollection parameters, int limit)
        {
            if (this.A != null)
            {
                return this.A.ExecuteQuery(statement, parameters, limit);
            }
            throw new ParseException("", MessageFormatter.J("Feature is not supported."));
        }

        public void TestConnection()
        {
            // s is called before the null check, so it runs even when A is null, and it runs again
            // on every retry.
            s(ConnectionMode.TEST_CONNECTION);
            try
            {
                if (this.A != null)
                {
                    this.A.TestConnection();
                }
            }
            catch (ParseException ex)
            {
                // A ParseException is retried only when yQ matches it against CacheException and U
                // returns non-zero. Any other exception is rethrown by the bare throw, which keeps
                // its original stack trace.
                if (AttributeMatcher.yQ(ex, typeof(CacheException)) && U() != 0)
                {
                    // Sets the oauthexpiresin setting to "1" and then runs TestConnection again
                    // from the top. The nested call's result or exception becomes the outcome of
                    // this call.
                    ConnectionSettings2.o("oauthexpiresin", "1");
                    this.TestConnection();
                    return;
                }
                throw;
            }
        }

        public void Connect()
        {
            // T runs before the forward and even when A is null, so its work happens whether or
            // not a connection is made.
            this.T();
            if (this.A != null)
            {
                this.A.Connect();
            }
        }

        public void Disconnect()
        {
            // With A null, Disconnect does nothing, like the other void methods.
            if (this.A != null)
            {
                this.A.Disconnect();
            }
        }
    }
}
