using System;

namespace SharePointConnector {
  /// <summary>
  /// A chart part of a drawing: its XML as read, its file name (label) and its relationship id.
  /// </summary>
  internal class ChartPart : XmlTreeHandler {
    private readonly SheetEngine engine;
    private string label = "";
    private string reference = "";
    private string xml = "";

    public ChartPart(SheetEngine engine) { this.engine = engine; }

    /// <summary>Reads the whole chart part and keeps it as it was written.</summary>
    public override void Initialize(LineReaderBase reader) {
      TextNode text = new TextNode();
      text.Accept(reader);
      this.xml = text.Concatenate();
    }

    public string GetLabel() { return label; }
    public void SetLabel(string value) { label = value; }
    public string GetReference() { return reference; }
    public void SetReference(string value) { reference = value; }
    public string BuildChartXml() { return xml; }
  }
}
