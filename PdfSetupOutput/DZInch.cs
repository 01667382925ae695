namespace PdfSetupOutput;

/// <summary>
/// Inch conversion constants.
/// </summary>
internal static class DZInch
{
    public const double MmPerInch = 25.4;
}
