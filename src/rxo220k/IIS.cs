using System;
using System.Security.Cryptography;

namespace rxo220k {

	/**
	 * This class implements a custom AES-CTR mode.
	 */
internal sealed class IIS {
	internal System.Security.Cryptography.SymmetricAlgorithm s;
	internal System.Security.Cryptography.ICryptoTransform W;
	internal byte[] i = new byte[16]; // the iv
	internal int e = 16; // the block size


	/**
	 * Creates a new CTR mode object
	 *
	 * @param key the key
	 */
public IIS(byte[] key) {
		s = lQJ.e("aes");
		lQJ.r(s, System.Security.Cryptography.CipherMode.ECB);
		// ECB on a single block of the counter gives the keystream; the zero IV passed here has no
		// effect in ECB mode.
		this.W = s.CreateEncryptor(key, new byte[e]);
		for(int index = 1; index < i.Length; index++) {
			i[index] = 0;
		}
		i[0] = 1;
	}

	public int d() {
		return e;
	}

	/**
	 * Increments the iv by one. Called after every block.
	 */
	private void IncrementCounter() {
		for(int index = 0; index < i.Length; index++) {
			// The counter is treated as little-endian: byte 0 is incremented first, and a carry
			// moves to the next byte only when a byte wraps from 255 to 0.
			i[index] = (byte)(i[index] + 1 & 0xFF);
			if(i[index] != 0) {
				break;
			}
		}
	}

	/**
	 * Returns a keystream data block.
	 *
	 * @return new keystream data
	 */
	public byte[] t() {
		// Algorithm: 1. Encrypt iv and return it as new keystream
		//			  2. Increment iv
		//			  3. Return keystream
		byte[] block = new byte[i.Length];
		this.W.TransformBlock(i, 0, 16, block, 0);
		IncrementCounter();
		return block;
	}

	/**
	 * Encrypts a whole data block. The length of the data has to be a multiple of the iv length.
	 *
	 * @param data the data to be encrypted
	 */
	public void S(byte[] data) {
		w(data, 0, data.Length);
	}

	/**
	 * Encrypts a portion of the supplied data with the current keystream and increments
	 * the iv.
	 *
	 * @param data the data to be encrypted
	 * @param start the starting position in data
	 * @param length length bytes to be encrypted. has to be a multiple of iv length
	 * @throws IOException if length is not a multiple of the iv length or encryption fails
	 */
	public void w(byte[] data, int start, int length) {
		// Only whole 16-byte blocks are accepted, and each block uses up one counter value.
		if(length % e != 0) {
			throw new System.IO.IOException("EncryptData: Block size mismatch.");
		}
		try {
			while(length > 0) {
				byte[] keystream = this.t();
				for(int index = 0; index < keystream.Length; index++) {
					data[start + index] ^= keystream[index];
				}
				start += e;
				length -= e;
			}
		}
		catch(System.Exception) {
			throw new System.IO.IOException("EncryptData: Unable to encrypt data.");
		}
	}
	}
}
