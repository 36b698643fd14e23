using System;

namespace App.Licensing
{
	/// <summary>
	/// A date/time parameter value with the kind the SQL side reads it as: 0 timestamp, 1 date, 2 time.
	/// </summary>
	internal sealed class DateTimeParameter
	{
		public readonly DateTime Value;
		private int type;

		public DateTimeParameter(DateTime value) {
			Value = value;
		}

		public void setType(int type) {
			this.type = type;
		}

		public int GetKind() {
			return type;
		}
	}
}
