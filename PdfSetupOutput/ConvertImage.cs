/*
 * Converts images between WPF BitmapSource and GDI+ Bitmap by locking the Bitmap's pixel buffer,
 * copying pixels through its Scan0 pointer and unlocking it again. It also reads the embedded-file
 * name tree of a PDF catalog. Each LockBits call is paired with an UnlockBits before the result is
 * returned, so the Bitmap is not left locked.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Media.Imaging;
using Patagames.Pdf.Net;
using Patagames.Pdf.Net.BasicTypes;
using PixelFormat = System.Drawing.Imaging.PixelFormat;
using PixelFormats = System.Windows.Media.PixelFormats;
using Point = System.Drawing.Point;

namespace PdfSetupOutput;

public static class ConvertImage
{
    public static Bitmap GetBitmap(BitmapSource source)
    {
        // Bgr24 maps to 24 bits per pixel; Bgra32 and every other source format map to 32-bit
        // PArgb.
        PixelFormat pixelFormat;
        var format = source.Format;
        if (format == PixelFormats.Bgra32)
            pixelFormat = PixelFormat.Format32bppPArgb;
        else if (format == PixelFormats.Bgr24)
            pixelFormat = PixelFormat.Format24bppRgb;
        else
            pixelFormat = PixelFormat.Format32bppPArgb;

        var bmp = new Bitmap(source.PixelWidth, source.PixelHeight, pixelFormat);
        BitmapData data = bmp.LockBits(new Rectangle(Point.Empty, bmp.Size), 
                    ImageLockMode.WriteOnly, pixelFormat);
        // Int32Rect.Empty copies the whole source image, and the buffer size is Height times the
        // GDI+ Stride, so each row is written at the locked bitmap's own row offset.
        source.CopyPixels(Int32Rect.Empty, data.Scan0, data.Height * data.Stride, data.Stride);
        bmp.UnlockBits(data);
        return bmp;
    }

    public static BitmapSource Convert(Bitmap bitmap)
    {
        // The pixels are locked in the bitmap's own format but always handed to
        // BitmapSource.Create as Bgra32, using the GDI+ stride for row length.
        BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), 
                    ImageLockMode.ReadOnly, bitmap.PixelFormat);
        var bitmapSource = BitmapSource.Create(
            bitmapData.Width, bitmapData.Height,
            bitmap.HorizontalResolution, bitmap.VerticalResolution,
            PixelFormats.Bgra32, null, bitmapData.Scan0,
            bitmapData.Stride * bitmapData.Height, bitmapData.Stride);
        bitmap.UnlockBits(bitmapData);
        return bitmapSource;
    }

    public static void ExtractAttachmentsFromCatalog(PdfDocument doc)
    {
        // The walk goes Root, then Names, then EmbeddedFiles, then its Names array, which
        // alternates a name string with a file specification whose EF dictionary holds the stream
        // under F.
        if (doc.Root.ContainsKey("Names"))
        {
            PdfTypeDictionary nameDictionary = doc.Root["Names"].As<PdfTypeDictionary>(true);

            if (nameDictionary.ContainsKey("EmbeddedFiles")) 
            {
                // A name tree mapping name strings to file specifications for embedded file streams.
                PdfTypeArray fileStreams = nameDictionary["EmbeddedFiles"].As<PdfTypeDictionary>(true)["Names"].As<PdfTypeArray>(true);

                // Should be a pair of values
                for (int i = 0; i < fileStreams.Count; i += 2) 
                {
                    // The name of attachment
                    string name = fileStreams[i].As<PdfTypeString>(true).UnicodeString;
                    // The file stream
                    PdfTypeStream fileStream = fileStreams[i + 1].As<PdfTypeDictionary>(true)["EF"].As<PdfTypeDictionary>(true)["F"].As<PdfTypeStream>(true);
                    // Get the decoded data from the file stream
                    byte[] content = fileStream.DecodedData;
                }
            }
        }
    }
}
