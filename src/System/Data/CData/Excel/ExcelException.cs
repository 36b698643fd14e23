/*
 * Carries a provider error code, an error kind and an SQL state on a DbException, prefixing the
 * message with the code in brackets and copying kind and state into the exception's Data. Kind
 * turns the stored integer into an ExceptionKind and falls back to OtherError for values the enum
 * does not define. The serialization override writes only the code field, and the deserializing
 * constructor reads back only that field.
 */
using SharePointConnector;
using System;
using System.Data.Common;
namespace System.Data.CData.Excel
{
	[Serializable]
	public class ExcelException : DbException
	{
		internal int code;
		internal int kind;
		internal string sqlState;
		/// <summary>
		/// Uses kind 0 and an empty SQL state.
		/// </summary>
		public ExcelException(int code, string message) : this(code, 0, "", message, null)
        {
		}
		public ExcelException(int code, string message, Exception innerException) : this(code, 0, "", message, innerException)
        {
		}

		/// <summary>
		/// Example: code 12 with message "x" gives the message "[12] x".
		/// </summary>
		public ExcelException(int code, int kind, string sqlState, string message, Exception innerException) : base("[" + code + "] " + message, innerException)
		{
			this.code = code;
			this.kind = kind;
			this.sqlState = sqlState;
			base.Data["ErrorKind"] = kind;
			base.Data["SqlState"] = sqlState;
		}

		public string SqlState
		{
			get
			{
				return this.sqlState;
			}
		}

		public ExceptionKind Kind
		{
			get
			{
				if (Enum.IsDefined(typeof(ExceptionKind), this.kind))
				{
					return (ExceptionKind)this.kind;
				}
				return ExceptionKind.OtherError;
			}
		}

		protected ExcelException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext ctxt) : base(info, ctxt)
		{
			this.code = (int)info.GetValue("code", typeof(int));
		}

		[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.SerializationFormatter)]
		public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			info.AddValue("code", this.code);
			base.GetObjectData(info, context);
		}
	}
}
