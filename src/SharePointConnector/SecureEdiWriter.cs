/*
 * Holds the settings of an EDI writer that signs and encrypts, and routes its log and event calls.
 * PGP settings are delegated to a PgpSettings object. The other settings are fields, readable and
 * writable by name through GetOrSetProperty. The constructor's first argument may supply an
 * IEdiEvents for errors and written files and an ILogSink for log calls; with neither, those calls
 * do nothing except the status log file. Status lines also go to a LogFileWriter ".log" file when
 * the log options contain "status" or "all", and error and warning log calls set flags.
 */
using System;
namespace SharePointConnector 
{
	sealed class SecureEdiWriter : SmimeEncoderBase, ITransactionFieldWriter, ILogSink 
	{
		/// <summary>
		/// HasLogOption matches these by substring.
		/// </summary>
		private static string AllOption = "all";
		private static string StatusOption = "status";
		protected internal LogFileWriter logger;
		private IEdiEvents events;
		private ILogSink logSink;
		private PgpSettings pgp;
		private bool contentTypeInPayload;
		private bool requireEncryption;
		private bool requireSignature;
		private bool errorLogged;
		private bool warningLogged;
		public string SenderId = "";
		public string ReceiverId = "";
		public string Password = "";
		public string ContentType = "";
		public string Username = "";
		public string Version = "";
		public string SenderQualifier = "";
		public string LogFolder = "";
		public string SigningKey = "";
		public string TransactionId = "";
		public byte[] receiptBytes = ProtocolBase.EmptyBytes;
		public string receiptName = "";
		private bool logKeySet = true;
		public string verifyKey = "";
		protected internal string logKey = "";
		protected internal byte[] logBytes = ProtocolBase.EmptyBytes;
		private string timeFormat = "yyyyMMddHHmmss";
		private string timeQualifier = "";
		private string logOptions = "status,errors";
		/// <summary>
		/// The first argument may implement IEdiEvents, ILogSink, both or neither. Each interface
		/// found is kept separately.
		/// </summary>
		public SecureEdiWriter(object c, object i) : base(i)
		{
			if (c is IEdiEvents)
			{
				events = (IEdiEvents) c;
			}
			if (c is ILogSink)
			{
				logSink = (ILogSink) c;
			}
			logger = new LogFileWriter(this);
			pgp = new PgpSettings(this, i);
		}
		public string LogOptions()
		{
			return logOptions;
		}
		public void LogOptions(string i)
		{
			logOptions = i;
		}
		/// <summary>
		/// An ordinal substring test. "all" anywhere enables every option, and the default
		/// "status,errors" enables "status". The setter lowercases the text, so lowercase names
		/// match.
		/// </summary>
		protected internal bool HasLogOption(string i)
		{
			return logOptions.IndexOf(AllOption, StringComparison.Ordinal) != -1 || logOptions.IndexOf(i, StringComparison.Ordinal) != -1;
		}
		public void AppendLog(string s)
		{
			logger.Append(s);
		}
		public void SetSenderQualifier(string s)
		{
			SenderQualifier = s;
		}
		public void SetContentType(string s)
		{
			ContentType = s;
		}
		public string PGPProvider()
		{
			return pgp.GetProvider();
		}
		public void PGPProvider(string o)
		{
			pgp.SetProvider(o);
		}
		public bool RequireEncryption()
		{
			return requireEncryption;
		}
		public void RequireEncryption(bool b)
		{
			requireEncryption = b;
		}
		public bool RequireSignature()
		{
			return requireSignature;
		}
		public void RequireSignature(bool b)
		{
			requireSignature = b;
		}
		public void SetVerifyKey(byte[] c)
		{
			pgp.SetVerifyKey(c);
		}
		public void SetSigningKeyBytes(byte[] c)
		{
			pgp.SetSigningKey(c);
		}
		public void SetLogKey(string e)
		{
			logKeySet = true;
			logKey = e;
		}
		public void SetSigningKey(string o)
		{
			SigningKey = o;
		}
		public void TransactionId2(string b)
		{
			TransactionId = b;
		}
		public string LogFilename()
		{
			return logger.GetFilename();
		}
		public void LogFilename(string o)
		{
			logger.SetFilename(o);
		}
		public override int LogLevel()
		{
			return pgp.GetLogLevel();
		}
		public override void LogLevel(int l)
		{
			pgp.SetLogLevel(l);
		}
		/// <summary>
		/// The key is compared ignoring case. For any other key it returns false and leaves o
		/// unchanged.
		/// </summary>
		public bool TryWriteTransactionId(TextBuilder o, string key)
		{
			if (ByteArrayHelper.EqualsIgnoreCase(key, "TransactionId"))
			{
				o.Append(TransactionId);
			} 
			else
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// A query returns the value as text, and a set stores it and returns "". Keys not listed
		/// go to the base class.
		/// </summary>
		protected internal override string GetOrSetProperty(EdiSettingKey pv)
		{
			if (pv.Is("TimeCFormat"))
			{
				if (pv.IsQuery())
				{
					return timeFormat;
				}
				timeFormat = pv.GetString();
			} 
			else if (pv.Is("TimeCQualifier"))
			{
				if (pv.IsQuery())
				{
					return timeQualifier;
				}
				timeQualifier = pv.GetString();
			} 
			else if (pv.Is("LogFilename"))
			{
				if (pv.IsQuery())
				{
					return LogFilename();
				}
				LogFilename(pv.GetString());
			} 
			else if (pv.Is("ContentTypeInPayload"))
			{
				if (pv.IsQuery())
				{
					return contentTypeInPayload.ToString() ?? "";
				}
				contentTypeInPayload = pv.GetBool();
			} 
			else if (pv.Is("VerifyHeaders"))
			{
				if (pv.IsQuery())
				{
					return pgp.GetVerifyHeaders().ToString() ?? "";
				}
				pgp.SetVerifyHeaders(pv.GetBool());
			} 
			else if (pv.Is("PGPProvider"))
			{
				if (pv.IsQuery())
				{
					return PGPProvider();
				}
				PGPProvider(pv.GetRawString());
			} 
			else if (pv.Is("PGPProviderType"))
			{
				if (pv.IsQuery())
				{
					return "" + (pgp.GetProviderType());
				}
				pgp.SetProviderType(pv.GetInt());
			} 
			else if (pv.Is("ValidatePGPParams"))
			{
				if (pv.IsQuery())
				{
					return pgp.GetValidateParams().ToString() ?? "";
				}
				pgp.SetValidateParams(pv.GetBool());
			} 
			else if (pv.Is("LogLevel"))
			{
				if (pv.IsQuery())
				{
					return "" + (LogLevel());
				}
				LogLevel(pv.GetInt());
			} 
			else if (pv.Is("RequireEncryption"))
			{
				if (pv.IsQuery())
				{
					return RequireEncryption().ToString() ?? "";
				}
				RequireEncryption(pv.GetBool());
			} 
			else if (pv.Is("LogOptions"))
			{
				if (pv.IsQuery())
				{
					return LogOptions();
				}
				// Lowercased with the invariant culture so that HasLogOption's lowercase option
				// names match.
				LogOptions(pv.GetRawString().ToLower(System.Globalization.CultureInfo.InvariantCulture));
			} 
			else if (pv.Is("RequireSignature"))
			{
				if (pv.IsQuery())
				{
					return RequireSignature().ToString() ?? "";
				}
				RequireSignature(pv.GetBool());
			} 
			else
			{
				return base.GetOrSetProperty(pv);
			}
			return "";
		}
		/// <summary>
		/// The sink gets every line. The log file gets a line only when the "status" or "all"
		/// option is set.
		/// </summary>
		public void WriteLogLine(string detail)
		{
			if (logSink != null)
			{
				logSink.WriteLogLine(detail);
			}
			if (HasLogOption(StatusOption))
			{
				logger.Write(".log", detail + ProtocolBase.NewLine);
			}
		}
		public void LogMessage(string cmdName, string state, string[] features)
		{
			if (logSink != null)
			{
				logSink.LogMessage(cmdName, state, features);
			}
		}
		/// <summary>
		/// Records that an error was logged, whether or not a sink exists.
		/// </summary>
		public void LogErrorMessage(string invId, string refNum)
		{
			if (logSink != null)
			{
				logSink.LogErrorMessage(invId, refNum);
			}
			errorLogged = true;
		}
		public void LogWarningMessage(string mdn, string msgId, string mic)
		{
			if (logSink != null)
			{
				logSink.LogWarningMessage(mdn, msgId, mic);
			}
			warningLogged = true;
		}
		public void LogProgress(string cmdName, int state)
		{
			if (logSink != null)
			{
				logSink.LogProgress(cmdName, state);
			}
		}
		public void LogStatistics(long cmdSt, int state, int result, bool[] f)
		{
			if (logSink != null)
			{
				logSink.LogStatistics(cmdSt, state, result, f);
			}
		}
		/// <summary>
		/// Errors reach only the IEdiEvents object and are dropped when there is none.
		/// </summary>
		public override void OnError(int i, string s)
		{
			if (events != null)
			{
				events.OnError(i, s);
			}
		}
		public void WriteFile(string s, byte[] b)
		{
			if (events != null)
			{
				events.OnFileWritten(s, b);
			}
		}
    }
}
