/*
 * Loads a file into a frozen BitmapImage and classifies the outcome as an ImageEnum value. The
 * public overload reports a null or absent path as Missing, then decodes with default options. If
 * that decode reports a corrupt color profile, it retries once with IgnoreColorProfile, and the
 * retry's result and status replace the first.
 */
using System.IO;
using System.Windows.Media.Imaging;

namespace ImageAdjust;

public static class ViewImage
{
    public enum ImageEnum
    {
        OK,
        MissingProfile,
        CorruptProfile,
        Error,
        Missing,
        IoError,
        Ignore,
    }

    public static BitmapImage? GetViewImage(string? filenamefull, int? decodeSize, out ImageEnum error)
    {
        if (filenamefull == null)
        {
            error = ImageEnum.Missing;
            return null;
        }

        if (!File.Exists(filenamefull))
        {
            error = ImageEnum.Missing;
            return null;
        }

        BitmapImage? bitmapImage = GetViewImage(filenamefull, BitmapCreateOptions.None, decodeSize, out error);

        return error == ImageEnum.CorruptProfile ?
            GetViewImage(filenamefull, BitmapCreateOptions.IgnoreColorProfile, decodeSize, out error)
            : bitmapImage;
    }

    private static BitmapImage? GetViewImage(string filenamefull, BitmapCreateOptions bitmapcreateoptions, int? decodeSize, out ImageEnum error)
    {
        try
        {
            BitmapImage bitmapimage = new();
            bitmapimage.BeginInit();
            if (decodeSize != null)
            {
                bitmapimage.DecodePixelWidth = decodeSize.Value;
            }
            bitmapimage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapimage.CreateOptions = bitmapcreateoptions;
            
            using Stream stream = new FileStream(filenamefull, FileMode.Open, FileAccess.Read);
            bitmapimage.StreamSource = stream;
            bitmapimage.EndInit();
            bitmapimage.Freeze();
            // OnLoad caching reads the pixels during EndInit, so closing the stream here leaves
            // the frozen bitmap usable.
            bitmapimage.StreamSource.Close();
            bitmapimage.StreamSource.Dispose();
            error = ImageEnum.OK;

            return bitmapimage;
        }
        catch (ArgumentException) // Unknown color profile
        {
            // This is also returned on the retry pass; the public overload does not retry again,
            // so the caller then receives CorruptProfile with a null image.
            error = ImageEnum.CorruptProfile;
            return null;
        }
        catch (NotSupportedException) // icc color profile is empty
        {
            // With default options this counts as a profile problem, so the caller retries; on the
            // IgnoreColorProfile retry it becomes a plain Error.
            error = bitmapcreateoptions == BitmapCreateOptions.None ? 
                ImageEnum.CorruptProfile : ImageEnum.Error;
            return null;
        }
        catch (IOException)
        {
            error = ImageEnum.IoError;
            return null;
        }
        catch (Exception)
        {
            error = ImageEnum.Error;
            return null;
        }
    }
}
