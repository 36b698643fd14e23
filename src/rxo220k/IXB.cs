namespace rxo220k
{
	/// <summary>
    /// Receives the handle of the opened file
    /// </summary>
	internal sealed class IXB : IDy
    {
        public string Handle = "";

        /// <summary>
        /// Handle stays empty when the response has no "handle", and the caller treats that as a
        /// failed open.
        /// </summary>
        public void nP(IDt response)
        {
            Handle = response.nk("handle");
        }
    }
}
