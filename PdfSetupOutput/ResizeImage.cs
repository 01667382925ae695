/*
 * Fits a JPEG image onto a print page of a given size and dpi. The file is decoded and, if needed,
 * colour-converted. The image is then scaled to fill or fit the area inside a border,
 * centre-cropped when filling, and drawn centred onto a white WriteableBitmap the size of the
 * page. GetVirtualWritable turns the page size and the BorderSize into the page rectangle and the
 * image rectangle that CropBitmap and PlaceBitmap work from. A negative border side lets the image
 * run past that edge and widens the virtual page. BitmapSource2Bytes re-encodes a result as JPEG.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace PdfSetupOutput;

internal class ResizeImage
{
    /// <summary>
    /// Pixel widths of the margin on each side; WidthPx and HeightPx are the totals taken off the
    /// page size.
    /// </summary>
    internal class BorderSize
    {
        public readonly int TopPx;
        public readonly int LeftPx;
        public readonly int RightPx;

        public readonly int BottomPx;

        public int WidthPx => LeftPx + RightPx;
        public int HeightPx => TopPx + BottomPx;

        public BorderSize(int topPx, int bottomPx, int leftPx, int rightPx)
        {
            TopPx    = topPx;
            BottomPx = bottomPx;
            LeftPx   = leftPx;
            RightPx  = rightPx;
        }

        public BorderSize(int all)
        {
            TopPx    = all;
            BottomPx = all;
            LeftPx   = all;
            RightPx  = all;
        }

        /// <summary>
        /// Puts the same margin on all four sides: borderMm divided by Units.MmPerInch gives
        /// inches, multiplying by dpi gives pixels, and the result is rounded to the nearest whole
        /// pixel.
        /// </summary>
        public BorderSize(int borderMm, double dpi)
        {
            var px = (int)Math.Round(borderMm / Units.MmPerInch * dpi);
            TopPx    = px;
            BottomPx = px;
            LeftPx   = px;
            RightPx  = px;
        }
    }

    /// <summary>
    /// PageRect covers the whole output bitmap from the origin 0,0, and ImageRect is the region
    /// inside it where the image is centred.
    /// </summary>
    private struct PrintPage
    {
        public Int32Rect PageRect;
        public Int32Rect ImageRect;
    }

    /// <summary>
    /// Decodes the file and then fills the page with fit set to false, so the image covers the
    /// whole area inside the border and any overhang is cropped off. Page sizes are given in
    /// inches.
    /// </summary>
    internal static BitmapSource GetBitMapSource(string file, double pageHeightIn, double pageWidthIn, BorderSize borderSize, int dpi, ColorContext? destinationColorContext)
    {
        return GetBitMapSource(GetBitMapSource(file, destinationColorContext), pageHeightIn, pageWidthIn, borderSize, dpi, false);
    }

    private static BitmapSource GetBitMapSource(string file, ColorContext? destinationColorContext)
    {
        // OnLoad reads the whole frame when the decoder is built, and PreservePixelFormat keeps
        // the file's own format, which WriteBlank later checks for Cmyk32.
        var original = new JpegBitmapDecoder(new Uri(file), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad)
                       .Frames[0];
        // Only the first embedded profile is used. Conversion happens only when both profiles
        // exist and differ; otherwise the frame is returned unchanged, including when the JPEG has
        // no profile at all.
        var colorContext = original.ColorContexts.FirstOrDefault();
        if (colorContext != null && destinationColorContext != null && !colorContext.Equals(destinationColorContext))
        {
            return new ColorConvertedBitmap(original, colorContext, destinationColorContext, original.Format);
        }
        else
        {
            return original;
        }
    }
    
    internal static byte[] BitmapSource2Bytes(BitmapSource bitmapSource, ReadOnlyCollection<ColorContext> colorContexts)
    {
        // Encodes at quality 80 and embeds the given colour contexts in the frame, so the profile
        // is carried in the returned bytes.
        var bitmapEncoder = new JpegBitmapEncoder
                                           {
                                               QualityLevel = 80,
                                           };
        using var memoryStream = new MemoryStream();
        bitmapEncoder.Frames.Add(BitmapFrame.Create(bitmapSource, null, null, colorContexts));
        bitmapEncoder.Save(memoryStream);
        var bmBytes = memoryStream.ToArray();
        memoryStream.Close();
        return bmBytes;
    }

    /// <summary>
    /// リサイズ　heightIn, widthIn
    /// </summary>
    /// <param name="bms"></param>
    /// <param name="heightIn">単位:inch</param>
    /// <param name="widthIn">単位:inch</param>
    /// <param name="borderSize">入稿画像外周に捨てられるborder幅</param>
    /// <param name="dpi"></param>
    /// <returns></returns>
    private static BitmapSource GetBitMapSource(BitmapSource bms, double heightIn, double widthIn, BorderSize borderSize, int dpi, bool fit)
    {
        // Inches times dpi is truncated, not rounded: 3.333 in at 300 dpi gives 999.9, which
        // becomes 999.
        var printSizeHeightPx = (int)(heightIn * dpi);
        var printSizeWidthPx  = (int)(widthIn * dpi);

        // This is the area left for the image. For example, a 1000x1000 page with 50 px borders
        // leaves 900x900, while negative borders make the area larger than the page.
        var pixelHeight = printSizeHeightPx - borderSize.TopPx - borderSize.BottomPx;
        var pixelWidth  = printSizeWidthPx  - borderSize.LeftPx - borderSize.RightPx;

        bms = ScaleBitmap(bms, pixelWidth, pixelHeight, fit);

        var printPage =
            GetVirtualWritable(printSizeWidthPx, printSizeHeightPx, borderSize);

        // When filling, the scaled image overhangs the area in one direction, so it is cut back to
        // ImageRect's aspect ratio, keeping the centre.
        if (!fit)
        {
            bms           = CropBitmap(bms, printPage.ImageRect.Height, printPage.ImageRect.Width);
        }

        // Passing false for offset keeps the image centred within ImageRect.
        bms           = PlaceBitmap(bms, printPage, dpi, false);

        return bms;
    }

    /// <summary>
    /// Takes the target size directly in pixels and subtracts the border here, so the reduced size
    /// is what GetVirtualWritable receives.
    /// </summary>
    private static BitmapSource GetBitMapSourcePx(BitmapSource bms, int pixelHeight, int pixelWidth, BorderSize borderSize, int dpi, bool fit)
    {
        var heightPx = pixelHeight - borderSize.TopPx - borderSize.BottomPx;
        var widthPx  = pixelWidth  - borderSize.LeftPx - borderSize.RightPx;

        bms = ScaleBitmap(bms, widthPx, heightPx, fit);

        var printPage =
            GetVirtualWritable(widthPx, heightPx, borderSize);

        if (!fit)
        {
            bms           = CropBitmap(bms, printPage.ImageRect.Height, printPage.ImageRect.Width);
        }

        bms           = PlaceBitmap(bms, printPage, dpi, false);

        return bms;
    }

    private static BitmapSource ScaleBitmap(BitmapSource bms, int pixelWidth, int pixelHeight, bool fit)
    {
        var sourceImageWidth  = bms.PixelWidth;
        var sourceImageHeight = bms.PixelHeight;
        var scaleX            = (double)pixelWidth / sourceImageWidth;
        var scaleY            = (double)pixelHeight / sourceImageHeight;
        // Min fits the whole image inside the area, and Max covers the area. For example, a
        // 1000x500 source into 400x400 gives scaleX 0.4 and scaleY 0.8: fit scales it to 400x200,
        // while fill scales it to 800x400 for cropping.
        var scale = fit ? Math.Min(scaleX, scaleY) : Math.Max(scaleX, scaleY);
        // An exact scale of 1 returns the source as it is, with no TransformedBitmap.
        if (scale == 1)
            return bms;
        System.Windows.Media.Transform scaleTransform = new System.Windows.Media.ScaleTransform(scale, scale);
        return new TransformedBitmap(bms, scaleTransform);
    }

    private static PrintPage GetVirtualWritable(int printSizeWidthPx, int printSizeHeightPx, BorderSize borderSize)
    {
        var pageSize = GetVirtualWritable(printSizeWidthPx, printSizeHeightPx, borderSize, out var imageRect);
        return new PrintPage { ImageRect = imageRect, PageRect = new Int32Rect(0, 0, (int)pageSize.Width, (int)pageSize.Height) };
    }

    /// <summary>
    /// With non-negative borders, the page keeps the print size and the image rectangle is inset: a
    /// width of 1000 with 50 px left and right gives X 50 and Width 900.
    /// </summary>
    private static Size GetVirtualWritable(int printSizeWidthPx, int printSizeHeightPx, BorderSize borderSize, out Int32Rect imageRect)
    {
        imageRect = new();
        imageRect.Height = printSizeHeightPx - borderSize.HeightPx;
        imageRect.Width  = printSizeWidthPx - borderSize.WidthPx;

        int virtualWritableWidth;

        // A negative side widens the virtual page and starts the image at 0. For example, a width
        // of 1000 with left -20 and right 30 gives a page 1020 wide and an image rectangle from X
        // 0 that is 990 wide.
        if (borderSize.LeftPx < 0 && borderSize.RightPx < 0)
        {
            virtualWritableWidth = printSizeWidthPx - borderSize.RightPx - borderSize.LeftPx;
            imageRect.X          = 0;
        }
        else if (borderSize.LeftPx < 0)
        {
            virtualWritableWidth = printSizeWidthPx - borderSize.LeftPx;
            imageRect.X          = 0;
        }
        else if (borderSize.RightPx < 0)
        {
            virtualWritableWidth = printSizeWidthPx - borderSize.RightPx;
            imageRect.X          = borderSize.LeftPx;
        }
        else
        {
            virtualWritableWidth = printSizeWidthPx;
            imageRect.X          = borderSize.LeftPx;
        }

        int virtualWritableHeight;

        if (borderSize.TopPx < 0 && borderSize.BottomPx < 0)
        {
            virtualWritableHeight = printSizeHeightPx - borderSize.TopPx - borderSize.BottomPx;
            imageRect.Y           = 0;
        }
        else if (borderSize.TopPx < 0)
        {
            virtualWritableHeight = printSizeHeightPx - borderSize.TopPx;
            imageRect.Y           = 0;
        }
        else if (borderSize.BottomPx < 0)
        {
            virtualWritableHeight = printSizeHeightPx - borderSize.BottomPx;
            imageRect.Y           = borderSize.TopPx;
        }
        else
        {
            virtualWritableHeight = printSizeHeightPx;
            imageRect.Y           = borderSize.TopPx;
        }

        return new Size(virtualWritableWidth, virtualWritableHeight);
    }

    private static BitmapSource CropBitmap(BitmapSource source, double pheight, double pwidth)
    {
        // A null source is rejected before any size is read.
        if (source == null)
            throw new ArgumentException("source");

        var cropRect = GetCropRect(source.PixelHeight, source.PixelWidth, pheight, pwidth);

        // Crop
        return new CroppedBitmap(source, cropRect);
    }
    /// <summary>
    /// Returns the largest rectangle with the pwidth:pheight ratio, centred in the source.
    /// </summary>
    private static Int32Rect GetCropRect(int pixelHeight, int pixelWidth, double pheight, double pwidth)
    {
        Int32Rect rect = new Int32Rect();

        var sizeRatio = pwidth / pheight;
        // For example, 800x400 cropped to a 400x400 ratio: 2 is greater than 1, so the crop is
        // 400x400 at X 200 and Y 0.
        if (((double)pixelWidth / pixelHeight) > sizeRatio)
        {
            rect.Height = pixelHeight;
            rect.Width = (int)(pixelHeight * pwidth / pheight);
            rect.Y = 0;
            rect.X = (pixelWidth - rect.Width) / 2;
        }
        else
        {
            rect.Width = pixelWidth;
            rect.Height = (int)(pixelWidth * pheight / pwidth);
            rect.X = 0;
            rect.Y = (pixelHeight - rect.Height) / 2;
        }
        return rect;
    }

    /// <summary>
    /// Builds a new bitmap the size of the page, with the given dpi and the image's pixel format,
    /// whitens it, and writes the image at a position centred in ImageRect.
    /// </summary>
    private static BitmapSource PlaceBitmap(BitmapSource bms, PrintPage printPage, double dpi, bool offset)
    {
        var pixelWidth = bms.PixelWidth;
        var pixelHeight = bms.PixelHeight;
        var writableBitmap = new WriteableBitmap(printPage.PageRect.Width, printPage.PageRect.Height, dpi, dpi, bms.Format, null);
        // For example, ImageRect X 10 and Width 100 with an image 80 px wide gives x = 10 + 10 =
        // 20.
        var x              = printPage.ImageRect.X + (printPage.ImageRect.Width  - pixelWidth) / 2;
        var y              = printPage.ImageRect.Y + (printPage.ImageRect.Height - pixelHeight) / 2;
        // An image wider than ImageRect gives a negative x, which is clamped to 0.
        if (x < 0)
        {
            pixelWidth -= x;
            x         =  0;
        }

        // When offset is set, the image is pinned to the top-left corner instead of being centred.
        if (offset && x > 0)
        {
            x = 0;
        }

        if (y < 0)
        {
            pixelHeight -= y;
            y          =  0;
        }

        if (offset && y > 0)
        {
            y = 0;
        }
        var sourceRect = new Int32Rect(x, y, pixelWidth, pixelHeight);
        
        // The page is whitened before the image is written, so any part the image does not cover
        // stays white.
        WriteBlank(writableBitmap);
        var pixels = GetPixels(bms, out var stride);
        writableBitmap.WritePixels(sourceRect, pixels, stride, 0);

        return writableBitmap;
    }

    /// <summary>
    /// 画像全体を白にする(クリアする)
    /// </summary>
    private static void WriteBlank(WriteableBitmap image)
    {
        // The current pixels are read back first, so bytes the loop leaves alone, such as alpha,
        // keep their values.
        var pixels = GetPixels(image, out var stride);
        var bpp    = (image.Format.BitsPerPixel) / 8;
        // White is no ink (0) in CMYK and full value (255) in the other formats. Only the first
        // three bytes of a pixel are set, or its one byte in gray.
        var white  = image.Format == PixelFormats.Cmyk32 ? (byte)0 : (byte)255;

        for (var index = 0; index < pixels.Length; index += bpp)
        {
            for (var channel = 0; channel < Math.Min(bpp, 3); channel++)
                pixels[index + channel] = white;
        }

        var destRect = new Int32Rect(0, 0, image.PixelWidth, image.PixelHeight);
        image.WritePixels(destRect, pixels, stride, 0);
    }

    private static byte[] GetPixels(BitmapSource image, out int stride)
    {
        // Bytes per pixel round up and the stride has no row padding: a Bgr24 image 100 px wide
        // has a stride of 300.
        var bytesPerPixel = (image.Format.BitsPerPixel + 7) / 8;

        stride = image.PixelWidth * bytesPerPixel;
        var bpp = image.Format.BitsPerPixel / 8;

        var pixels = new byte[image.PixelHeight * image.PixelWidth * bpp];

        image.CopyPixels(pixels, stride, 0);

        return pixels;
    }
}
