using System;
using System.IO;
using System.Text;

namespace Providers.Tests.Excel {
  /// <summary>
  /// Writes small .xlsx workbooks for the tests: one sheet per entry of sheets, each row a
  /// line of cells; a cell starting with "=" is a formula (written without a cached value),
  /// a number is a number, anything else a shared string; with a minimal styles part.
  /// </summary>
  internal static class XlsxFixture {
    public static string Write(params (string name, string[][] rows)[] sheets) { return Write(null, sheets); }

    /// <summary>The same with a defined name, "Name=Sheet!$A$1:$B$2" (none when null).</summary>
    public static string Write(string definedName, params (string name, string[][] rows)[] sheets) {
      string path = Path.Combine(Path.GetTempPath(), "xl-" + Guid.NewGuid().ToString("N") + ".xlsx");
      var strings = new System.Collections.Generic.List<string>();
      using (var zip = new StoredZip(path)) {
        var ct = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?><Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">"
          + "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/>"
          + "<Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/>"
          + "<Override PartName=\"/xl/sharedStrings.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sharedStrings+xml\"/>"
          + "<Override PartName=\"/xl/styles.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.styles+xml\"/>");
        var wb = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?><workbook xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"><sheets>");
        var rels = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">");
        for (int s = 0; s < sheets.Length; s++) {
          int n = s + 1;
          ct.Append("<Override PartName=\"/xl/worksheets/sheet" + n + ".xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/>");
          wb.Append("<sheet name=\"" + sheets[s].name + "\" sheetId=\"" + n + "\" r:id=\"rId" + n + "\"/>");
          rels.Append("<Relationship Id=\"rId" + n + "\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet\" Target=\"worksheets/sheet" + n + ".xml\"/>");
          var sh = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?><worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"><sheetData>");
          for (int r = 0; r < sheets[s].rows.Length; r++) {
            sh.Append("<row r=\"" + (r + 1) + "\">");
            for (int c = 0; c < sheets[s].rows[r].Length; c++) {
              string v = sheets[s].rows[r][c];
              if (v == null) continue;
              string cell = ((char)('A' + c)).ToString() + (r + 1);
              double d;
              if (v.StartsWith("=")) sh.Append("<c r=\"" + cell + "\"><f>" + v.Substring(1) + "</f></c>");
              else if (double.TryParse(v, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d)) sh.Append("<c r=\"" + cell + "\"><v>" + v + "</v></c>");
              else {
                int i = strings.IndexOf(v);
                if (i < 0) { strings.Add(v); i = strings.Count - 1; }
                sh.Append("<c r=\"" + cell + "\" t=\"s\"><v>" + i + "</v></c>");
              }
            }
            sh.Append("</row>");
          }
          sh.Append("</sheetData></worksheet>");
          Entry(zip, "xl/worksheets/sheet" + n + ".xml", sh.ToString());
        }
        rels.Append("<Relationship Id=\"rId" + (sheets.Length + 1) + "\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/sharedStrings\" Target=\"sharedStrings.xml\"/>");
        rels.Append("<Relationship Id=\"rId" + (sheets.Length + 2) + "\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/styles\" Target=\"styles.xml\"/></Relationships>");
        // The smallest styles part Excel itself writes: one font, the two required fills, one border, one format.
        Entry(zip, "xl/styles.xml", "<?xml version=\"1.0\" encoding=\"UTF-8\"?><styleSheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\">"
          + "<fonts count=\"1\"><font><sz val=\"11\"/><name val=\"Calibri\"/></font></fonts>"
          + "<fills count=\"2\"><fill><patternFill patternType=\"none\"/></fill><fill><patternFill patternType=\"gray125\"/></fill></fills>"
          + "<borders count=\"1\"><border><left/><right/><top/><bottom/><diagonal/></border></borders>"
          + "<cellStyleXfs count=\"1\"><xf numFmtId=\"0\" fontId=\"0\" fillId=\"0\" borderId=\"0\"/></cellStyleXfs>"
          + "<cellXfs count=\"1\"><xf numFmtId=\"0\" fontId=\"0\" fillId=\"0\" borderId=\"0\" xfId=\"0\"/></cellXfs>"
          + "<cellStyles count=\"1\"><cellStyle name=\"Normal\" xfId=\"0\" builtinId=\"0\"/></cellStyles></styleSheet>");
        var ss = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?><sst xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" count=\"" + strings.Count + "\" uniqueCount=\"" + strings.Count + "\">");
        foreach (string t in strings) ss.Append("<si><t>" + System.Security.SecurityElement.Escape(t) + "</t></si>");
        ss.Append("</sst>");
        Entry(zip, "[Content_Types].xml", ct.Append("</Types>").ToString());
        Entry(zip, "_rels/.rels", "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>");
        Entry(zip, "xl/workbook.xml", wb.Append("</sheets>" + (definedName == null ? "" : "<definedNames><definedName name=\"" + definedName.Replace("=", "\">") + "</definedName></definedNames>") + "</workbook>").ToString());
        Entry(zip, "xl/_rels/workbook.xml.rels", rels.ToString());
        Entry(zip, "xl/sharedStrings.xml", ss.ToString());
      }
      return path;
    }

    private static void Entry(StoredZip zip, string name, string text) { zip.Add(name, new UTF8Encoding(false).GetBytes(text)); }

    /// <summary>
    /// A zip file of stored (uncompressed) entries, which every zip reader accepts; written here
    /// so the tests need no compression assembly.
    /// </summary>
    private sealed class StoredZip : IDisposable {
      private readonly FileStream file;
      private readonly MemoryStream directory = new MemoryStream();
      private int count;

      public StoredZip(string path) { file = File.Create(path); }

      public void Add(string name, byte[] data) {
        byte[] nameBytes = Encoding.UTF8.GetBytes(name);
        uint crc = Crc32(data);
        long offset = file.Position;
        var w = new BinaryWriter(file);
        w.Write(0x04034b50u); w.Write((ushort)20); w.Write((ushort)0x0800); w.Write((ushort)0); w.Write(0u);
        w.Write(crc); w.Write((uint)data.Length); w.Write((uint)data.Length); w.Write((ushort)nameBytes.Length); w.Write((ushort)0);
        w.Write(nameBytes); w.Write(data); w.Flush();
        var d = new BinaryWriter(directory);
        d.Write(0x02014b50u); d.Write((ushort)20); d.Write((ushort)20); d.Write((ushort)0x0800); d.Write((ushort)0); d.Write(0u);
        d.Write(crc); d.Write((uint)data.Length); d.Write((uint)data.Length); d.Write((ushort)nameBytes.Length);
        d.Write((ushort)0); d.Write((ushort)0); d.Write((ushort)0); d.Write((ushort)0); d.Write(0u); d.Write((uint)offset);
        d.Write(nameBytes); d.Flush();
        count++;
      }

      public void Dispose() {
        long start = file.Position;
        directory.WriteTo(file);
        var w = new BinaryWriter(file);
        w.Write(0x06054b50u); w.Write((ushort)0); w.Write((ushort)0); w.Write((ushort)count); w.Write((ushort)count);
        w.Write((uint)directory.Length); w.Write((uint)start); w.Write((ushort)0); w.Flush();
        file.Dispose();
      }

      private static uint Crc32(byte[] data) {
        uint crc = 0xFFFFFFFFu;
        foreach (byte b in data) {
          crc ^= b;
          for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
        }
        return ~crc;
      }
    }
  }
}
