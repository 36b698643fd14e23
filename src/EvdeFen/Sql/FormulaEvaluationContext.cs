using System;
using HubSpotConnector;

namespace EvdeFen.Sql{
	/// <summary>
	/// What a formula needs while it is evaluated over a row; subclasses supply the connection,
	/// converters, comparer, functions and column metadata.
	/// </summary>
	public class FormulaEvaluationContext{
		protected bool _acceptSourceDateTimeString;
		protected LookupTable<string, object> _preEvaluateValues = new LookupTable<string, object>();

		public virtual IDataConnection GetConnection(){
			return null;
		}

		public virtual IValueConverter GetConverter(){
			return null;
		}

		public virtual IValueConverter GetClientConverter(){
			return GetConverter();
		}

		public virtual IValueComparer GetComparer(){
			return null;
		}

		public virtual IFunction GetFunction(SqlFormulaColumn column){
			IDataConnection connection = GetConnection();
			IFunctionResolver resolver = connection == null ? null : connection.GetFunctionResolver(null);
			return resolver == null ? null : resolver.ResolveFunction(column);
		}

		public virtual ColumnInfo GetMetadata(SqlColumn column){
			return null;
		}

		public virtual LookupTable<string, object> GetPreEvaluateValues(){
			return _preEvaluateValues;
		}

		public virtual bool GetAcceptSourceDateTimeString(){
			return _acceptSourceDateTimeString;
		}
	}
}
