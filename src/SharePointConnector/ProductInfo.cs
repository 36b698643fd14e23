namespace SharePointConnector
{
    /// <summary>
    /// A product ProviderInfo.FindProduct found: the property catalog of that product.
    /// </summary>
    internal sealed class ProductInfo
    {
        private readonly ProductDescriptor descriptor;

        public ProductInfo(ProductDescriptor descriptor)
        {
            this.descriptor = descriptor;
        }
    }
}
