/*
 * Parses a whole CSV file character by character into rows of string fields. A quote flag decides
 * whether separators and line ends are data or structure.
 */
using System.Text;

namespace ElraVan.Core;

/// <summary>Reads a UTF-8 CSV: quoted fields ("" inside quotes is a quote); comma, semicolon or tab, whichever the first line uses most.</summary>
public static class Csv
{
    public static List<string[]> Read(string path)
    {
        var text = File.ReadAllText(path, Encoding.UTF8);
        var first = text.Split('\n')[0];
        // A tie keeps the first candidate, because the ordering is stable: "a;b,c" counts one of
        // each and picks the comma.
        char sep = new[] { ',', ';', '\t' }.OrderByDescending(c => first.Count(x => x == c)).First();

        var rows = new List<string[]>();
        var row = new List<string>();
        var field = new StringBuilder();
        bool quoted = false;
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (quoted)
            {
                // Inside quotes, separators and line ends are kept as text, so a quoted field can
                // span lines.
                if (c != '"') field.Append(c);
                else if (i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); i++; }
                else quoted = false;
            }
            else if (c == '"') quoted = true;
            else if (c == sep) { row.Add(field.ToString()); field.Clear(); }
            else if (c == '\n' || c == '\r')
            {
                // CRLF counts as one line end. A lone CR also ends a row.
                if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
                row.Add(field.ToString()); field.Clear();
                rows.Add(row.ToArray()); row.Clear();
            }
            else field.Append(c);
        }
        // Keeps a last row that has no final line end.
        if (field.Length > 0 || row.Count > 0) { row.Add(field.ToString()); rows.Add(row.ToArray()); }
        // Blank lines carry no data.
        return rows.Where(r => r.Any(f => f.Trim().Length > 0)).ToList();
    }
}
