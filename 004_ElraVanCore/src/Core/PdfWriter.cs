using System.Globalization;
using System.Text;

namespace ElraVan.Core;

/// <summary>Writes a PDF with one page per JPEG: each image (a DCTDecode XObject) is drawn over the whole page.</summary>
public static class PdfWriter
{
    public static void WriteJpegPages(string path, List<(byte[] jpeg, int width, int height)> pages, double pageWidthPt, double pageHeightPt)
    {
        using var f = File.Create(path);
        var offsets = new List<long>();
        void Raw(string s) => f.Write(Encoding.ASCII.GetBytes(s));
        // Objects are numbered in the order they are written, from 1.
        void Obj(string dict, byte[]? stream = null)
        {
            offsets.Add(f.Position);
            Raw($"{offsets.Count} 0 obj\n{dict}\n");
            if (stream != null) { Raw("stream\n"); f.Write(stream); Raw("\nendstream\n"); }
            Raw("endobj\n");
        }
        string w = pageWidthPt.ToString("0.###", CultureInfo.InvariantCulture), h = pageHeightPt.ToString("0.###", CultureInfo.InvariantCulture);

        Raw("%PDF-1.4\n");
        f.Write([(byte)'%', 0xE2, 0xE3, 0xCF, 0xD3, (byte)'\n']);   // marks the file as binary
        Obj("<< /Type /Catalog /Pages 2 0 R >>");
        // Page i is object 3+3i, its content 4+3i and its image 5+3i.
        Obj($"<< /Type /Pages /Kids [{string.Join(" ", pages.Select((_, i) => $"{3 + 3 * i} 0 R"))}] /Count {pages.Count} >>");
        for (int i = 0; i < pages.Count; i++)
        {
            var (jpeg, width, height) = pages[i];
            Obj($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {w} {h}] /Resources << /XObject << /Im0 {5 + 3 * i} 0 R >> >> /Contents {4 + 3 * i} 0 R >>");
            var content = Encoding.ASCII.GetBytes($"q {w} 0 0 {h} 0 0 cm /Im0 Do Q");
            Obj($"<< /Length {content.Length} >>", content);
            Obj($"<< /Type /XObject /Subtype /Image /Width {width} /Height {height} /ColorSpace /{ColorSpace(jpeg)} /BitsPerComponent 8 /Filter /DCTDecode /Length {jpeg.Length} >>", jpeg);
        }

        long xref = f.Position;
        var sb = new StringBuilder($"xref\n0 {offsets.Count + 1}\n0000000000 65535 f \n");
        foreach (var o in offsets) sb.Append($"{o:D10} 00000 n \n");
        sb.Append($"trailer\n<< /Size {offsets.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        Raw(sb.ToString());
    }

    /// <summary>From the JPEG frame header (SOFn): one component is gray, four CMYK, otherwise RGB.</summary>
    static string ColorSpace(byte[] j)
    {
        for (int i = 2; i + 9 < j.Length && j[i] == 0xFF; i += 2 + (j[i + 2] << 8 | j[i + 3]))
        {
            byte m = j[i + 1];
            if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
                return j[i + 9] switch { 1 => "DeviceGray", 4 => "DeviceCMYK", _ => "DeviceRGB" };
        }
        return "DeviceRGB";
    }
}
