namespace SharePointConnector
{
    /// <summary>
    /// The connection-property catalog of one product (ProductLookup hands one out per product
    /// key). Each catalog keeps its 19-field records under its own method.
    /// </summary>
    internal abstract class ProductDescriptor
    {
    }
}
