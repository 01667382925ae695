// Stand-in for the PDF SDK (Patagames.Pdf.*): library start-up.
using Microsoft.Win32;
using PdfSharp.Fonts;

namespace Patagames.Pdf.Net;

/// <summary>
/// Library start-up. The key is taken as given and checked against nothing.
/// </summary>
public static class PdfCommon
{
    public static void Initialize(string license)
    {
        // PDFsharp's own font lookup knows only a few families; text in other installed fonts
        // (PdfSetupOutput writes in Calibri) is found through the system font list.
        if (GlobalFontSettings.FontResolver == null)
            GlobalFontSettings.FontResolver = new SystemFontResolver();
    }

    /// <summary>
    /// Finds a font file from the Windows font list, e.g. "Calibri Bold (TrueType)" → calibrib.ttf;
    /// a missing bold or italic face is simulated from the regular one.
    /// </summary>
    private sealed class SystemFontResolver : IFontResolver
    {
        public FontResolverInfo? ResolveTypeface(string familyName, bool bold, bool italic)
        {
            var style = (bold ? " Bold" : "") + (italic ? " Italic" : "");
            var file = GetFontFile(familyName + style);
            if (file != null)
                return new FontResolverInfo(file);
            file = GetFontFile(familyName);
            return file == null ? null : new FontResolverInfo(file, bold, italic);
        }

        public byte[]? GetFont(string faceName) => File.ReadAllBytes(faceName);

        private static string? GetFontFile(string faceName)
        {
            using var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Fonts");
            if (key?.GetValue(faceName + " (TrueType)") is not string file)
                return null;
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), file);
        }
    }
}
