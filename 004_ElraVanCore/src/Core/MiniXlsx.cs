/*
 * Read follows the workbook's first sheet through its relationship to the sheet part, resolves
 * shared-string indexes, and pads rows so each cell lands at its column index. Gaps between row
 * numbers are not filled. Write builds the sheet XML in memory, then writes it with the fixed
 * package, workbook, relationship and style parts into a new zip. Cell style 1 is the bold font
 * used for the header row.
 */
using System.Globalization;
using System.IO.Compression;
using System.Security;
using System.Text;
using System.Xml.Linq;

namespace ElraVan.Core;

/// <summary>Reads the first sheet of an .xlsx and writes a one-sheet .xlsx (a zip of Open XML parts).</summary>
public static class MiniXlsx
{
    static readonly XNamespace M = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
    static readonly XNamespace R = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
    static readonly XNamespace PR = "http://schemas.openxmlformats.org/package/2006/relationships";

    public static List<string[]> Read(string path)
    {
        using var zip = ZipFile.OpenRead(path);
        // Expects the entry to exist. Only the shared-strings part is checked before loading.
        XDocument Load(string name) { using var s = zip.GetEntry(name)!.Open(); return XDocument.Load(s); }

        // Rich-text runs of a shared string are joined into one string. A workbook without shared
        // strings gives an empty list.
        var shared = zip.GetEntry("xl/sharedStrings.xml") is null ? new List<string>()
            : Load("xl/sharedStrings.xml").Root!.Elements(M + "si").Select(si => string.Concat(si.Descendants(M + "t").Select(t => t.Value))).ToList();

        // The first sheet of the workbook, through its relationship.
        var sheet = Load("xl/workbook.xml").Root!.Element(M + "sheets")!.Elements(M + "sheet").First();
        var rid = (string?)sheet.Attribute(R + "id");
        var target = Load("xl/_rels/workbook.xml.rels").Root!.Elements(PR + "Relationship")
            .FirstOrDefault(r => (string?)r.Attribute("Id") == rid)?.Attribute("Target")?.Value ?? "worksheets/sheet1.xml";
        // "/xl/worksheets/sheet2.xml" becomes "xl/worksheets/sheet2.xml", and a relative
        // "worksheets/sheet2.xml" also becomes "xl/worksheets/sheet2.xml".
        target = target.StartsWith('/') ? target.TrimStart('/') : "xl/" + target;

        var rows = new List<string[]>();
        foreach (var row in Load(target).Descendants(M + "row"))
        {
            var cells = new List<string>();
            foreach (var c in row.Elements(M + "c"))
            {
                // Skipped columns are padded with "": cells at A and C give ["a", "", "c"].
                var col = ColumnIndex((string?)c.Attribute("r"), cells.Count);
                while (cells.Count < col) cells.Add("");
                var type = (string?)c.Attribute("t");
                var v = c.Element(M + "v")?.Value ?? "";
                // A bad shared index gives "". Numbers, booleans and cached formula results are
                // the raw <v> text, without formatting.
                cells.Add(type switch
                {
                    "s" => int.TryParse(v, out var i) && i < shared.Count ? shared[i] : "",
                    "inlineStr" => string.Concat(c.Descendants(M + "t").Select(t => t.Value)),
                    _ => v
                });
            }
            rows.Add(cells.ToArray());
        }
        return rows;
    }

    /// <summary>"C7" gives 2; a cell without a reference follows the one before it.</summary>
    static int ColumnIndex(string? r, int next)
    {
        if (string.IsNullOrEmpty(r)) return next;
        int n = 0;
        // Example: "C7" gives 3, so index 2. "AA3" gives 26 + 1 = 27, so index 26. Digits end the
        // scan.
        foreach (var ch in r.TakeWhile(char.IsLetter)) n = n * 26 + (char.ToUpperInvariant(ch) - 'A' + 1);
        return n - 1;
    }

    /// <summary>
    /// The inverse of ColumnIndex: 0 is "A", 25 is "Z", 26 is "AA" and 701 is "ZZ".
    /// </summary>
    static string ColumnName(int i) => i < 26 ? ((char)('A' + i)).ToString() : ColumnName(i / 26 - 1) + (char)('A' + i % 26);

    /// <summary>Numbers become number cells, everything else text; the header row is bold and the sheet reads right-to-left when arabicHeaders.</summary>
    public static void Write(string path, string sheetName, IEnumerable<string> headers, IEnumerable<object?[]> rows, bool arabicHeaders)
    {
        var sb = new StringBuilder();
        sb.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>")
          .Append("<worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\">")
          .Append($"<sheetViews><sheetView workbookViewId=\"0\"{(arabicHeaders ? " rightToLeft=\"1\"" : "")}/></sheetViews><sheetData>");
        // Row number shared with the local Row function. The header is row 1.
        int r = 0;
        void Row(IEnumerable<object?> cells, bool header)
        {
            r++;
            sb.Append($"<row r=\"{r}\">");
            int c = 0;
            foreach (var v in cells)
            {
                // The column counter advances before a null is skipped, so a null leaves its cell
                // empty and later values keep their columns.
                var refName = ColumnName(c++) + r;
                var style = header ? " s=\"1\"" : "";
                if (v is null) continue;
                // Numeric types are written with the invariant culture (a "." decimal point).
                // Other values, dates and booleans included, become inline text.
                if (v is byte or short or int or long or float or double or decimal)
                    sb.Append($"<c r=\"{refName}\"{style}><v>{Convert.ToString(v, CultureInfo.InvariantCulture)}</v></c>");
                else
                    sb.Append($"<c r=\"{refName}\"{style} t=\"inlineStr\"><is><t xml:space=\"preserve\">{SecurityElement.Escape(Convert.ToString(v, CultureInfo.InvariantCulture) ?? "")}</t></is></c>");
            }
            sb.Append("</row>");
        }
        Row(headers, true);
        foreach (var row in rows) Row(row, false);
        sb.Append("</sheetData></worksheet>");

        // Sheet names are at most 31 characters and may not hold : \ / ? * [ ].
        var name = new string((sheetName ?? "Sheet1").Where(ch => !":\\/?*[]".Contains(ch)).Take(31).ToArray());
        if (name.Length == 0) name = "Sheet1";

        // A zip opened in Create mode needs a new file, so any old one is deleted first.
        if (File.Exists(path)) File.Delete(path);
        using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
        void Part(string entry, string xml)
        {
            // UTF-8 is written without a byte-order mark.
            using var w = new StreamWriter(zip.CreateEntry(entry).Open(), new UTF8Encoding(false));
            w.Write(xml);
        }
        const string Head = "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>";
        // Registers the content type of every part written below.
        Part("[Content_Types].xml", Head + "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">" +
            "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/>" +
            "<Default Extension=\"xml\" ContentType=\"application/xml\"/>" +
            "<Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/>" +
            "<Override PartName=\"/xl/worksheets/sheet1.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/>" +
            "<Override PartName=\"/xl/styles.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.styles+xml\"/></Types>");
        Part("_rels/.rels", Head + "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">" +
            "<Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>");
        Part("xl/workbook.xml", Head + "<workbook xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\">" +
            $"<sheets><sheet name=\"{SecurityElement.Escape(name)}\" sheetId=\"1\" r:id=\"rId1\"/></sheets></workbook>");
        Part("xl/_rels/workbook.xml.rels", Head + "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">" +
            "<Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet\" Target=\"worksheets/sheet1.xml\"/>" +
            "<Relationship Id=\"rId2\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/styles\" Target=\"styles.xml\"/></Relationships>");
        // The two fills are the required defaults. cellXfs index 1 points at font 1, the bold one,
        // which header cells use through s="1".
        Part("xl/styles.xml", Head + "<styleSheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\">" +
            "<fonts count=\"2\"><font><sz val=\"11\"/><name val=\"Calibri\"/></font><font><b/><sz val=\"11\"/><name val=\"Calibri\"/></font></fonts>" +
            "<fills count=\"2\"><fill><patternFill patternType=\"none\"/></fill><fill><patternFill patternType=\"gray125\"/></fill></fills>" +
            "<borders count=\"1\"><border><left/><right/><top/><bottom/><diagonal/></border></borders>" +
            "<cellStyleXfs count=\"1\"><xf numFmtId=\"0\" fontId=\"0\" fillId=\"0\" borderId=\"0\"/></cellStyleXfs>" +
            "<cellXfs count=\"2\"><xf numFmtId=\"0\" fontId=\"0\" fillId=\"0\" borderId=\"0\" xfId=\"0\"/><xf numFmtId=\"0\" fontId=\"1\" fillId=\"0\" borderId=\"0\" xfId=\"0\" applyFont=\"1\"/></cellXfs></styleSheet>");
        Part("xl/worksheets/sheet1.xml", sb.ToString());
    }
}
