namespace rxo220k
{
	/// <summary>
    /// Default operation factory for sheets with a file
    /// </summary>
	internal sealed class IXD : IXG
    {
        /// <summary>
        /// Only the second factory method differs from the factory used when no file is set.
        /// </summary>
        public IXl FI()
        {
            return new Iyt();
        }
        public IXl Fj()
        {
            return new Iyv();
        }
        public IXl FW()
        {
            return new ISB();
        }
    }
}
