using System.Security.Cryptography;

namespace dgp220t
{
	/// <summary>
	/// AES encryption in the framework's modes (ECB, CBC, CFB).
	/// </summary>
	internal sealed class UiN : Uii
	{
		public UiN(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, int feedbackSize) : base(key, iv, mode, padding, feedbackSize, true)
		{
		}
	}
}
