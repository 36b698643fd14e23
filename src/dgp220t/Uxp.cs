namespace dgp220t
{
	/// <summary>
	/// Factory that builds the stream filling a result table; every subclass sets c.
	/// </summary>
	internal abstract class Uxp
	{
		protected internal EngineSettings c;
		internal abstract Utm Dc(UtW fromRS);
	}
}
