using System;

namespace EvdeFen.Sql{
	/// <summary>
	/// A literal value, or a parameter marker (? or @name) whose value is bound later by
	/// UpdateValue.
	/// </summary>
	public class SqlValueExpression : SqlExpression{
		private string _parameterName;
		private SqlValue _value;

		public SqlValueExpression(SqlValueType valueType, string value){
			_value = new SqlValue(valueType, value);
		}

		public SqlValueExpression(SqlValueType valueType, object value){
			_value = new SqlValue(valueType, value);
		}

		public SqlValueExpression(SqlValue value){
			_value = value ?? SqlValue.GetNullValueInstance();
		}

		/// <summary>
		/// A parameter marker: "?" or a name with its marker (@name, :name).
		/// </summary>
		public SqlValueExpression(string parameterName){
			_parameterName = parameterName;
		}

		public SqlValueExpression(string parameterName, SqlValue value){
			_parameterName = parameterName;
			_value = value;
		}

		public bool IsParameter(){
			return _parameterName != null;
		}

		public bool IsAnonymousParameter(){
			return _parameterName == "?";
		}

		public string GetParameterName(){
			return _parameterName;
		}

		public void UpdateValue(SqlValue value){
			_value = value;
		}

		public object GetParameterValue(){
			return _value == null ? null : _value.GetOriginalValue();
		}

		public string GetParameterValueAsString(){
			return _value == null ? null : _value.GetValueAsString(null);
		}

		/// <summary>
		/// A literal is evaluatable; a parameter once a value is bound to it.
		/// </summary>
		public override bool IsEvaluatable(){
			return _value != null;
		}

		public override SqlValue Evaluate(){
			return _value ?? SqlValue.GetNullValueInstance();
		}

		public override object Clone(){
			return MemberwiseClone();
		}

		/// <summary>
		/// A copy standing for the parameter named parameterName.
		/// </summary>
		public SqlValueExpression Clone(string parameterName){
			SqlValueExpression copy = (SqlValueExpression)MemberwiseClone();
			copy._parameterName = parameterName;
			return copy;
		}
	}
}
