using System;
using System.ComponentModel;

namespace App.Licensing
{
	/// <summary>
	/// Run-time licence context swapped in while the connection validates: it keeps saved keys for
	/// this process only.
	/// </summary>
	internal sealed class LicenseContextImpl : LicenseContext
	{
		private readonly System.Collections.Hashtable savedKeys = new System.Collections.Hashtable();

		public override LicenseUsageMode UsageMode {
			get { return LicenseUsageMode.Runtime; }
		}

		public override string GetSavedLicenseKey(Type type, System.Reflection.Assembly resourceAssembly) {
			return (string)savedKeys[type.AssemblyQualifiedName];
		}

		public override void SetSavedLicenseKey(Type type, string key) {
			savedKeys[type.AssemblyQualifiedName] = key;
		}
	}
}
