using System;
using System.ComponentModel;

namespace App.Licensing
{
	/// <summary>
	/// The licence checks the JSON connection calls. This build holds no activation record and no
	/// key material, so every check refuses: no OEM key, runtime key or installed licence passes,
	/// and no setting, date or start-up path skips the refusal.
	/// </summary>
	internal static class LicenseValidator
	{
		/// <summary>
		/// Code passed back when no licence is installed on this machine.
		/// </summary>
		internal const int NotActivated = 2;

		/// <summary>
		/// Returns the development licence key of the product; throws, since none is installed.
		/// </summary>
		public static string g(int mode, Type type, ref int daysLeft) {
			daysLeft = 0;
			throw Refused(type);
		}

		/// <summary>
		/// Validates the installed licence; sets the error code and throws, since none is installed.
		/// </summary>
		public static void Validate(int mode, Type type, ref int errorCode, ref string sno, bool silent) {
			errorCode = NotActivated;
			sno = "";
			throw Refused(type);
		}

		/// <summary>
		/// No OEM key is accepted by this build.
		/// </summary>
		public static bool IsValidOEMKey(string key) {
			return false;
		}

		/// <summary>
		/// Checks a runtime key for the product; throws for every key, an empty one included.
		/// </summary>
		public static void ValidateActivation(int productId, Type type, string rtk, ref int daysLeft) {
			daysLeft = 0;
			throw Refused(type);
		}

		/// <summary>
		/// Derives a runtime key from the development activation; throws, since there is none.
		/// </summary>
		public static string GetActivationKey(int productId, Type type, ref int daysLeft) {
			daysLeft = 0;
			throw Refused(type);
		}

		/// <summary>
		/// Returns 0 for a valid runtime key, otherwise the error code; every key gets the code.
		/// </summary>
		public static int CheckActivation(int productId, string rtk) {
			return NotActivated;
		}

		private static LicenseException Refused(Type type) {
			return new LicenseException(type, null, MessageFormatter.Format("Could not find a valid license for using {0}. NodeId: {1}", new object[] { type == null ? "this product" : type.Name, LicenseCodec.GetNodeId() }));
		}
	}
}
