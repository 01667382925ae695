/*
 * Decodes images with WPF and prepares them for a product of a given size. GetBitmapSource runs a
 * fixed pipeline: scale, center-crop to the product's aspect ratio, rotate, color-convert, then
 * apply adjustments. Decode and scaling failures are rethrown as ColorConvertException, with the
 * message looked up by key from an embedded resource table through ThrowError. Color conversion
 * first normalizes the pixels to Bgr24 or Bgra32, then picks a destination profile from
 * ProfileSettings. If WPF rejects a profile, it retries with a Bgr24 source context or keeps the
 * unconverted image. Each bitmap these methods create is frozen, so it can be read from any
 * thread.
 */
using System.Windows.Media;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Imaging;
using System.IO;
using ImageInterfaces.IccProfiles;
using ImageInterfaces;
using ImageInterfaces.ColorConvert;
using System.Resources;
using ColorAdjustment;

namespace ImageHelper.BitmapHelpers;

public static class ImageHelpers
{
    /// <summary>
    /// Base name of the embedded resource table that ThrowError looks message keys up in.
    /// </summary>
    const string ExceptionMessages = "ImageHelper.Resources.CCExceptionMessages";

    #region methods

    /// <summary>
    /// Always throws and never returns, so statements after a call to it are never reached. The
    /// message key is resolved through the resource table; a non-null option is appended after ":
    /// ".
    /// </summary>
    static public void ThrowError(Exception ex, string message, string? option = null)
    {

        var _rm = new ResourceManager(ExceptionMessages, Assembly.GetExecutingAssembly());
        if (option == null)
        {
            throw new ColorConvertException(_rm.GetString(message)!, ex);
        }
        else
        {
            throw new ColorConvertException(_rm.GetString(message) + ": " + option, ex);
        }
    }

    static public BitmapFrame GetBitmapFrame(string fileName)
    {
        try
        {
            // IgnoreColorProfile keeps the decoder from applying an embedded profile, and
            // PreservePixelFormat keeps the native format so Convert2Rgb can decide later whether
            // to convert. Only the first frame is used.
            var decoder = BitmapDecoder.Create(new Uri(fileName),
                          BitmapCreateOptions.PreservePixelFormat | BitmapCreateOptions.IgnoreColorProfile, BitmapCacheOption.None);

            BitmapFrame? frame = decoder.Frames.FirstOrDefault();

            if (frame == null)
            {
                // Thrown inside the try so the catch below wraps it as a FileDecodeError like any
                // other decode failure.
                throw new Exception("Empty image");
            }

            frame.Freeze();

            return frame;
        }
        catch (Exception ex)
        {
            ThrowError(ex, "FileDecodeError");
        }

        // Unreachable because ThrowError always throws; the method still has to end in a return or
        // throw.
        throw new Exception("Invalid image");
    }

    /// <summary>
    /// Stream twin of the Uri overload, with the same decode options, first-frame rule and error
    /// wrapping.
    /// </summary>
    static public BitmapFrame GetBitmapFrame(Stream fileStream)
    {
        try
        {
            var decoder = BitmapDecoder.Create(fileStream,
                          BitmapCreateOptions.PreservePixelFormat | BitmapCreateOptions.IgnoreColorProfile, BitmapCacheOption.None);

            BitmapFrame? frame = decoder.Frames.FirstOrDefault();

            if (frame == null)
            {
                throw new Exception("Empty image");
            }

            frame.Freeze();

            return frame;
        }
        catch (Exception ex)
        {
            ThrowError(ex, "FileDecodeError");
        }

        throw new Exception("Invalid image");
    }

    /// <summary>
    /// Example with a 4000x3000 image and a 600x400 product: the orientations match, so there is no
    /// rotation. The ratio is max(600/4000, 400/3000) = 0.15, which scales the image to 600x450.
    /// The crop then trims it to 600x400, starting at Y=25. Returns the processed bitmap together
    /// with the context it ended up in.
    /// </summary>
    static public (BitmapSource, ColorContext?) GetBitmapSource(BitmapSource bitmapSource, ColorContext? colorContext,
         ProfileSettings profileSettings,
         Size productSize96, bool printJobInvert,
         bool alwaysResize, AdjustValuesEventArgs printJobAdjustValues
         )
    {

        (double ratio, bool rotate) = GetImageRatio(bitmapSource.Height, bitmapSource.Width, productSize96);
        // Only large downscales are applied unless alwaysResize is set; a ratio of 0.8, for
        // instance, keeps the full pixel count.
        if (alwaysResize || ratio < 0.5)
        {
            bitmapSource = ResizeBitmapSource(bitmapSource, ratio);
        }

        double minMaxSizeRatio = GetMinMaxSizeRatio(productSize96);

        // The crop uses an orientation-independent ratio, so doing it before rotation gives the
        // same aspect as doing it after.
        bitmapSource = CropBitmap(bitmapSource, minMaxSizeRatio);

        try
        {
            double? angle = null;
            if (printJobInvert)
            {
                //true rotated product 180 if the image is not rotated else rotate 270 to be the upsite down of a landscape image.
                angle = rotate ? 270 : 180;
            }
            else if (rotate)
            {
                // Turns the image a quarter turn so its orientation matches the product, as
                // decided by IsRotate.
                angle = 90;
            }

            // When there is no inversion and no orientation change, no transform is added.
            if (angle.HasValue)
            {
                bitmapSource = new TransformedBitmap(bitmapSource, new RotateTransform(angle.Value));
            }

            bitmapSource.Freeze();
        }
        catch (Exception ex)
        {
            ThrowError(ex, "ImageScaleError");
        }

        (bitmapSource, colorContext, _) = ColorConvertImage(bitmapSource, profileSettings, colorContext);

        // Adjustments are applied last, to the already color-converted pixels.
        bitmapSource = GetAdjustedBitmapSource(bitmapSource, printJobAdjustValues);

        return (bitmapSource, colorContext);
    }

    #region colorconvert

    /// <summary>
    /// The third result reports whether Convert2Rgb had to create a new bitmap. The returned
    /// context is the destination profile after a successful conversion; otherwise it is the source
    /// profile.
    /// </summary>
    private static (BitmapSource cImage, ColorContext? cColorContext, bool newBitmapSource) ColorConvertImage(BitmapSource bitmapSource,
                    ProfileSettings profileSettings,
                    ColorContext? sourceColorContext)
    {
        //first convert to rgb to be universial
        PixelFormat format;
        bool newBitmapSource;

       (bitmapSource, sourceColorContext, format, newBitmapSource) = Convert2Rgb(bitmapSource, sourceColorContext);


        // Even with no profile selected, the image leaves here in Bgr24 or Bgra32.
        if (profileSettings.UseIccProfile == ProfileOption.None)
        {
            return (bitmapSource, sourceColorContext, newBitmapSource);
        }

        if (sourceColorContext == null)
        {//in windows applications colorContext is always null so asume it is a normal RGB24 Profile.
            sourceColorContext = new ColorContext(PixelFormats.Bgr24);
        }

        ColorContext? destContext = null;
        switch (profileSettings.UseIccProfile)
        {

            case ProfileOption.File:
                if (profileSettings.IccProfileUri != null)
                {
                    destContext = new ColorContext(new Uri(profileSettings.IccProfileUri));
                }
                else
                    return (bitmapSource, sourceColorContext, false);
                break;

            case ProfileOption.sRgb:
                destContext = new ColorContext(PixelFormats.Bgr24);
                break;

            case ProfileOption.AdobeRgb:
                // A null path from GetAdobe leaves the image unconverted.
                var adobeProfile = ProfileSettings.GetAdobe();
                if(adobeProfile is null)
                    return (bitmapSource, sourceColorContext, false);
                else
                    destContext = new ColorContext(new Uri(adobeProfile));
                break;

            default:
            case ProfileOption.None:
                return (bitmapSource, sourceColorContext, false);
        }



        // Skips the conversion when source and destination contexts compare equal.
        if (sourceColorContext.Equals(destContext))
        {
            return (bitmapSource, sourceColorContext, newBitmapSource);
        }

        //We got different profiles that must be converted
        (BitmapSource cImage, ColorContext? cContext, _) = ConvertSafely(bitmapSource, sourceColorContext, destContext, format);

        // cContext is the destination context on success. If ConvertSafely gave up, it is the
        // source context and cImage is the unconverted bitmap.
        return (cImage, cContext, newBitmapSource);
    }

    /// <summary>
    /// Check if BitmapSource need a colorconvert. A converted bitmap has to be Bgr24 or Bgra32 and a non UseIccProfile setting.
    /// </summary>
    /// <param name="profileSettings"></param>
    /// <param name="format"></param>
    /// <param name="sourceColorContext"></param>
    /// <returns></returns>
    public static bool CheckColorConvert(ProfileSettings profileSettings, PixelFormat format, ColorContext? sourceColorContext = null)
    {
        // Example: Bgra32 with ProfileOption.None returns false, while any other pixel format
        // returns true whatever the profile setting.
        if (!format.Equals(PixelFormats.Bgr24) && !format.Equals(PixelFormats.Bgra32))
        {//we have to safely convert all other formats
            return true;
        }

        if (profileSettings.UseIccProfile != ProfileOption.None)
        {
            return true;
        }

        return false;
    }
    #endregion

    #region crop image

    /// <summary>
    /// Computes a centered rectangle matching the product aspect ratio and crops to it; a null
    /// source throws ArgumentException.
    /// </summary>
    private static BitmapSource CropBitmap(BitmapSource source, double minMaxSizeRatio)
    {
        if (source == null)
            throw new ArgumentException("source");

        var rect = CropBitmapIntRect(source.PixelWidth, source.PixelHeight, minMaxSizeRatio);

        return CropBitmap(source, rect);
    }

    private static BitmapSource GetAdjustedBitmapSource(BitmapSource bitmapSource, AdjustValuesEventArgs? adjustValues)
    {
        // With null or unset values, the input bitmap passes through untouched.
        if (adjustValues == null)
        {
            return bitmapSource;
        }

        if (!adjustValues.IsSet)
        {
            return bitmapSource;
        }

        try
        {
            var newbitmap = ColorAdjust.Adjust(bitmapSource, adjustValues, true, out _);

            newbitmap.Freeze();

            return newbitmap;
        }
        catch (Exception ex)
        {
            // A failed adjustment is reported in a message box instead of being thrown, and the
            // pipeline continues with the unadjusted image.
            MessageBox.Show(ex.Message, "Error");
            return bitmapSource;
        }
    }

    /// <summary>
    /// Builds an encodable frame. A color context is embedded only when addProfile is true and the
    /// context is non-null; otherwise the frame carries no color contexts.
    /// </summary>
    public static BitmapFrame? GetBitmapFrame(BitmapSource bitmapSource, BitmapSource? thumbnail, BitmapMetadata? wpfMetadata,
        ColorContext? context, bool addProfile)

    {
        BitmapFrame frame;
        if (addProfile)
        {
            var colorContexts = new List<ColorContext>();

            if (context != null)
            {
                colorContexts.Add(context);
            }
            frame = BitmapFrame.Create(bitmapSource, thumbnail, null, context == null ? null : new System.Collections.ObjectModel.ReadOnlyCollection<ColorContext>(colorContexts));
        }
        else
        {
            frame = BitmapFrame.Create(bitmapSource, thumbnail, null, null);
        }

        frame.Freeze();


        return frame;
    }
    #endregion

    #region ImageRatios

    /// <summary>
    /// Applies the same factor to both axes, so the aspect ratio is kept. Errors are wrapped as
    /// ProcessImageError.
    /// </summary>
    private static BitmapSource ResizeBitmapSource(BitmapSource bitmapSource, double factor)
    {
        try
        {
            var scaledBitmap = new TransformedBitmap(bitmapSource, new ScaleTransform(factor, factor));

            scaledBitmap.Freeze();

            return scaledBitmap;
        }
        catch (Exception ex)
        {
            ThrowError(ex, "ProcessImageError");
        }

        throw new Exception("Invalid image");

    }

    /// <summary>
    /// True when image and product differ in orientation. A square counts as not tall, so a square
    /// image on a tall product reports a rotation.
    /// </summary>
    private static bool IsRotate(double height96, double width96, Size prodRect96)
    {
        var imageIsTall = height96 > width96;
        var productIsTall = prodRect96.Height > prodRect96.Width;

        return imageIsTall != productIsTall;
    }

    /// <summary>
    /// With fit false, the larger of the two ratios is chosen, so the scaled image covers the
    /// product and the excess is cropped. Fit takes the smaller ratio so the whole image fits
    /// inside.
    /// </summary>
    private static (double ratio, bool rotate) GetImageRatio(double height96, double width96, Size prodRect96, bool fit = false)
    {
        var rotate = IsRotate(height96, width96, prodRect96);

        // The image dimensions are swapped so the ratios compare against the orientation the image
        // will have after rotation.
        if (rotate)
        {
            //rotated picture
            (width96, height96) = (height96, width96);
        }

        double widthRatio = prodRect96.Width / width96;
        double heightRatio = prodRect96.Height / height96;

        if (fit)
        {
            return (widthRatio < heightRatio ? widthRatio : heightRatio, rotate);
        }
        else
        {
            return (widthRatio > heightRatio ? widthRatio : heightRatio, rotate);
        }
    }

    #endregion

    #region private
    /// <summary>
    /// Try to convert BitmapSource with a different ColorContext, if it fails it retries with sRGB ColorContext.
    /// </summary>
    /// <param name="bms"></param>
    /// <param name="sourceColorContext"></param>
    /// <param name="destColorContext"></param>
    /// <param name="format"></param>
    /// <returns></returns>
    private static (BitmapSource cImage, ColorContext? destColorContext, bool ok) ConvertSafely(BitmapSource bms,
        ColorContext? sourceColorContext,
        ColorContext? destColorContext,
        PixelFormat format, bool retry = false)
    {
        // The retry flag limits the fallback to one extra attempt, which prevents endless
        // recursion.
        try
        {
            var convertedBitmapSource = new ColorConvertedBitmap(bms, sourceColorContext, destColorContext, format);

            convertedBitmapSource.Freeze();

            return (convertedBitmapSource, destColorContext, true);
        }
        catch (FileFormatException) //Maybe a problem with the sourceColorContext. In that case we use a sRGB source as "nothing changing"
        {
            if (retry) //already solving problem
            {
                return (bms, sourceColorContext, false);
            }
            // Second attempt, using a Bgr24 context as the source in place of the rejected one.
            return ConvertSafely(bms, new ColorContext(PixelFormats.Bgr24), destColorContext, format, true);

        }
        catch (Exception)
        {
            //main catch for errors
            return (bms, sourceColorContext, false);
        }
    }

    /// <summary>
    /// Crop keeping ratio
    /// </summary>
    /// <param name="source"></param>
    /// <param name="int32Rect"></param>
    /// <returns></returns>
    static BitmapSource CropBitmap(BitmapSource source, Int32Rect int32Rect)
    {
        // A rectangle covering the whole image returns the source itself, so no CroppedBitmap is
        // created.
        if (source.PixelWidth == int32Rect.Width && source.PixelHeight == int32Rect.Height)
        {
            return source;
        }

        var cropbitmap = new CroppedBitmap(source, int32Rect);

        cropbitmap.Freeze();

        return cropbitmap;
    }

#endregion

    /// <summary>
    /// Get the size differnece as a ratio between 2 aspect ratios
    /// </summary>
    /// <param name="prodSizeAny"></param>
    /// <returns></returns>
    public static double GetMinMaxSizeRatio(Size prodSizeAny)
    {
        // Short side over long side, always in (0, 1] and the same for either orientation.
        // Example: 600x400 and 400x600 both give 0.667.
        return Math.Min(prodSizeAny.Width, prodSizeAny.Height) / Math.Max(prodSizeAny.Width, prodSizeAny.Height);
    }

    /// <summary>
    /// Produces a centered rectangle whose short/long ratio equals minMaxSizeRatio. If the image is
    /// squarer than the target, the short side is reduced; otherwise the long side is reduced.
    /// Example: 1000x300 with a target of 0.667 has a current ratio of 0.3, so ratio is 0.45.
    /// Width&gt;height, so the rectangle is 450x300 at X=275, which is 1.5:1. Equal ratios give
    /// ratio 1 and a full-size rectangle.
    /// </summary>
    static Int32Rect CropBitmapIntRect(int pixelWidth, int pixelHeight, double minMaxSizeRatio, bool fill = true)
    {

        Int32Rect int32Rect = new();

        double currentRatio = (double)Math.Min(pixelWidth, pixelHeight)
            / (double)Math.Max(pixelWidth, pixelHeight);
        // The smaller ratio divided by the larger, always at most 1, so it only ever shrinks one
        // side.
        double ratio = Math.Min(minMaxSizeRatio, currentRatio) / Math.Max(minMaxSizeRatio, currentRatio);

        if (currentRatio > minMaxSizeRatio)
        {
            if (pixelWidth > pixelHeight)
            {
                int32Rect.Width = pixelWidth;
                int32Rect.Height = (int)Math.Round(pixelHeight * ratio);
                int32Rect.Y = (pixelHeight - int32Rect.Height) / 2;
            }
            else
            {
                int32Rect.Height = pixelHeight;
                int32Rect.Width = (int)Math.Round(pixelWidth * ratio);
                int32Rect.X = (pixelWidth - int32Rect.Width) / 2;
            }
        }
        else
        {
            if (pixelWidth > pixelHeight)
            {
                int32Rect.Height = pixelHeight;
                int32Rect.Width = (int)Math.Round(pixelWidth * ratio);
                int32Rect.X = (pixelWidth - int32Rect.Width) / 2;
            }
            else
            {
                int32Rect.Width = pixelWidth;
                int32Rect.Height = (int)Math.Round(pixelHeight * ratio);
                int32Rect.Y = (pixelHeight - int32Rect.Height) / 2;
            }
        }

        return int32Rect;
    }

    /// <summary>
    /// Bgr24 and Bgra32 pass through with their original context. Any other format is converted to
    /// Bgr24, which drops alpha, and its context is replaced by a Bgr24 one to describe the new
    /// pixels.
    /// </summary>
    private static (BitmapSource cImage, ColorContext? destContext, PixelFormat format, bool newBitmapSource) Convert2Rgb(BitmapSource bitmapSource,
        ColorContext? sourceColorContext)
    {
        if (bitmapSource.Format.Equals(PixelFormats.Bgr24) || bitmapSource.Format.Equals(PixelFormats.Bgra32))
        {
            return (bitmapSource, sourceColorContext, bitmapSource.Format, false);
        }

        bitmapSource = new FormatConvertedBitmap(bitmapSource, PixelFormats.Bgr24, null, 0);

        sourceColorContext = new ColorContext(PixelFormats.Bgr24);

        bitmapSource.Freeze();

        return (bitmapSource, sourceColorContext, PixelFormats.Bgr24, true);
    }

    /// <summary>
    /// Same pattern as Convert2Rgb, targeting Cmyk32 and a Cmyk32 context.
    /// </summary>
    private static (BitmapSource cImage, ColorContext? destContext, PixelFormat format, bool newBitmapSource) Convert2Cmyk(BitmapSource bitmapSource,
    ColorContext? sourceColorContext)
    {
        if (bitmapSource.Format.Equals(PixelFormats.Cmyk32))
        {
            return (bitmapSource, sourceColorContext, bitmapSource.Format, false);
        }

        bitmapSource = new FormatConvertedBitmap(bitmapSource, PixelFormats.Cmyk32, null, 0);

        sourceColorContext = new ColorContext(PixelFormats.Cmyk32);

        bitmapSource.Freeze();

        return (bitmapSource, sourceColorContext, PixelFormats.Cmyk32, true);
    }
    #endregion
}
