/*
 * Geometry and drawing helpers for putting an image on a printed page. The size helpers scale an
 * image to fit inside or fill a box, centre a product rectangle in a page rectangle, and swap
 * width and height to match an orientation. Each drawing helper opens a new DrawingVisual, draws
 * into it and closes the context before returning it: one draws a bitmap with optional corner crop
 * marks, the other an error message.
 */
using System.Globalization;
using System.Printing;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ImageInterfaces;

namespace WinPrinterOutput;

public static class Helper
{
    /// <summary>
    /// Fit uses the smaller scale so the whole image fits. Fill uses the larger so the box is
    /// covered. Image 200x100 in box 100x100 gives 100x50 fitted and 200x100 filled. A zero image
    /// side gives a scale of 0 on that axis. Sizes are truncated to whole units, and the result is
    /// centred in the box.
    /// </summary>
    public static Rect FitFilltoBound(Size image, Size boundingBox, bool fit)
    {
        double xRatio = 0;
        double yRatio = 0;
        if (image.Width != 0)
        {
            xRatio = boundingBox.Width / image.Width;
        }
        if (image.Height != 0)
        {
            yRatio = boundingBox.Height / image.Height;
        }
        
        double ratio;
        if (fit)
        {
            ratio = Math.Min(xRatio, yRatio);
        }
        else
        {
            ratio = Math.Max(xRatio, yRatio);
        }
            

        // The offset is relative to the box's own origin, since a Size has no position. When
        // filling, the image overflows and the offset goes negative: 200x100 in 100x100 gives X =
        // (100 - 200) / 2 = -50. With fit and one zero image side, the minimum ratio is 0, so the
        // result is a zero-size rect at the box centre.
        Size scaledSize = new Size((int)(image.Width * ratio), (int)(image.Height * ratio));
        return new Rect(new Point((boundingBox.Width - scaledSize.Width) / 2, (boundingBox.Height - scaledSize.Height) / 2), scaledSize);
    }

    /// <summary>
    /// Builds a placeholder page: fixed 20-unit black Arial text anchored at the imageable area's
    /// origin rather than at the page's 0,0.
    /// </summary>
    internal static DrawingVisual GetVisual(Rect pageSizeImageable)
    {
        DrawingVisual drawingVisual = new DrawingVisual();
        DrawingContext drawingContext = drawingVisual.RenderOpen();

        FormattedText text = new FormattedText("IMAGE ERROR PLEASE CHECK", CultureInfo.CurrentCulture, 
            FlowDirection.LeftToRight, new Typeface("Arial"), 20, Brushes.Black, 1);

        drawingContext.DrawText(text, new Point { X = pageSizeImageable.X, Y = pageSizeImageable.Y });

        drawingContext.Close();

        return drawingVisual;
    }

    /// <summary>
    /// Square sizes count as matching either orientation. For example, landscape with 4 wide by 6
    /// high returns 6x4 with rotated true, while portrait returns the same size unchanged.
    /// </summary>
    private static Size RotateSize(bool isLandscape, Size prodSize, out bool rotated)
    {
        rotated = false;
        if (isLandscape && prodSize.Height <= prodSize.Width)
            return prodSize;

        if (!isLandscape && prodSize.Width <= prodSize.Height)
            return prodSize;
        rotated = true;
        return new Size(prodSize.Height, prodSize.Width);
    }

    /// <summary>
    /// Aspect is width / height. Fill matches the axis that makes the image cover the rect, and
    /// no-fill matches the axis that keeps it inside. Product 200x100 (aspect 2) with a square
    /// image: fill gives 200x200 at a Y offset of -50, and no-fill gives 100x100 at an X offset of
    /// 50.
    /// </summary>
    private static Rect FillImageInProductRect(double aspectImage, Rect prodRect, bool fill = true )
    {
        double aspectProduct = prodRect.Width / prodRect.Height;

        if (fill)
        {
            if (aspectProduct > aspectImage)
                return GetRectbyWidth(prodRect, aspectImage);
            return GetRectbyHeight(prodRect, aspectImage);

        }
        else
        {
            if (aspectProduct > aspectImage)
                return GetRectbyHeight(prodRect, aspectImage);
            return GetRectbyWidth(prodRect, aspectImage);
        }
    }

    /// <summary>
    /// Keeps the product height, derives the width from the aspect and centres horizontally.
    /// </summary>
    private static Rect GetRectbyHeight(Rect prodRect, double aspectImage)
    {
        Rect r = new Rect();

        r.Height = prodRect.Height;
        r.Width = r.Height * aspectImage;
        r.X = prodRect.X + (prodRect.Width - r.Width) / 2;
        r.Y = prodRect.Y;
        return r;
    }

    /// <summary>
    /// Keeps the product width, derives the height as width / aspect and centres vertically.
    /// </summary>
    private static Rect GetRectbyWidth(Rect prodRect, double aspectImage)
    {
        Rect r = new Rect();
        r.Width = prodRect.Width;
        r.Height = r.Width / aspectImage;
        r.X = prodRect.X;
        r.Y = prodRect.Y + (prodRect.Height - r.Height) / 2;
        return r;
    }

    /// <summary>
    /// Adds the page origin so the result is in page coordinates; a product larger than the page
    /// gets a negative offset, not a smaller size.
    /// </summary>
    private static Rect FitProdInPage(Size prodSize, Rect pageSize)
    {

        Rect productRect = new Rect(prodSize);


        productRect.Location = new Point { Y = pageSize.Y + (pageSize.Height - prodSize.Height) / 2, 
            X = pageSize.X + (pageSize.Width - prodSize.Width) / 2 };
        return productRect;
    }


    /// <summary>
    /// Crop marks are drawn first, so the bitmap covers them wherever they overlap.
    /// </summary>
    private static DrawingVisual DrawImage(BitmapFrame bi, Rect rect, Rect? rectCrop = null)
    {
        DrawingVisual visual = new DrawingVisual();
        DrawingContext context = visual.RenderOpen();

        if (rectCrop.HasValue)
            DrawCropMarks(ref context, rectCrop.Value);

        context.DrawImage(bi, rect);
        context.Close();
        return visual;
    }

    /// <summary>
    /// At each corner, draws one vertical and one horizontal gray line, each running from 5 to 20
    /// units outward from a point 1 unit outside the corner. For example, p1 to p3 runs from (X-1,
    /// Y-6) to (X-1, Y-21).
    /// </summary>
    private static void DrawCropMarks(ref DrawingContext dc, Rect rect)
    {
        Point p1 = new Point(rect.X - 1, rect.Y - 1 - 5), p2 = new Point(rect.X - 1
            - 5, rect.Y - 1),
            p3 = new Point(rect.X - 1, rect.Y - 1 - 20), p4 = new Point(rect.X - 1 - 20, rect.Y - 1),
            p5 = new Point(rect.X + rect.Width + 1, rect.Y - 1 - 5), p6 = new Point(rect.X + rect.Width + 1 + 5, rect.Y - 1),
            p7 = new Point(rect.X + rect.Width + 1, rect.Y - 1 - 20), p8 = new Point(rect.X + rect.Width + 1 + 20, rect.Y - 1),
            p9 = new Point(rect.X + rect.Width + 1, rect.Y + rect.Height + 1 + 5), p10 = new Point(rect.X + rect.Width + 1
            + 5, rect.Y + rect.Height + 1),
            p11 = new Point(rect.X + rect.Width + 1, rect.Y + rect.Height + 1 + 20), p12 = new Point(rect.X + rect.Width + 1 + 20, rect.Y 
            + rect.Height + 1),
            p13 = new Point(rect.X - 1, rect.Y + rect.Height + 1 + 5), p14 = new Point(rect.X - 1 - 5, rect.Y + rect.Height + 1),
            p15 = new Point(rect.X - 1, rect.Y + rect.Height + 1 + 20), p16 = new Point(rect.X - 1 - 20, rect.Y + rect.Height + 1)
            ;
        Pen pen = new Pen(Brushes.Gray, 1);
        Pen pen2 = new Pen(Brushes.Red, 0.8);
        dc.DrawLine(pen, p1, p3);
        dc.DrawLine(pen, p2, p4);
        dc.DrawLine(pen, p5, p7);
        dc.DrawLine(pen, p6, p8);
        dc.DrawLine(pen, p9, p11);
        dc.DrawLine(pen, p10, p12);
        dc.DrawLine(pen, p13, p15);
        dc.DrawLine(pen, p14, p16);
    }
    
    /// <summary>
    /// Size is a struct, so only this method's copy is swapped and returned; the caller's value is
    /// unchanged.
    /// </summary>
    internal static Size RotateSize(Size prodSize)
    {
        var h = prodSize.Height;
        prodSize.Height = prodSize.Width;
        prodSize.Width = h;
        return prodSize;
    }
}
