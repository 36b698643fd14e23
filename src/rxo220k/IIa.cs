using System;

namespace rxo220k {

	/**
	 * This class provides the key material sizes for the supported algorithms.
	 */
internal sealed class IIa {

	/**
	 * Checks the cipher algorithm and returns the initial iv size for it.
	 *
	 * @param cipher the name of the cipher algorithm
	 * @return the size of the initial iv for this algorithm
	 * @throws SecureException if the algorithm is unknown.
	 */
	public static int f(String cipher) {
		if(cipher.Equals("aes256-cbc") || cipher.Equals("aes256-ctr") ||
			cipher.Equals("aes192-cbc") || cipher.Equals("aes192-ctr") ||
			cipher.Equals("aes128-cbc") || cipher.Equals("aes128-ctr")) {
			// These are the IV sizes in bytes: the cipher block size for CBC and CTR, 12 for GCM
			// nonces and 0 for stream ciphers. Unknown names throw code 1005.
			return 16;
		}
		else if(cipher.Equals("3des-cbc") || cipher.Equals("3des-ctr")) {
			return 8;
		}
		else if(cipher.Equals("cast128-cbc")) {
			return 8;
		}
		else if(cipher.Equals("blowfish-cbc")) {
			return 8;
		}
		else if(cipher.Equals("arcfour") != false || cipher.Equals("arcfour128") != false ||
			 cipher.Equals("arcfour256") != false) {
			return 0;
		}
		else if(cipher.Equals("aes128-gcm@openssh.com") || cipher.Equals("aes256-gcm@openssh.com")) {
			return 12;
		}
		else if(cipher.Equals("chacha20-poly1305@openssh.com")) {
			return 8;
		}
		String message = "Cipher algorithm \"" + cipher + "\" not supported.";
		throw new IKy(1005, message);
	}

	/**
	 * Checks the cipher algorithm and returns its key size.
	 *
	 * @param cipher the name of the cipher algorithm
	 * @return the key size for the algorithm
	 * @throws SecureException if the algorithm is unknown.
	 */
	public static int M(String cipher) {
		if(cipher.Equals("aes256-cbc") || cipher.Equals("aes256-ctr") || cipher.Equals("aes256-gcm@openssh.com")) {
			return 32;
		}
		else if(cipher.Equals("aes192-cbc") || cipher.Equals("aes192-ctr")) {
			return 24;
		}
		else if(cipher.Equals("aes128-cbc") || cipher.Equals("aes128-ctr") || cipher.Equals("aes128-gcm@openssh.com")) {
			return 16;
		}
		else if(cipher.Equals("3des-cbc") || cipher.Equals("3des-ctr")) {
			return 24;
		}
		else if(cipher.Equals("cast128-cbc")) {
			return 16;
		}
		else if(cipher.Equals("blowfish-cbc")) {
			return 16;
		}
		else if(cipher.Equals("arcfour") || cipher.Equals("arcfour128")) {
			return 16;
		}
		else if(cipher.Equals("arcfour256")) {
			return 32;
		}
		else if(cipher.Equals("chacha20-poly1305@openssh.com")) {
			// Both key sizes and IV sizes are in bytes; names must match exactly and are
			// case-sensitive.
			return 64; //chacha uses 2x256bit=512bit=64byte
		}
		String message = "Cipher algorithm \"" + cipher + "\" not supported.";
		throw new IKy(1005, message);
	}

	/**
	 * Checks the name of a mac algorithm and returns the required key size for it.
	 *
	 * @param mac the name of the mac algorithm
	 * @return the key size for the given mac algorithm
	 * @throws SecureException if the mac algorithm is not supported
	 */
	public static int N(String mac, bool shortKey) {
		// MAC names are matched by prefix, so variants with a suffix share the base key size. The
		// short form of hmac-sha1 uses 16 bytes.
		if(mac.StartsWith("hmac-sha1", System.StringComparison.Ordinal)) {
			if(!shortKey) {
				return 20;
			}
			else
				return 16;
		}
		else if(mac.StartsWith("hmac-md5", System.StringComparison.Ordinal)) {
			return 16;
		}
		else if(mac.StartsWith("hmac-sha2-256", System.StringComparison.Ordinal)) {
			return 32;
		}
		else if(mac.StartsWith("hmac-sha2-512", System.StringComparison.Ordinal)) {
			return 64;
		}
		else if(mac.StartsWith("hmac-ripemd160", System.StringComparison.Ordinal)) {
			return 20;
		}
		String message = "HMAC algorithm \"" + mac + "\" not supported.";
		throw new IKy(1005, message);
	}

public IIa() {
	}
	}
internal sealed class IID : lPn {

	internal int I;
	internal int G;
	internal int O = 65521; // largest prime smaller than 65536

	public IID() {
		this.I = 1;
		this.G = 0;
	}

	/**
	* Updates the adler32 checksum using the given data.
	*
	* @param buffer the buffer containing the data
	* @param offset the offset in the buffer
	* @param len the amount of bytes used for updating
	*/
	public void QL(byte[] buffer, int offset, int length) {
		for(int index = offset; index < offset + length; index++) {
			// A is one plus the sum of all bytes, and B is the sum of the successive A values,
			// both modulo 65521. The result is B in the upper 16 bits and A in the lower 16 bits.
			I = (I + (int)(buffer[index] & 0xFF)) % O;
			G = (G + I) % O;
		}
	}

	/**
	* Returns the current state of the checksum
	*
	* @return the checksum as long value
	*/
	public long Lk() {
		return ((long)G << 16) + (long)I;
	}

	public byte[] Ln() {
		long value = Lk();
		byte[] bytes = new byte[4];
		for(int index = 0; index < 4; index++) {
			// The checksum is returned big-endian, most significant byte first.
			bytes[index] = (byte)((value >> 24 - (8 * index)) & 0xFF);
		}
		return bytes;
	}
	}
	/**
	 * Describes the key length and the salt length for an AES encryption strength.
	 */
internal sealed class IIX {
	private int keyLength;
	private int saltLength;

	/**
	 * Gets the used key length.
	 *
	 * @return the used key length in bytes.
	 */
	public int o() {
		return keyLength;
	}

	/**
	 * Gets the length of the salt.
	 *
	 * @return the salt length in bytes.
	 */
	public int e() {
		return saltLength;
	}

	/**
	 * Creates a aes key material.
	 *
	 * @param strength the encryption strength.
	 * @throws IOException if the encryption strength is unknown.
	 */
public IIX(int strength) {
		if(strength == 3) {
			keyLength = 32;
		}
		else if(strength == 2) {
			keyLength = 24;
		}
		else if(strength == 1) {
			keyLength = 16;
		}
		else {
			throw new System.IO.IOException("Unknown level of AES encryption strength.");
		}
		// The salt is half the key length: 8, 12 or 16 bytes for strengths 1, 2 and 3.
		saltLength = keyLength / 2;
	}
	}
internal sealed class IIy {
	// bytes defining the composite key for aes encryption
	internal byte[] W;
	internal byte[] R;
	internal byte[] dio;

	internal byte[] dip = new byte[0];
	internal byte[] L = new byte[0];

	internal int O = 0;
	/**
	 * If true, the previous salt is reused when it has the required length,
	 * so the key material is only recalculated when the password changes.
	 */
	internal bool o;
	/**
	 * Creates a new AESKeyMaterial object.
	 */
public IIy() {
	}
	public void H(bool reuseSalt) {
		o = reuseSalt;
	}
	// accessor methods
	public byte[] S() {
		return W;
	}
	public byte[] y() {
		return R;
	}
	public byte[] w() {
		return dio;
	}
	public byte[] c() {
		return dip;
	}

	/**
	 * Creates the key material using the given password, salt and strength.
	 *
	 * @param password the password
	 * @param salt the salt
	 * @param strength the key and salt lengths
	 */
	public void K(byte[] password, byte[] salt, IIX strength) {
		// The key material is derived again only when the password, the salt or the key length
		// changes.
		if(IKD.J(password, L) && IKD.J(salt, dip) && O == strength.o()) {
			return;//already initialized
		}
		IWK derivation = new IWK(password, salt, 1000);
		int keyLength = strength.o();
		// 1000 rounds produce two keys of the same length plus 2 extra bytes; for example, 32-byte
		// keys take 66 bytes in total.
		byte[] derived = derivation.J(2 + (2 * keyLength));
		W = new byte[keyLength];
		R = new byte[keyLength];
		dio = new byte[2];
		ICW.a(derived, 0, W, 0, keyLength);
		ICW.a(derived, keyLength, R, 0, keyLength);
		ICW.a(derived, keyLength * 2, dio, 0, 2);
		L = password;
		dip = salt;
		O = strength.o();
	}

	/**
	 * Creates the key material from the given password, using a new random salt
	 * unless the previous salt may be reused.
	 *
	 * @param password the password
	 * @param strength the key and salt lengths
	 */
	public void f(byte[] password, IIX strength) {
		byte[] salt = null;
		// The earlier salt is reused only when reuse is enabled and the salt has the length this
		// strength needs; otherwise a fresh random salt is created.
		if(o && dip.Length == strength.e()) {
			salt = dip;
		}
		else {
			salt = lQJ.H(strength.e());
		}
		K(password, salt, strength);
	}

}
}
