namespace System.Data.CData.HubSpot
{
    /// <summary>
    /// A template row about to be updated (TemplateRowUpdatingEventHandler).
    /// </summary>
    public class TemplateRowUpdatingEventArgs : EventArgs
    {
    }
}
