/*
 * Reads an image's first frame and gives its printed size in millimetres, taken from the pixel
 * size divided by the DPI.
 */
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace TextFileReader;

internal class ImageManager
{
    public static Size? GetImageSizeMm(string fileName)
    {
        try
        {
            var decoder = BitmapDecoder.Create(new Uri(fileName), BitmapCreateOptions.PreservePixelFormat | BitmapCreateOptions.IgnoreColorProfile, BitmapCacheOption.Default);
            var frame = decoder.Frames.FirstOrDefault();
            if (frame == null) throw new Exception("Empty image");
            var w = frame.PixelWidth / frame.DpiX;
            var h = frame.PixelHeight / frame.DpiY;
            // The result is in millimetres.
            return new Size(ConvertInchToMm(w), ConvertInchToMm(h));
        }
        catch (Exception e)
        {
            throw new Exception("Image decode error", e);
        }
    }

    /// <summary>
    /// Whole common inch sizes map to rounded millimetres, so 1800 px at 300 dpi is 6 in and gives
    /// 152. Any other value is scaled and rounded to two places: 2000 px at 300 dpi gives 169.33.
    /// </summary>
    private static double ConvertInchToMm(double inch)
    {
        switch (inch)
        {
            case 4:
                return 102d; //mm
            case 5:
                return 127d;
            case 6:
                return 152d;
            case 8:
                return 203d;
            case 10:
                return 254d;
            case 12:
                return 305d;
        }

        return Math.Round(inch * 25.4, 2);
    }
}
