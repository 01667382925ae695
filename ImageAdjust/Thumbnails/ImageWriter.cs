/*
 * Static helpers that decode an image file into a frozen, optionally down-scaled and rotated
 * BitmapImage, and wrap a bitmap in a rotating TransformedBitmap. GetBitmap reports decode
 * failures through a null result and its message out parameter instead of throwing.
 */
using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ImageAdjust.Thumbnails;

public static class ImageWriter
{
    public static BitmapImage? GetBitmap(string filenamefull, 
        Rotation rotation, out string? message, int decodeSize = 200)
    {
        try
        {
            BitmapImage bitmapimage = new();
            bitmapimage.BeginInit();
            // Only the width is set, so the height scales to keep the aspect ratio; a zero or
            // negative size decodes at full resolution.
            if (decodeSize > 0)
            {
                bitmapimage.DecodePixelWidth = decodeSize;
            }

            bitmapimage.Rotation = rotation;
            // OnLoad reads the whole file during EndInit, and IgnoreImageCache forces a fresh read
            // even when the same path was loaded before.
            bitmapimage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapimage.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            bitmapimage.UriSource = new Uri(filenamefull);
            bitmapimage.EndInit();
            bitmapimage.Freeze();
            message = null;
            return bitmapimage;
        }
        catch (ArgumentException)
        {
            message = "Decode error";
            return null;
        }
        catch (NotSupportedException)
        {
            message = "Decode error";
            return null;
        }
        catch (IOException)
        {
            message = "Decode error";
            return null;
        }
        catch (Exception)
        {
            message = "Unknown error";
            return null;
        }
    }

    public static TransformedBitmap GetTransformedBitmap(BitmapSource myBitmapImage, int angle)
    {
        TransformedBitmap transformedBitmap = new();
        transformedBitmap.BeginInit();
        transformedBitmap.Source = myBitmapImage;
        transformedBitmap.Transform = new RotateTransform(angle);
        transformedBitmap.EndInit();
        return transformedBitmap;
    }
}
