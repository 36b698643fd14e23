using System.Security.Cryptography;

namespace dgp220t
{
	/// <summary>
	/// Random bytes from the system's generator.
	/// </summary>
	internal static class RandomBytes
	{
		public static byte[] Generate(int count)
		{
			byte[] bytes = new byte[count];
			using (RandomNumberGenerator random = RandomNumberGenerator.Create())
			{
				random.GetBytes(bytes);
			}
			return bytes;
		}
	}
}
