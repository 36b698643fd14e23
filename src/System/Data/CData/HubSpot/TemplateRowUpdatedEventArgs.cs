namespace System.Data.CData.HubSpot
{
    /// <summary>
    /// A template row that was updated (TemplateRowUpdatedEventHandler).
    /// </summary>
    public class TemplateRowUpdatedEventArgs : EventArgs
    {
    }
}
