namespace HubSpotConnector
{
    /// <summary>
    /// The slicer's table of key columns: s maps a lookup table's name to the columns a query on
    /// it must give; Populate fills it.
    /// </summary>
    internal abstract class FieldMapBase
    {
        protected internal LookupTable<string, string[]> s = new LookupTable<string, string[]>();

        public abstract void Populate();
    }
}
