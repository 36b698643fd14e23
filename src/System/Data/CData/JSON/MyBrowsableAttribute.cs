using System;

namespace System.Data.CData.JSON
{
	/// <summary>
	/// Marks a connection-string property as one the property grid shows.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, Inherited=false, AllowMultiple=false)]
	public sealed class MyBrowsableAttribute : Attribute {
		public MyBrowsableAttribute() {}
	}
}
