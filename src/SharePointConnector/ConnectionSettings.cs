/*
 * Keeps one full set of connection options in members inherited from ConnectionPropertiesBase, and
 * lets callers reset, list, test, read, write and canonicalize them by name, or hand their current
 * values to a PropertyDictionary. Most methods walk a fixed chain of NameComparer tests against
 * literal names and act on the first hit. Two spellings are in use: spaced display names such as
 * "AWS Region", and compact ones such as "AWSRegion" or "awsregion". Each method fixes which of
 * them it tests. The defaults in ResetToDefaults and TryResetSetting must match literal for
 * literal, and a new option needs an entry in every method.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace SharePointConnector {
  /// <summary>
  /// The class declares no fields of its own, only overrides. Every value it reads or writes lives
  /// in the base type, so the reset, accessor and property-passing methods all act on one shared
  /// instance state. Nothing here synchronizes that state, so concurrent calls on a single instance
  /// are not coordinated by this class. A TrySetSetting running alongside AddDefaultSettings may or
  /// may not be reflected in what that method passes on.
  /// </summary>
  internal sealed class ConnectionSettings : ConnectionPropertiesBase {
    /// <summary>
    /// Assigns each setting its built-in value directly, with no reads and no name lookups, so all
    /// values stored earlier through TrySetSetting are overwritten at once. Text settings get
    /// string literals, switches get true or false, and numeric settings get integer literals.
    /// AddDefaultSettings passes on the fields' current values, so running this first is what makes
    /// that method hand out built-in defaults rather than whatever was last stored. Example: after
    /// TrySetSetting("timeout", 5) and then this call, TryGetSetting("timeout") yields 60.
    /// </summary>
    public override void ResetToDefaults() {
      // Text settings start as the empty string rather than null, which keeps the ToString calls
      // in AddDefaultSettings from dereferencing null. After a reset, TryGetSetting("accesskey")
      // returns "". A later TrySetSetting with a null value also lands on "", because
      // Convert.ToString of a null object returns an empty string.
      p = "";
      // Switches are plain booleans. AddDefaultSettings renders this one as "False", because
      // bool.ToString capitalizes. TryGetSetting returns it boxed, so a caller needs an unboxing
      // cast or Convert.ToBoolean to use it, and casting the boxed value to string throws
      // InvalidCastException.
      W = false;
      o = true;
      // Authentication text settings such as Auth Key, Auth Scheme and Auth Token all start empty.
      // Nothing in this method links them, so each can be set or reset on its own through the
      // name-based methods without disturbing the others.
      U = "";
      K = "";
      l = "";
      R = "";
      t = "";
      i = "";
      // The AWS region default is a symbolic upper-case word, not a region code. TrySetSetting
      // later accepts any text for this setting without checking it against such words.
      // TryResetSetting repeats this exact literal, so both places must change together or a full
      // reset and a single reset will disagree.
      m = "NORTHERNVIRGINIA";
      kxo = "";
      n = "";
      X = "";
      f = "";
      // Azure Environment follows the same pattern with its own upper-case literal. After a reset,
      // any string comparison on this setting sees exactly "GLOBAL", including its case, because
      // no normalization is applied on assignment here or in TrySetSetting.
      B = "GLOBAL";
      y = "";
      h = "";
      Q = "";
      C = "";
      // Buffer Changes is one of the switches that start enabled. After a reset,
      // TryGetSetting("bufferchanges") yields a boxed true, and AddDefaultSettings passes "True"
      // for it when the BufferChanges key is absent.
      kxp = true;
      // The charset default is stored as a name string, not as an encoding object. No encoding
      // lookup happens anywhere in this class, so a value passed through TrySetSetting("charset",
      // ...) is kept as text even if it names no real encoding.
      kxr = "UTF-8";
      kxs = "";
      // Connection Type defaults to "Auto" in mixed case, while Proxy SSL Type defaults to "AUTO"
      // in upper case. Each literal is kept verbatim in both ResetToDefaults and TryResetSetting,
      // so copying one setting's literal into the other would change what AddDefaultSettings
      // passes on for it.
      j = "Auto";
      Z = "";
      Up = "";
      UU = "";
      UK = "";
      // Empty Value Mode and Null Value Mode default to different words: "ReadAsEmpty" here and
      // "ReadAsNull" for the null mode below. They are independent fields, so resetting one
      // through TryResetSetting leaves the other exactly as it was.
      Ul = "ReadAsEmpty";
      Y = false;
      UR = "";
      Ut = "";
      // Firewall Port starts at 0 while Proxy Port starts at 80, so the two ports do not share a
      // default. AddDefaultSettings renders this one as the text "0", and TryGetSetting returns it
      // as a boxed integer, not as a string.
      kxu = 0;
      Ui = "";
      Um = "NONE";
      Uo = "";
      Un = "";
      // Generate Schema Files holds a word rather than a switch, even though many yes-or-no style
      // settings here are booleans. TrySetSetting converts its value with Convert.ToString, so
      // passing the bool true stores the text "True", not a word like this default.
      UX = "Never";
      x = false;
      // Header is kept as text, not as a bool. The default is lower-case "true", but TrySetSetting
      // with the bool true stores Convert.ToString(true), which is "True". The same logical value
      // can therefore sit in this field in two casings, depending on how it arrived.
      // AddDefaultSettings passes on whichever casing is current.
      Uf = "true";
      e = false;
      kxv = true;
      q = false;
      kxw = false;
      H = false;
      // The Kerberos settings, from KDC through Ticket Cache, are all plain text that starts
      // empty. TrySetSetting stores each through Convert.ToString, so a realm, SPN or file path is
      // kept exactly as the caller wrote it, including case and spacing.
      Uy = "";
      Uh = "";
      UQ = "";
      UC = "";
      Us = "";
      UE = "";
      Ua = "";
      UV = "";
      UD = "";
      // Max Rows is the one negative built-in default here. It travels as the boxed integer -1
      // through TryGetSetting and as the text "-1" through AddDefaultSettings, and
      // TryResetSetting("Max Rows") restores it.
      kxy = -1;
      Ug = "";
      UZ = "";
      Kp = "";
      KU = "ReadAsNull";
      KK = "";
      Kt = "";
      Ki = "";
      Km = "";
      Ko = "";
      // OAuth Grant Type and OAuth Password Grant Mode are separate text fields with separate
      // defaults: "CODE" here and "Post" further down. Their casing differs, and TryResetSetting
      // reproduces each casing exactly.
      KX = "CODE";
      r = true;
      Kf = "";
      KB = "";
      // Three subject settings default to the single character "*": OAuth JWT Cert Subject here,
      // and SSH Client Cert Subject and SSL Client Cert Subject below. They are distinct fields,
      // so changing one through TrySetSetting leaves the other two at "*".
      Ky = "*";
      // The OAuth JWT certificate type defaults to "PEMKEY_BLOB", while the SSH client certificate
      // type defaults to "PEMKEY_FILE". The two look alike but differ, and each has a matching
      // literal in TryResetSetting that must stay in step with its line here.
      Kh = "PEMKEY_BLOB";
      KQ = "";
      KC = "";
      Ks = "";
      KE = "Post";
      KV = "";
      KW = "";
      // OAuth Version is text, so the default "2.0" keeps its trailing zero. If TrySetSetting
      // receives the number 2.0 instead of a string, it stores Convert.ToString(2.0), which is
      // "2". A numeric argument therefore does not reproduce this default, while the string "2.0"
      // does.
      KZ = "2.0";
      lp = "";
      // Orientation defaults to the mixed-case word "Vertical". Like the other word-valued
      // settings it is text, so TrySetSetting("orientation", ...) accepts any string, and
      // TryResetSetting("Orientation") puts this exact literal back.
      lU = "Vertical";
      lK = "";
      ll = "";
      lR = "";
      // Proxy Auth Scheme defaults to "BASIC", while the general Auth Scheme above defaults to the
      // empty string. The two are separate fields, and neither takes its value from the other
      // anywhere in this class.
      lt = "BASIC";
      G = true;
      li = "";
      lm = "";
      // Proxy Port defaults to 80. TrySetSetting replaces it through Convert.ToInt32, so "8080"
      // and 8080 both store 8080, while "80.5" throws a FormatException and leaves 80 in place.
      kyc = 80;
      lo = "";
      ln = "AUTO";
      lX = "";
      lf = "";
      u = true;
      lB = "";
      // Row Scan Depth defaults to 15 and, like the other integers, accepts any Int32 through
      // TrySetSetting. A double 15.5 converts to 16 and 14.5 converts to 14, because
      // Convert.ToInt32 rounds halves to the even neighbour.
      S = 15;
      lh = "";
      lQ = "";
      // The edition default is the single token "SharePointOnline" with no spaces. It is a value,
      // and it is independent of the spaced display name "Share Point Edition" under which the
      // setting is listed and reset.
      lC = "SharePointOnline";
      kyd = false;
      // Skip Top starts at 0. It is an integer setting like Max Rows, so AddDefaultSettings hands
      // on "0" for it when the SkipTop key is absent, and TryGetSetting returns a boxed integer.
      kye = 0;
      // SSH Auth Mode defaults to the text "Password". That is a mode value, not a reference to
      // the Password setting, which is a separate field whose default above is the empty string.
      ls = "Password";
      lE = "";
      la = "";
      lV = "*";
      lW = "PEMKEY_FILE";
      lD = "";
      lj = "";
      lg = "";
      lZ = "";
      Rp = "*";
      // The SSL client cert type defaults to "USER" rather than to one of the PEMKEY_ words used
      // by the OAuth JWT and SSH cert types. The three cert-type settings therefore start from
      // three different values, and SSL Mode on the next line has its own default, "AUTOMATIC".
      RU = "USER";
      RK = "AUTOMATIC";
      Rl = "";
      RR = "";
      Rt = "";
      Ri = "";
      Rm = "";
      Ro = "";
      // Temporary Token Duration is held as the text "3600", not as an integer like Timeout.
      // TrySetSetting stores Convert.ToString(value) without parsing, so 7200 becomes "7200" and a
      // non-numeric string is kept as well. TryGetSetting returns a string for this setting, not a
      // boxed number.
      Rn = "3600";
      // Timeout defaults to the integer 60, so unlike Temporary Token Duration it passes through
      // Convert.ToInt32 on every TrySetSetting. "90" stores 90, and "ninety" throws before the
      // field changes.
      kyf = 60;
      RX = "ColumnFormat";
      Rf = "";
      // The switches near the end of the list default to false, false and then true for Use
      // Virtual Hosting. Defaults among switches are mixed, so none can be assumed false without
      // checking its assignment here.
      kyh = false;
      kyi = false;
      RB = "";
      Ry = "";
      kyj = true;
      // Views is the last assignment, and it is also the last entry in GetSettingNames and in
      // every name chain below. Keeping one order across all methods makes it easy to check that a
      // setting appears everywhere it must.
      RQ = "";
    }

    /// <summary>
    /// Restores one setting, chosen by its spaced display name, to the same literal ResetToDefaults
    /// uses, and returns true. Any other name returns false with no field touched. Only spaced
    /// literals are tested here, so "ProxyPort" reaches a match only if NameComparer treats it as
    /// equal to "Proxy Port". Example: after TrySetSetting("proxyport", 8080),
    /// TryResetSetting("Proxy Port") puts 80 back, and TryGetSetting("proxyport") then yields 80.
    /// </summary>
    public override bool TryResetSetting(string name) {
      // A match returns immediately, so one call resets at most one field. The order of the tests
      // matters only if NameComparer ever treats two of these literals as equal, and in that case
      // the earlier test wins.
      if (NameComparer.Compare(name, "Access Key") == 0) {
        p = "";
        return true;
      }
      if (NameComparer.Compare(name, "Aggregate Files") == 0) {
        W = false;
        return true;
      }
      // Switch settings are reset to boolean literals. Allow Formula goes back to true, so a reset
      // can turn a switch on as well as off, depending on its built-in value.
      if (NameComparer.Compare(name, "Allow Formula") == 0) {
        o = true;
        return true;
      }
      if (NameComparer.Compare(name, "Auth Key") == 0) {
        U = "";
        return true;
      }
      if (NameComparer.Compare(name, "Auth Scheme") == 0) {
        K = "";
        return true;
      }
      if (NameComparer.Compare(name, "Auth Token") == 0) {
        l = "";
        return true;
      }
      if (NameComparer.Compare(name, "AWS Access Key") == 0) {
        R = "";
        return true;
      }
      if (NameComparer.Compare(name, "AWS External Id") == 0) {
        t = "";
        return true;
      }
      if (NameComparer.Compare(name, "AWS Principal ARN") == 0) {
        i = "";
        return true;
      }
      // This literal duplicates the AWS Region default in ResetToDefaults. If only one copy
      // changes, a full reset and a single reset of "AWS Region" leave different values in the
      // field.
      if (NameComparer.Compare(name, "AWS Region") == 0) {
        m = "NORTHERNVIRGINIA";
        return true;
      }
      if (NameComparer.Compare(name, "AWS Role ARN") == 0) {
        kxo = "";
        return true;
      }
      if (NameComparer.Compare(name, "AWS Secret Key") == 0) {
        n = "";
        return true;
      }
      if (NameComparer.Compare(name, "AWS Session Token") == 0) {
        X = "";
        return true;
      }
      if (NameComparer.Compare(name, "Azure Access Key") == 0) {
        f = "";
        return true;
      }
      if (NameComparer.Compare(name, "Azure Environment") == 0) {
        B = "GLOBAL";
        return true;
      }
      if (NameComparer.Compare(name, "Azure Shared Access Signature") == 0) {
        y = "";
        return true;
      }
      if (NameComparer.Compare(name, "Azure Storage Account") == 0) {
        h = "";
        return true;
      }
      if (NameComparer.Compare(name, "Azure Tenant") == 0) {
        Q = "";
        return true;
      }
      if (NameComparer.Compare(name, "Browsable Schemas") == 0) {
        C = "";
        return true;
      }
      if (NameComparer.Compare(name, "Buffer Changes") == 0) {
        kxp = true;
        return true;
      }
      // One-word settings such as Charset use the same capitalized spelling here, in
      // GetSettingNames, in IsKnownSetting and in GetCanonicalName. Only TryGetSetting and
      // TrySetSetting test the lower-case "charset".
      if (NameComparer.Compare(name, "Charset") == 0) {
        kxr = "UTF-8";
        return true;
      }
      if (NameComparer.Compare(name, "Client Culture") == 0) {
        kxs = "";
        return true;
      }
      if (NameComparer.Compare(name, "Connection Type") == 0) {
        j = "Auto";
        return true;
      }
      if (NameComparer.Compare(name, "Culture") == 0) {
        Z = "";
        return true;
      }
      if (NameComparer.Compare(name, "Custom Headers") == 0) {
        Up = "";
        return true;
      }
      if (NameComparer.Compare(name, "Custom Url Params") == 0) {
        UU = "";
        return true;
      }
      if (NameComparer.Compare(name, "Define Tables") == 0) {
        UK = "";
        return true;
      }
      // Empty Value Mode is reset on its own. Null Value Mode keeps whatever it holds until its
      // own name is passed or ResetToDefaults runs.
      if (NameComparer.Compare(name, "Empty Value Mode") == 0) {
        Ul = "ReadAsEmpty";
        return true;
      }
      if (NameComparer.Compare(name, "Enable Ole Db Compatibility") == 0) {
        Y = false;
        return true;
      }
      if (NameComparer.Compare(name, "Excel File") == 0) {
        UR = "";
        return true;
      }
      if (NameComparer.Compare(name, "Firewall Password") == 0) {
        Ut = "";
        return true;
      }
      // Resetting an integer setting assigns an integer literal directly, so no conversion can
      // fail on this path. The field is back to 0, and a later AddDefaultSettings passes "0" on if
      // the FirewallPort key is absent.
      if (NameComparer.Compare(name, "Firewall Port") == 0) {
        kxu = 0;
        return true;
      }
      if (NameComparer.Compare(name, "Firewall Server") == 0) {
        Ui = "";
        return true;
      }
      if (NameComparer.Compare(name, "Firewall Type") == 0) {
        Um = "NONE";
        return true;
      }
      if (NameComparer.Compare(name, "Firewall User") == 0) {
        Uo = "";
        return true;
      }
      if (NameComparer.Compare(name, "Folder Id") == 0) {
        Un = "";
        return true;
      }
      if (NameComparer.Compare(name, "Generate Schema Files") == 0) {
        UX = "Never";
        return true;
      }
      if (NameComparer.Compare(name, "Has Cross Sheet References") == 0) {
        x = false;
        return true;
      }
      // Header returns to the lower-case text "true" even if it was last set to "True" through a
      // bool. A reset can therefore change the field's casing while leaving the same word in
      // place.
      if (NameComparer.Compare(name, "Header") == 0) {
        Uf = "true";
        return true;
      }
      if (NameComparer.Compare(name, "Ignore Calc Error") == 0) {
        e = false;
        return true;
      }
      if (NameComparer.Compare(name, "Include Custom Names") == 0) {
        kxv = true;
        return true;
      }
      if (NameComparer.Compare(name, "Include Dropbox Team Resources") == 0) {
        q = false;
        return true;
      }
      if (NameComparer.Compare(name, "Include Items From All Drives") == 0) {
        kxw = false;
        return true;
      }
      if (NameComparer.Compare(name, "Include Subdirectories") == 0) {
        H = false;
        return true;
      }
      if (NameComparer.Compare(name, "Kerberos KDC") == 0) {
        Uy = "";
        return true;
      }
      if (NameComparer.Compare(name, "Kerberos Keytab File") == 0) {
        Uh = "";
        return true;
      }
      if (NameComparer.Compare(name, "Kerberos Realm") == 0) {
        UQ = "";
        return true;
      }
      if (NameComparer.Compare(name, "Kerberos Service KDC") == 0) {
        UC = "";
        return true;
      }
      if (NameComparer.Compare(name, "Kerberos Service Realm") == 0) {
        Us = "";
        return true;
      }
      if (NameComparer.Compare(name, "Kerberos SPN") == 0) {
        UE = "";
        return true;
      }
      if (NameComparer.Compare(name, "Kerberos Ticket Cache") == 0) {
        Ua = "";
        return true;
      }
      if (NameComparer.Compare(name, "Location") == 0) {
        UV = "";
        return true;
      }
      if (NameComparer.Compare(name, "Log Modules") == 0) {
        UD = "";
        return true;
      }
      // Max Rows returns to -1. Nothing in this method checks what the field held before, so
      // resetting a setting that already has its default value still returns true.
      if (NameComparer.Compare(name, "Max Rows") == 0) {
        kxy = -1;
        return true;
      }
      if (NameComparer.Compare(name, "Metadata Discovery URI") == 0) {
        Ug = "";
        return true;
      }
      if (NameComparer.Compare(name, "MFA Serial Number") == 0) {
        UZ = "";
        return true;
      }
      if (NameComparer.Compare(name, "MFA Token") == 0) {
        Kp = "";
        return true;
      }
      if (NameComparer.Compare(name, "Null Value Mode") == 0) {
        KU = "ReadAsNull";
        return true;
      }
      // Null Values resets to an empty string. It is a separate setting from Null Value Mode just
      // above, and each literal is compared on its own, so "Null Value" matches neither unless
      // NameComparer says it does.
      if (NameComparer.Compare(name, "Null Values") == 0) {
        KK = "";
        return true;
      }
      if (NameComparer.Compare(name, "OAuth Access Token URL") == 0) {
        Kt = "";
        return true;
      }
      if (NameComparer.Compare(name, "OAuth Authorization URL") == 0) {
        Ki = "";
        return true;
      }
      if (NameComparer.Compare(name, "OAuth Client Id") == 0) {
        Km = "";
        return true;
      }
      if (NameComparer.Compare(name, "OAuth Client Secret") == 0) {
        Ko = "";
        return true;
      }
      if (NameComparer.Compare(name, "OAuth Grant Type") == 0) {
        KX = "CODE";
        return true;
      }
      if (NameComparer.Compare(name, "OAuth Include Callback URL") == 0) {
        r = true;
        return true;
      }
      if (NameComparer.Compare(name, "OAuth JWT Cert") == 0) {
        Kf = "";
        return true;
      }
      if (NameComparer.Compare(name, "OAuth JWT Cert Password") == 0) {
        KB = "";
        return true;
      }
      if (NameComparer.Compare(name, "OAuth JWT Cert Subject") == 0) {
        Ky = "*";
        return true;
      }
      if (NameComparer.Compare(name, "OAuth JWT Cert Type") == 0) {
        Kh = "PEMKEY_BLOB";
        return true;
      }
      if (NameComparer.Compare(name, "OAuth JWT Issuer") == 0) {
        KQ = "";
        return true;
      }
      if (NameComparer.Compare(name, "OAuth JWT Subject") == 0) {
        KC = "";
        return true;
      }
      if (NameComparer.Compare(name, "OAuth Params") == 0) {
        Ks = "";
        return true;
      }
      if (NameComparer.Compare(name, "OAuth Password Grant Mode") == 0) {
        KE = "Post";
        return true;
      }
      if (NameComparer.Compare(name, "OAuth Refresh Token URL") == 0) {
        KV = "";
        return true;
      }
      if (NameComparer.Compare(name, "OAuth Request Token URL") == 0) {
        KW = "";
        return true;
      }
      // OAuth Version is restored as the string "2.0". This differs from the "2" that
      // TrySetSetting stores when it is given the number 2.0.
      if (NameComparer.Compare(name, "OAuth Version") == 0) {
        KZ = "2.0";
        return true;
      }
      if (NameComparer.Compare(name, "Oracle Namespace") == 0) {
        lp = "";
        return true;
      }
      if (NameComparer.Compare(name, "Orientation") == 0) {
        lU = "Vertical";
        return true;
      }
      if (NameComparer.Compare(name, "Other") == 0) {
        lK = "";
        return true;
      }
      if (NameComparer.Compare(name, "Password") == 0) {
        ll = "";
        return true;
      }
      if (NameComparer.Compare(name, "Project Id") == 0) {
        lR = "";
        return true;
      }
      if (NameComparer.Compare(name, "Proxy Auth Scheme") == 0) {
        lt = "BASIC";
        return true;
      }
      if (NameComparer.Compare(name, "Proxy Auto Detect") == 0) {
        G = true;
        return true;
      }
      if (NameComparer.Compare(name, "Proxy Exceptions") == 0) {
        li = "";
        return true;
      }
      if (NameComparer.Compare(name, "Proxy Password") == 0) {
        lm = "";
        return true;
      }
      // Proxy Port goes back to 80. Example: TrySetSetting("proxyport", "3128") followed by
      // TryResetSetting("Proxy Port") leaves 80, and the reset returns true even though the two
      // calls spelled the name differently.
      if (NameComparer.Compare(name, "Proxy Port") == 0) {
        kyc = 80;
        return true;
      }
      if (NameComparer.Compare(name, "Proxy Server") == 0) {
        lo = "";
        return true;
      }
      // Proxy SSL Type resets to "AUTO" in upper case, while SSL Mode, a different setting, resets
      // to "AUTOMATIC". The two literals differ even though the settings look related.
      if (NameComparer.Compare(name, "Proxy SSL Type") == 0) {
        ln = "AUTO";
        return true;
      }
      if (NameComparer.Compare(name, "Proxy User") == 0) {
        lX = "";
        return true;
      }
      if (NameComparer.Compare(name, "Pseudo Columns") == 0) {
        lf = "";
        return true;
      }
      if (NameComparer.Compare(name, "Recalculate") == 0) {
        u = true;
        return true;
      }
      if (NameComparer.Compare(name, "Region") == 0) {
        lB = "";
        return true;
      }
      if (NameComparer.Compare(name, "Row Scan Depth") == 0) {
        S = 15;
        return true;
      }
      if (NameComparer.Compare(name, "Scope") == 0) {
        lh = "";
        return true;
      }
      if (NameComparer.Compare(name, "Secret Key") == 0) {
        lQ = "";
        return true;
      }
      // The display name splits "SharePoint" into two words, while the compact spellings in the
      // other methods are "SharePointEdition" and "sharepointedition". A caller passing
      // "SharePoint Edition", with a single space, matches neither form unless NameComparer
      // ignores such spacing differences.
      if (NameComparer.Compare(name, "Share Point Edition") == 0) {
        lC = "SharePointOnline";
        return true;
      }
      if (NameComparer.Compare(name, "Show Empty Rows") == 0) {
        kyd = false;
        return true;
      }
      if (NameComparer.Compare(name, "Skip Top") == 0) {
        kye = 0;
        return true;
      }
      if (NameComparer.Compare(name, "SSH Auth Mode") == 0) {
        ls = "Password";
        return true;
      }
      if (NameComparer.Compare(name, "SSH Client Cert") == 0) {
        lE = "";
        return true;
      }
      if (NameComparer.Compare(name, "SSH Client Cert Password") == 0) {
        la = "";
        return true;
      }
      if (NameComparer.Compare(name, "SSH Client Cert Subject") == 0) {
        lV = "*";
        return true;
      }
      if (NameComparer.Compare(name, "SSH Client Cert Type") == 0) {
        lW = "PEMKEY_FILE";
        return true;
      }
      if (NameComparer.Compare(name, "SSH Password") == 0) {
        lD = "";
        return true;
      }
      if (NameComparer.Compare(name, "SSH User") == 0) {
        lj = "";
        return true;
      }
      if (NameComparer.Compare(name, "SSL Client Cert") == 0) {
        lg = "";
        return true;
      }
      if (NameComparer.Compare(name, "SSL Client Cert Password") == 0) {
        lZ = "";
        return true;
      }
      if (NameComparer.Compare(name, "SSL Client Cert Subject") == 0) {
        Rp = "*";
        return true;
      }
      if (NameComparer.Compare(name, "SSL Client Cert Type") == 0) {
        RU = "USER";
        return true;
      }
      if (NameComparer.Compare(name, "SSL Mode") == 0) {
        RK = "AUTOMATIC";
        return true;
      }
      if (NameComparer.Compare(name, "SSL Server Cert") == 0) {
        Rl = "";
        return true;
      }
      if (NameComparer.Compare(name, "SSO Exchange Url") == 0) {
        RR = "";
        return true;
      }
      if (NameComparer.Compare(name, "SSO Login URL") == 0) {
        Rt = "";
        return true;
      }
      if (NameComparer.Compare(name, "SSO Properties") == 0) {
        Ri = "";
        return true;
      }
      if (NameComparer.Compare(name, "Storage Base URL") == 0) {
        Rm = "";
        return true;
      }
      if (NameComparer.Compare(name, "Tables") == 0) {
        Ro = "";
        return true;
      }
      // Temporary Token Duration resets to the text "3600". After a reset, TryGetSetting yields a
      // string for it, which is the same type it yields after any TrySetSetting for this name.
      if (NameComparer.Compare(name, "Temporary Token Duration") == 0) {
        Rn = "3600";
        return true;
      }
      // Timeout resets to the integer 60. Unlike TrySetSetting, this path never goes through
      // Convert, so it cannot throw for this name.
      if (NameComparer.Compare(name, "Timeout") == 0) {
        kyf = 60;
        return true;
      }
      // Type Detection Scheme resets to "ColumnFormat". Like the other word-valued defaults, the
      // reset value is a string literal that no method in this class checks against a list of
      // allowed words.
      if (NameComparer.Compare(name, "Type Detection Scheme") == 0) {
        RX = "ColumnFormat";
        return true;
      }
      if (NameComparer.Compare(name, "URI") == 0) {
        Rf = "";
        return true;
      }
      if (NameComparer.Compare(name, "Use Fast Insert") == 0) {
        kyh = false;
        return true;
      }
      if (NameComparer.Compare(name, "Use Lake Formation") == 0) {
        kyi = false;
        return true;
      }
      if (NameComparer.Compare(name, "User") == 0) {
        RB = "";
        return true;
      }
      if (NameComparer.Compare(name, "User Defined Views") == 0) {
        Ry = "";
        return true;
      }
      // "Use Virtual Hosting" follows "User Defined Views" because entries are ordered by their
      // compact names, where "usevirtualhosting" sorts after "userdefinedviews". Placing a new
      // setting by its spaced name instead would break the shared order between methods.
      if (NameComparer.Compare(name, "Use Virtual Hosting") == 0) {
        kyj = true;
        return true;
      }
      if (NameComparer.Compare(name, "Views") == 0) {
        RQ = "";
        return true;
      }
      // This is reached only when no display name matched. Nothing was modified, and the false
      // result lets a caller tell an unrecognized name apart from a successful reset.
      return false;
    }

    /// <summary>
    /// Returns the spaced display names, one per setting, in the same order as the chains in the
    /// other methods. The compact spellings that TryGetSetting and TrySetSetting test do not appear
    /// here. Passing these names straight into those two methods works only if NameComparer
    /// equates, for example, "Access Key" with "accesskey". They can be passed directly to
    /// TryResetSetting and GetCanonicalName, whose literals include each listed name verbatim.
    /// </summary>
    public override List<string> GetSettingNames() {
      // A new List is built on every call. A caller may add, remove or sort entries without
      // affecting the next call or any state in this instance.
      return new List<string>() {
        "Access Key",
        "Aggregate Files",
        "Allow Formula",
        "Auth Key",
        "Auth Scheme",
        "Auth Token",
        "AWS Access Key",
        "AWS External Id",
        "AWS Principal ARN",
        "AWS Region",
        "AWS Role ARN",
        "AWS Secret Key",
        "AWS Session Token",
        "Azure Access Key",
        "Azure Environment",
        "Azure Shared Access Signature",
        "Azure Storage Account",
        "Azure Tenant",
        "Browsable Schemas",
        "Buffer Changes",
        "Charset",
        "Client Culture",
        "Connection Type",
        "Culture",
        "Custom Headers",
        "Custom Url Params",
        "Define Tables",
        "Empty Value Mode",
        "Enable Ole Db Compatibility",
        "Excel File",
        "Firewall Password",
        "Firewall Port",
        "Firewall Server",
        "Firewall Type",
        "Firewall User",
        "Folder Id",
        "Generate Schema Files",
        "Has Cross Sheet References",
        "Header",
        "Ignore Calc Error",
        "Include Custom Names",
        "Include Dropbox Team Resources",
        "Include Items From All Drives",
        "Include Subdirectories",
        "Kerberos KDC",
        "Kerberos Keytab File",
        "Kerberos Realm",
        "Kerberos Service KDC",
        "Kerberos Service Realm",
        "Kerberos SPN",
        "Kerberos Ticket Cache",
        "Location",
        "Log Modules",
        "Max Rows",
        "Metadata Discovery URI",
        "MFA Serial Number",
        "MFA Token",
        "Null Value Mode",
        "Null Values",
        "OAuth Access Token URL",
        "OAuth Authorization URL",
        "OAuth Client Id",
        "OAuth Client Secret",
        "OAuth Grant Type",
        "OAuth Include Callback URL",
        "OAuth JWT Cert",
        "OAuth JWT Cert Password",
        "OAuth JWT Cert Subject",
        "OAuth JWT Cert Type",
        "OAuth JWT Issuer",
        "OAuth JWT Subject",
        "OAuth Params",
        "OAuth Password Grant Mode",
        "OAuth Refresh Token URL",
        "OAuth Request Token URL",
        "OAuth Version",
        "Oracle Namespace",
        "Orientation",
        "Other",
        "Password",
        "Project Id",
        "Proxy Auth Scheme",
        "Proxy Auto Detect",
        "Proxy Exceptions",
        "Proxy Password",
        "Proxy Port",
        "Proxy Server",
        "Proxy SSL Type",
        "Proxy User",
        "Pseudo Columns",
        "Recalculate",
        "Region",
        "Row Scan Depth",
        "Scope",
        "Secret Key",
        "Share Point Edition",
        "Show Empty Rows",
        "Skip Top",
        "SSH Auth Mode",
        "SSH Client Cert",
        "SSH Client Cert Password",
        "SSH Client Cert Subject",
        "SSH Client Cert Type",
        "SSH Password",
        "SSH User",
        "SSL Client Cert",
        "SSL Client Cert Password",
        "SSL Client Cert Subject",
        "SSL Client Cert Type",
        "SSL Mode",
        "SSL Server Cert",
        "SSO Exchange Url",
        "SSO Login URL",
        "SSO Properties",
        "Storage Base URL",
        "Tables",
        "Temporary Token Duration",
        "Timeout",
        "Type Detection Scheme",
        "URI",
        "Use Fast Insert",
        "Use Lake Formation",
        "User",
        "User Defined Views",
        "Use Virtual Hosting",
        "Views"};
    }

    /// <summary>
    /// Tells whether a name belongs to any setting. It accepts either the compact spelling, tested
    /// first, or the spaced one, tested second, and it reads and changes no fields. A true result
    /// only says the name is known in some spelling, not that every method here will match it.
    /// </summary>
    public override bool IsKnownSetting(string name) {
      // Example: "AccessKey" and "Access Key" both return true here. TryResetSetting, however,
      // tests only "Access Key", and TryGetSetting tests only "accesskey", so whether a true
      // result here carries over to those methods depends on NameComparer.
      if (NameComparer.Compare(name, "AccessKey") == 0 || NameComparer.Compare(name, "Access Key") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "AggregateFiles") == 0 || NameComparer.Compare(name, "Aggregate Files") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "AllowFormula") == 0 || NameComparer.Compare(name, "Allow Formula") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "AuthKey") == 0 || NameComparer.Compare(name, "Auth Key") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "AuthScheme") == 0 || NameComparer.Compare(name, "Auth Scheme") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "AuthToken") == 0 || NameComparer.Compare(name, "Auth Token") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "AWSAccessKey") == 0 || NameComparer.Compare(name, "AWS Access Key") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "AWSExternalId") == 0 || NameComparer.Compare(name, "AWS External Id") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "AWSPrincipalARN") == 0 || NameComparer.Compare(name, "AWS Principal ARN") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "AWSRegion") == 0 || NameComparer.Compare(name, "AWS Region") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "AWSRoleARN") == 0 || NameComparer.Compare(name, "AWS Role ARN") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "AWSSecretKey") == 0 || NameComparer.Compare(name, "AWS Secret Key") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "AWSSessionToken") == 0 || NameComparer.Compare(name, "AWS Session Token") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "AzureAccessKey") == 0 || NameComparer.Compare(name, "Azure Access Key") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "AzureEnvironment") == 0 || NameComparer.Compare(name, "Azure Environment") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "AzureSharedAccessSignature") == 0 || NameComparer.Compare(name, "Azure Shared Access Signature") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "AzureStorageAccount") == 0 || NameComparer.Compare(name, "Azure Storage Account") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "AzureTenant") == 0 || NameComparer.Compare(name, "Azure Tenant") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "BrowsableSchemas") == 0 || NameComparer.Compare(name, "Browsable Schemas") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "BufferChanges") == 0 || NameComparer.Compare(name, "Buffer Changes") == 0) {
        return true;
      }
      // For one-word settings the compact and spaced forms are the same word, so both operands of
      // the test carry the same literal, and either one alone decides the outcome.
      if (NameComparer.Compare(name, "Charset") == 0 || NameComparer.Compare(name, "Charset") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "ClientCulture") == 0 || NameComparer.Compare(name, "Client Culture") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "ConnectionType") == 0 || NameComparer.Compare(name, "Connection Type") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "Culture") == 0 || NameComparer.Compare(name, "Culture") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "CustomHeaders") == 0 || NameComparer.Compare(name, "Custom Headers") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "CustomUrlParams") == 0 || NameComparer.Compare(name, "Custom Url Params") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "DefineTables") == 0 || NameComparer.Compare(name, "Define Tables") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "EmptyValueMode") == 0 || NameComparer.Compare(name, "Empty Value Mode") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "EnableOleDbCompatibility") == 0 || NameComparer.Compare(name, "Enable Ole Db Compatibility") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "ExcelFile") == 0 || NameComparer.Compare(name, "Excel File") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "FirewallPassword") == 0 || NameComparer.Compare(name, "Firewall Password") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "FirewallPort") == 0 || NameComparer.Compare(name, "Firewall Port") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "FirewallServer") == 0 || NameComparer.Compare(name, "Firewall Server") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "FirewallType") == 0 || NameComparer.Compare(name, "Firewall Type") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "FirewallUser") == 0 || NameComparer.Compare(name, "Firewall User") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "FolderId") == 0 || NameComparer.Compare(name, "Folder Id") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "GenerateSchemaFiles") == 0 || NameComparer.Compare(name, "Generate Schema Files") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "HasCrossSheetReferences") == 0 || NameComparer.Compare(name, "Has Cross Sheet References") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "Header") == 0 || NameComparer.Compare(name, "Header") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "IgnoreCalcError") == 0 || NameComparer.Compare(name, "Ignore Calc Error") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "IncludeCustomNames") == 0 || NameComparer.Compare(name, "Include Custom Names") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "IncludeDropboxTeamResources") == 0 || NameComparer.Compare(name, "Include Dropbox Team Resources") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "IncludeItemsFromAllDrives") == 0 || NameComparer.Compare(name, "Include Items From All Drives") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "IncludeSubdirectories") == 0 || NameComparer.Compare(name, "Include Subdirectories") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "KerberosKDC") == 0 || NameComparer.Compare(name, "Kerberos KDC") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "KerberosKeytabFile") == 0 || NameComparer.Compare(name, "Kerberos Keytab File") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "KerberosRealm") == 0 || NameComparer.Compare(name, "Kerberos Realm") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "KerberosServiceKDC") == 0 || NameComparer.Compare(name, "Kerberos Service KDC") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "KerberosServiceRealm") == 0 || NameComparer.Compare(name, "Kerberos Service Realm") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "KerberosSPN") == 0 || NameComparer.Compare(name, "Kerberos SPN") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "KerberosTicketCache") == 0 || NameComparer.Compare(name, "Kerberos Ticket Cache") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "Location") == 0 || NameComparer.Compare(name, "Location") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "LogModules") == 0 || NameComparer.Compare(name, "Log Modules") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "MaxRows") == 0 || NameComparer.Compare(name, "Max Rows") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "MetadataDiscoveryURI") == 0 || NameComparer.Compare(name, "Metadata Discovery URI") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "MFASerialNumber") == 0 || NameComparer.Compare(name, "MFA Serial Number") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "MFAToken") == 0 || NameComparer.Compare(name, "MFA Token") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "NullValueMode") == 0 || NameComparer.Compare(name, "Null Value Mode") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "NullValues") == 0 || NameComparer.Compare(name, "Null Values") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "OAuthAccessTokenURL") == 0 || NameComparer.Compare(name, "OAuth Access Token URL") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "OAuthAuthorizationURL") == 0 || NameComparer.Compare(name, "OAuth Authorization URL") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "OAuthClientId") == 0 || NameComparer.Compare(name, "OAuth Client Id") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "OAuthClientSecret") == 0 || NameComparer.Compare(name, "OAuth Client Secret") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "OAuthGrantType") == 0 || NameComparer.Compare(name, "OAuth Grant Type") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "OAuthIncludeCallbackURL") == 0 || NameComparer.Compare(name, "OAuth Include Callback URL") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "OAuthJWTCert") == 0 || NameComparer.Compare(name, "OAuth JWT Cert") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "OAuthJWTCertPassword") == 0 || NameComparer.Compare(name, "OAuth JWT Cert Password") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "OAuthJWTCertSubject") == 0 || NameComparer.Compare(name, "OAuth JWT Cert Subject") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "OAuthJWTCertType") == 0 || NameComparer.Compare(name, "OAuth JWT Cert Type") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "OAuthJWTIssuer") == 0 || NameComparer.Compare(name, "OAuth JWT Issuer") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "OAuthJWTSubject") == 0 || NameComparer.Compare(name, "OAuth JWT Subject") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "OAuthParams") == 0 || NameComparer.Compare(name, "OAuth Params") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "OAuthPasswordGrantMode") == 0 || NameComparer.Compare(name, "OAuth Password Grant Mode") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "OAuthRefreshTokenURL") == 0 || NameComparer.Compare(name, "OAuth Refresh Token URL") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "OAuthRequestTokenURL") == 0 || NameComparer.Compare(name, "OAuth Request Token URL") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "OAuthVersion") == 0 || NameComparer.Compare(name, "OAuth Version") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "OracleNamespace") == 0 || NameComparer.Compare(name, "Oracle Namespace") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "Orientation") == 0 || NameComparer.Compare(name, "Orientation") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "Other") == 0 || NameComparer.Compare(name, "Other") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "Password") == 0 || NameComparer.Compare(name, "Password") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "ProjectId") == 0 || NameComparer.Compare(name, "Project Id") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "ProxyAuthScheme") == 0 || NameComparer.Compare(name, "Proxy Auth Scheme") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "ProxyAutoDetect") == 0 || NameComparer.Compare(name, "Proxy Auto Detect") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "ProxyExceptions") == 0 || NameComparer.Compare(name, "Proxy Exceptions") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "ProxyPassword") == 0 || NameComparer.Compare(name, "Proxy Password") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "ProxyPort") == 0 || NameComparer.Compare(name, "Proxy Port") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "ProxyServer") == 0 || NameComparer.Compare(name, "Proxy Server") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "ProxySSLType") == 0 || NameComparer.Compare(name, "Proxy SSL Type") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "ProxyUser") == 0 || NameComparer.Compare(name, "Proxy User") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "PseudoColumns") == 0 || NameComparer.Compare(name, "Pseudo Columns") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "Recalculate") == 0 || NameComparer.Compare(name, "Recalculate") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "Region") == 0 || NameComparer.Compare(name, "Region") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "RowScanDepth") == 0 || NameComparer.Compare(name, "Row Scan Depth") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "Scope") == 0 || NameComparer.Compare(name, "Scope") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "SecretKey") == 0 || NameComparer.Compare(name, "Secret Key") == 0) {
        return true;
      }
      // There is no prefix or partial matching: each setting is recognized only through its two
      // full literals. "SharePoint" alone therefore returns false unless NameComparer says it
      // equals one of them.
      if (NameComparer.Compare(name, "SharePointEdition") == 0 || NameComparer.Compare(name, "Share Point Edition") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "ShowEmptyRows") == 0 || NameComparer.Compare(name, "Show Empty Rows") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "SkipTop") == 0 || NameComparer.Compare(name, "Skip Top") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "SSHAuthMode") == 0 || NameComparer.Compare(name, "SSH Auth Mode") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "SSHClientCert") == 0 || NameComparer.Compare(name, "SSH Client Cert") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "SSHClientCertPassword") == 0 || NameComparer.Compare(name, "SSH Client Cert Password") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "SSHClientCertSubject") == 0 || NameComparer.Compare(name, "SSH Client Cert Subject") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "SSHClientCertType") == 0 || NameComparer.Compare(name, "SSH Client Cert Type") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "SSHPassword") == 0 || NameComparer.Compare(name, "SSH Password") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "SSHUser") == 0 || NameComparer.Compare(name, "SSH User") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "SSLClientCert") == 0 || NameComparer.Compare(name, "SSL Client Cert") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "SSLClientCertPassword") == 0 || NameComparer.Compare(name, "SSL Client Cert Password") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "SSLClientCertSubject") == 0 || NameComparer.Compare(name, "SSL Client Cert Subject") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "SSLClientCertType") == 0 || NameComparer.Compare(name, "SSL Client Cert Type") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "SSLMode") == 0 || NameComparer.Compare(name, "SSL Mode") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "SSLServerCert") == 0 || NameComparer.Compare(name, "SSL Server Cert") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "SSOExchangeUrl") == 0 || NameComparer.Compare(name, "SSO Exchange Url") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "SSOLoginURL") == 0 || NameComparer.Compare(name, "SSO Login URL") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "SSOProperties") == 0 || NameComparer.Compare(name, "SSO Properties") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "StorageBaseURL") == 0 || NameComparer.Compare(name, "Storage Base URL") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "Tables") == 0 || NameComparer.Compare(name, "Tables") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "TemporaryTokenDuration") == 0 || NameComparer.Compare(name, "Temporary Token Duration") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "Timeout") == 0 || NameComparer.Compare(name, "Timeout") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "TypeDetectionScheme") == 0 || NameComparer.Compare(name, "Type Detection Scheme") == 0) {
        return true;
      }
      // URI is written entirely in capitals in both tests. A caller passing "Uri" relies on
      // NameComparer to decide whether that counts, because no other spelling is listed.
      if (NameComparer.Compare(name, "URI") == 0 || NameComparer.Compare(name, "URI") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "UseFastInsert") == 0 || NameComparer.Compare(name, "Use Fast Insert") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "UseLakeFormation") == 0 || NameComparer.Compare(name, "Use Lake Formation") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "User") == 0 || NameComparer.Compare(name, "User") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "UserDefinedViews") == 0 || NameComparer.Compare(name, "User Defined Views") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "UseVirtualHosting") == 0 || NameComparer.Compare(name, "Use Virtual Hosting") == 0) {
        return true;
      }
      if (NameComparer.Compare(name, "Views") == 0 || NameComparer.Compare(name, "Views") == 0) {
        return true;
      }
      // Falls through to false when neither spelling of any setting matched. An empty or
      // unexpected string ends here unless NameComparer equates it with one of the literals above.
      return false;
    }


    /// <summary>
    /// Reads the current value of one setting, chosen by its compact lower-case name, into value
    /// and returns true. The value is whatever the field holds now, which may differ from the
    /// built-in default. Strings come back as strings, and switches and numbers come back boxed.
    /// Example: after TrySetSetting("proxyport", "8080"), TryGetSetting("proxyport", out v) returns
    /// true, and Convert.ToInt32(v) is 8080.
    /// </summary>
    public override bool TryGetSetting(string name, out object value) {
      // The out parameter is cleared before any test. This satisfies the compiler's
      // definite-assignment rule on every path, and a caller always sees null whenever false comes
      // back.
      value = null;
      // Only the lower-case compact spelling is tested here. Whether "AccessKey" or "Access Key"
      // also reaches this branch is decided by NameComparer, because neither literal appears in
      // this method.
      if (NameComparer.Compare(name, "accesskey") == 0) {
        value = p;
        return true;
      }
      if (NameComparer.Compare(name, "aggregatefiles") == 0) {
        // Switch settings are returned as boxed booleans. A caller must unbox to bool or use
        // Convert.ToBoolean, because a direct cast of value to string throws InvalidCastException.
        value = W;
        return true;
      }
      if (NameComparer.Compare(name, "allowformula") == 0) {
        value = o;
        return true;
      }
      if (NameComparer.Compare(name, "authkey") == 0) {
        value = U;
        return true;
      }
      if (NameComparer.Compare(name, "authscheme") == 0) {
        value = K;
        return true;
      }
      if (NameComparer.Compare(name, "authtoken") == 0) {
        value = l;
        return true;
      }
      if (NameComparer.Compare(name, "awsaccesskey") == 0) {
        value = R;
        return true;
      }
      if (NameComparer.Compare(name, "awsexternalid") == 0) {
        value = t;
        return true;
      }
      if (NameComparer.Compare(name, "awsprincipalarn") == 0) {
        value = i;
        return true;
      }
      if (NameComparer.Compare(name, "awsregion") == 0) {
        value = m;
        return true;
      }
      if (NameComparer.Compare(name, "awsrolearn") == 0) {
        value = kxo;
        return true;
      }
      if (NameComparer.Compare(name, "awssecretkey") == 0) {
        value = n;
        return true;
      }
      if (NameComparer.Compare(name, "awssessiontoken") == 0) {
        value = X;
        return true;
      }
      if (NameComparer.Compare(name, "azureaccesskey") == 0) {
        value = f;
        return true;
      }
      if (NameComparer.Compare(name, "azureenvironment") == 0) {
        value = B;
        return true;
      }
      if (NameComparer.Compare(name, "azuresharedaccesssignature") == 0) {
        value = y;
        return true;
      }
      if (NameComparer.Compare(name, "azurestorageaccount") == 0) {
        value = h;
        return true;
      }
      if (NameComparer.Compare(name, "azuretenant") == 0) {
        value = Q;
        return true;
      }
      if (NameComparer.Compare(name, "browsableschemas") == 0) {
        value = C;
        return true;
      }
      if (NameComparer.Compare(name, "bufferchanges") == 0) {
        value = kxp;
        return true;
      }
      // Charset comes back as the raw stored text, "UTF-8" after a reset. No encoding object is
      // created on the way out.
      if (NameComparer.Compare(name, "charset") == 0) {
        value = kxr;
        return true;
      }
      if (NameComparer.Compare(name, "clientculture") == 0) {
        value = kxs;
        return true;
      }
      if (NameComparer.Compare(name, "connectiontype") == 0) {
        value = j;
        return true;
      }
      if (NameComparer.Compare(name, "culture") == 0) {
        value = Z;
        return true;
      }
      if (NameComparer.Compare(name, "customheaders") == 0) {
        value = Up;
        return true;
      }
      if (NameComparer.Compare(name, "customurlparams") == 0) {
        value = UU;
        return true;
      }
      if (NameComparer.Compare(name, "definetables") == 0) {
        value = UK;
        return true;
      }
      if (NameComparer.Compare(name, "emptyvaluemode") == 0) {
        value = Ul;
        return true;
      }
      if (NameComparer.Compare(name, "enableoledbcompatibility") == 0) {
        value = Y;
        return true;
      }
      if (NameComparer.Compare(name, "excelfile") == 0) {
        value = UR;
        return true;
      }
      if (NameComparer.Compare(name, "firewallpassword") == 0) {
        value = Ut;
        return true;
      }
      // Firewall Port is returned as a boxed integer, 0 after a reset. A caller needing text can
      // pass the result to Convert.ToString, which gives "0".
      if (NameComparer.Compare(name, "firewallport") == 0) {
        value = kxu;
        return true;
      }
      if (NameComparer.Compare(name, "firewallserver") == 0) {
        value = Ui;
        return true;
      }
      if (NameComparer.Compare(name, "firewalltype") == 0) {
        value = Um;
        return true;
      }
      if (NameComparer.Compare(name, "firewalluser") == 0) {
        value = Uo;
        return true;
      }
      if (NameComparer.Compare(name, "folderid") == 0) {
        value = Un;
        return true;
      }
      if (NameComparer.Compare(name, "generateschemafiles") == 0) {
        value = UX;
        return true;
      }
      if (NameComparer.Compare(name, "hascrosssheetreferences") == 0) {
        value = x;
        return true;
      }
      // Header is returned as a string even though it reads like a switch, so casting value to
      // bool throws InvalidCastException. Convert.ToBoolean accepts both "true" and "True",
      // because the parse it uses ignores case.
      if (NameComparer.Compare(name, "header") == 0) {
        value = Uf;
        return true;
      }
      if (NameComparer.Compare(name, "ignorecalcerror") == 0) {
        value = e;
        return true;
      }
      if (NameComparer.Compare(name, "includecustomnames") == 0) {
        value = kxv;
        return true;
      }
      if (NameComparer.Compare(name, "includedropboxteamresources") == 0) {
        value = q;
        return true;
      }
      if (NameComparer.Compare(name, "includeitemsfromalldrives") == 0) {
        value = kxw;
        return true;
      }
      if (NameComparer.Compare(name, "includesubdirectories") == 0) {
        value = H;
        return true;
      }
      if (NameComparer.Compare(name, "kerberoskdc") == 0) {
        value = Uy;
        return true;
      }
      if (NameComparer.Compare(name, "kerberoskeytabfile") == 0) {
        value = Uh;
        return true;
      }
      if (NameComparer.Compare(name, "kerberosrealm") == 0) {
        value = UQ;
        return true;
      }
      if (NameComparer.Compare(name, "kerberosservicekdc") == 0) {
        value = UC;
        return true;
      }
      if (NameComparer.Compare(name, "kerberosservicerealm") == 0) {
        value = Us;
        return true;
      }
      if (NameComparer.Compare(name, "kerberosspn") == 0) {
        value = UE;
        return true;
      }
      if (NameComparer.Compare(name, "kerberosticketcache") == 0) {
        value = Ua;
        return true;
      }
      if (NameComparer.Compare(name, "location") == 0) {
        value = UV;
        return true;
      }
      if (NameComparer.Compare(name, "logmodules") == 0) {
        value = UD;
        return true;
      }
      // Max Rows is handed back exactly as stored, -1 after a reset. Negative values are not
      // translated into anything else on the way out.
      if (NameComparer.Compare(name, "maxrows") == 0) {
        value = kxy;
        return true;
      }
      if (NameComparer.Compare(name, "metadatadiscoveryuri") == 0) {
        value = Ug;
        return true;
      }
      if (NameComparer.Compare(name, "mfaserialnumber") == 0) {
        value = UZ;
        return true;
      }
      if (NameComparer.Compare(name, "mfatoken") == 0) {
        value = Kp;
        return true;
      }
      if (NameComparer.Compare(name, "nullvaluemode") == 0) {
        value = KU;
        return true;
      }
      if (NameComparer.Compare(name, "nullvalues") == 0) {
        value = KK;
        return true;
      }
      if (NameComparer.Compare(name, "oauthaccesstokenurl") == 0) {
        value = Kt;
        return true;
      }
      if (NameComparer.Compare(name, "oauthauthorizationurl") == 0) {
        value = Ki;
        return true;
      }
      if (NameComparer.Compare(name, "oauthclientid") == 0) {
        value = Km;
        return true;
      }
      if (NameComparer.Compare(name, "oauthclientsecret") == 0) {
        value = Ko;
        return true;
      }
      if (NameComparer.Compare(name, "oauthgranttype") == 0) {
        value = KX;
        return true;
      }
      if (NameComparer.Compare(name, "oauthincludecallbackurl") == 0) {
        value = r;
        return true;
      }
      if (NameComparer.Compare(name, "oauthjwtcert") == 0) {
        value = Kf;
        return true;
      }
      if (NameComparer.Compare(name, "oauthjwtcertpassword") == 0) {
        value = KB;
        return true;
      }
      if (NameComparer.Compare(name, "oauthjwtcertsubject") == 0) {
        value = Ky;
        return true;
      }
      if (NameComparer.Compare(name, "oauthjwtcerttype") == 0) {
        value = Kh;
        return true;
      }
      if (NameComparer.Compare(name, "oauthjwtissuer") == 0) {
        value = KQ;
        return true;
      }
      if (NameComparer.Compare(name, "oauthjwtsubject") == 0) {
        value = KC;
        return true;
      }
      if (NameComparer.Compare(name, "oauthparams") == 0) {
        value = Ks;
        return true;
      }
      if (NameComparer.Compare(name, "oauthpasswordgrantmode") == 0) {
        value = KE;
        return true;
      }
      if (NameComparer.Compare(name, "oauthrefreshtokenurl") == 0) {
        value = KV;
        return true;
      }
      if (NameComparer.Compare(name, "oauthrequesttokenurl") == 0) {
        value = KW;
        return true;
      }
      if (NameComparer.Compare(name, "oauthversion") == 0) {
        value = KZ;
        return true;
      }
      if (NameComparer.Compare(name, "oraclenamespace") == 0) {
        value = lp;
        return true;
      }
      if (NameComparer.Compare(name, "orientation") == 0) {
        value = lU;
        return true;
      }
      if (NameComparer.Compare(name, "other") == 0) {
        value = lK;
        return true;
      }
      // The Password setting is returned as the stored text itself. Whatever TrySetSetting stored
      // comes back verbatim, with no transformation in this method.
      if (NameComparer.Compare(name, "password") == 0) {
        value = ll;
        return true;
      }
      if (NameComparer.Compare(name, "projectid") == 0) {
        value = lR;
        return true;
      }
      if (NameComparer.Compare(name, "proxyauthscheme") == 0) {
        value = lt;
        return true;
      }
      if (NameComparer.Compare(name, "proxyautodetect") == 0) {
        value = G;
        return true;
      }
      if (NameComparer.Compare(name, "proxyexceptions") == 0) {
        value = li;
        return true;
      }
      if (NameComparer.Compare(name, "proxypassword") == 0) {
        value = lm;
        return true;
      }
      // The proxy port read here is the current integer: 80 unless it was changed. A value set
      // with TrySetSetting("proxyport", "3128") comes back as a boxed 3128.
      if (NameComparer.Compare(name, "proxyport") == 0) {
        value = kyc;
        return true;
      }
      if (NameComparer.Compare(name, "proxyserver") == 0) {
        value = lo;
        return true;
      }
      if (NameComparer.Compare(name, "proxyssltype") == 0) {
        value = ln;
        return true;
      }
      if (NameComparer.Compare(name, "proxyuser") == 0) {
        value = lX;
        return true;
      }
      if (NameComparer.Compare(name, "pseudocolumns") == 0) {
        value = lf;
        return true;
      }
      if (NameComparer.Compare(name, "recalculate") == 0) {
        value = u;
        return true;
      }
      if (NameComparer.Compare(name, "region") == 0) {
        value = lB;
        return true;
      }
      // Row Scan Depth is read back as the number Convert.ToInt32 produced when it was set, so a
      // 15.5 passed to TrySetSetting shows up here as 16.
      if (NameComparer.Compare(name, "rowscandepth") == 0) {
        value = S;
        return true;
      }
      if (NameComparer.Compare(name, "scope") == 0) {
        value = lh;
        return true;
      }
      if (NameComparer.Compare(name, "secretkey") == 0) {
        value = lQ;
        return true;
      }
      if (NameComparer.Compare(name, "sharepointedition") == 0) {
        value = lC;
        return true;
      }
      if (NameComparer.Compare(name, "showemptyrows") == 0) {
        value = kyd;
        return true;
      }
      if (NameComparer.Compare(name, "skiptop") == 0) {
        value = kye;
        return true;
      }
      if (NameComparer.Compare(name, "sshauthmode") == 0) {
        value = ls;
        return true;
      }
      if (NameComparer.Compare(name, "sshclientcert") == 0) {
        value = lE;
        return true;
      }
      if (NameComparer.Compare(name, "sshclientcertpassword") == 0) {
        value = la;
        return true;
      }
      if (NameComparer.Compare(name, "sshclientcertsubject") == 0) {
        value = lV;
        return true;
      }
      if (NameComparer.Compare(name, "sshclientcerttype") == 0) {
        value = lW;
        return true;
      }
      if (NameComparer.Compare(name, "sshpassword") == 0) {
        value = lD;
        return true;
      }
      if (NameComparer.Compare(name, "sshuser") == 0) {
        value = lj;
        return true;
      }
      if (NameComparer.Compare(name, "sslclientcert") == 0) {
        value = lg;
        return true;
      }
      if (NameComparer.Compare(name, "sslclientcertpassword") == 0) {
        value = lZ;
        return true;
      }
      if (NameComparer.Compare(name, "sslclientcertsubject") == 0) {
        value = Rp;
        return true;
      }
      if (NameComparer.Compare(name, "sslclientcerttype") == 0) {
        value = RU;
        return true;
      }
      if (NameComparer.Compare(name, "sslmode") == 0) {
        value = RK;
        return true;
      }
      if (NameComparer.Compare(name, "sslservercert") == 0) {
        value = Rl;
        return true;
      }
      if (NameComparer.Compare(name, "ssoexchangeurl") == 0) {
        value = RR;
        return true;
      }
      if (NameComparer.Compare(name, "ssologinurl") == 0) {
        value = Rt;
        return true;
      }
      if (NameComparer.Compare(name, "ssoproperties") == 0) {
        value = Ri;
        return true;
      }
      if (NameComparer.Compare(name, "storagebaseurl") == 0) {
        value = Rm;
        return true;
      }
      if (NameComparer.Compare(name, "tables") == 0) {
        value = Ro;
        return true;
      }
      // Temporary Token Duration comes back as text, "3600" after a reset. A caller needing a
      // number has to parse it, and any non-numeric text accepted by TrySetSetting surfaces here
      // unchanged.
      if (NameComparer.Compare(name, "temporarytokenduration") == 0) {
        value = Rn;
        return true;
      }
      // Timeout comes back as a boxed integer, 60 after a reset, unlike the text-valued token
      // duration just above.
      if (NameComparer.Compare(name, "timeout") == 0) {
        value = kyf;
        return true;
      }
      if (NameComparer.Compare(name, "typedetectionscheme") == 0) {
        value = RX;
        return true;
      }
      if (NameComparer.Compare(name, "uri") == 0) {
        value = Rf;
        return true;
      }
      if (NameComparer.Compare(name, "usefastinsert") == 0) {
        value = kyh;
        return true;
      }
      if (NameComparer.Compare(name, "uselakeformation") == 0) {
        value = kyi;
        return true;
      }
      if (NameComparer.Compare(name, "user") == 0) {
        value = RB;
        return true;
      }
      if (NameComparer.Compare(name, "userdefinedviews") == 0) {
        value = Ry;
        return true;
      }
      if (NameComparer.Compare(name, "usevirtualhosting") == 0) {
        value = kyj;
        return true;
      }
      if (NameComparer.Compare(name, "views") == 0) {
        value = RQ;
        return true;
      }
      // No compact name matched, so value still holds the null from the first assignment, and the
      // false result tells the caller not to use it.
      return false;
    }
    /// <summary>
    /// Stores one setting, chosen by its compact lower-case name, after converting value with
    /// System.Convert to the field's kind: ToString for text, ToBoolean for switches and ToInt32
    /// for numbers. The conversion runs before the assignment, so a FormatException,
    /// InvalidCastException or OverflowException escapes with the field unchanged. An unknown name
    /// returns false without converting value at all. Example: ("allowformula", "false") stores
    /// false, while ("allowformula", "no") throws FormatException.
    /// </summary>
    public override bool TrySetSetting(string name, object value) {
      if (NameComparer.Compare(name, "accesskey") == 0) {
        // Convert.ToString turns a null value into "" and formats other objects through their own
        // conversion. Passing the integer 12 stores "12", and passing true stores "True".
        p = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "aggregatefiles") == 0) {
        // Convert.ToBoolean accepts "true" or "false" in any case and with surrounding spaces. It
        // maps numeric 0 to false and other numbers to true, and treats null as false. Text such
        // as "yes" or "1" throws a FormatException.
        W = System.Convert.ToBoolean(value);
        return true;
      }
      if (NameComparer.Compare(name, "allowformula") == 0) {
        o = System.Convert.ToBoolean(value);
        return true;
      }
      if (NameComparer.Compare(name, "authkey") == 0) {
        U = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "authscheme") == 0) {
        K = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "authtoken") == 0) {
        l = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "awsaccesskey") == 0) {
        R = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "awsexternalid") == 0) {
        t = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "awsprincipalarn") == 0) {
        i = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "awsregion") == 0) {
        // The region text is stored as given. A lower-case code is accepted just as readily as the
        // upper-case default word, because no list of allowed values is consulted.
        m = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "awsrolearn") == 0) {
        kxo = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "awssecretkey") == 0) {
        n = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "awssessiontoken") == 0) {
        X = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "azureaccesskey") == 0) {
        f = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "azureenvironment") == 0) {
        B = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "azuresharedaccesssignature") == 0) {
        y = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "azurestorageaccount") == 0) {
        h = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "azuretenant") == 0) {
        Q = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "browsableschemas") == 0) {
        C = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "bufferchanges") == 0) {
        // Buffer Changes starts true, but passing null here stores false, because
        // Convert.ToBoolean(null) returns false. Clearing a switch with null is therefore not the
        // same as resetting it through TryResetSetting.
        kxp = System.Convert.ToBoolean(value);
        return true;
      }
      if (NameComparer.Compare(name, "charset") == 0) {
        kxr = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "clientculture") == 0) {
        kxs = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "connectiontype") == 0) {
        j = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "culture") == 0) {
        Z = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "customheaders") == 0) {
        Up = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "customurlparams") == 0) {
        UU = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "definetables") == 0) {
        UK = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "emptyvaluemode") == 0) {
        // The empty value mode is stored as text without being checked against "ReadAsEmpty" or
        // any other word. A misspelled mode is kept, and TryGetSetting returns it unchanged.
        Ul = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "enableoledbcompatibility") == 0) {
        Y = System.Convert.ToBoolean(value);
        return true;
      }
      if (NameComparer.Compare(name, "excelfile") == 0) {
        UR = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "firewallpassword") == 0) {
        Ut = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "firewallport") == 0) {
        // Convert.ToInt32 parses "3128" to 3128, treats null as 0, rounds a double 3.5 to 4, and
        // throws OverflowException for a long beyond the Int32 range. Whatever integer results,
        // such as 70000, is stored as it is.
        kxu = System.Convert.ToInt32(value);
        return true;
      }
      if (NameComparer.Compare(name, "firewallserver") == 0) {
        Ui = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "firewalltype") == 0) {
        Um = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "firewalluser") == 0) {
        Uo = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "folderid") == 0) {
        Un = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "generateschemafiles") == 0) {
        UX = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "hascrosssheetreferences") == 0) {
        x = System.Convert.ToBoolean(value);
        return true;
      }
      if (NameComparer.Compare(name, "header") == 0) {
        // The header value goes through Convert.ToString, so a bool true arrives as "True" and a
        // null arrives as "". Neither of these is the lower-case "true" default.
        Uf = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "ignorecalcerror") == 0) {
        e = System.Convert.ToBoolean(value);
        return true;
      }
      if (NameComparer.Compare(name, "includecustomnames") == 0) {
        kxv = System.Convert.ToBoolean(value);
        return true;
      }
      if (NameComparer.Compare(name, "includedropboxteamresources") == 0) {
        q = System.Convert.ToBoolean(value);
        return true;
      }
      if (NameComparer.Compare(name, "includeitemsfromalldrives") == 0) {
        kxw = System.Convert.ToBoolean(value);
        return true;
      }
      if (NameComparer.Compare(name, "includesubdirectories") == 0) {
        H = System.Convert.ToBoolean(value);
        return true;
      }
      if (NameComparer.Compare(name, "kerberoskdc") == 0) {
        Uy = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "kerberoskeytabfile") == 0) {
        Uh = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "kerberosrealm") == 0) {
        UQ = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "kerberosservicekdc") == 0) {
        UC = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "kerberosservicerealm") == 0) {
        Us = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "kerberosspn") == 0) {
        UE = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "kerberosticketcache") == 0) {
        Ua = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "location") == 0) {
        UV = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "logmodules") == 0) {
        UD = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "maxrows") == 0) {
        // Max Rows accepts any Int32, negative ones included. Passing the string "-1" restores the
        // built-in value through this path, just as TryResetSetting("Max Rows") would.
        kxy = System.Convert.ToInt32(value);
        return true;
      }
      if (NameComparer.Compare(name, "metadatadiscoveryuri") == 0) {
        Ug = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "mfaserialnumber") == 0) {
        UZ = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "mfatoken") == 0) {
        Kp = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "nullvaluemode") == 0) {
        KU = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "nullvalues") == 0) {
        KK = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "oauthaccesstokenurl") == 0) {
        Kt = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "oauthauthorizationurl") == 0) {
        Ki = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "oauthclientid") == 0) {
        Km = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "oauthclientsecret") == 0) {
        Ko = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "oauthgranttype") == 0) {
        KX = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "oauthincludecallbackurl") == 0) {
        r = System.Convert.ToBoolean(value);
        return true;
      }
      if (NameComparer.Compare(name, "oauthjwtcert") == 0) {
        Kf = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "oauthjwtcertpassword") == 0) {
        KB = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "oauthjwtcertsubject") == 0) {
        Ky = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "oauthjwtcerttype") == 0) {
        Kh = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "oauthjwtissuer") == 0) {
        KQ = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "oauthjwtsubject") == 0) {
        KC = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "oauthparams") == 0) {
        Ks = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "oauthpasswordgrantmode") == 0) {
        KE = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "oauthrefreshtokenurl") == 0) {
        KV = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "oauthrequesttokenurl") == 0) {
        KW = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "oauthversion") == 0) {
        KZ = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "oraclenamespace") == 0) {
        lp = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "orientation") == 0) {
        lU = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "other") == 0) {
        lK = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "password") == 0) {
        // Password text is stored exactly as given, with no trimming. Leading or trailing spaces
        // in value become part of the stored setting.
        ll = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "projectid") == 0) {
        lR = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "proxyauthscheme") == 0) {
        lt = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "proxyautodetect") == 0) {
        G = System.Convert.ToBoolean(value);
        return true;
      }
      if (NameComparer.Compare(name, "proxyexceptions") == 0) {
        li = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "proxypassword") == 0) {
        lm = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "proxyport") == 0) {
        // Proxy Port is converted the same way as Firewall Port. A string with a decimal point
        // such as "80.0" throws FormatException, while the double 80.0 is accepted as 80.
        kyc = System.Convert.ToInt32(value);
        return true;
      }
      if (NameComparer.Compare(name, "proxyserver") == 0) {
        lo = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "proxyssltype") == 0) {
        ln = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "proxyuser") == 0) {
        lX = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "pseudocolumns") == 0) {
        lf = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "recalculate") == 0) {
        u = System.Convert.ToBoolean(value);
        return true;
      }
      if (NameComparer.Compare(name, "region") == 0) {
        lB = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "rowscandepth") == 0) {
        // Row Scan Depth takes any Int32, including 0 and negative numbers. For example, the
        // string "-5" is stored as -5.
        S = System.Convert.ToInt32(value);
        return true;
      }
      if (NameComparer.Compare(name, "scope") == 0) {
        lh = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "secretkey") == 0) {
        lQ = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "sharepointedition") == 0) {
        lC = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "showemptyrows") == 0) {
        kyd = System.Convert.ToBoolean(value);
        return true;
      }
      if (NameComparer.Compare(name, "skiptop") == 0) {
        // Skip Top goes through the same Convert.ToInt32 path, so a bool true stores 1 and false
        // stores 0.
        kye = System.Convert.ToInt32(value);
        return true;
      }
      if (NameComparer.Compare(name, "sshauthmode") == 0) {
        ls = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "sshclientcert") == 0) {
        lE = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "sshclientcertpassword") == 0) {
        la = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "sshclientcertsubject") == 0) {
        lV = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "sshclientcerttype") == 0) {
        lW = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "sshpassword") == 0) {
        lD = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "sshuser") == 0) {
        lj = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "sslclientcert") == 0) {
        lg = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "sslclientcertpassword") == 0) {
        lZ = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "sslclientcertsubject") == 0) {
        Rp = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "sslclientcerttype") == 0) {
        RU = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "sslmode") == 0) {
        RK = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "sslservercert") == 0) {
        Rl = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "ssoexchangeurl") == 0) {
        RR = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "ssologinurl") == 0) {
        Rt = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "ssoproperties") == 0) {
        Ri = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "storagebaseurl") == 0) {
        Rm = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "tables") == 0) {
        Ro = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "temporarytokenduration") == 0) {
        // Temporary Token Duration uses Convert.ToString even though its default looks numeric.
        // The integer 7200 becomes "7200", and the text "two hours" is kept as typed.
        Rn = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "timeout") == 0) {
        // Timeout, by contrast, is parsed: "90" stores 90, while "90s" throws FormatException
        // before the field is touched.
        kyf = System.Convert.ToInt32(value);
        return true;
      }
      if (NameComparer.Compare(name, "typedetectionscheme") == 0) {
        RX = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "uri") == 0) {
        Rf = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "usefastinsert") == 0) {
        kyh = System.Convert.ToBoolean(value);
        return true;
      }
      if (NameComparer.Compare(name, "uselakeformation") == 0) {
        kyi = System.Convert.ToBoolean(value);
        return true;
      }
      if (NameComparer.Compare(name, "user") == 0) {
        RB = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "userdefinedviews") == 0) {
        Ry = System.Convert.ToString(value);
        return true;
      }
      if (NameComparer.Compare(name, "usevirtualhosting") == 0) {
        // This is the last switch converted here. A double 0.0 stores false and any other number
        // stores true, because Convert.ToBoolean treats numbers by comparing them with zero.
        kyj = System.Convert.ToBoolean(value);
        return true;
      }
      if (NameComparer.Compare(name, "views") == 0) {
        RQ = System.Convert.ToString(value);
        return true;
      }
      // Unmatched names end here, and value is ignored. Because no conversion ran, an unknown name
      // never throws for a bad value.
      return false;
    }

    /// <summary>
    /// Maps either spelling of a setting name to its spaced display form, testing the compact
    /// spelling first and then the spaced one. It returns "" when nothing matches and reads no
    /// fields. Example: "AWSRegion" and "AWS Region" both map to "AWS Region". The result is always
    /// the literal written here, so the output's capitalization and spacing never depend on how the
    /// caller wrote the input.
    /// </summary>
    public override string GetCanonicalName(string name) {
      // The returned strings are the same ones GetSettingNames lists and TryResetSetting tests. A
      // compact name can therefore be passed here first and the result handed to TryResetSetting.
      if (NameComparer.Compare(name, "AccessKey") == 0 || NameComparer.Compare(name, "Access Key") == 0) {
        return "Access Key";
      }
      if (NameComparer.Compare(name, "AggregateFiles") == 0 || NameComparer.Compare(name, "Aggregate Files") == 0) {
        return "Aggregate Files";
      }
      if (NameComparer.Compare(name, "AllowFormula") == 0 || NameComparer.Compare(name, "Allow Formula") == 0) {
        return "Allow Formula";
      }
      if (NameComparer.Compare(name, "AuthKey") == 0 || NameComparer.Compare(name, "Auth Key") == 0) {
        return "Auth Key";
      }
      if (NameComparer.Compare(name, "AuthScheme") == 0 || NameComparer.Compare(name, "Auth Scheme") == 0) {
        return "Auth Scheme";
      }
      if (NameComparer.Compare(name, "AuthToken") == 0 || NameComparer.Compare(name, "Auth Token") == 0) {
        return "Auth Token";
      }
      // Acronym prefixes stay upper case in the returned form, so "AWSAccessKey" maps to "AWS
      // Access Key". The spacing comes from the literal, not from splitting the input.
      if (NameComparer.Compare(name, "AWSAccessKey") == 0 || NameComparer.Compare(name, "AWS Access Key") == 0) {
        return "AWS Access Key";
      }
      if (NameComparer.Compare(name, "AWSExternalId") == 0 || NameComparer.Compare(name, "AWS External Id") == 0) {
        return "AWS External Id";
      }
      if (NameComparer.Compare(name, "AWSPrincipalARN") == 0 || NameComparer.Compare(name, "AWS Principal ARN") == 0) {
        return "AWS Principal ARN";
      }
      if (NameComparer.Compare(name, "AWSRegion") == 0 || NameComparer.Compare(name, "AWS Region") == 0) {
        return "AWS Region";
      }
      if (NameComparer.Compare(name, "AWSRoleARN") == 0 || NameComparer.Compare(name, "AWS Role ARN") == 0) {
        return "AWS Role ARN";
      }
      if (NameComparer.Compare(name, "AWSSecretKey") == 0 || NameComparer.Compare(name, "AWS Secret Key") == 0) {
        return "AWS Secret Key";
      }
      if (NameComparer.Compare(name, "AWSSessionToken") == 0 || NameComparer.Compare(name, "AWS Session Token") == 0) {
        return "AWS Session Token";
      }
      if (NameComparer.Compare(name, "AzureAccessKey") == 0 || NameComparer.Compare(name, "Azure Access Key") == 0) {
        return "Azure Access Key";
      }
      if (NameComparer.Compare(name, "AzureEnvironment") == 0 || NameComparer.Compare(name, "Azure Environment") == 0) {
        return "Azure Environment";
      }
      if (NameComparer.Compare(name, "AzureSharedAccessSignature") == 0 || NameComparer.Compare(name, "Azure Shared Access Signature") == 0) {
        return "Azure Shared Access Signature";
      }
      if (NameComparer.Compare(name, "AzureStorageAccount") == 0 || NameComparer.Compare(name, "Azure Storage Account") == 0) {
        return "Azure Storage Account";
      }
      if (NameComparer.Compare(name, "AzureTenant") == 0 || NameComparer.Compare(name, "Azure Tenant") == 0) {
        return "Azure Tenant";
      }
      if (NameComparer.Compare(name, "BrowsableSchemas") == 0 || NameComparer.Compare(name, "Browsable Schemas") == 0) {
        return "Browsable Schemas";
      }
      if (NameComparer.Compare(name, "BufferChanges") == 0 || NameComparer.Compare(name, "Buffer Changes") == 0) {
        return "Buffer Changes";
      }
      // Single-word names come back in the literal's capitalization, so "Charset" is returned even
      // if NameComparer matched a differently cased input.
      if (NameComparer.Compare(name, "Charset") == 0 || NameComparer.Compare(name, "Charset") == 0) {
        return "Charset";
      }
      if (NameComparer.Compare(name, "ClientCulture") == 0 || NameComparer.Compare(name, "Client Culture") == 0) {
        return "Client Culture";
      }
      if (NameComparer.Compare(name, "ConnectionType") == 0 || NameComparer.Compare(name, "Connection Type") == 0) {
        return "Connection Type";
      }
      if (NameComparer.Compare(name, "Culture") == 0 || NameComparer.Compare(name, "Culture") == 0) {
        return "Culture";
      }
      if (NameComparer.Compare(name, "CustomHeaders") == 0 || NameComparer.Compare(name, "Custom Headers") == 0) {
        return "Custom Headers";
      }
      if (NameComparer.Compare(name, "CustomUrlParams") == 0 || NameComparer.Compare(name, "Custom Url Params") == 0) {
        return "Custom Url Params";
      }
      if (NameComparer.Compare(name, "DefineTables") == 0 || NameComparer.Compare(name, "Define Tables") == 0) {
        return "Define Tables";
      }
      if (NameComparer.Compare(name, "EmptyValueMode") == 0 || NameComparer.Compare(name, "Empty Value Mode") == 0) {
        return "Empty Value Mode";
      }
      if (NameComparer.Compare(name, "EnableOleDbCompatibility") == 0 || NameComparer.Compare(name, "Enable Ole Db Compatibility") == 0) {
        return "Enable Ole Db Compatibility";
      }
      if (NameComparer.Compare(name, "ExcelFile") == 0 || NameComparer.Compare(name, "Excel File") == 0) {
        return "Excel File";
      }
      if (NameComparer.Compare(name, "FirewallPassword") == 0 || NameComparer.Compare(name, "Firewall Password") == 0) {
        return "Firewall Password";
      }
      if (NameComparer.Compare(name, "FirewallPort") == 0 || NameComparer.Compare(name, "Firewall Port") == 0) {
        return "Firewall Port";
      }
      if (NameComparer.Compare(name, "FirewallServer") == 0 || NameComparer.Compare(name, "Firewall Server") == 0) {
        return "Firewall Server";
      }
      if (NameComparer.Compare(name, "FirewallType") == 0 || NameComparer.Compare(name, "Firewall Type") == 0) {
        return "Firewall Type";
      }
      if (NameComparer.Compare(name, "FirewallUser") == 0 || NameComparer.Compare(name, "Firewall User") == 0) {
        return "Firewall User";
      }
      if (NameComparer.Compare(name, "FolderId") == 0 || NameComparer.Compare(name, "Folder Id") == 0) {
        return "Folder Id";
      }
      if (NameComparer.Compare(name, "GenerateSchemaFiles") == 0 || NameComparer.Compare(name, "Generate Schema Files") == 0) {
        return "Generate Schema Files";
      }
      if (NameComparer.Compare(name, "HasCrossSheetReferences") == 0 || NameComparer.Compare(name, "Has Cross Sheet References") == 0) {
        return "Has Cross Sheet References";
      }
      if (NameComparer.Compare(name, "Header") == 0 || NameComparer.Compare(name, "Header") == 0) {
        return "Header";
      }
      if (NameComparer.Compare(name, "IgnoreCalcError") == 0 || NameComparer.Compare(name, "Ignore Calc Error") == 0) {
        return "Ignore Calc Error";
      }
      if (NameComparer.Compare(name, "IncludeCustomNames") == 0 || NameComparer.Compare(name, "Include Custom Names") == 0) {
        return "Include Custom Names";
      }
      if (NameComparer.Compare(name, "IncludeDropboxTeamResources") == 0 || NameComparer.Compare(name, "Include Dropbox Team Resources") == 0) {
        return "Include Dropbox Team Resources";
      }
      if (NameComparer.Compare(name, "IncludeItemsFromAllDrives") == 0 || NameComparer.Compare(name, "Include Items From All Drives") == 0) {
        return "Include Items From All Drives";
      }
      if (NameComparer.Compare(name, "IncludeSubdirectories") == 0 || NameComparer.Compare(name, "Include Subdirectories") == 0) {
        return "Include Subdirectories";
      }
      if (NameComparer.Compare(name, "KerberosKDC") == 0 || NameComparer.Compare(name, "Kerberos KDC") == 0) {
        return "Kerberos KDC";
      }
      if (NameComparer.Compare(name, "KerberosKeytabFile") == 0 || NameComparer.Compare(name, "Kerberos Keytab File") == 0) {
        return "Kerberos Keytab File";
      }
      if (NameComparer.Compare(name, "KerberosRealm") == 0 || NameComparer.Compare(name, "Kerberos Realm") == 0) {
        return "Kerberos Realm";
      }
      if (NameComparer.Compare(name, "KerberosServiceKDC") == 0 || NameComparer.Compare(name, "Kerberos Service KDC") == 0) {
        return "Kerberos Service KDC";
      }
      if (NameComparer.Compare(name, "KerberosServiceRealm") == 0 || NameComparer.Compare(name, "Kerberos Service Realm") == 0) {
        return "Kerberos Service Realm";
      }
      if (NameComparer.Compare(name, "KerberosSPN") == 0 || NameComparer.Compare(name, "Kerberos SPN") == 0) {
        return "Kerberos SPN";
      }
      if (NameComparer.Compare(name, "KerberosTicketCache") == 0 || NameComparer.Compare(name, "Kerberos Ticket Cache") == 0) {
        return "Kerberos Ticket Cache";
      }
      if (NameComparer.Compare(name, "Location") == 0 || NameComparer.Compare(name, "Location") == 0) {
        return "Location";
      }
      if (NameComparer.Compare(name, "LogModules") == 0 || NameComparer.Compare(name, "Log Modules") == 0) {
        return "Log Modules";
      }
      if (NameComparer.Compare(name, "MaxRows") == 0 || NameComparer.Compare(name, "Max Rows") == 0) {
        return "Max Rows";
      }
      if (NameComparer.Compare(name, "MetadataDiscoveryURI") == 0 || NameComparer.Compare(name, "Metadata Discovery URI") == 0) {
        return "Metadata Discovery URI";
      }
      if (NameComparer.Compare(name, "MFASerialNumber") == 0 || NameComparer.Compare(name, "MFA Serial Number") == 0) {
        return "MFA Serial Number";
      }
      if (NameComparer.Compare(name, "MFAToken") == 0 || NameComparer.Compare(name, "MFA Token") == 0) {
        return "MFA Token";
      }
      if (NameComparer.Compare(name, "NullValueMode") == 0 || NameComparer.Compare(name, "Null Value Mode") == 0) {
        return "Null Value Mode";
      }
      if (NameComparer.Compare(name, "NullValues") == 0 || NameComparer.Compare(name, "Null Values") == 0) {
        return "Null Values";
      }
      if (NameComparer.Compare(name, "OAuthAccessTokenURL") == 0 || NameComparer.Compare(name, "OAuth Access Token URL") == 0) {
        return "OAuth Access Token URL";
      }
      if (NameComparer.Compare(name, "OAuthAuthorizationURL") == 0 || NameComparer.Compare(name, "OAuth Authorization URL") == 0) {
        return "OAuth Authorization URL";
      }
      if (NameComparer.Compare(name, "OAuthClientId") == 0 || NameComparer.Compare(name, "OAuth Client Id") == 0) {
        return "OAuth Client Id";
      }
      if (NameComparer.Compare(name, "OAuthClientSecret") == 0 || NameComparer.Compare(name, "OAuth Client Secret") == 0) {
        return "OAuth Client Secret";
      }
      if (NameComparer.Compare(name, "OAuthGrantType") == 0 || NameComparer.Compare(name, "OAuth Grant Type") == 0) {
        return "OAuth Grant Type";
      }
      if (NameComparer.Compare(name, "OAuthIncludeCallbackURL") == 0 || NameComparer.Compare(name, "OAuth Include Callback URL") == 0) {
        return "OAuth Include Callback URL";
      }
      if (NameComparer.Compare(name, "OAuthJWTCert") == 0 || NameComparer.Compare(name, "OAuth JWT Cert") == 0) {
        return "OAuth JWT Cert";
      }
      if (NameComparer.Compare(name, "OAuthJWTCertPassword") == 0 || NameComparer.Compare(name, "OAuth JWT Cert Password") == 0) {
        return "OAuth JWT Cert Password";
      }
      if (NameComparer.Compare(name, "OAuthJWTCertSubject") == 0 || NameComparer.Compare(name, "OAuth JWT Cert Subject") == 0) {
        return "OAuth JWT Cert Subject";
      }
      if (NameComparer.Compare(name, "OAuthJWTCertType") == 0 || NameComparer.Compare(name, "OAuth JWT Cert Type") == 0) {
        return "OAuth JWT Cert Type";
      }
      if (NameComparer.Compare(name, "OAuthJWTIssuer") == 0 || NameComparer.Compare(name, "OAuth JWT Issuer") == 0) {
        return "OAuth JWT Issuer";
      }
      if (NameComparer.Compare(name, "OAuthJWTSubject") == 0 || NameComparer.Compare(name, "OAuth JWT Subject") == 0) {
        return "OAuth JWT Subject";
      }
      if (NameComparer.Compare(name, "OAuthParams") == 0 || NameComparer.Compare(name, "OAuth Params") == 0) {
        return "OAuth Params";
      }
      if (NameComparer.Compare(name, "OAuthPasswordGrantMode") == 0 || NameComparer.Compare(name, "OAuth Password Grant Mode") == 0) {
        return "OAuth Password Grant Mode";
      }
      if (NameComparer.Compare(name, "OAuthRefreshTokenURL") == 0 || NameComparer.Compare(name, "OAuth Refresh Token URL") == 0) {
        return "OAuth Refresh Token URL";
      }
      if (NameComparer.Compare(name, "OAuthRequestTokenURL") == 0 || NameComparer.Compare(name, "OAuth Request Token URL") == 0) {
        return "OAuth Request Token URL";
      }
      if (NameComparer.Compare(name, "OAuthVersion") == 0 || NameComparer.Compare(name, "OAuth Version") == 0) {
        return "OAuth Version";
      }
      if (NameComparer.Compare(name, "OracleNamespace") == 0 || NameComparer.Compare(name, "Oracle Namespace") == 0) {
        return "Oracle Namespace";
      }
      if (NameComparer.Compare(name, "Orientation") == 0 || NameComparer.Compare(name, "Orientation") == 0) {
        return "Orientation";
      }
      if (NameComparer.Compare(name, "Other") == 0 || NameComparer.Compare(name, "Other") == 0) {
        return "Other";
      }
      if (NameComparer.Compare(name, "Password") == 0 || NameComparer.Compare(name, "Password") == 0) {
        return "Password";
      }
      if (NameComparer.Compare(name, "ProjectId") == 0 || NameComparer.Compare(name, "Project Id") == 0) {
        return "Project Id";
      }
      if (NameComparer.Compare(name, "ProxyAuthScheme") == 0 || NameComparer.Compare(name, "Proxy Auth Scheme") == 0) {
        return "Proxy Auth Scheme";
      }
      if (NameComparer.Compare(name, "ProxyAutoDetect") == 0 || NameComparer.Compare(name, "Proxy Auto Detect") == 0) {
        return "Proxy Auto Detect";
      }
      if (NameComparer.Compare(name, "ProxyExceptions") == 0 || NameComparer.Compare(name, "Proxy Exceptions") == 0) {
        return "Proxy Exceptions";
      }
      if (NameComparer.Compare(name, "ProxyPassword") == 0 || NameComparer.Compare(name, "Proxy Password") == 0) {
        return "Proxy Password";
      }
      if (NameComparer.Compare(name, "ProxyPort") == 0 || NameComparer.Compare(name, "Proxy Port") == 0) {
        return "Proxy Port";
      }
      if (NameComparer.Compare(name, "ProxyServer") == 0 || NameComparer.Compare(name, "Proxy Server") == 0) {
        return "Proxy Server";
      }
      if (NameComparer.Compare(name, "ProxySSLType") == 0 || NameComparer.Compare(name, "Proxy SSL Type") == 0) {
        return "Proxy SSL Type";
      }
      if (NameComparer.Compare(name, "ProxyUser") == 0 || NameComparer.Compare(name, "Proxy User") == 0) {
        return "Proxy User";
      }
      if (NameComparer.Compare(name, "PseudoColumns") == 0 || NameComparer.Compare(name, "Pseudo Columns") == 0) {
        return "Pseudo Columns";
      }
      if (NameComparer.Compare(name, "Recalculate") == 0 || NameComparer.Compare(name, "Recalculate") == 0) {
        return "Recalculate";
      }
      if (NameComparer.Compare(name, "Region") == 0 || NameComparer.Compare(name, "Region") == 0) {
        return "Region";
      }
      if (NameComparer.Compare(name, "RowScanDepth") == 0 || NameComparer.Compare(name, "Row Scan Depth") == 0) {
        return "Row Scan Depth";
      }
      if (NameComparer.Compare(name, "Scope") == 0 || NameComparer.Compare(name, "Scope") == 0) {
        return "Scope";
      }
      if (NameComparer.Compare(name, "SecretKey") == 0 || NameComparer.Compare(name, "Secret Key") == 0) {
        return "Secret Key";
      }
      // Here the returned form puts a space inside "SharePoint", giving "Share Point Edition".
      // Removing the spaces from that result gives back "SharePointEdition", the compact literal
      // tested first.
      if (NameComparer.Compare(name, "SharePointEdition") == 0 || NameComparer.Compare(name, "Share Point Edition") == 0) {
        return "Share Point Edition";
      }
      if (NameComparer.Compare(name, "ShowEmptyRows") == 0 || NameComparer.Compare(name, "Show Empty Rows") == 0) {
        return "Show Empty Rows";
      }
      if (NameComparer.Compare(name, "SkipTop") == 0 || NameComparer.Compare(name, "Skip Top") == 0) {
        return "Skip Top";
      }
      if (NameComparer.Compare(name, "SSHAuthMode") == 0 || NameComparer.Compare(name, "SSH Auth Mode") == 0) {
        return "SSH Auth Mode";
      }
      if (NameComparer.Compare(name, "SSHClientCert") == 0 || NameComparer.Compare(name, "SSH Client Cert") == 0) {
        return "SSH Client Cert";
      }
      if (NameComparer.Compare(name, "SSHClientCertPassword") == 0 || NameComparer.Compare(name, "SSH Client Cert Password") == 0) {
        return "SSH Client Cert Password";
      }
      if (NameComparer.Compare(name, "SSHClientCertSubject") == 0 || NameComparer.Compare(name, "SSH Client Cert Subject") == 0) {
        return "SSH Client Cert Subject";
      }
      if (NameComparer.Compare(name, "SSHClientCertType") == 0 || NameComparer.Compare(name, "SSH Client Cert Type") == 0) {
        return "SSH Client Cert Type";
      }
      if (NameComparer.Compare(name, "SSHPassword") == 0 || NameComparer.Compare(name, "SSH Password") == 0) {
        return "SSH Password";
      }
      if (NameComparer.Compare(name, "SSHUser") == 0 || NameComparer.Compare(name, "SSH User") == 0) {
        return "SSH User";
      }
      if (NameComparer.Compare(name, "SSLClientCert") == 0 || NameComparer.Compare(name, "SSL Client Cert") == 0) {
        return "SSL Client Cert";
      }
      if (NameComparer.Compare(name, "SSLClientCertPassword") == 0 || NameComparer.Compare(name, "SSL Client Cert Password") == 0) {
        return "SSL Client Cert Password";
      }
      if (NameComparer.Compare(name, "SSLClientCertSubject") == 0 || NameComparer.Compare(name, "SSL Client Cert Subject") == 0) {
        return "SSL Client Cert Subject";
      }
      if (NameComparer.Compare(name, "SSLClientCertType") == 0 || NameComparer.Compare(name, "SSL Client Cert Type") == 0) {
        return "SSL Client Cert Type";
      }
      if (NameComparer.Compare(name, "SSLMode") == 0 || NameComparer.Compare(name, "SSL Mode") == 0) {
        return "SSL Mode";
      }
      if (NameComparer.Compare(name, "SSLServerCert") == 0 || NameComparer.Compare(name, "SSL Server Cert") == 0) {
        return "SSL Server Cert";
      }
      if (NameComparer.Compare(name, "SSOExchangeUrl") == 0 || NameComparer.Compare(name, "SSO Exchange Url") == 0) {
        return "SSO Exchange Url";
      }
      if (NameComparer.Compare(name, "SSOLoginURL") == 0 || NameComparer.Compare(name, "SSO Login URL") == 0) {
        return "SSO Login URL";
      }
      if (NameComparer.Compare(name, "SSOProperties") == 0 || NameComparer.Compare(name, "SSO Properties") == 0) {
        return "SSO Properties";
      }
      if (NameComparer.Compare(name, "StorageBaseURL") == 0 || NameComparer.Compare(name, "Storage Base URL") == 0) {
        return "Storage Base URL";
      }
      if (NameComparer.Compare(name, "Tables") == 0 || NameComparer.Compare(name, "Tables") == 0) {
        return "Tables";
      }
      if (NameComparer.Compare(name, "TemporaryTokenDuration") == 0 || NameComparer.Compare(name, "Temporary Token Duration") == 0) {
        return "Temporary Token Duration";
      }
      if (NameComparer.Compare(name, "Timeout") == 0 || NameComparer.Compare(name, "Timeout") == 0) {
        return "Timeout";
      }
      if (NameComparer.Compare(name, "TypeDetectionScheme") == 0 || NameComparer.Compare(name, "Type Detection Scheme") == 0) {
        return "Type Detection Scheme";
      }
      if (NameComparer.Compare(name, "URI") == 0 || NameComparer.Compare(name, "URI") == 0) {
        return "URI";
      }
      if (NameComparer.Compare(name, "UseFastInsert") == 0 || NameComparer.Compare(name, "Use Fast Insert") == 0) {
        return "Use Fast Insert";
      }
      if (NameComparer.Compare(name, "UseLakeFormation") == 0 || NameComparer.Compare(name, "Use Lake Formation") == 0) {
        return "Use Lake Formation";
      }
      if (NameComparer.Compare(name, "User") == 0 || NameComparer.Compare(name, "User") == 0) {
        return "User";
      }
      if (NameComparer.Compare(name, "UserDefinedViews") == 0 || NameComparer.Compare(name, "User Defined Views") == 0) {
        return "User Defined Views";
      }
      if (NameComparer.Compare(name, "UseVirtualHosting") == 0 || NameComparer.Compare(name, "Use Virtual Hosting") == 0) {
        return "Use Virtual Hosting";
      }
      if (NameComparer.Compare(name, "Views") == 0 || NameComparer.Compare(name, "Views") == 0) {
        return "Views";
      }
      // Unknown names return the empty string, not null. A caller can safely call string methods
      // on the result but must test for "" to detect that no setting matched.
      return "";
    }

    /// <summary>
    /// Walks the settings by compact name. For each one whose key properties lacks, it passes the
    /// field's current value as text to properties.J. The membership test uses
    /// AttributeMatcher.DA's result, and J receives AttributeMatcher.DN's result for the same name.
    /// Entries already present are skipped, so values supplied before this call stay. Because
    /// current values are used, anything stored earlier through TrySetSetting is what gets passed,
    /// not the ResetToDefaults literal.
    /// </summary>
    public override void AddDefaultSettings(PropertyDictionary properties) {

      // Each field is turned into text with its own ToString, so string fields must be non-null
      // here, or the call would throw NullReferenceException. ResetToDefaults avoids that by
      // assigning literals, and TrySetSetting avoids it because Convert.ToString maps a null
      // argument to "".
      if (!properties.ContainsKey(AttributeMatcher.DA("AccessKey"))) {
        properties.J(AttributeMatcher.DN("AccessKey"), p.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("AggregateFiles"))) {
        // Switch settings are passed as "True" or "False", capitalized by bool.ToString. After a
        // reset, this one is "False".
        properties.J(AttributeMatcher.DN("AggregateFiles"), W.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("AllowFormula"))) {
        properties.J(AttributeMatcher.DN("AllowFormula"), o.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("AuthKey"))) {
        properties.J(AttributeMatcher.DN("AuthKey"), U.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("AuthScheme"))) {
        properties.J(AttributeMatcher.DN("AuthScheme"), K.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("AuthToken"))) {
        properties.J(AttributeMatcher.DN("AuthToken"), l.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("AWSAccessKey"))) {
        properties.J(AttributeMatcher.DN("AWSAccessKey"), R.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("AWSExternalId"))) {
        properties.J(AttributeMatcher.DN("AWSExternalId"), t.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("AWSPrincipalARN"))) {
        properties.J(AttributeMatcher.DN("AWSPrincipalARN"), i.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("AWSRegion"))) {
        // After a reset, the AWS region passed here is the upper-case default word. Any region set
        // earlier through TrySetSetting is passed instead, exactly as it was stored.
        properties.J(AttributeMatcher.DN("AWSRegion"), m.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("AWSRoleARN"))) {
        properties.J(AttributeMatcher.DN("AWSRoleARN"), kxo.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("AWSSecretKey"))) {
        properties.J(AttributeMatcher.DN("AWSSecretKey"), n.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("AWSSessionToken"))) {
        properties.J(AttributeMatcher.DN("AWSSessionToken"), X.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("AzureAccessKey"))) {
        properties.J(AttributeMatcher.DN("AzureAccessKey"), f.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("AzureEnvironment"))) {
        properties.J(AttributeMatcher.DN("AzureEnvironment"), B.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("AzureSharedAccessSignature"))) {
        properties.J(AttributeMatcher.DN("AzureSharedAccessSignature"), y.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("AzureStorageAccount"))) {
        properties.J(AttributeMatcher.DN("AzureStorageAccount"), h.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("AzureTenant"))) {
        properties.J(AttributeMatcher.DN("AzureTenant"), Q.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("BrowsableSchemas"))) {
        properties.J(AttributeMatcher.DN("BrowsableSchemas"), C.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("BufferChanges"))) {
        properties.J(AttributeMatcher.DN("BufferChanges"), kxp.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("Charset"))) {
        properties.J(AttributeMatcher.DN("Charset"), kxr.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("ClientCulture"))) {
        properties.J(AttributeMatcher.DN("ClientCulture"), kxs.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("ConnectionType"))) {
        properties.J(AttributeMatcher.DN("ConnectionType"), j.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("Culture"))) {
        properties.J(AttributeMatcher.DN("Culture"), Z.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("CustomHeaders"))) {
        properties.J(AttributeMatcher.DN("CustomHeaders"), Up.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("CustomUrlParams"))) {
        properties.J(AttributeMatcher.DN("CustomUrlParams"), UU.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("DefineTables"))) {
        properties.J(AttributeMatcher.DN("DefineTables"), UK.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("EmptyValueMode"))) {
        properties.J(AttributeMatcher.DN("EmptyValueMode"), Ul.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("EnableOleDbCompatibility"))) {
        properties.J(AttributeMatcher.DN("EnableOleDbCompatibility"), Y.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("ExcelFile"))) {
        properties.J(AttributeMatcher.DN("ExcelFile"), UR.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("FirewallPassword"))) {
        properties.J(AttributeMatcher.DN("FirewallPassword"), Ut.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("FirewallPort"))) {
        // Integer settings are passed as the integer's ToString text, so Firewall Port appears as
        // "0" after a reset, and a stored 3128 appears as "3128".
        properties.J(AttributeMatcher.DN("FirewallPort"), kxu.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("FirewallServer"))) {
        properties.J(AttributeMatcher.DN("FirewallServer"), Ui.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("FirewallType"))) {
        properties.J(AttributeMatcher.DN("FirewallType"), Um.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("FirewallUser"))) {
        properties.J(AttributeMatcher.DN("FirewallUser"), Uo.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("FolderId"))) {
        properties.J(AttributeMatcher.DN("FolderId"), Un.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("GenerateSchemaFiles"))) {
        properties.J(AttributeMatcher.DN("GenerateSchemaFiles"), UX.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("HasCrossSheetReferences"))) {
        properties.J(AttributeMatcher.DN("HasCrossSheetReferences"), x.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("Header"))) {
        // Header is passed in whichever casing it currently holds: "true" after a reset, or "True"
        // after being set from a bool.
        properties.J(AttributeMatcher.DN("Header"), Uf.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("IgnoreCalcError"))) {
        properties.J(AttributeMatcher.DN("IgnoreCalcError"), e.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("IncludeCustomNames"))) {
        properties.J(AttributeMatcher.DN("IncludeCustomNames"), kxv.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("IncludeDropboxTeamResources"))) {
        properties.J(AttributeMatcher.DN("IncludeDropboxTeamResources"), q.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("IncludeItemsFromAllDrives"))) {
        properties.J(AttributeMatcher.DN("IncludeItemsFromAllDrives"), kxw.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("IncludeSubdirectories"))) {
        properties.J(AttributeMatcher.DN("IncludeSubdirectories"), H.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("KerberosKDC"))) {
        properties.J(AttributeMatcher.DN("KerberosKDC"), Uy.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("KerberosKeytabFile"))) {
        properties.J(AttributeMatcher.DN("KerberosKeytabFile"), Uh.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("KerberosRealm"))) {
        properties.J(AttributeMatcher.DN("KerberosRealm"), UQ.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("KerberosServiceKDC"))) {
        properties.J(AttributeMatcher.DN("KerberosServiceKDC"), UC.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("KerberosServiceRealm"))) {
        properties.J(AttributeMatcher.DN("KerberosServiceRealm"), Us.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("KerberosSPN"))) {
        properties.J(AttributeMatcher.DN("KerberosSPN"), UE.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("KerberosTicketCache"))) {
        properties.J(AttributeMatcher.DN("KerberosTicketCache"), Ua.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("Location"))) {
        properties.J(AttributeMatcher.DN("Location"), UV.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("LogModules"))) {
        properties.J(AttributeMatcher.DN("LogModules"), UD.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("MaxRows"))) {
        // Max Rows is passed as "-1" after a reset. The minus sign comes from the integer's
        // ToString.
        properties.J(AttributeMatcher.DN("MaxRows"), kxy.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("MetadataDiscoveryURI"))) {
        properties.J(AttributeMatcher.DN("MetadataDiscoveryURI"), Ug.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("MFASerialNumber"))) {
        properties.J(AttributeMatcher.DN("MFASerialNumber"), UZ.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("MFAToken"))) {
        properties.J(AttributeMatcher.DN("MFAToken"), Kp.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("NullValueMode"))) {
        properties.J(AttributeMatcher.DN("NullValueMode"), KU.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("NullValues"))) {
        properties.J(AttributeMatcher.DN("NullValues"), KK.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("OAuthAccessTokenURL"))) {
        properties.J(AttributeMatcher.DN("OAuthAccessTokenURL"), Kt.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("OAuthAuthorizationURL"))) {
        properties.J(AttributeMatcher.DN("OAuthAuthorizationURL"), Ki.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("OAuthClientId"))) {
        properties.J(AttributeMatcher.DN("OAuthClientId"), Km.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("OAuthClientSecret"))) {
        properties.J(AttributeMatcher.DN("OAuthClientSecret"), Ko.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("OAuthGrantType"))) {
        properties.J(AttributeMatcher.DN("OAuthGrantType"), KX.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("OAuthIncludeCallbackURL"))) {
        properties.J(AttributeMatcher.DN("OAuthIncludeCallbackURL"), r.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("OAuthJWTCert"))) {
        properties.J(AttributeMatcher.DN("OAuthJWTCert"), Kf.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("OAuthJWTCertPassword"))) {
        properties.J(AttributeMatcher.DN("OAuthJWTCertPassword"), KB.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("OAuthJWTCertSubject"))) {
        properties.J(AttributeMatcher.DN("OAuthJWTCertSubject"), Ky.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("OAuthJWTCertType"))) {
        properties.J(AttributeMatcher.DN("OAuthJWTCertType"), Kh.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("OAuthJWTIssuer"))) {
        properties.J(AttributeMatcher.DN("OAuthJWTIssuer"), KQ.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("OAuthJWTSubject"))) {
        properties.J(AttributeMatcher.DN("OAuthJWTSubject"), KC.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("OAuthParams"))) {
        properties.J(AttributeMatcher.DN("OAuthParams"), Ks.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("OAuthPasswordGrantMode"))) {
        properties.J(AttributeMatcher.DN("OAuthPasswordGrantMode"), KE.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("OAuthRefreshTokenURL"))) {
        properties.J(AttributeMatcher.DN("OAuthRefreshTokenURL"), KV.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("OAuthRequestTokenURL"))) {
        properties.J(AttributeMatcher.DN("OAuthRequestTokenURL"), KW.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("OAuthVersion"))) {
        properties.J(AttributeMatcher.DN("OAuthVersion"), KZ.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("OracleNamespace"))) {
        properties.J(AttributeMatcher.DN("OracleNamespace"), lp.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("Orientation"))) {
        properties.J(AttributeMatcher.DN("Orientation"), lU.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("Other"))) {
        properties.J(AttributeMatcher.DN("Other"), lK.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("Password"))) {
        properties.J(AttributeMatcher.DN("Password"), ll.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("ProjectId"))) {
        properties.J(AttributeMatcher.DN("ProjectId"), lR.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("ProxyAuthScheme"))) {
        properties.J(AttributeMatcher.DN("ProxyAuthScheme"), lt.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("ProxyAutoDetect"))) {
        properties.J(AttributeMatcher.DN("ProxyAutoDetect"), G.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("ProxyExceptions"))) {
        properties.J(AttributeMatcher.DN("ProxyExceptions"), li.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("ProxyPassword"))) {
        properties.J(AttributeMatcher.DN("ProxyPassword"), lm.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("ProxyPort"))) {
        // When no ProxyPort key is present, the text "80" is passed after a reset, or else the
        // digits of whatever port TrySetSetting stored.
        properties.J(AttributeMatcher.DN("ProxyPort"), kyc.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("ProxyServer"))) {
        properties.J(AttributeMatcher.DN("ProxyServer"), lo.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("ProxySSLType"))) {
        properties.J(AttributeMatcher.DN("ProxySSLType"), ln.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("ProxyUser"))) {
        properties.J(AttributeMatcher.DN("ProxyUser"), lX.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("PseudoColumns"))) {
        properties.J(AttributeMatcher.DN("PseudoColumns"), lf.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("Recalculate"))) {
        properties.J(AttributeMatcher.DN("Recalculate"), u.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("Region"))) {
        properties.J(AttributeMatcher.DN("Region"), lB.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("RowScanDepth"))) {
        // Row Scan Depth is passed as "15" after a reset. A 16 produced by rounding 15.5 in
        // TrySetSetting would be passed as "16".
        properties.J(AttributeMatcher.DN("RowScanDepth"), S.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("Scope"))) {
        properties.J(AttributeMatcher.DN("Scope"), lh.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("SecretKey"))) {
        properties.J(AttributeMatcher.DN("SecretKey"), lQ.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("SharePointEdition"))) {
        // The edition passed here is the field's text, "SharePointOnline" after a reset. The key
        // lookup uses the compact name "SharePointEdition", which is the spelling IsKnownSetting
        // tests first.
        properties.J(AttributeMatcher.DN("SharePointEdition"), lC.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("ShowEmptyRows"))) {
        properties.J(AttributeMatcher.DN("ShowEmptyRows"), kyd.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("SkipTop"))) {
        properties.J(AttributeMatcher.DN("SkipTop"), kye.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("SSHAuthMode"))) {
        properties.J(AttributeMatcher.DN("SSHAuthMode"), ls.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("SSHClientCert"))) {
        properties.J(AttributeMatcher.DN("SSHClientCert"), lE.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("SSHClientCertPassword"))) {
        properties.J(AttributeMatcher.DN("SSHClientCertPassword"), la.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("SSHClientCertSubject"))) {
        properties.J(AttributeMatcher.DN("SSHClientCertSubject"), lV.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("SSHClientCertType"))) {
        properties.J(AttributeMatcher.DN("SSHClientCertType"), lW.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("SSHPassword"))) {
        properties.J(AttributeMatcher.DN("SSHPassword"), lD.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("SSHUser"))) {
        properties.J(AttributeMatcher.DN("SSHUser"), lj.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("SSLClientCert"))) {
        properties.J(AttributeMatcher.DN("SSLClientCert"), lg.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("SSLClientCertPassword"))) {
        properties.J(AttributeMatcher.DN("SSLClientCertPassword"), lZ.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("SSLClientCertSubject"))) {
        properties.J(AttributeMatcher.DN("SSLClientCertSubject"), Rp.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("SSLClientCertType"))) {
        properties.J(AttributeMatcher.DN("SSLClientCertType"), RU.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("SSLMode"))) {
        properties.J(AttributeMatcher.DN("SSLMode"), RK.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("SSLServerCert"))) {
        properties.J(AttributeMatcher.DN("SSLServerCert"), Rl.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("SSOExchangeUrl"))) {
        properties.J(AttributeMatcher.DN("SSOExchangeUrl"), RR.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("SSOLoginURL"))) {
        properties.J(AttributeMatcher.DN("SSOLoginURL"), Rt.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("SSOProperties"))) {
        properties.J(AttributeMatcher.DN("SSOProperties"), Ri.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("StorageBaseURL"))) {
        properties.J(AttributeMatcher.DN("StorageBaseURL"), Rm.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("Tables"))) {
        properties.J(AttributeMatcher.DN("Tables"), Ro.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("TemporaryTokenDuration"))) {
        // Temporary Token Duration is already text, so its ToString returns the stored string
        // unchanged: "3600" after a reset.
        properties.J(AttributeMatcher.DN("TemporaryTokenDuration"), Rn.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("Timeout"))) {
        // Timeout is passed as the decimal text of the integer, "60" after a reset.
        properties.J(AttributeMatcher.DN("Timeout"), kyf.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("TypeDetectionScheme"))) {
        properties.J(AttributeMatcher.DN("TypeDetectionScheme"), RX.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("URI"))) {
        properties.J(AttributeMatcher.DN("URI"), Rf.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("UseFastInsert"))) {
        properties.J(AttributeMatcher.DN("UseFastInsert"), kyh.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("UseLakeFormation"))) {
        properties.J(AttributeMatcher.DN("UseLakeFormation"), kyi.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("User"))) {
        // The User key is filled from the User setting's text, which is empty after a reset. Proxy
        // User and SSH User have their own keys, each checked separately.
        properties.J(AttributeMatcher.DN("User"), RB.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("UserDefinedViews"))) {
        properties.J(AttributeMatcher.DN("UserDefinedViews"), Ry.ToString());
      }

      if (!properties.ContainsKey(AttributeMatcher.DA("UseVirtualHosting"))) {
        properties.J(AttributeMatcher.DN("UseVirtualHosting"), kyj.ToString());
      }

      // Views is the last key checked. When it is absent, its current text, empty after a reset,
      // is passed, and the method then returns with no result to report.
      if (!properties.ContainsKey(AttributeMatcher.DA("Views"))) {
        properties.J(AttributeMatcher.DN("Views"), RQ.ToString());
      }
    }
  }
}
