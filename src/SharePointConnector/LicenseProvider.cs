using System;
using System.ComponentModel;

namespace SharePointConnector {
  /// <summary>
  /// The licence check of the connection. No key is accepted: the key formats and the signatures
  /// that would verify them are not part of this code base, so every check refuses.
  /// </summary>
  internal static class LicenseProvider {
    public static bool ValidateOemKey(string key) { return false; }

    /// <summary>Refuses every runtime key.</summary>
    public static void ValidateRuntimeLicense(int productId, Type type, string runtimeKey, ref int daysLeft) {
      daysLeft = 0;
      throw new LicenseException(type, null, "No valid license was found for this product (id " + productId + ").");
    }

    public static string GetRuntimeLicense(int productId, Type type, ref int daysLeft) {
      daysLeft = 0;
      throw new LicenseException(type, null, "No development license is installed, so no runtime key can be derived.");
    }

    /// <summary>The licence the product runs under, as ProviderInfo reports it: none is installed.</summary>
    public static string f() { return "No license installed."; }

    /// <summary>The serial number of the installed licence; refuses, since none is installed.</summary>
    public static string D(string product, string key, string node) {
      throw new LicenseException(typeof(LicenseProvider), null, "No license is installed, so there is no serial number.");
    }

    /// <summary>The details of the installed licence; refuses, since none is installed.</summary>
    public static LicenseDetails D() {
      throw new LicenseException(typeof(LicenseProvider), null, "No license is installed.");
    }

    /// <summary>0 for a valid key; every key is refused with 1.</summary>
    public static int CheckRuntimeLicense(int productId, string runtimeKey) { return 1; }
  }
}
