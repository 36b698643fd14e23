namespace HubSpotConnector
{
    /// <summary>
    /// The parameter sets of a batch: YR moves to the next set, Yd is the number of sets, and the
    /// values of the current set are read by position or by parameter name.
    /// </summary>
    internal interface IResultSet2
    {
        bool YR();

        bool Next();

        int Yd();

        string[] GetColumnNames();

        int GetColumnIndex(string name);

        string GetString(int index);
    }
}
