namespace rxo220k
{
	/// <summary>
    /// Operation factory used when no file is specified
    /// </summary>
	internal sealed class IXS : IXG
    {
        /// <summary>
        /// Used when neither ExcelFile nor URI is set.
        /// </summary>
        public IXl FI() {
			return new Iyt();
		}

		public IXl Fj() {
			return new ISE();
		}

		public IXl FW() {
			return new ISB();
		}
    }
}
