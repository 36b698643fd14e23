/*
 * Provides password-based encryption and decryption through IQn, SHA digests through IBW, and an
 * HMAC assembled from K and q. H pads passwords with spaces to exactly 16 characters before use,
 * and longer passwords are rejected. N ties the HMAC steps together: K turns the key into one
 * digest block, q runs the inner and outer hashes, and WnC.NG encodes the result. Any failure in N
 * becomes IDH with code "602".
 */
namespace rxo220k {
internal class WnE {
public static string V(string password, byte[] data) {
if (password.Length > 16) {
throw new System.Exception("The password of encrypt should be less than 16 bit.");
}
if (password.Length < 16) {
// Example: "secret" becomes "secret" followed by ten spaces, so for an ASCII password the UTF-8
// key below is 16 bytes.
password = H(password, ' ', 16);
}
try {
IQn cipher = new IQn();
byte[] key = WnC.Wg(password, "utf-8");
cipher.S(key, 0, key.Length);
cipher.d(1);
cipher.g(0);
cipher.c(data);
cipher.f();
return WnC.Nq(cipher.H());
} catch (System.Exception ex) {
throw new System.Exception("Unable to decrypt value: " + ex.Message);
}
}
public static byte[] u(byte[] data) {
try {
IBW digest = new IBW();
digest.S("SHA256");
digest.N(data);
digest.t(false);
digest.p();
return digest.N();
} catch (System.Exception) {
throw new System.Exception("Hash SHA256 data failed,");
}
}
public static string c(string key, string message, string algorithm) {
// ISO-8859-1 maps each character up to U+00FF to one byte, so for such text the byte lengths equal
// the string lengths.
return N(WnC.Wg(key, "ISO-8859-1"), WnC.Wg(message, "ISO-8859-1"), algorithm);
}
public static string N(byte[] key, byte[] message, string algorithm) {
string result = "";
try {
result = WnC.NG(q(algorithm, K(algorithm, key), message));
} catch (System.Exception) {
throw new IDH("602", "Cryptographic packages not available, unable to compute HMAC");
}
return result;
}
public static byte[] i(string password, string data) {
if (password.Length > 16) {
throw new System.Exception("The password of decrypt should be less than 16 bit.");
}
if (password.Length < 16) {
password = H(password, ' ', 16);
}
try {
IQn cipher = new IQn();
cipher.d(1);
cipher.g(0);
cipher.a(password);
cipher.c(WnC.Np(data));
cipher.c();
return cipher.H();
} catch (System.Exception ex) {
throw new System.Exception("Unable to decrypt value: " + ex.Message);
}
}
/// <summary>
/// Returns value unchanged when it already has length characters or more.
/// </summary>
public static string H(string value, char padChar, int length) {
string result = value;
for (int i = value.Length; i < length; i++) {
result += padChar.ToString();
}
return result;
}
public static byte[] o(string algorithm, byte[] data) {
try {
IBW digest = new IBW();
// Hyphenated names are rewritten to the unhyphenated form that is passed to digest.S; any other
// name passes through unchanged.
if (WnC.Ep(algorithm, "SHA-1")) {
algorithm = "SHA1";
} else if (WnC.Ep(algorithm, "SHA-256")) {
algorithm = "SHA256";
} else if (WnC.Ep(algorithm, "SHA-384")) {
algorithm = "SHA384";
} else if (WnC.Ep(algorithm, "SHA-512")) {
algorithm = "SHA512";
}
digest.t(false);
digest.S(algorithm);
digest.N(data);
digest.p();
return digest.N();
} catch (System.Exception ex) {
throw new WSG(ex);
}
}
/// <summary>
/// HMAC with the digest's block size (64 bytes, or 128 for SHA-384/SHA-512): inner pad XORs the
/// key with 0x36, outer with 0x5C; key must already be one block long, as K gives.
/// </summary>
internal static byte[] q(string algorithm, byte[] key, byte[] message) {
int n = BlockSize(algorithm);
byte[] innerPad = new byte[n];
byte[] outerPad, inner, innerHash, outer;
for (int i = 0; i < n; i++) {
innerPad[i] = (byte)(key[i] ^ 54);
}
outerPad = new byte[n];
for (int i = 0; i < n; i++) {
outerPad[i] = (byte)(key[i] ^ 92);
}
IBW digest = new IBW();
digest.t(false);
digest.S(algorithm);
// For SHA-256 and a 5-byte message, inner is 64+5=69 bytes and outer is 64+32=96 bytes, because a
// SHA-256 digest is 32 bytes.
inner = new byte[n + message.Length];
Jly.N(innerPad, 0, inner, 0, n);
Jly.N(message, 0, inner, n, message.Length);
digest.N(inner);
digest.p();
innerHash = digest.N();
outer = new byte[n + innerHash.Length];
Jly.N(outerPad, 0, outer, 0, n);
Jly.N(innerHash, 0, outer, n, innerHash.Length);
digest.N(outer);
digest.p();
return digest.N();
}
/// <summary>
/// Keys over one block (64 bytes, or 128 for SHA-384/SHA-512) are hashed first; shorter ones are
/// zero-padded to one block.
/// </summary>
internal static byte[] K(string algorithm, byte[] key) {
int n = BlockSize(algorithm);
if (key.Length > n) {
IBW digest = new IBW();
digest.S(algorithm);
digest.N(key);
digest.t(false);
digest.p();
key = digest.N();
}
// A hashed key is shorter than the block (32 bytes for SHA-256), so the rest of the 64-byte block
// stays zero.
byte[] block = new byte[n];
Jly.N(key, 0, block, 0, System.Math.Min(n, key.Length));
return block;
}
private static int BlockSize(string algorithm) {
if (WnC.Ep(algorithm, "SHA384") || WnC.Ep(algorithm, "SHA-384") || WnC.Ep(algorithm, "SHA512") || WnC.Ep(algorithm, "SHA-512")) {
return 128;
}
return 64;
}
public WnE() {
}
private static IQU utility = new IQU();
}
}
