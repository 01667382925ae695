namespace PdfSetupOutput;

/// <summary>
/// Inch conversion constants.
/// </summary>
internal static class Units
{
    public const double MmPerInch = 25.4;
}
