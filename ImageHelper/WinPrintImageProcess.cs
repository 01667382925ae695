using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ImageHelper.BitmapHelpers;
using ImageInterfaces;
using ImageInterfaces.ColorConvert;
using ImageInterfaces.IccProfiles;

namespace ImageHelper;

/// <summary>
/// Makes the page visual for a Windows printer: the image cropped and turned to the product,
/// colour converted and adjusted, centred on the imageable area of the page.
/// </summary>
public class WinPrintImageProcess(ProfileSettings profileSettings, bool alwaysResize, bool cropMarks) : IWinPrintImageProcess
{
    public DrawingVisual GetVisual(string fileName, AdjustValuesEventArgs? printJobAdjustValues, Rect pageRect96,
        Size productSize96, bool printJobInvert)
    {
        // The product takes the orientation of the page.
        if ((pageRect96.Width > pageRect96.Height) != (productSize96.Width > productSize96.Height))
        {
            productSize96 = new Size(productSize96.Height, productSize96.Width);
        }

        BitmapFrame frame = ImageHelpers.GetBitmapFrame(fileName);

        (BitmapSource bitmapSource, ColorContext? colorContext) = ImageHelpers.GetBitmapSource(frame, frame.ColorContexts?.FirstOrDefault(),
            profileSettings, productSize96, printJobInvert, alwaysResize, printJobAdjustValues!);

        var rect = new Rect(pageRect96.X + (pageRect96.Width - productSize96.Width) / 2,
            pageRect96.Y + (pageRect96.Height - productSize96.Height) / 2, productSize96.Width, productSize96.Height);

        var visual = new DrawingVisual();
        using (DrawingContext context = visual.RenderOpen())
        {
            context.DrawImage(ImageHelpers.GetBitmapFrame(bitmapSource, null, null, colorContext, profileSettings.AddProfile), rect);

            // A grey cut line one unit outside the product.
            if (cropMarks)
            {
                context.DrawRectangle(null, new Pen(Brushes.Gray, 1), Rect.Inflate(rect, 1, 1));
            }
        }

        return visual;
    }
}
