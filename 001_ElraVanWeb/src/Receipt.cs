/*
 * Builds a printable 80 mm receipt page for one sale as an HTML string. Html reads the language
 * and shop details from Settings, then writes the header, one table row per item, a totals table
 * and an optional footer. Shop text, sale text and item names pass through E before they are
 * inserted. The page opens the print dialog itself shortly after it loads.
 */
using System.Text;
using ElraVan.Core;
using ElraVan.Core.Data;
using ElraVan.Core.Services;

namespace ElraVan.Web;

/// Thermal receipt (80 mm). Plain HTML — the browser's own print dialog picks
/// a thermal printer (or "Save as PDF"). Logo, footer and market name come from Settings, so
/// the app's customisation flows here too. Every string is escaped.
internal static class Receipt
{
    /// <summary>
    /// A null becomes an empty string, so a missing setting or sale field renders as nothing
    /// instead of throwing.
    /// </summary>
    private static string E(string s) => System.Net.WebUtility.HtmlEncode(s ?? "");

    public static string Html(Sale s, List<SaleItem> items)
    {
        var sb = new StringBuilder();
        var lang = Settings.Get("language", "ku");
        // Any language other than "en", including the "ku" default, lays the page out
        // right-to-left.
        var dir = lang == "en" ? "ltr" : "rtl";
        sb.Append($"<!DOCTYPE html><html lang='{lang}' dir='{dir}'><head><meta charset='utf-8'><title>{E(s.InvoiceNo)}</title><style>");
        // The 72 mm body sits inside the 80 mm page with 3 mm margins on each side. Class n forces
        // left-to-right text so numbers keep their digit order inside an rtl page.
        sb.Append("@font-face{font-family:NRT;src:url(/font.ttf)}" +
                  "@page{size:80mm auto;margin:3mm}" +
                  "body{font-family:NRT,Tahoma,sans-serif;width:72mm;margin:0 auto;font-size:12px;color:#000}" +
                  "h1{font-size:16px;text-align:center;margin:4px 0}" +
                  ".c{text-align:center}table{width:100%;border-collapse:collapse}td{padding:2px 0;vertical-align:top}" +
                  ".n{direction:ltr;text-align:left;white-space:nowrap}.t td{border-top:1px dashed #000;font-weight:bold;font-size:15px;padding-top:4px}" +
                  "hr{border:0;border-top:1px dashed #000}" +
                  "img{display:block;margin:0 auto 4px;max-width:60mm;max-height:22mm}");
        sb.Append("</style></head><body>");
        if (Settings.GetBool("receipt_logo", true)) sb.Append("<img src='/logo.png' alt=''>");
        sb.Append($"<h1>{E(Settings.Get("market_name", ""))}</h1>");
        var addr = Settings.Get("market_address", "");
        if (!string.IsNullOrWhiteSpace(addr)) sb.Append($"<div class='c'>{E(addr)}</div>");
        var phone = Settings.Get("market_phone", "");
        if (!string.IsNullOrWhiteSpace(phone)) sb.Append($"<div class='c' dir='ltr'>{E(phone)}</div>");
        sb.Append($"<hr><div class='c' dir='ltr'>{E(s.InvoiceNo)} · {E(s.CreatedAt)}</div>" +
                  $"<div class='c'>{E(s.Username)}{(string.IsNullOrEmpty(s.CustomerName) ? "" : " · " + E(s.CustomerName))}</div><hr>");

        sb.Append("<table>");
        foreach (var it in items)
            sb.Append($"<tr><td>{E(it.Name)}<br><span class='n'>{Fmt.Qty(it.Qty, it.IsWeighted)} × {Fmt.Money(it.UnitPrice)}</span></td>" +
                      $"<td class='n'>{Fmt.Money(it.Total)}</td></tr>");
        sb.Append("</table><table>");
        // The discount row is written only when the discount is positive.
        if (s.Discount > 0) sb.Append($"<tr><td>−</td><td class='n'>{Fmt.Money(s.Discount)}</td></tr>");
        sb.Append($"<tr class='t'><td>Σ</td><td class='n'>{Fmt.MoneyC(s.Total)}</td></tr>");
        // The tendered amount and the change appear together, and only when ChangeAmount is
        // positive, so an exact payment prints neither.
        if (s.ChangeAmount > 0) sb.Append($"<tr><td>{E(Fmt.Money(s.Tendered))}</td><td class='n'>↩ {Fmt.Money(s.ChangeAmount)}</td></tr>");
        sb.Append("</table><hr>");

        var foot = Settings.Get("receipt_footer", "");
        // Escaping runs before the newline replacement, so the inserted br tags survive while any
        // markup typed into the footer stays inert.
        if (!string.IsNullOrWhiteSpace(foot)) sb.Append($"<div class='c'>{E(foot).Replace("\n", "<br>")}</div>");
        sb.Append("<div class='c' style='font-size:10px;margin-top:6px'>ElraVan · www.pos-vendor.example</div>");
        // The 250 ms delay after onload lets the page settle before the print dialog opens.
        sb.Append("<script>window.onload=function(){setTimeout(function(){window.print()},250)}</script></body></html>");
        return sb.ToString();
    }
}
