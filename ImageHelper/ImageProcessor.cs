using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ImageHelper.BitmapHelpers;
using ImageInterfaces;
using ImageInterfaces.ColorConvert;
using ImageInterfaces.IccProfiles;

namespace ImageHelper;

/// <summary>
/// Makes the JPEG copy of an order image (DPOF output): decoded, colour adjusted and saved. The
/// image keeps its own size and orientation. Errors surface as ColorConvertException.
/// </summary>
public class ImageProcessor : IImageProcessor
{
    private readonly ProfileSettings _profileSettings = new();

    public FileData ProcessImage(string inputFile, string outputFile, AdjustValuesEventArgs adjustValues)
    {
        BitmapFrame frame = ImageHelpers.GetBitmapFrame(inputFile);

        // The image's own size stands for the product, so it is neither scaled, cropped nor turned.
        (BitmapSource bitmapSource, ColorContext? colorContext) = ImageHelpers.GetBitmapSource(frame, frame.ColorContexts?.FirstOrDefault(),
            _profileSettings, new Size(frame.Width, frame.Height), false, false, adjustValues);

        var encoder = new JpegBitmapEncoder();
        encoder.Frames.Add(ImageHelpers.GetBitmapFrame(bitmapSource, null, null, colorContext, _profileSettings.AddProfile)!);

        using (FileStream stream = File.Create(outputFile))
        {
            encoder.Save(stream);
        }

        return new FileData(outputFile) { PixelWidth = bitmapSource.PixelWidth, PixelHeight = bitmapSource.PixelHeight };
    }
}
