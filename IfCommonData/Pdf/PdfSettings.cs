using IfCommonData.Enums;

namespace IfCommonData.Pdf;

/// <summary>
/// Which page box a PDF page is cut to. 0-3 are the codes stored in Pdf.Crop; Trim and Crop are
/// the names the PDF renderer uses for TrimBox and CropBox.
/// </summary>
public enum PdfCrop
{
    None = 0,
    AllBoxes = 1,
    CropBox = 2,
    TrimBox = 3,
    Fit,
    CropToFit,
    Bleed,
    Trim = TrimBox,
    Crop = CropBox
}

/// <summary>
/// Colour management of PDF rendering; stored as Pdf.Cm.
/// </summary>
public enum PdfCmMode
{
    None,
    Off,
    On,
    Auto,
    Converted,
    PerformColorCorrection,
    UseDirectDeviceIndependtColorSpaces,
    UseOnlyCmykElements
}

/// <summary>
/// Colour management of a PDF input: the mode and the ICC profile it uses.
/// </summary>
public class PdfCm
{
    public PdfCmMode PdfCmMode { get; set; }
    public string? IccFile { get; set; }
}

public static class PdfCommonSettings
{
    /// <summary>
    /// The settings of a PDF input.
    /// </summary>
    public interface IPdfSettings
    {
        string Name { get; set; }
        string Folder { get; set; }
        int OPTIONS { get; set; }
        int Dpi { get; set; }
        PdfCrop Crop { get; set; }
        DeleteMode Delete { get; set; }
        PdfCm Cm { get; set; }
    }
}

public class PdfInputSettings : PdfCommonSettings.IPdfSettings
{
    public string Name { get; set; } = string.Empty;
    public string Folder { get; set; } = string.Empty;
    public int OPTIONS { get; set; }
    public int Dpi { get; set; } = 300;
    public PdfCrop Crop { get; set; }
    public DeleteMode Delete { get; set; }
    public PdfCm Cm { get; set; } = new();
    public string? Profile { get; set; }
}
