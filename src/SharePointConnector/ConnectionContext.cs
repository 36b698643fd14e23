using System;
using System.Collections.Generic;

namespace SharePointConnector {
  /// <summary>
  /// The context one operation runs in (also called ActionContext by some callers): its input
  /// record, the output record being built, the records pushed so far, and named objects (the
  /// connection, streams, services) shared with the contexts of the operations it calls.
  /// </summary>
  internal class ConnectionContext {
    private readonly ConnectionContext parent;
    private readonly JsonNodeBuilder input;
    private JsonNodeBuilder output = new JsonNodeBuilder();
    private readonly List<JsonNodeBuilder> records = new List<JsonNodeBuilder>();
    private readonly Dictionary<string, object> objects = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
    private readonly Action<JsonNodeBuilder> onRecord;
    private JsonNodeBuilder connProps;
    private readonly List<string> messages = new List<string>();

    public ConnectionContext(JsonNodeBuilder input) : this(null, input, null) { }
    /// <summary>A context whose pushed records go to receiver (kept as its records when receiver is null).</summary>
    public ConnectionContext(JsonNodeBuilder input, IConnectionCommand receiver) : this(null, input, receiver == null ? null : (Action<JsonNodeBuilder>)receiver.ReceiveRow) { }

    private ConnectionContext(ConnectionContext parent, JsonNodeBuilder input, Action<JsonNodeBuilder> onRecord) {
      this.parent = parent;
      this.input = input ?? new JsonNodeBuilder();
      this.onRecord = onRecord;
    }

    // ---- inputs
    public JsonNodeBuilder GetInput() { return input; }
    public JsonNodeBuilder GetInputs() { return input; }
    public string GetAttribute(string name) { return input.jlu(name); }
    public string GetString(string name) { return input.jlu(name); }
    public string GetProp(string name) { return input.jlu(name); }
    public string GetInput(string name) { return input.jlu(name); }
    public string cd(string name, int index) { return input.GetValueAt(name, index); }
    public int GetCount(string name) { return input.jlk(name); }

    /// <summary>The connection's properties as a record (set by the statement layer).</summary>
    public JsonNodeBuilder ConnProps() {
      if (connProps == null) connProps = parent != null ? parent.ConnProps() : new JsonNodeBuilder();
      return connProps;
    }
    public JsonNodeBuilder GetSettings() { return ConnProps(); }
    public void SetConnProps(JsonNodeBuilder props) { connProps = props; }

    // ---- named objects, looked up through the calling contexts
    public object GetObject(string name) {
      object value;
      if (name != null && objects.TryGetValue(name, out value)) return value;
      return parent != null ? parent.GetObject(name) : null;
    }
    /// <summary>A named object of the context (as GetObject), e.g. the StorageExtraInfo map.</summary>
    public object GetProperty(string name) { return GetObject(name); }
    public object GetService(string name) { return GetObject(name); }
    public void SetObject(string name, object value) { objects[name] = value; }
    public void SetValue(string name, object value) { objects[name] = value; }

    // ---- outputs
    public JsonNodeBuilder GetOutput() { return output; }
    public JsonNodeBuilder GetItem() { return output; }
    public JsonNodeBuilder CreateInput() { return new JsonNodeBuilder(); }
    public JsonNodeBuilder CreateItem() { return new JsonNodeBuilder(); }
    public void SetAttribute(string name, string value) { output.cB(name, value); }
    public void SetOutput(string name, string value) { output.cB(name, value); }
    public void SetOutputValue(string name, string value) { output.cB(name, value); }
    /// <summary>Sets value #index of an output attribute.</summary>
    public void SetOutputAt(string name, object value, int index) { output.dS(name, value == null ? null : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture), index); }

    /// <summary>
    /// Pushes a copy of the output record: to the receiver of the calling operation when there is
    /// one, otherwise onto this context's records. The output record is then emptied for the next
    /// one; it stays the same object (a row reader keeps filling it through its column map).
    /// </summary>
    public void PushRecord() {
      JsonNodeBuilder record = output.Clone();
      output.Remove("*");
      if (onRecord != null) onRecord(record);
      else records.Add(record);
    }
    public void Push() { PushRecord(); }
    public void ProcessResult() { PushRecord(); }

    public List<JsonNodeBuilder> GetRecords() { return records; }

    /// <summary>Keeps a message for the result (the text, and a detail that may be null).</summary>
    public void AddMessage(string message, string detail) { messages.Add(detail == null ? message : message + ": " + detail); }
    public List<string> GetMessages() { return messages; }

    // ---- calling other operations
    /// <summary>
    /// Runs a command on a child context whose input is props. Every record it pushes (and the one
    /// it leaves filled) becomes this context's output record and is handed to receiver, which
    /// decides whether to push it.
    /// </summary>
    public void ExecuteTransferProcedure(ICommand command, JsonNodeBuilder props, IConnectionCommand receiver) {
      ConnectionContext child = new ConnectionContext(this, props, record => {
        output = record.Clone();
        if (receiver != null) receiver.ReceiveRow(record);
      });
      command.Execute(child);
      // An output record the command filled but did not push is pushed when it ends (as ExecuteForRecords does).
      if (child.output.GetNames().Length > 0) child.PushRecord();
    }
    public void ExecuteCommand(ICommand command, JsonNodeBuilder props, IConnectionCommand receiver) { ExecuteTransferProcedure(command, props, receiver); }
    public void Invoke(ICommand command, JsonNodeBuilder props, IConnectionCommand receiver) { ExecuteTransferProcedure(command, props, receiver); }

    /// <summary>Runs a command on a child context whose input is props and returns its records.</summary>
    public JsonNodeBuilder[] ExecuteForRecords(ICommand command, JsonNodeBuilder props) {
      ConnectionContext child = new ConnectionContext(this, props, null);
      command.Execute(child);
      if (child.output.GetNames().Length > 0) child.PushRecord();
      return child.records.ToArray();
    }
    /// <summary>Runs a command on a child context whose records become this context's records.</summary>
    public void Invoke(ICommand command, JsonNodeBuilder props) {
      ConnectionContext child = new ConnectionContext(this, props, record => { output = record.Clone(); PushRecord(); });
      command.Execute(child);
    }
  }
}
