using System.Runtime.InteropServices;
using ElraVan.Core;
using ElraVan.Core.Services;

namespace ElraVan.App.Printing;

/// <summary>ESC/POS cash-drawer kick, sent as raw bytes to the printer spooler. A drawer does NOT open
/// on its own — most are wired to the receipt printer's RJ11/RJ12 port and fire when the printer gets
/// the "drawer kick" sequence `ESC p m t1 t2` (usually as / right after the receipt).</summary>
public static class CashDrawer
{
    public const string EnabledKey = "drawer_enabled";
    public const string AutoKey    = "drawer_auto";
    public const string PinKey     = "drawer_pin";
    public const string PrinterKey = "drawer_printer";

    public static bool   Enabled     => Settings.GetBool(EnabledKey);
    /// <summary>The printer the drawer is on. Falls back to the receipt printer.</summary>
    public static string PrinterName
    {
        // A blank drawer printer setting falls back to the receipt printer.
        get { string p = Settings.Get(PrinterKey); return string.IsNullOrWhiteSpace(p) ? Settings.Get("printer") : p; }
    }
    /// <summary>
    /// ESC p m t1 t2. m chooses the connector pin (any setting other than 1 gives 0). t1/t2 are in
    /// 2 ms units, so 25 → 50 ms on and 250 → 500 ms off.
    /// </summary>
    private static byte[] Pulse => new[] { (byte)0x1B, (byte)'p', (byte)(Settings.GetLong(PinKey) == 1 ? 1 : 0), (byte)25, (byte)250 };

    /// <summary>Kick the drawer after a cash sale, if enabled. Never throws — a faulted cash
    /// drawer must not hold up the receipt that is already printing.</summary>
    public static void AfterCashSale()
    {
        // The auto-kick setting counts as on when it has never been saved.
        if (!Enabled || !Settings.GetBool(AutoKey, true)) return;
        // Only logged, never shown, so the sale flow continues.
        if (!Open(out string? e)) Log.Info("drawer: " + e);
    }

    public static bool Open(out string? error)
    {
        error = null;
        string printer = PrinterName;
        if (string.IsNullOrWhiteSpace(printer)) { error = Loc.T("drawer.no_printer"); return false; }
        // Exceptions become error text, so Open never throws.
        try { return SendRaw(printer, Pulse, out error); }
        catch (Exception ex) { error = ex.Message; return false; }
    }

    #region RAW spooler

    /// <summary>Send raw bytes to a printer queue ("RAW" datatype → no driver rendering, straight to the
    /// printer).</summary>
    public static bool SendRaw(string printer, byte[] data, out string? error)
    {
        error = null;
        // GetLastWin32Error is meaningful because the imports set SetLastError = true.
        if (!OpenPrinter(printer, out IntPtr h, IntPtr.Zero)) { error = "OpenPrinter: " + Marshal.GetLastWin32Error(); return false; }
        try
        {
            var doc = new DOCINFO { pDocName = "ElraVan drawer", pDataType = "RAW" };
            // Level 1 means DOCINFO is laid out as DOC_INFO_1. The call returns a job id, and 0
            // means failure.
            if (StartDocPrinter(h, 1, doc) == 0) { error = "StartDoc: " + Marshal.GetLastWin32Error(); return false; }
            try
            {
                StartPagePrinter(h);
                // A short write counts as failure.
                bool ok = WritePrinter(h, data, data.Length, out int wrote) && wrote == data.Length;
                if (!ok) error = "WritePrinter: " + Marshal.GetLastWin32Error();
                EndPagePrinter(h);
                return ok;
            }
            finally { EndDocPrinter(h); }
        }
        finally { ClosePrinter(h); }
    }

    [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)] private static extern bool OpenPrinter(string name, out IntPtr h, IntPtr d);
    [DllImport("winspool.drv", SetLastError = true)] private static extern bool ClosePrinter(IntPtr h);
    [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)] private static extern int StartDocPrinter(IntPtr h, int level, [In] DOCINFO di);
    [DllImport("winspool.drv", SetLastError = true)] private static extern bool EndDocPrinter(IntPtr h);
    [DllImport("winspool.drv", SetLastError = true)] private static extern bool StartPagePrinter(IntPtr h);
    [DllImport("winspool.drv", SetLastError = true)] private static extern bool EndPagePrinter(IntPtr h);
    [DllImport("winspool.drv", SetLastError = true)] private static extern bool WritePrinter(IntPtr h, byte[] buf, int count, out int written);

    /// <summary>
    /// Field order must match DOC_INFO_1 (name, output file, datatype). It is a class so it is
    /// passed by reference.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private class DOCINFO { public string? pDocName; public string? pOutputFile; public string? pDataType; }

    #endregion
}
