/*
 * Renders order summaries with WPF and saves them as 300-dpi JPEG files. Each public save first
 * turns the page size to landscape. It then builds either one text-only DrawingVisual, or a set of
 * pages that each carry a header strip and a grid of thumbnails. Each visual is rendered to a
 * bitmap, encoded in memory and written to disk with retries. The instance form writes into a temp
 * folder made once in the constructor, while the static forms take the folder from the caller.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace PrinterHelper;

public class IndexPrint
{
    /// <summary>
    /// Output folder for this instance, a fresh timestamped temp subfolder made by the constructor.
    /// </summary>
    private string folder;

    public IndexPrint()
    {
        folder = TempFolder.GetTempFolder(out _);
    }

    public string SaveIdPrint(Size printSize, string orderNumber, string kioskId, string customerName, string size,
        int quantity)
    {
        return SaveIdPrint(printSize, orderNumber, kioskId, customerName, size, quantity, folder);
    }

    /// <summary>
    /// Writes one text summary image whose file name is the order number, e.g. order "1234" gives
    /// "1234.jpg" in the folder.
    /// </summary>
    public static string SaveIdPrint(Size printSize, string orderNumber, string kioskId, string customerName,
        string size, int quantity, string folder)
    {
        RotateSize(ref printSize);
        var drawingVisual = GetDvOrderPrint(printSize, orderNumber, kioskId, customerName, size, quantity);
        var filename = Path.Combine(folder, $"{orderNumber}.jpg");
        SaveImage(drawingVisual, printSize, filename);
        return filename;
    }

    /// <summary>
    /// Writes one file per page, named order number plus 1-based page number, e.g. order "A7" page
    /// 2 gives "A72.jpg". Only pages whose write succeeded are returned, so a failed page leaves a
    /// gap in the numbering.
    /// </summary>
    public static List<string> SaveIdPrint(Size printSize, string orderNumber, string customerName, string kioskId,
        string size, int quantity, List<BitmapSource> images, string folder)
    {
        RotateSize(ref printSize);
        List<string> list = new List<string>();
        List<DrawingVisual> idPrints = GetDvOrderPrint(printSize, orderNumber, kioskId, customerName, size, quantity, images);
        int page = 0;
        foreach (var visual in idPrints)
        {
            page++;
            var filename = Path.Combine(folder, $"{orderNumber}{page}.jpg");
            if (SaveImage(visual, printSize, filename))
            {
                list.Add(filename);
            }
        }
        return list;
    }

    /// <summary>
    /// Swaps the sides when height is at least width, so 400x600 becomes 600x400; a wider-than-tall
    /// size is left as it is.
    /// </summary>
    private static void RotateSize(ref Size size)
    {
        if (size.Width > size.Height)
        {
            return;
        }
        var h = size.Height;
        size.Height = size.Width;
        size.Width = h;
    }

    /// <summary>
    /// Draws a strip of text 35 units high, then lays out thumbnails in 110-unit cells. Each image
    /// is scaled to fit 100 units and centred in its cell; a row that would pass the page bottom
    /// starts a new page with the same strip.
    /// </summary>
    private static List<DrawingVisual> GetDvOrderPrint(Size printSize,
        string orderNumber,
        string kioskId,
        string customerName,
        string size,
        int quantity,
        List<BitmapSource> images)
    {
        const int blockSize = 110;
        const int imageSize = 100;
        // Centres the grid horizontally: a width of 600 fits 5 whole cells of 110 (550 units),
        // leaving 50, so the border is 25 on each side.
        double border = (printSize.Width - (int)(printSize.Width / blockSize) * blockSize) / 2;
        // Height of the header strip; the first row of thumbnails starts just below it.
        double offsetIndex = 35;
        var rect = new Rect(printSize);
        List<DrawingVisual> list = new List<DrawingVisual>();
        DrawingVisual visual = new DrawingVisual();
        DrawingContext dc = visual.RenderOpen();
        dc.DrawRectangle(Brushes.White, null, rect);
        WriteOrderPrint(ref dc, new Size(printSize.Width, offsetIndex), orderNumber, kioskId, customerName, size,
            quantity);
        var imageRect = new Rect(new Size(blockSize, blockSize));
        imageRect.Offset(border, offsetIndex);
        foreach (var image in images)
        {
            // A row wraps as soon as the next cell would pass the right edge.
            if (imageRect.X + imageRect.Width > printSize.Width)
            {
                imageRect.X = border;
                imageRect.Y += imageRect.Height;
            }

            // Runs after the row wrap, so a freshly wrapped row that no longer fits goes to a new
            // page. The full visual is closed and kept, and the new one gets the same white
            // background and header before the cell moves back to the top-left.
            if (imageRect.Y + imageRect.Height > printSize.Height)
            {
                dc.Close();
                list.Add(visual);
                visual = new DrawingVisual();
                dc = visual.RenderOpen();
                dc.DrawRectangle(Brushes.White, null, rect);
                WriteOrderPrint(ref dc, new Size(printSize.Width, offsetIndex), orderNumber, kioskId, customerName, size,
                    quantity);
                imageRect.Location = new Point(border, offsetIndex);
            }

            // The thumbnail is scaled to at most 100 units and centred in its 110-unit cell. The
            // cell frame is drawn first so the image lies on top of it.
            Size scaledSize = GetImageSize(image, imageSize);
            Point imagePoint = GetImageLocation(scaledSize, imageRect);
            dc.DrawRoundedRectangle(Brushes.LightGray, new Pen(Brushes.Gray, 2), imageRect, 4,
                4);
            var rectImage = new Rect(imagePoint, scaledSize);
            dc.DrawImage(image, rectImage);
            imageRect.X += imageRect.Width;
        }

        dc.Close();
        list.Add(visual);
        return list;
    }

    private static int MaxImages(Size printSize)
    {
        const int imageSize = 100;
        var columns = (int)(printSize.Width / imageSize);
        var rows = (int)(printSize.Height / imageSize);
        return columns * rows;
    }

    /// <summary>
    /// Scales so the longer side equals the constraint while keeping the aspect ratio: 400x300 with
    /// a constraint of 100 gives scale 0.25 and 100x75. Smaller images are enlarged the same way.
    /// </summary>
    private static Size GetImageSize(BitmapSource bitmapSource, double constraint)
    {
        double maxLength = Math.Max(bitmapSource.Width, bitmapSource.Height);
        var scale = constraint / maxLength;
        return new Size(bitmapSource.Width * scale, bitmapSource.Height * scale);
    }

    /// <summary>
    /// Centres the image in the cell: a 110-unit cell at (25,35) holding a 100x75 image gives (30,
    /// 52.5).
    /// </summary>
    private static Point GetImageLocation(Size imageSize, Rect rect)
    {
        var x = rect.X + (rect.Width - imageSize.Width) / 2;
        var y = rect.Y + (rect.Height - imageSize.Height) / 2;
        return new Point(x, y);
    }

    /// <summary>
    /// Draws four text lines at em size height/8, starting width/10 from the left and 10 down, each
    /// moved down by height/8. On a 600x400 page that is size 50 at y 10, 60, 110 and 160.
    /// </summary>
    private static DrawingVisual GetDvOrderPrint(Size printSize, string orderNumber, string kioskId,
        string customerName, string size, int quantity)
    {
        var rect = new Rect(printSize);
        DrawingVisual visual = new DrawingVisual();
        DrawingContext dc = visual.RenderOpen();
        dc.DrawRectangle(Brushes.White, null, rect);
        var start = new Point(printSize.Width / 10, 10);
        var brush = new SolidColorBrush(Colors.Black);
        string orderText;
        // The kiosk id is appended in parentheses only when present, e.g. "1234(K2)".
        if (string.IsNullOrEmpty(kioskId))
        {
            orderText = orderNumber;
        }
        else
        {
            orderText = $"{orderNumber}({kioskId})";
        }

        var text = GetText(orderText, printSize.Height / 8, brush);
        dc.DrawText(text, start);
        text = GetText(customerName, printSize.Height / 8, brush);
        start.Offset(0, printSize.Height / 8);
        dc.DrawText(text, start);
        text = GetText($"{size}", printSize.Height / 8, brush);
        start.Offset(0, printSize.Height / 8);
        dc.DrawText(text, start);
        if (quantity == 1)
        {
            text = GetText($"{quantity} print", printSize.Height / 8, brush);
        }
        else
        {
            text = GetText($"{quantity} prints", printSize.Height / 8, brush);
        }

        start.Offset(0, printSize.Height / 8);
        dc.DrawText(text, start);
        dc.Close();
        return visual;
    }

    /// <summary>
    /// Draws a one-line header at half the strip height (a strip of 35 gives size 17.5). Each piece
    /// starts where the previous one ended, measured with trailing whitespace so the leading spaces
    /// stay visible. The quantity is drawn in blue between black text.
    /// </summary>
    private static bool WriteOrderPrint(ref DrawingContext dc, Size printSize, string orderNumber, string kioskId,
        string customerName, string size, int quantity)
    {
        var rect = new Rect(printSize);
        var order = $"{orderNumber} {customerName} {size}";
        dc.DrawRectangle(Brushes.White, null, rect);
        var brush = new SolidColorBrush(Colors.Black);
        var start = new Point(10, 10);
        var text = GetText(order, printSize.Height / 2, brush);
        dc.DrawText(text, start);
        var length = text.WidthIncludingTrailingWhitespace;
        start.Offset(length, 0);
        text = GetText($" {quantity}", printSize.Height / 2, Brushes.Blue);
        dc.DrawText(text, start);
        length = text.WidthIncludingTrailingWhitespace;
        start.Offset(length, 0);
        text = GetText(" prints", printSize.Height / 2, Brushes.Black);
        dc.DrawText(text, start);
        length = text.WidthIncludingTrailingWhitespace;
        start.Offset(length, 0);
        return true;
    }

    /// <summary>
    /// Builds Arial text in the current culture, left to right, with one pixel per DIP; null or
    /// empty input yields null.
    /// </summary>
    private static FormattedText? GetText(string? text, double emSize, Brush brush)
    {
        if (string.IsNullOrEmpty(text))
        {
            return null;
        }
        
        return new FormattedText(
            text,
            CultureInfo.CurrentCulture,
            FlowDirection.LeftToRight,
            new Typeface("Arial"),
            emSize,
            brush,
            1);
    }

    private static bool SaveImage(DrawingVisual drawingVisual, Size printSize, string filename)
    {
        // Converts 96-dpi units to 300-dpi pixels, e.g. 600 wide gives 600*300/96 = 1875. The
        // width is truncated before multiplying, and the integer division drops any remainder.
        // Rendering at 300 dpi makes the visual fill this bitmap.
        int width = (int)printSize.Width * 300 / 96;
        int height = (int)printSize.Height * 300 / 96;
        // Dots per inch
        const int dpiX = 300;
        const int dpiY = 300;
        RenderTargetBitmap renderBitmap =
            new RenderTargetBitmap(width, height,
                dpiX, dpiY, PixelFormats.Pbgra32);
        renderBitmap.Render(drawingVisual);
        bool result;
        using MemoryStream stream = new MemoryStream();
        JpegBitmapEncoder encoder = new JpegBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(renderBitmap));
        encoder.Save(stream);
        result = WriteImage(filename, stream);
        stream.Close();
        return result;
    }

    /// <summary>
    /// Any exception counts as a failure. After each failure it waits one second and calls itself
    /// with count+1, and gives up when a failure happens at count 5, making six tries and five
    /// waits in all.
    /// </summary>
    private static bool WriteImage(string filename, MemoryStream stream, int count = 0)
    {
        try
        {
            File.WriteAllBytes(filename, stream.ToArray());
            return true;
        }
        catch (Exception)
        {
            if (count > 4)
            {
                return false;
            }

            Thread.Sleep(1000);
            count++;
            return WriteImage(filename, stream, count);
        }
    }
}
