// Stand-in for the PDF SDK (Patagames.Pdf.*): documents and pages, on PDFsharp; pages render through
// Docnet.Core (PDFium).
using System.Collections;
using Docnet.Core;
using Docnet.Core.Models;
using Patagames.Pdf.Net.BasicTypes;
using Patagames.Pdf.Net.Exceptions;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using SharpDocument = PdfSharp.Pdf.PdfDocument;
using SharpPage = PdfSharp.Pdf.PdfPage;

namespace Patagames.Pdf.Net;

public class PdfDocument : IDisposable
{
    internal readonly SharpDocument Inner;

    /// <summary>
    /// The file as loaded, which the renderer reads; null for a new document.
    /// </summary>
    internal readonly byte[]? LoadedBytes;

    private PdfDocument(SharpDocument inner, byte[]? loadedBytes)
    {
        Inner = inner;
        LoadedBytes = loadedBytes;
        Pages = new PdfPageCollection(this);
    }

    public static PdfDocument Load(string path)
    {
        var bytes = File.ReadAllBytes(path);
        return new PdfDocument(PdfReader.Open(new MemoryStream(bytes), PdfDocumentOpenMode.Modify), bytes);
    }

    public static PdfDocument CreateNew() => new(new SharpDocument(), null);

    /// <summary>
    /// The file's PDF version times ten, e.g. 17 for PDF 1.7.
    /// </summary>
    public int Version => Inner.Version;

    public PdfPageCollection Pages { get; }

    /// <summary>
    /// The document catalog.
    /// </summary>
    public PdfTypeDictionary Root => new(Inner.Internals.Catalog);

    public void Save(string path, SaveFlags flags) => Inner.Save(path);

    public void Dispose() => Inner.Dispose();
}

public class PdfPageCollection : IEnumerable<PdfPage>
{
    private readonly PdfDocument _document;
    private readonly Dictionary<SharpPage, PdfPage> _pages = new();

    internal PdfPageCollection(PdfDocument document) => _document = document;

    public int Count => _document.Inner.PageCount;

    public PdfPage this[int index]
    {
        get
        {
            var inner = _document.Inner.Pages[index];
            if (!_pages.TryGetValue(inner, out var page))
                _pages[inner] = page = new PdfPage(_document, inner);
            return page;
        }
    }

    /// <summary>
    /// Inserts an empty page of the given size in points.
    /// </summary>
    public void InsertPageAt(int index, float width, float height)
    {
        var inner = _document.Inner.Pages.Insert(index);
        inner.MediaBox = new PdfRectangle(new XPoint(0, 0), new XPoint(width, height));
    }

    public IEnumerator<PdfPage> GetEnumerator()
    {
        for (int i = 0; i < Count; i++)
            yield return this[i];
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public class PdfPage : IDisposable
{
    internal readonly SharpPage Inner;

    internal PdfPage(PdfDocument document, SharpPage inner)
    {
        Document = document;
        Inner = inner;
        Dictionary = new PdfTypeDictionary(inner);
    }

    public PdfDocument Document { get; }

    /// <summary>
    /// The page dictionary itself, inherited entries included.
    /// </summary>
    public PdfTypeDictionary Dictionary { get; }

    /// <summary>
    /// Objects added since the content was last generated.
    /// </summary>
    public List<PdfPageObject> PageObjects { get; } = new();

    public FS_RECTF MediaBox { get => GetBox("/MediaBox"); set => Inner.MediaBox = ToRectangle(value); }
    public FS_RECTF CropBox { get => GetBox("/CropBox"); set => Inner.CropBox = ToRectangle(value); }
    public FS_RECTF BleedBox { get => GetBox("/BleedBox"); set => Inner.BleedBox = ToRectangle(value); }
    public FS_RECTF TrimBox { get => GetBox("/TrimBox"); set => Inner.TrimBox = ToRectangle(value); }

    /// <summary>
    /// Writes the objects added since the last call into the page content.
    /// </summary>
    public void GenerateContent()
    {
        using (var gfx = XGraphics.FromPdfPage(Inner, XGraphicsPdfPageOptions.Append))
        {
            foreach (var pageObject in PageObjects)
            {
                var state = gfx.Save();
                // From XGraphics' top-down space to PDF space, origin bottom-left.
                gfx.TranslateTransform(0, gfx.PageSize.Height);
                gfx.ScaleTransform(1, -1);
                pageObject.Draw(gfx);
                gfx.Restore(state);
            }
        }
        PageObjects.Clear();
    }

    /// <summary>
    /// Renders the page as loaded into the rectangle at point/size of the graphics, on white.
    /// </summary>
    public void Render(System.Drawing.Graphics graphics, System.Drawing.Point point, System.Drawing.Size size, PageRotate rotate, RenderFlags flags)
    {
        var bytes = Document.LoadedBytes ?? throw new InvalidOperationException("Only a loaded document can be rendered.");
        int index = 0;
        while (Document.Inner.Pages[index] != Inner)
            index++;
        // PDFium fits the page into the smaller and the larger side given, keeping its aspect.
        var dimensions = new PageDimensions(Math.Min(size.Width, size.Height), Math.Max(size.Width, size.Height));
        using var docReader = DocLib.Instance.GetDocReader(bytes, dimensions);
        using var pageReader = docReader.GetPageReader(index);
        int width = pageReader.GetPageWidth(), height = pageReader.GetPageHeight();
        var bgra = pageReader.GetImage();
        using var bitmap = new System.Drawing.Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
        var data = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, width, height), System.Drawing.Imaging.ImageLockMode.WriteOnly, bitmap.PixelFormat);
        for (int y = 0; y < height; y++)
            System.Runtime.InteropServices.Marshal.Copy(bgra, y * width * 4, data.Scan0 + y * data.Stride, width * 4);
        bitmap.UnlockBits(data);
        var target = new System.Drawing.Rectangle(point, size);
        graphics.FillRectangle(System.Drawing.Brushes.White, target);
        graphics.DrawImage(bitmap, target);
    }

    public void Dispose()
    {
    }

    private FS_RECTF GetBox(string key)
    {
        if (!Inner.Elements.ContainsKey(key))
            throw new EntryNotFoundException($"The page has no {key.TrimStart('/')}.");
        var rectangle = Inner.Elements.GetRectangle(key);
        return new FS_RECTF((float)rectangle.X1, (float)rectangle.Y2, (float)rectangle.X2, (float)rectangle.Y1);
    }

    private static PdfRectangle ToRectangle(FS_RECTF rect) => new(new XPoint(rect.left, rect.bottom), new XPoint(rect.right, rect.top));
}
