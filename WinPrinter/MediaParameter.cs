/*
 * Holds a page size in 96-per-inch units with duplex and borderless settings, and formats it as a
 * label in inches rounded to one decimal.
 */
using System.Printing;

namespace WinPrinter;

public record MediaParameter(
    double Width96,
    double Height96,
    double RealWidth96,
    double RealHeight96,
    Duplexing? Duplex,
    PageBorderless? Borderless
)
{
    /// <summary>
    /// For example, a Width96 of 816 gives 8.5.
    /// </summary>
    private double WidthIn => Math.Round(Width96 / 96.0, 1);
    private double HeightIn => Math.Round(Height96 / 96.0, 1);
    private double WidthMm => Math.Round(25.4 * Width96 / 96.0, 0);
    private double HeightMm => Math.Round(25.4 * Height96 / 96.0, 0);

    public override string ToString()
    {
        // A null Duplex interpolates as empty text, so only the borderless suffix varies.
        if (Borderless == PageBorderless.Borderless)
        {
            return $"{WidthIn}x{HeightIn} {Duplex} Borderless";
        }
        else
        {
            return $"{WidthIn}x{HeightIn} {Duplex}";
        }
    }
}
