/*
 * Holds one parsed OData entry: its metadata fields plus aligned Names and Values, where each
 * value is text or a nested ResultEntry.
 */
using System;

namespace SharePointConnector {
internal class ResultEntry {
    public string Id;
    public string EntryType;
    public string Uri;
    public string MetadataUri;
    public bool IsCollection;
    public ObjectList Names = new ObjectList();
    public ObjectList Values = new ObjectList();
}
}
