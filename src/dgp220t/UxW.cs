namespace dgp220t
{
	/// <summary>
	/// Creates the plain stream type, which needs no metadata.
	/// </summary>
	internal sealed class UxW : Uxp
	{
		public UxW(EngineSettings m)
		{
			c = m;
		}

		internal override Utm Dc(UtW fromRS)
		{
			Utm stream = new UtJ(c, fromRS);
			return stream;
		}

	}

}
