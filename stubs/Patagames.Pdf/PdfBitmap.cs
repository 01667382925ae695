// Stand-in for the PDF SDK (Patagames.Pdf.*): a pixel buffer, exchanged with System.Drawing bitmaps.
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Patagames.Pdf.Net;

/// <summary>
/// A bitmap holding its own copy of the pixels, at a fixed address (Buffer).
/// </summary>
public class PdfBitmap
{
    private static readonly (BitmapFormats Format, PixelFormat PixelFormat)[] Formats =
    {
        (BitmapFormats.Gray, PixelFormat.Format1bppIndexed),
        (BitmapFormats.FXDIB_8bppRgb, PixelFormat.Format8bppIndexed),
        (BitmapFormats.BGR, PixelFormat.Format24bppRgb),
        (BitmapFormats.BGRx, PixelFormat.Format32bppRgb),
        (BitmapFormats.BGRA, PixelFormat.Format32bppArgb),
        (BitmapFormats.BGR | BitmapFormats.Alpha, PixelFormat.Format32bppArgb),
    };

    private readonly byte[] _pixels;
    private int[]? _palette;

    /// <summary>
    /// Copies height rows of stride bytes from scan0; with scan0 zero the bitmap starts blank.
    /// </summary>
    public PdfBitmap(int width, int height, BitmapFormats format, IntPtr scan0, int stride)
    {
        Width = width;
        Height = height;
        Format = format;
        Stride = stride;
        _pixels = GC.AllocateArray<byte>(stride * height, pinned: true);
        if (scan0 != IntPtr.Zero)
            Marshal.Copy(scan0, _pixels, 0, _pixels.Length);
    }

    public int Width { get; }
    public int Height { get; }
    public BitmapFormats Format { get; }
    public int Stride { get; }
    public bool IsCmyk => (Format & ~BitmapFormats.Alpha) == BitmapFormats.CMYK;
    public IntPtr Buffer => Marshal.UnsafeAddrOfPinnedArrayElement(_pixels, 0);

    /// <summary>
    /// ARGB entries for the Gray and FXDIB_8bppRgb layouts.
    /// </summary>
    public int[] Palette
    {
        set => _palette = value;
    }

    /// <summary>
    /// A System.Drawing bitmap over this bitmap's own pixels: drawing on it draws on this one.
    /// </summary>
    public Image GetImage()
    {
        var pixelFormat = Formats.FirstOrDefault(f => f.Format == Format).PixelFormat;
        if (pixelFormat == 0)
            throw new NotSupportedException($"No System.Drawing layout for {Format}.");
        var image = new Bitmap(Width, Height, Stride, pixelFormat, Buffer);
        if (_palette != null && _palette.Length > 0)
        {
            var palette = image.Palette;
            for (int i = 0; i < Math.Min(_palette.Length, palette.Entries.Length); i++)
                palette.Entries[i] = Color.FromArgb(_palette[i]);
            image.Palette = palette;
        }
        return image;
    }

    internal static BitmapFormats GetFormat(PixelFormat pixelFormat)
    {
        foreach (var format in Formats)
            if (format.PixelFormat == pixelFormat)
                return format.Format;
        throw new NotSupportedException($"No bitmap layout for {pixelFormat}.");
    }
}

public static class PdfBitmapExtensions
{
    /// <summary>
    /// Copies a System.Drawing bitmap, palette included, into a PdfBitmap.
    /// </summary>
    public static PdfBitmap FromBitmap(this Bitmap image)
    {
        var format = PdfBitmap.GetFormat(image.PixelFormat);
        var data = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadOnly, image.PixelFormat);
        var bitmap = new PdfBitmap(image.Width, image.Height, format, data.Scan0, data.Stride);
        image.UnlockBits(data);
        if ((image.PixelFormat & PixelFormat.Indexed) != 0)
            bitmap.Palette = image.Palette.Entries.Select(c => c.ToArgb()).ToArray();
        return bitmap;
    }
}
