/*
 * Forwards most connection calls to inner, but keeps its own multi-entry "Server" and "Port"
 * values and switches between them. SetConnectionProperty stores a value as a local list and turns
 * on clusterEnabled when WnC.iD with "," yields more than one piece; any other value goes to
 * inner. GetConnectionProperty then answers Server and Port with the entry at currentIndex. S
 * examines a caught exception and, when it is judged a connection loss, SwitchServer advances
 * currentIndex, testing each candidate through the given data access. GE stores a disconnect error
 * in lastError, so a later S call can still switch servers when its own exception is not
 * recognised.
 */
using System;
using EvdeFen.Sql;
using rxo220k;

namespace rxo220k
{
	internal class WEz : WvG, IDataConnection, aGH, IBQ
	{
		private WvG inner;
		/// <summary>
		/// Index into servers, and into ports when present. SwitchServer moves it and
		/// GetConnectionProperty reads it.
		/// </summary>
		private int currentIndex;
		private bool clusterEnabled;
		private JIa<string> ports;
		private JIa<string> servers;
		/// <summary>
		/// Set by GE and cleared after a successful switch. S falls back to it when the current
		/// exception gives no reason to switch.
		/// </summary>
		private Exception lastError = null;

		/// <summary>
		/// Returns false at once unless clusterEnabled is set and servers exists; a ports list
		/// alone does not count. Otherwise it walks the InnerException chain looking for an aCf, or
		/// an IQy with the matching message. The walk stops at the first hit, or with ex2 null when
		/// the chain ends.
		/// </summary>
		public bool S(Exception ex, IDataAccess iDataAccess)
		{
			if (!this.clusterEnabled || this.servers == null)
			{
				return false;
			}
			Exception ex2 = ex;
			while (ex2 != null && !(ex2 is aCf))
			{
				// The "actively refused" text is read from the message of the exception being
				// inspected.
				if (ex2 is aCf || (ex2 is IQy && ex2.Message.ToLower().Contains("actively refused")))
				{
					break;
				}
				ex2 = ex2.InnerException;
			}
			if (ex2 != null)
			{
				return this.SwitchServer(ex, iDataAccess);
			}
			// With no matching exception in the chain, a stored aCf from GE still triggers a
			// switch, and it is passed as the cause to log.
			return this.lastError != null && this.lastError is aCf && this.SwitchServer(this.lastError, iDataAccess);
		}

		public string GetCatalogName()
		{
			return this.inner.GetCatalogName();
		}

		public string GetSchemaName()
		{
			return this.inner.GetSchemaName();
		}

		public JIa<string> ListConnectionPropertyNames()
		{
			return this.inner.ListConnectionPropertyNames();
		}

		public IDataAccess Ij()
		{
			return this.inner.Ij();
		}

		public IDataAccess IW()
		{
			return this.inner.IW();
		}

		public WHR Ih()
		{
			return this.inner.Ih();
		}

		public llm CR(bool flag)
		{
			return this.inner.CR(flag);
		}

		public Wzv IL()
		{
			return this.inner.IL();
		}

		public string GetConnectionProperty(string text)
		{
			// If only a ports list exists, clusterEnabled is on but servers is null, so "Server"
			// is still answered by inner.
			if (this.clusterEnabled && this.servers != null && WnC.Ep(text, "Server"))
			{
				return this.servers.XG(this.currentIndex);
			}
			if (this.clusterEnabled && this.ports != null && WnC.Ep(text, "Port"))
			{
				return this.ports.XG(this.currentIndex);
			}
			return this.inner.GetConnectionProperty(text);
		}

		public object CU(DbOptions dbOptions)
		{
			return this.inner.CU(dbOptions);
		}

		public bool OC(string text, bool flag)
		{
			return this.inner.OC(text, flag);
		}

		public int OI(string text, int num)
		{
			return this.inner.OI(text, num);
		}

		public string Oj(DbOptions dbOptions, string text)
		{
			return this.inner.Oj(dbOptions, text);
		}

		public bool Oh(DbOptions dbOptions, bool flag)
		{
			return this.inner.Oh(dbOptions, flag);
		}

		public int OL(DbOptions dbOptions, int num)
		{
			return this.inner.OL(dbOptions, num);
		}

		public bool Cv(string text)
		{
			return this.inner.Cv(text);
		}

		public string jm()
		{
			return this.inner.jm();
		}

		public string[] OW(DbOptions dbOptions, string[] array)
		{
			return this.inner.OW(dbOptions, array);
		}

		public SourceDataTimeFormats jP()
		{
			return this.inner.jP();
		}

		public WPS Ib()
		{
			return this.inner.Ib();
		}

		public WPS Iz()
		{
			return this.inner.Iz();
		}

		public void SetConnectionProperty(string text, string text2)
		{
			// A single value falls through to inner unchanged. Each multi-entry value replaces the
			// previous list. Nothing here sets clusterEnabled back to false.
			if (WnC.Ep(text, "Server"))
			{
				string[] array = WnC.iD(text2, true, ",");
				if (array.Length > 1)
				{
					this.servers = new JIa<string>();
					for (int i = 0; i < array.Length; i++)
					{
						this.servers.Add(array[i]);
					}
					if (!this.clusterEnabled && this.servers.XD() > 0)
					{
						this.clusterEnabled = true;
					}
					return;
				}
			}
			else if (WnC.Ep(text, "Port"))
			{
				string[] array2 = WnC.iD(text2, true, ",");
				if (array2.Length > 1)
				{
					this.ports = new JIa<string>();
					for (int j = 0; j < array2.Length; j++)
					{
						this.ports.Add(array2[j]);
					}
					if (!this.clusterEnabled && this.ports.XD() > 0)
					{
						this.clusterEnabled = true;
					}
					return;
				}
			}
			this.inner.SetConnectionProperty(text, text2);
		}

		public CatalogInfo[] GetCatalogs()
		{
			return this.inner.GetCatalogs();
		}

		public SchemaInfo[] GetSchemas(string text)
		{
			return this.inner.GetSchemas(text);
		}

		public TableInfo[] GetTables(string text, string text2, string text3)
		{
			return this.inner.GetTables(text, text2, text3);
		}

		public TableInfo[] GetViews(string text, string text2, string text3)
		{
			return this.inner.GetViews(text, text2, text3);
		}

		public ColumnInfo[] GetColumns(string text, string text2, string text3)
		{
			return this.inner.GetColumns(text, text2, text3);
		}

		public SpInfo[] GetProcedures(string text, string text2, string text3)
		{
			return this.inner.GetProcedures(text, text2, text3);
		}

		public SpParameterInfo[] GetProcedureParameters(string text, string text2, string text3)
		{
			return this.inner.GetProcedureParameters(text, text2, text3);
		}

		public object GetDbOption(DbOptions dbOptions)
		{
			return this.inner.GetDbOption(dbOptions);
		}

		public FormulaEvaluationContext IR()
		{
			return this.inner.IR();
		}

		public NormalizationOption Ik()
		{
			return this.inner.Ik();
		}

		public IFormulaBuilder In()
		{
			return this.inner.In();
		}

		public void RegisterFunction(IFunction function)
		{
			this.inner.RegisterFunction(function);
		}

		public IFunctionResolver GetFunctionResolver(SqlStatement sqlStatement)
		{
			return this.inner.GetFunctionResolver(sqlStatement);
		}

		public IQueryEvaluation Is()
		{
			return this.inner.Is();
		}

		public aRf IA()
		{
			return this.inner.IA();
		}

		public object Ck(Type type)
		{
			return this.inner.Ck(type);
		}

		public void PX(string text, int num, string text2, string text3)
		{
			this.inner.PX(text, num, text2, text3);
		}

		public void IF()
		{
		}

		public void PT(string text, string text2, string text3)
		{
		}

		public JIR<string, WmB> Cn(SqlStatement sqlStatement)
		{
			return this.inner.Cn(sqlStatement);
		}

		public Wmm IU()
		{
			return this.inner.IU();
		}

		public uint Iv()
		{
			return 0u;
		}

		public WEK ID()
		{
			return this.inner.ID();
		}

		public void IE()
		{
		}

		public Wfz IT()
		{
			return null;
		}

		public JIa<string> CF(string text)
		{
			return this.inner.CF(text);
		}

		public ILogger GetLogger()
		{
			return this.inner.GetLogger();
		}

		public void Gv(int num, string text)
		{
		}

		public void XX(string text, int num, string text2)
		{
		}

		public void GD(byte[] array, bool flag)
		{
		}

		public void GE(int num, string text)
		{
			// The arguments are ignored; any call just records a fresh aCf for S to find later.
			this.lastError = new aCf("ClusterConnection", "Connection disconnected.");
		}

		public void GT(int num, string text)
		{
		}

		public void nG()
		{
		}

		public void PW(byte[] array, string text, string text2, string text3, bool[] array2)
		{
		}

		public void kU(string text)
		{
		}

		/// <summary>
		/// Tries each other server once, never retesting the starting one. Example with 3 servers
		/// and currentIndex 1: index 2 is tried; if it fails, index 0 (3 % 3) is tried; if that
		/// fails too, next becomes 4, and 4 % 3 equals the start, so the loop stops. The result is
		/// false and currentIndex is left at 0, the last one tried.
		/// </summary>
		private bool SwitchServer(Exception ex, IDataAccess iDataAccess)
		{
			bool result = false;
			int start = this.currentIndex;
			int next = start + 1;
			while (next % this.servers.XD() != start % this.servers.XD())
			{
				this.currentIndex = next % this.servers.XD();
				next++;
				try
				{
					iDataAccess.TestConnection();
					result = true;
					break;
				}
				catch (Exception)
				{
				}
			}
			if (result)
			{
				JWR jWR = new JWR();
				string text = this.servers.XG(this.currentIndex);
				// Without a ports list, the logged port comes from inner's own "Port" property.
				string text2 = this.ports != null ? this.ports.XG(this.currentIndex) : this.inner.GetConnectionProperty("Port");
				jWR.zj("Switch to Server [").zj(text).zj(":").zj(text2).zj("], caused by [").zj(WnC.vp(ex)).zj("]");
				ILogger logger = this.inner.GetLogger();
				if (logger != null)
				{
					logger.Log(2, "[ |Q-Id]\t[INFO|Connec] Cluster", jWR.ToString(), "INFO", "Connec");
				}
				// Cleared only after a successful switch. A failed search keeps the stored error
				// for the next S call.
				this.lastError = null;
			}
			return result;
		}

		public void Os(string text, int num)
		{
		}

		public void OA(Exception ex, int num)
		{
		}
	}
}
