using System;

namespace rxo220k
{
	/// <summary>
    /// Receives whether the reopen of the worksheet succeeded
    /// </summary>
	internal sealed class IXy : IDy
    {
        private bool succeeded;
        public void nP(IDt data)
        {
            String success = data.nk("success");
            // Only a case-insensitive "TRUE" counts as success; missing or other values give
            // false.
            succeeded = WnC.Ep("TRUE", success);
        }
    }
}
