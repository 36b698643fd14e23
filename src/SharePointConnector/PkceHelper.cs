namespace SharePointConnector
{
	internal class PkceHelper
	{
		// <summary>
		// Generate an OAuth PKCE code verifier string.
		// </summary>
		// <returns>A code verifier string.</returns>
		public static string CreateVerifier(bool testMode)
		{
			if (testMode)
			{
				return "xxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxx";
			}

			var buffer = new TextBuffer();
			for (var c = 0; c < 5; c++)
			{
				try
				{
					buffer.jFF(AttributeMatcher.T());
				}
				catch (ParseException)
				{
				}
			}

			return buffer.ToString();
		}

		// <summary>
		// Get the code challenge method based on the pkce method.
		// </summary>
		// <param name="pkceMethod"></param>
		// <returns></returns>
		public static string GetChallengeMethod(CodeChallengeSource pkceMethod)
		{
			if (pkceMethod.ui() == 1)
			{
				return "S256";
			}

			return "plain";
		}

		// <summary>
		// Gets the code challenge based on the pkce method.
		// </summary>
		// <param name="pkceMethod"></param>
		// <returns></returns>
		public static string CreateChallenge(CodeChallengeSource pkceMethod)
		{
			string verifier = pkceMethod.uK();
			if (pkceMethod.ui() == 1)
			{
				var bytes = AttributeMatcher.fA(verifier);
				return AttributeMatcher.yy(CryptoHelper.ComputeDigest("SHA-256", bytes));
			}

			return verifier;
		}
	}
}
