using System.Windows.Forms;

namespace ImageFlowExpress6.ViewData;

/// <summary>
/// Asks for a folder, starting from the current one; the current folder is kept when the user cancels.
/// </summary>
public static class LocateFolder
{
    public static string? GetFolder(string? current, string title)
    {
        using var dlg = new FolderBrowserDialog();
        dlg.Description = title;
        dlg.UseDescriptionForTitle = true;
        dlg.SelectedPath = current ?? string.Empty;
        return dlg.ShowDialog() == DialogResult.OK ? dlg.SelectedPath : current;
    }
}
