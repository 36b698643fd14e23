using System;

namespace SharePointConnector {

internal partial class RequestExecutor {
/// <summary>
/// Stops reading a reply on purpose: ExecuteWithHandling drops it instead of reporting it.
/// </summary>
public class AbortException : Exception {
public AbortException() {
}
}
}

}
