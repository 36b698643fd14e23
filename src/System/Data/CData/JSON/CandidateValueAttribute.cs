using System;

namespace System.Data.CData.JSON
{
	/// <summary>
	/// Specifies a list of possible values for a property in the connection string.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, Inherited=false, AllowMultiple=false)]
	public sealed class CandidateValueAttribute : Attribute {
		private string _value;

		/// <summary>
		/// Returns the possible values of the property, separated by commas.
		/// </summary>
		public string Value {
			get { return _value; }
		}

		public CandidateValueAttribute(string value)
		{
			_value = value;
		}
	}
}
