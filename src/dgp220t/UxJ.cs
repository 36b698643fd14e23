namespace dgp220t
{
	/// <summary>
	/// Creates streams that fill rows by sub-projection.
	/// </summary>
	internal sealed class UxJ : Uxp
	{
		private readonly UUz[] mSubProjects;

		protected internal UxJ(EngineSettings m, UUz[] subprojects)
		{
			c = m;
			this.mSubProjects = subprojects;
		}

		internal override Utm Dc(UtW fromRS)
		{
			Utm stream = new UNt(c, fromRS, this.mSubProjects);
			return stream;
		}
	}

}
