namespace HubSpotConnector
{
    /// <summary>
    /// The handle types the callback delegates pass: each stands for an object of the native side.
    /// </summary>
    internal partial class CallbackTypes
    {
        internal sealed class Session { }
        internal sealed class Node { }
        internal sealed class Page { }
        internal sealed class PageItem { }
        internal sealed class LeftRecord { }
        internal sealed class RightRecord { }
        internal sealed class Token { }
        internal sealed class DataValue { }
        internal sealed class ConnectionState { }
        internal sealed class Cursor { }
        internal sealed class Reference { }
    }
}
