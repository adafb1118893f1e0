using System.Windows;
using System.Windows.Controls;
using ElraVan.Core.Services;

namespace ElraVan.App.Views;

/// <summary>Manager override: lets a supervisor approve one action the signed-in user may not do.</summary>
public static class Supervisor
{
    /// <summary>
    /// True at once when the user holds perm. Otherwise a supervisor who holds it signs in here;
    /// the approval is written to the audit log under the signed-in user.
    /// </summary>
    public static bool Allow(string perm)
    {
        if (Session.Can(perm)) return true;
        var f = new FormDialog(Loc.T("auth.override_title"), 420, Loc.T("btn.approve"))
            .Note(Loc.T("auth.override_note", Loc.T("perm." + perm)))
            .Text("user", Loc.T("login.username"), null, true)
            .Password("pwd", Loc.T("login.password"), true);
        f.Get<TextBox>("user").FlowDirection = FlowDirection.LeftToRight;
        if (!f.Ask()) return false;
        var sup = Auth.Authorize(f.S("user"), f.S("pwd"), perm);
        if (sup == null) { Ui.Error(Loc.T("auth.override_denied")); return false; }
        Audit.Write("auth.override", $"{perm} · {sup.Username}");
        return true;
    }
}
