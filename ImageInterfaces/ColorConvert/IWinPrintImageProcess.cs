/*
 * Builds a DrawingVisual to print one file from optional adjust values, page and product sizes,
 * and an invert flag.
 */
using System.Windows;
using System.Windows.Media;

namespace ImageInterfaces.ColorConvert;

public interface IWinPrintImageProcess
{
    DrawingVisual GetVisual(
        string fileName,
        AdjustValuesEventArgs? printJobAdjustValues,
        Rect pageRect96,
        Size productSize96,
        bool printJobInvert);
}
