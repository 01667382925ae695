// Stand-in for the PDF SDK (Patagames.Pdf.*): objects placed on a page (images, text, paths, forms),
// drawn into the page content with PDFsharp.
using System.Drawing.Imaging;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace Patagames.Pdf.Net;

/// <summary>
/// An object on a page, in PDF space (points, origin bottom-left). PdfPage.GenerateContent draws it.
/// </summary>
public abstract class PdfPageObject
{
    internal abstract void Draw(XGraphics gfx);

    internal static XMatrix ToXMatrix(FS_MATRIX m) => new(m.a, m.b, m.c, m.d, m.e, m.f);

    internal static XColor ToXColor(FS_COLOR color) => XColor.FromArgb(color.A, color.R, color.G, color.B);
}

/// <summary>
/// A form made on a page. It holds no objects of its own, so it draws nothing.
/// </summary>
public class PdfFormObject : PdfPageObject
{
    public static PdfFormObject Create(PdfPage page) => new();

    internal override void Draw(XGraphics gfx)
    {
    }
}

/// <summary>
/// An image filling the unit square that its matrix maps onto the page.
/// </summary>
public class PdfImageObject : PdfPageObject
{
    private XImage? _image;
    private FS_MATRIX _matrix = new(1, 0, 0, 1, 0, 0);

    public static PdfImageObject Create(PdfDocument document) => new();

    /// <summary>
    /// The bitmap at (x, y), one point per pixel.
    /// </summary>
    public static PdfImageObject Create(PdfDocument document, PdfBitmap bitmap, float x, float y)
    {
        var png = new MemoryStream();
        using (var image = bitmap.GetImage())
            image.Save(png, ImageFormat.Png);
        png.Position = 0;
        return new PdfImageObject { _image = XImage.FromStream(png), _matrix = new(bitmap.Width, 0, 0, bitmap.Height, x, y) };
    }

    /// <summary>
    /// Takes a JPEG file's bytes as the image; they are embedded as they are.
    /// </summary>
    public void LoadJpegFile(byte[] jpeg) => _image = XImage.FromStream(new MemoryStream(jpeg));

    public FS_MATRIX Matrix
    {
        set => _matrix = value;
    }

    internal override void Draw(XGraphics gfx)
    {
        if (_image == null)
            return;
        gfx.MultiplyTransform(ToXMatrix(_matrix));
        // The first image row goes at the top of the unit square.
        gfx.TranslateTransform(0, 1);
        gfx.ScaleTransform(1, -1);
        gfx.DrawImage(_image, 0, 0, 1, 1);
    }
}

public class PdfFont
{
    private readonly string _family;
    private readonly XFontStyleEx _style;

    private PdfFont(string family, XFontStyleEx style)
    {
        _family = family;
        _style = style;
    }

    /// <summary>
    /// An installed font family; PDFsharp embeds the glyphs used.
    /// </summary>
    public static PdfFont CreateFont(PdfDocument document, string fontName, FontCharSet charSet, bool bold, bool italic, bool underline)
    {
        var style = (bold ? XFontStyleEx.Bold : 0) | (italic ? XFontStyleEx.Italic : 0) | (underline ? XFontStyleEx.Underline : 0);
        return new PdfFont(fontName, style);
    }

    internal XFont GetXFont(float size) => new(_family, size, _style, new XPdfFontOptions(PdfFontEncoding.Unicode));
}

/// <summary>
/// One line of text. Its matrix places the baseline start; Location is the matrix's offset.
/// </summary>
public class PdfTextObject : PdfPageObject
{
    private readonly string _text;
    private readonly XFont _font;
    private FS_MATRIX _matrix;
    private XColor _color = XColors.Black;

    private PdfTextObject(string text, XFont font, float x, float y)
    {
        _text = text;
        _font = font;
        _matrix = new FS_MATRIX(1, 0, 0, 1, x, y);
    }

    public static PdfTextObject Create(string text, float x, float y, PdfFont font, float fontSize) => new(text, font.GetXFont(fontSize), x, y);

    public FS_POINTF Location
    {
        get => new(_matrix.e, _matrix.f);
        set
        {
            _matrix.e = value.X;
            _matrix.f = value.Y;
        }
    }

    public FS_COLOR FillColor
    {
        set => _color = ToXColor(value);
    }

    public FS_MATRIX Matrix
    {
        set => _matrix = value;
    }

    /// <summary>
    /// The page rectangle around the text, from its descent to its ascent, through the matrix.
    /// </summary>
    public FS_RECTF BoundingBox
    {
        get
        {
            double width;
            using (var measure = XGraphics.CreateMeasureContext(new XSize(1000, 1000), XGraphicsUnit.Point, XPageDirection.Downwards))
                width = measure.MeasureString(_text, _font).Width;
            double em = _font.Size / _font.Metrics.UnitsPerEm;
            var xs = new[] { 0, width, 0, width };
            var ys = new[] { -_font.Metrics.Descent * em, -_font.Metrics.Descent * em, _font.Metrics.Ascent * em, _font.Metrics.Ascent * em };
            var m = _matrix;
            var px = Enumerable.Range(0, 4).Select(i => m.a * xs[i] + m.c * ys[i] + m.e).ToArray();
            var py = Enumerable.Range(0, 4).Select(i => m.b * xs[i] + m.d * ys[i] + m.f).ToArray();
            return new FS_RECTF((float)px.Min(), (float)py.Max(), (float)px.Max(), (float)py.Min());
        }
    }

    internal override void Draw(XGraphics gfx)
    {
        gfx.MultiplyTransform(ToXMatrix(_matrix));
        // Glyphs upright in PDF space.
        gfx.ScaleTransform(1, -1);
        gfx.DrawString(_text, _font, new XSolidBrush(_color), 0, 0, XStringFormats.BaseLineLeft);
    }
}

/// <summary>
/// Lines through the path points: Move starts a new line. Stroked in black when asked, filled
/// with FillColor.
/// </summary>
public class PdfPathObject : PdfPageObject
{
    private readonly bool _stroke;

    private PdfPathObject(bool stroke) => _stroke = stroke;

    public static PdfPathObject Create(FillModes fillMode, bool stroke) => new(stroke);

    public FS_COLOR FillColor { get; set; }
    public float LineWidth { get; set; } = 1;
    public List<FS_PATHPOINTF> Path { get; } = new();

    internal override void Draw(XGraphics gfx)
    {
        var pen = _stroke ? new XPen(XColors.Black, LineWidth) : null;
        var brush = new XSolidBrush(ToXColor(FillColor));
        int start = 0;
        for (int i = 1; i <= Path.Count; i++)
        {
            if (i < Path.Count && Path[i].Flags != PathPointFlags.Move)
                continue;
            // Each run from a Move point is drawn as a figure of its own.
            var path = new XGraphicsPath { FillMode = XFillMode.Winding };
            path.AddLines(Path.Skip(start).Take(i - start).Select(p => new XPoint(p.X, p.Y)).ToArray());
            gfx.DrawPath(pen, brush, path);
            start = i;
        }
    }
}
