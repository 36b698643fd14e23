namespace rxo220k
{
	/// <summary>
    /// Operation factory for horizontal layouts and formula columns
    /// </summary>
	internal sealed class IXX : IXG
    {
        /// <summary>
        /// Chosen for horizontal orientation, comma lists in Header or Orientation, or RTF formula
        /// columns.
        /// </summary>
        public IXl FI()
        {
            return new ISl();
        }

        public IXl Fj()
        {
            return new ISI();
        }

        public IXl FW()
        {
            return new ISB();
        }
    }
}
