/*
 * Reads JPEG dimensions in inches through WPF's BitmapDecoder, dividing the first frame's pixel
 * count by its DPI. GetSize pairs that size with a quantity parsed from the file name by
 * HotFolderReader and with the file's creation time. GetSizes gathers the distinct sizes of a
 * folder's jpg files.
 */
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;

namespace TextFileReader
{
    public static class FileDetails
    {
        /// <summary>
        /// Any failure, including a decode error, yields a null size, quantity 1 and
        /// DateTime.MinValue instead of an exception.
        /// </summary>
        internal static (Size? size, int Qty, DateTime creationDate) GetSize(string jpgFile)
        {
            var qty = 1;
            try
            {
                var creationDate = GetCreationDateTime(jpgFile);
                var imageSize = GetImageSize(jpgFile);
                if (!imageSize.HasValue)
                {
                    return (null, 1, DateTime.MinValue);
                }

                var qtyFilename = HotFolderReader.GetQtyFromFilename(Path.GetFileName(jpgFile));
                if (qtyFilename.HasValue)
                {
                    qty = qtyFilename.Value;
                }
                return (imageSize, qty, creationDate);
            }
            catch (Exception ex)
            {
                return (null, qty, DateTime.MinValue);
            }
        }

        private static Size? GetImageSize(string fileName)
        {
            try
            {
                var frame = BitmapDecoder.Create(new Uri(fileName),
                    BitmapCreateOptions.PreservePixelFormat | BitmapCreateOptions.IgnoreColorProfile,
                    BitmapCacheOption.Default);
                var bmp = frame.Frames.FirstOrDefault();
                if (bmp == null)
                {
                    throw new Exception("Empty image");
                }

                // Example: 1800 by 1200 pixels at 300 DPI gives 6 by 4 inches, rounded to two
                // decimals.
                var w = bmp.PixelWidth / bmp.DpiX;
                var h = bmp.PixelHeight / bmp.DpiY;
                return new Size(Math.Round(w, 2), Math.Round(h, 2));
            }
            catch (Exception)
            {
                // Any decoder failure, including an empty frame list, surfaces as this generic
                // exception.
                throw new Exception("Image decode error");
            }
        }

        private static DateTime GetCreationDateTime(string fileName)
        {
            return new FileInfo(fileName).CreationTime;
        }

        public static IList<Size> GetSizes(string folder)
        {
            var ret = new List<Size>();

            var jpgs = Directory.EnumerateFiles(folder, "*.jpg");
            foreach (var jpg in jpgs)
            {
                // A file that fails to decode throws out of GetSizes instead of being skipped.
                var s = GetImageSize(jpg);
                if(s.HasValue) ret.Add(s.Value);
            }

            // Distinct relies on Size value equality, so sizes that match after rounding collapse
            // to one.
            return ret.Distinct().ToList();
        }
    }
}
