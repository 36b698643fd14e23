namespace HubSpotConnector
{
    /// <summary>Kinds of node PayloadBuilder.Set makes besides values: Object, a JSON object (empty without a value).</summary>
    internal static class NodeKinds
    {
        public const int Object = (int)ValueKind.Json + 1;
    }
}
