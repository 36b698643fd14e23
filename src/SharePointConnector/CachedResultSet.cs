/*
 * Serves rows from an in-memory list of JSON row builders. Each statement column is bound either
 * to a position in a row's value list or to a key lookup. BuildBindings runs after base
 * initialization and again whenever ReplaceSource installs a new page, so the binding mode follows
 * the first row of the current list. ReadColumnText uses the binding for the current RowIndex.
 * SaveState and RestoreState let PagedResultSet swap whole pages, rows together with their
 * bindings, in and out.
 */
using Sql = EvdeFen.Sql;
namespace SharePointConnector
{
  internal sealed class CachedResultSet : BaseResultSet
  {
    private CachedResultSet.ColumnBinding[] bindings;
    private ItemList<JsonNodeBuilder> rows;
    /// <summary>
    /// Marker compared by reference in ReadColumnText. A cell whose text is this exact object reads
    /// as null.
    /// </summary>
    private object lastValue;
    /// <summary>
    /// These three flags only shape the names built in BuildBindings, so they take effect at the
    /// next Initialize or ReplaceSource.
    /// </summary>
    private bool singleTable;
    private bool useAliases;
    private bool qualifyColumns;

    public CachedResultSet(DataContext context, Sql.SqlStatement statement, ItemList<JsonNodeBuilder> rows)
      : base(context, statement)
    {
      this.rows = rows;
      this.singleTable = false;
      this.useAliases = true;
      this.qualifyColumns = false;
    }

    public override void Initialize(LookupTable<string, ColumnInfoList> columnInfos)
    {
      base.Initialize(columnInfos);
      this.BuildBindings();
    }

    /// <summary>
    /// Bindings are rebuilt from the new list's first row. Absolute(-1) then puts the cursor before
    /// row 0.
    /// </summary>
    internal override void ReplaceSource(object source)
    {
      this.rows = (ItemList<JsonNodeBuilder>) source;
      this.bindings = (CachedResultSet.ColumnBinding[]) null;
      this.BuildBindings();
      this.Absolute(-1);
    }

    public void SetLastValue(object value)
    {
      this.lastValue = value;
    }

    public void SetQualifyColumns(bool value)
    {
      this.qualifyColumns = value;
    }

    public void SetSingleTable(bool value)
    {
      this.singleTable = value;
    }

    public void SetUseAliases(bool value)
    {
      this.useAliases = value;
    }

    public override int RowCount()
    {
      if (this.rows == null)
        return 0;
      return this.rows.uI();
    }

    /// <summary>
    /// Stores references to the current rows and bindings, not copies. PagedResultSet keeps one of
    /// these per cached page.
    /// </summary>
    public override object SaveState()
    {
      return (object) new CachedResultSet.SavedState() { Bindings = this.bindings, Rows = this.rows };
    }

    public override void RestoreState(object state)
    {
      CachedResultSet.SavedState saved = (CachedResultSet.SavedState) state;
      this.bindings = saved.Bindings;
      this.rows = saved.Rows;
      base.RestoreState(state);
    }

    /// <summary>
    /// A null list, as after Close, returns false before the base checks any bounds.
    /// </summary>
    public override bool Previous()
    {
      if (this.rows == null)
        return false;
      return base.Previous();
    }

    public override bool Next()
    {
      if (this.rows == null)
        return false;
      return base.Next();
    }

    /// <summary>
    /// Returns early when x is set, so repeated calls change nothing.
    /// </summary>
    public override void Close()
    {
      if (this.x)
        return;
      this.bindings = (CachedResultSet.ColumnBinding[]) null;
      this.rows = (ItemList<JsonNodeBuilder>) null;
      base.Close();
    }

    /// <summary>
    /// A null row gives null. A non-negative ordinal indexes the ArrayList from Rt, and an ordinal
    /// beyond its count gives null. Ordinals -1 and -2 read by Key through D().Hk, but only when
    /// row.RX() is false.
    /// </summary>
    protected internal override string ReadColumnText(int column)
    {
      CachedResultSet.ColumnBinding binding = this.bindings[column];
      int ordinal = binding.Ordinal;
      string text = (string) null;
      JsonNodeBuilder row = this.rows.Ic(this.RowIndex);
      if (row == null)
        return (string) null;
      if (ordinal > -1)
      {
        System.Collections.ArrayList values = ((ContextOptions) (object) row).Rt();
        if (values.Count > ordinal)
          text = (string) values[ordinal];
      }
      else if (!row.RX())
        text = ((ContextOptions) (object) row).D().Hk(binding.Key, true);
      // Reference equality, so only the exact object given to SetLastValue becomes null, not an
      // equal string.
      object marker = this.lastValue;
      if (marker != null && marker == (object) text)
        return (string) null;
      return text;
    }

    /// <summary>
    /// A column with an extension type gets ordinal -2 and a key from its OriginalName. When the
    /// first row's RX() holds, the ordinal is looked up in its Rc() table by lowercased name,
    /// qualified as table.name when qualifyColumns is set and singleTable is not. The lookup falls
    /// back to the raw OriginalName, then to -1. Otherwise the ordinal is -1 and the key is built
    /// from OriginalName, prefixed with the table name under qualifyColumns. For example, table
    /// alias T1 and name Title look up t1.title.
    /// </summary>
    private void BuildBindings()
    {
      System.Collections.Hashtable ordinals = (System.Collections.Hashtable) null;
      if (this.rows != null && this.rows.uI() > 0 && ((ContextOptions) (object) this.rows.Ic(0)).RX())
        ordinals = ((ContextOptions) (object) this.rows.Ic(0)).Rc();
      if (this.Columns == null)
      {
        this.bindings = new CachedResultSet.ColumnBinding[0];
      }
      else
      {
        this.bindings = new CachedResultSet.ColumnBinding[this.Columns.Size()];
        for (int index = 0; index < this.Columns.Size(); ++index)
        {
          CachedResultSet.ColumnBinding binding = new CachedResultSet.ColumnBinding();
          EvdeFen.Sql.SqlColumnMeta meta = this.Columns.Get(index).GetMetadata();
          if (!AttributeMatcher.DT(meta.ExtensionType))
          {
            binding.Ordinal = -2;
            binding.Key = KeyFactory.pj(meta.OriginalName);
          }
          else if (ordinals != null && meta.OriginalName != null)
          {
            string lookupName;
            if (!this.singleTable && this.qualifyColumns)
            {
              string tableName = this.useAliases ? meta.GetInfo().GetTableAlias() : meta.GetInfo().GetTableName();
              if (AttributeMatcher.DT(tableName))
                lookupName = meta.OriginalName.ToLower();
              else
                lookupName = (tableName + "." + meta.OriginalName).ToLower();
            }
            else
              lookupName = meta.OriginalName.ToLower();
            object ordinal = (object) null;
            if (ordinals.ContainsKey((object) lookupName))
              ordinal = ordinals[(object) lookupName];
            else if (ordinals.ContainsKey((object) meta.OriginalName))
              ordinal = ordinals[(object) meta.OriginalName];
            if (ordinal != null)
              binding.Ordinal = (int) ordinal;
            else
              binding.Ordinal = -1;
          }
          else
          {
            binding.Ordinal = -1;
            string keyName;
            if (this.qualifyColumns)
            {
              string tableName = meta.GetInfo().GetTableName();
              if (tableName == null && this.Table != null)
                tableName = this.Table.GetName();
              keyName = tableName + "." + meta.OriginalName;
            }
            else
              keyName = meta.OriginalName;
            if (keyName != null)
            {
              string normalized = AttributeMatcher.No(keyName, true);
              // If KeyFactory.pj gives null, OriginalName is rewritten through AttributeMatcher.DQ
              // and the key is rebuilt from it. This rewrite also changes the metadata other
              // readers of the column see.
              if (meta != null && null == (binding.Key = KeyFactory.pj(normalized)))
              {
                meta.OriginalName = AttributeMatcher.DQ(meta.OriginalName);
                binding.Key = KeyFactory.pj(meta.OriginalName);
              }
            }
          }
          this.bindings[index] = binding;
        }
      }
    }
    /// <summary>
    /// Ordinal 0 or above is a position in the row's value list. -1 and -2 mean read by Key.
    /// </summary>
    internal sealed class ColumnBinding
    {
      public int Ordinal;
      public ColumnKey Key;
    }

    /// <summary>
    /// One cached page as PagedResultSet stores it through SaveState.
    /// </summary>
    internal sealed class SavedState
    {
      public ItemList<JsonNodeBuilder> Rows;
      public CachedResultSet.ColumnBinding[] Bindings;
    }
  }
}
