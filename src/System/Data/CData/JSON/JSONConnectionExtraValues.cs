/*
 * Supplies licenses for JSON connections. At runtime a readable saved key becomes the license and
 * is copied onto the connection; otherwise, including at design time, a key from the validator is
 * saved to the context and a license built from null is returned.
 */
using System;
using System.Text;
using System.Data;
using System.Data.Common;
using System.ComponentModel;

namespace System.Data.CData.JSON {
	internal sealed class JSONConnectionExtraValues : LicenseProvider {

		public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions) {
			if (null == context) {
				return null;
			}

			License lic = null;
			if (context.UsageMode == LicenseUsageMode.Runtime){
				string key = null;
				try {
					key = context.GetSavedLicenseKey(type, null);
				} catch (Exception) {
				}
				if(key != null) {
					// The key is encoded with the default encoding plus a trailing null character.
					lic = new App.Licensing.EncodedLicense(System.Text.Encoding.Default.GetBytes(key + "\0"));
					// Assumes instance is a JSONConnection; the cast throws otherwise.
					JSONConnection conn = (JSONConnection)instance;
					conn.RuntimeLicense = key;
				}
				if (lic != null) {
					return lic;
				}
			}

			int daysLeft = 0;
			if (lic == null){
				string key = null;
				try {
					key = App.Licensing.LicenseValidator.g(1, type, ref daysLeft);
				} catch (Exception) {
				}
				if(key != null) {
					context.SetSavedLicenseKey(type, key);
				}
			}

			return new App.Licensing.EncodedLicense(null);
		}
	}
}
