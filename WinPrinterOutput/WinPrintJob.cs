/*
 * One image to print, with its copy count and adjustments. Invert is redeclared settable so each
 * page can change it, and the copy constructor copies all four values.
 */
using ImageInterfaces;

namespace WinPrinterOutput;

public record WinPrintJob(string ImageFilename, int Quantity, bool Invert, AdjustValuesEventArgs AdjustValues)
{
    public WinPrintJob(WinPrintJob original)
    {
        ImageFilename = original.ImageFilename;
        Quantity = original.Quantity;
        AdjustValues = original.AdjustValues;
        Invert = original.Invert;
    }

    public bool Invert { get; set; } = Invert;
}
