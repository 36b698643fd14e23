namespace HubSpotConnector
{
    /// <summary>
    /// The value kinds PayloadBuilder takes, as numbers of the kind type T (ValueKind):
    /// W/StringValue a string, J/NumberValue a number, u/BooleanValue a boolean, H JSON text.
    /// </summary>
    internal static class ParamSource<T>
    {
        public const int W = (int)ValueKind.String;
        public const int StringValue = W;
        public const int J = (int)ValueKind.Number;
        public const int NumberValue = J;
        public const int u = (int)ValueKind.Boolean;
        public const int BooleanValue = u;
        public const int H = (int)ValueKind.Json;
    }
}
