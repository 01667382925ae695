/*
 * Turns PDF pages into JPEG files and builds new print-ready PDFs from images, using the Patagames
 * PDFium wrapper. In the read direction, each page is rendered to a bitmap cut to a chosen page
 * box (trim, bleed, crop or media), saved as a numbered JPEG, and its size in inches is recorded
 * in a PdfPrintJob. In the write direction, PrintDoc adds one page per job. Each page gets nested
 * bleed, trim and crop boxes, the resized image filling the bleed box, optional cut marks, and the
 * order number printed in the margin. GetPrintOrder and PrintPage both refresh the shared
 * `_context` from `_pdfCm` before any JPEG is encoded. GetSizes and SaveImages report per-page
 * progress through PdfProgress.
 */
using IfCommonData.Pdf;
using Patagames.Pdf.Net;
using Patagames.Pdf.Net.BasicTypes;
using Patagames.Pdf.Net.Controls.Wpf;
using Patagames.Pdf.Net.Exceptions;
using PdfClasses;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Image = System.Windows.Controls.Image;

namespace PdfSetupOutput;
public class PdfManage : IPdfManage
{
	/// <summary>
	/// Colour context used for JPEG frames; null until GetPrintOrder or PrintPage sets it from
	/// `_pdfCm`.
	/// </summary>
	private ColorContext? _context;
	/// <summary>
	/// Builds a fresh one-element collection on each read, holding `_context` or, while it is null,
	/// a Bgr24 context; it is handed to BitmapFrame.Create for every JPEG frame written.
	/// </summary>
	private ReadOnlyCollection<ColorContext> _contexts
	{
		get
		{
			if (_context == null)
				return new ReadOnlyCollection<ColorContext>(
					new List<ColorContext>()
					{
							new ColorContext(System.Windows.Media.PixelFormats.Bgr24)
					});
			else return new ReadOnlyCollection<ColorContext>(new List<ColorContext>() { _context });
		}
	}
	/// <summary>
	/// Raised through OnPdfProgress with a running page count and the page total.
	/// </summary>
	public event Progress PdfProgress;
	private readonly PdfCrop _pdfCrop;
	/// <summary>
	/// Resolution used for rendering, for the dpi stamped on BitmapSources, for border pixels and
	/// for resized print images.
	/// </summary>
	private readonly int _dpi;
	private readonly PdfCm _pdfCm;
	/// <summary>
	/// Library initialisation runs in the constructor, so it must be built before any document is
	/// loaded.
	/// </summary>
	public PdfManage(int dpi, PdfCm pdfCm, PdfCrop pdfCrop)
	{
		_pdfCrop = pdfCrop;
		_dpi = dpi;
		_pdfCm = pdfCm;
		PdfCommon.Initialize(PdfLicense.License);
	}
	#region Public

	public PdfPrintOrder GetPrintOrder(string filename, string imageFolder)
	{
		// Refreshed before SaveImages so every JPEG written for this order carries the colour
		// context for `_pdfCm`.
		_context = PdfClasses.PdfCommonSettings.GetContext(_pdfCm);

		var printOrder = new PdfPrintOrder();
		using (var doc = PdfDocument.Load(filename))
		{
			printOrder.Version = doc.Version;

			var pdfPrintJobs = SaveImages(doc, imageFolder);
			printOrder.PdfPrintJobs = pdfPrintJobs;

			return printOrder;
		}
	}
	/// <summary>
	/// Returns each distinct page size of the selected box, in whole inches; pages lacking that box
	/// are skipped rather than falling back to MediaBox. Math.Round rounds halves to even, so
	/// Letter (612 x 792 pt) gives 8.5 -&gt; 8 by 11.
	/// </summary>
	public List<System.Windows.Size> GetSizes(string filename)
	{
		var sizes = new List<System.Windows.Size>();

		// The chained assignment gives the loaded document both to a new PdfViewer and to `doc`.
		var doc = new PdfViewer().Document = PdfDocument.Load(filename);

		var pageCount = doc.Pages.Count;
		int i = 0;
		foreach (var item in doc.Pages)
		{
			// Reported before each page is measured, counting 1 to pageCount.
			OnPdfProgress(new ProgressEventArgs { totals = pageCount, count = ++i });

			var rectangle = GetRect(_pdfCrop, item.Dictionary);
			if (rectangle != null)
			{
				var widthInSizeF = (float)Math.Round(rectangle.Value.Width / 72f);
				var heightInSizeF = (float)Math.Round(rectangle.Value.Height / 72f);
				sizes.Add(new System.Windows.Size(widthInSizeF, heightInSizeF));
			}

		}
		// A closing event with count equal to totals, sent even when the document has no pages (0
		// of 0).
		OnPdfProgress(new ProgressEventArgs { totals = pageCount, count = pageCount });
		// Grouping on width and height keeps one entry per size, in the order each size first
		// appeared.
		return sizes
			.GroupBy(p => new { x = p.Width, y = p.Height }).Select(p => p.FirstOrDefault()).ToList();
	}
	/// <summary>
	/// Renders every page scaled so its box is `pixels` wide; throws when a page has neither the
	/// selected box nor a MediaBox.
	/// </summary>
	public List<BitmapSource> ThumbNails(string pdfFile, int pixels)
	{
		var listImage = new List<BitmapSource>();
		using (var doc = PdfDocument.Load(pdfFile))
		{
			foreach (var page in doc.Pages)
			{
				var image = GetPageImage(page, _pdfCrop, pixels);
				listImage.Add(image);
			}
			return listImage;
		}
	}
	/// <summary>
	/// Writes 100-pixel-wide thumbnails named Thumbnail1.jpg, Thumbnail2.jpg and so on into
	/// destFolder. The folder is not created here. Returns true or throws.
	/// </summary>
	public bool SaveThumbNails(string pdfFile, string destFolder)
	{
		using (var doc = PdfDocument.Load(pdfFile))
		{
			int count = 0;
			foreach (var page in doc.Pages)
			{
				var image = GetPageImage(page, _pdfCrop, 100);
				SaveImage(image, Path.Combine(destFolder, $"Thumbnail{++count}.jpg"));
				page.Dispose();
			}
			return true;
		}
	}
	/// <summary>
	/// Appends one page per job in list order. A job of 8 x 10 in becomes 576 x 720 pt; with
	/// BorderIn 0.25 at 300 dpi the border is (int)75 = 75 px.
	/// </summary>
	public bool PrintDoc(PdfPrintOrder psPdfPrintOrder, string fileName, float bleedBoxGapPt, float mediaBoxGapPt, bool cutMarks)
	{
		using (var doc = PdfDocument.CreateNew())
		{
			foreach (var job in psPdfPrintOrder.PdfPrintJobs)
			{
				var pageSizePt = new SizeF((float)(job.WidthIn * 72), (float)(job.LengthIn * 72));
				var borderSize = new ResizeImage.BorderSize((int)(job.BorderIn * _dpi));
				PrintPage(doc, psPdfPrintOrder.OrderNumber, job.ImageFilename, pageSizePt, bleedBoxGapPt, mediaBoxGapPt, borderSize, cutMarks);
			}
			// NoIncremental writes the whole document rather than appending an update section.
			doc.Save(fileName, SaveFlags.NoIncremental);
			return true;
		}
	}
	#endregion
	#region Private
	#region Images Call
	/// <summary>
	/// Renders each page at `_dpi`, cut to the selected box (else MediaBox), saves it as
	/// Image{n}.jpg, and records the box size in inches without rounding, e.g. 612 pt -&gt; 8.5.
	/// </summary>
	private List<PdfPrintJob> SaveImages(PdfDocument doc, string destFolder)
	{
		var pdfPrintJobs = new List<PdfPrintJob>();
		var count = 0;
		var loopCount = 0;
		var pageCount = doc.Pages.Count;
		foreach (PdfPage page in doc.Pages)
		{
			OnPdfProgress(new ProgressEventArgs { totals = pageCount, count = ++loopCount });
			var (bitMapSource, fsRect) = GetPageImageAndSize(page, _pdfCrop, _dpi);
			var imageFilename = Path.Combine(destFolder, $"Image{++count}.jpg");
			SaveImage(bitMapSource, imageFilename);
			pdfPrintJobs.Add(new PdfPrintJob
			{
				ImageFilename = imageFilename,
				WidthIn = fsRect.Width / 72f,
				LengthIn = fsRect.Height / 72f,
				Quantity = 1
			});
			// Each page is released as soon as its image is written.
			page.Dispose();
		}
		return pdfPrintJobs;
	}
	private System.Drawing.Bitmap GetBitMap(PdfPage docPage, FS_RECTF trimBox)
	{
		// The page renders its visible area (CropBox, else MediaBox) into the given size, so that
		// area is drawn at the box's scale and shifted by the box's place in it (y runs down), and
		// the bitmap holds the box cut out of the page.
		var (_, size) = GetPointSizeAtDpi(trimBox, _dpi);
		var area = GetArray(docPage.Dictionary, "CropBox") ?? GetArray(docPage.Dictionary, "MediaBox") ?? trimBox;
		// Pixels per point. For a 576 pt wide trim box at 300 dpi, size.Width is 2400, so scale is
		// about 4.1667.
		float scale = size.Width / trimBox.Width;
		// Offsets are zero or negative when the visible area extends past the box. With the area
		// left at 0 and the trim left at 18 pt, x = round(-18 * 4.1667) = -75.
		var point = new System.Drawing.Point((int)Math.Round((area.left - trimBox.left) * scale), (int)Math.Round((trimBox.top - area.top) * scale));
		var newSize = new System.Drawing.Size((int)Math.Round(area.Width * scale), (int)Math.Round(area.Height * scale));
		// Sized to the box alone, so anything rendered outside it falls off the bitmap.
		var gdiBitmap = new System.Drawing.Bitmap(size.Width, size.Height);
		using (var graph = System.Drawing.Graphics.FromImage(gdiBitmap))
			docPage.Render(graph, point, newSize, PageRotate.Normal, RenderFlags.None);
		return gdiBitmap;
	}
	/// <summary>
	/// Width-driven render. The box origin becomes a negative offset and the render size grows by
	/// twice that offset. A 612 pt wide box starting at 18 pt at 100 px gives ratio about 11.76,
	/// offset -3 and render width 106.
	/// </summary>
	private System.Drawing.Bitmap GetBitMap(PdfPage docPage, FS_RECTF trimBox, int pixelWidth)
	{
		var (point, size) = GetPointSizeAtWidth(trimBox, pixelWidth);
		var newSize = new System.Drawing.Size(size.Width - point.X * 2, size.Height - point.Y * 2);
		var gdiBitmap = new System.Drawing.Bitmap(size.Width, size.Height);
		using (var graph = System.Drawing.Graphics.FromImage(gdiBitmap))
			docPage.Render(graph, point, newSize, PageRotate.Normal, RenderFlags.None);
		return gdiBitmap;
	}
	/// <summary>
	/// Like the other variants it falls back to MediaBox, but it returns null instead of throwing
	/// when neither box exists.
	/// </summary>
	private BitmapSource? GetPageImage(PdfPage pdfPage, PdfCrop pdfCrop)
	{
		var rectangle = GetRect(pdfCrop, pdfPage.Dictionary);
		if (rectangle == null)
			rectangle = GetArray(pdfPage.Dictionary, "MediaBox");
		if (rectangle == null) return null;
		var trimBox = rectangle.Value;
		// The GDI bitmap is disposed when the method returns, after its pixels have been turned
		// into a PdfBitmap and then a BitmapSource.
		using var gdiBitmap = GetBitMap(pdfPage, trimBox);
		var pdfBitmap = gdiBitmap.FromBitmap();
		return CreateGdiBitmap(pdfBitmap);
	}
	private BitmapSource? GetPageImage(PdfPage pdfPage, PdfCrop pdfCrop, int pixels)
	{
		var rectangle = GetRect(pdfCrop, pdfPage.Dictionary);
		if (rectangle == null)
			rectangle = GetArray(pdfPage.Dictionary, "MediaBox");
		// Thumbnail path: a page with no usable box stops the whole run.
		if (rectangle == null) throw new NullReferenceException("Cannot get Media box size");
		var trimBox = rectangle.Value;
		using var gdiBitmap = GetBitMap(pdfPage, trimBox, pixels);
		var pdfBitmap = gdiBitmap.FromBitmap();
		return CreateGdiBitmap(pdfBitmap);
	}
	/// <summary>
	/// Also returns the box in points, which SaveImages divides by 72 to get the job size in
	/// inches.
	/// </summary>
	private (BitmapSource, FS_RECTF) GetPageImageAndSize(PdfPage pdfPage, PdfCrop pdfCrop, int dpi)
	{
		var rectangle = GetRect(pdfCrop, pdfPage.Dictionary);
		if (rectangle == null)
			rectangle = GetArray(pdfPage.Dictionary, "MediaBox");
		if (rectangle == null) throw new Exception("Invalid image size");
		var trimBox = rectangle.Value;

		using var gdiBitmap = GetBitMap(pdfPage, trimBox);
		var pdfBitmap = gdiBitmap.FromBitmap();
		return (CreateGdiBitmap(pdfBitmap), trimBox);
	}
	/// <summary>
	/// Maps the PdfBitmap layout to a WPF pixel format; BGRx, BGR with alpha and any unlisted
	/// format all become Bgra32. The buffer length passed is stride times height, and the image is
	/// stamped with `_dpi`.
	/// </summary>
	private BitmapSource CreateGdiBitmap(PdfBitmap bitmap)
	{
		var isCmyk = bitmap.IsCmyk;

		System.Windows.Media.PixelFormat pixelFormat;
		switch (bitmap.Format)
		{
			case BitmapFormats.BGR:
				pixelFormat = PixelFormats.Bgr24;
				break;
			case BitmapFormats.BGRx:
				pixelFormat = PixelFormats.Bgra32;
				break;
			case BitmapFormats.BGRA:
				pixelFormat = PixelFormats.Bgra32;
				break;
			case BitmapFormats.BGR | BitmapFormats.Alpha:
				pixelFormat = PixelFormats.Bgra32;
				break;
			case BitmapFormats.Gray:
				pixelFormat = PixelFormats.Indexed1;
				break;
			case BitmapFormats.CMYK | BitmapFormats.Alpha:
			case BitmapFormats.CMYK:
				pixelFormat = PixelFormats.Cmyk32;
				break;
			default:
				pixelFormat = PixelFormats.Bgra32;
				break;
		}
		return BitmapSource.Create(bitmap.Width, bitmap.Height, _dpi, _dpi, pixelFormat, null, bitmap.Buffer, bitmap.Stride * bitmap.Height, bitmap.Stride);
	}

	/// <summary>
	/// Writes each result as 1.jpg, 2.jpg and so on into folder. It disposes each source image once
	/// its file exists, and copies the result's dimensions into the job unchanged.
	/// </summary>
	private List<PdfPrintJob> SaveImages(List<PdfResult> pdfResults, string folder)
	{
		var jobs = new List<PdfPrintJob>();
		int count = 0;
		foreach (var pdfResult in pdfResults)
		{
			var item = new PdfPrintJob();
			jobs.Add(item);
			var filename = Path.Combine(folder, $"{++count}.jpg");
			var newBitMap = ConvertImage.Convert(pdfResult.Image);
			var encoder = new JpegBitmapEncoder();
			encoder.Frames.Add(BitmapFrame.Create(newBitMap, null, null, _contexts));

			// FileMode.Create overwrites an existing file of the same name.
			using (var _stream = new FileStream(filename, FileMode.Create))
				encoder.Save(_stream);

			pdfResult.Image.Dispose();

			item.ImageFilename = filename;
			item.Quantity = 1;
			item.WidthIn = pdfResult.Dimensions.Width;
			item.LengthIn = pdfResult.Dimensions.Height;
		}
		return jobs;
	}
	/// <summary>
	/// Single-result variant: it creates the folder when missing and takes the file number from the
	/// caller.
	/// </summary>
	private PdfPrintJob SaveImage(PdfResult pdfResult, string folder, int count)
	{
		var item = new PdfPrintJob();
		if (!Directory.Exists(folder))
			Directory.CreateDirectory(folder);
		var filename = Path.Combine(folder, $"{count}.jpg");
		var newBitMap = ConvertImage.Convert(pdfResult.Image);
		SaveImage(newBitMap, filename);
		pdfResult.Image.Dispose();

		item.ImageFilename = filename;
		item.Quantity = 1;
		item.WidthIn = pdfResult.Dimensions.Width;
		item.LengthIn = pdfResult.Dimensions.Height;

		return item;
	}
	/// <summary>
	/// Encodes a JPEG with `_contexts` and overwrites destFile. Any failure, including a missing
	/// folder, is rethrown as "Image save fail" with the cause as inner exception.
	/// </summary>
	private void SaveImage(BitmapSource bitmapsource, string destFile)
	{
		var encoder = new JpegBitmapEncoder();
		encoder.Frames.Add(BitmapFrame.Create(bitmapsource, null, null, _contexts));
		try
		{
			using (var _stream = new FileStream(destFile, FileMode.Create, FileAccess.ReadWrite))
				encoder.Save(_stream);
		}
		catch (Exception ex)
		{
			throw new Exception("Image save fail", ex);
		}
	}
	#endregion
	#region PDF Size

	/// <summary>
	/// Picks the page dictionary key for the crop mode; any value other than Trim, Bleed or Crop
	/// reads MediaBox.
	/// </summary>
	private static FS_RECTF? GetRect(PdfCrop pdfCrop, PdfTypeDictionary docPageDictionary)
	{
		return pdfCrop switch
		{
			PdfCrop.Trim => GetArray(docPageDictionary, "TrimBox"),
			PdfCrop.Bleed => GetArray(docPageDictionary, "BleedBox"),
			PdfCrop.Crop => GetArray(docPageDictionary, "CropBox"),
			_ => GetArray(docPageDictionary, "MediaBox")
		};
	}
	/// <summary>
	/// The returned size is the box in pixels at dpi. When the longest side would exceed 6000 px,
	/// dpi is replaced by dpi*20/longest; for a 24 in side at 300 dpi that is 250 dpi, giving 6000
	/// px.
	/// </summary>
	private static (System.Drawing.Point point, System.Drawing.Size newSize) GetPointSizeAtDpi(FS_RECTF trimBox, int dpi)
	{
		float widthIn = trimBox.Width / 72;
		float heightIn = trimBox.Height / 72;
		float longestSideIn = Math.Max(widthIn, heightIn);
		if (longestSideIn * dpi > 6000)
			dpi = (int)(dpi * 20 / longestSideIn);

		float widpx = widthIn * dpi;
		float htpx = heightIn * dpi;

		// Box origin in pixels; GetPointSize negates it so rendering shifts the box onto the
		// bitmap origin.
		float xpx = dpi * trimBox.left / 72;
		float ypx = dpi * trimBox.bottom / 72;
		return GetPointSize(xpx, ypx, widpx, htpx);
	}
	private static (System.Drawing.Point point, System.Drawing.Size newSize) GetPointSizeAtWidth(FS_RECTF trimBox, int pixels)
	{
		var widthIn = trimBox.Width / 72;
		var heightIn = trimBox.Height / 72;

		// Pixels per inch chosen so the width maps exactly to `pixels`; the height follows the
		// same ratio, keeping the aspect.
		float ratio = pixels / widthIn;
		float widpx = widthIn * ratio;
		float htpx = heightIn * ratio;

		float xpx = ratio * trimBox.left / 72;
		float ypx = ratio * trimBox.bottom / 72;
		return GetPointSize(xpx, ypx, widpx, htpx);
	}
	/// <summary>
	/// Offsets are rounded and negated, and sizes are rounded to whole pixels.
	/// </summary>
	private static (System.Drawing.Point point, System.Drawing.Size newSize) GetPointSize(float xpx, float ypx, float widpx, float htpx)
	{
		System.Drawing.Point point = new System.Drawing.Point(-(int)Math.Round(xpx), -(int)Math.Round(ypx));
		System.Drawing.Size newSize = new System.Drawing.Size((int)Math.Round(widpx), (int)Math.Round(htpx));
		return (point, newSize);
	}
	/// <summary>
	/// Truncated size plus twice the truncated offset on each axis.
	/// </summary>
	private static System.Drawing.Size GetSize(float xpx, float ypx, float widpx, float htpx)
	{
		return new System.Drawing.Size((int)widpx + (int)(2 * xpx), (int)htpx + (int)(2 * ypx));
	}
	/// <summary>
	/// Returns null only when the key is absent from the page dictionary.
	/// </summary>
	private static FS_RECTF? GetArray(PdfTypeDictionary pageDict, string key)
	{
		if (pageDict.ContainsKey(key))
			return ConvertToPdfRect(pageDict[key] as PdfTypeArray);
		return null;
	}
	/// <summary>
	/// PDF rectangle arrays are ordered [left bottom right top] in points.
	/// </summary>
	private static FS_RECTF ConvertToPdfRect(PdfTypeArray cropBoxArray)
	{
		return new FS_RECTF
		{
			left = (cropBoxArray[0] as PdfTypeNumber).FloatValue,
			bottom = (cropBoxArray[1] as PdfTypeNumber).FloatValue,
			right = (cropBoxArray[2] as PdfTypeNumber).FloatValue,
			top = (cropBoxArray[3] as PdfTypeNumber).FloatValue,
		};
	}
	/// <summary>
	/// Turns a missing entry, surfaced as EntryNotFoundException, into null.
	/// </summary>
	FS_RECTF? GetTrimBox(PdfPage pdfPage)
	{
		try
		{
			return pdfPage.TrimBox;
		}
		catch (EntryNotFoundException)
		{
			return null;
		}
	}
	FS_RECTF? GetMediaBox(PdfPage pdfPage)
	{
		try
		{
			return pdfPage.MediaBox;
		}
		catch (EntryNotFoundException)
		{
			return null;
		}
	}
	#endregion
	/// <summary>
	/// Nests the page boxes. With a 576 x 720 pt page, bleed gap 9 and media gap 18, the media is
	/// 630 x 774. The bleed box spans 18..612 by 18..756 and the trim box spans 27..603 by 27..747,
	/// matching the page size. The font size is 13.
	/// </summary>
	private bool PrintPage(PdfDocument doc, string orderNumber, string file, SizeF pageSizePt, float bleedBoxGapPt, float mediaGapPt, ResizeImage.BorderSize borderSize, bool cutMarks)
	{
		// Refreshed here as well, because this page's image is encoded with `_contexts`.
		_context = PdfClasses.PdfCommonSettings.GetContext(_pdfCm);

		float pageWidthPt = pageSizePt.Width;
		float pageHeightPt = pageSizePt.Height;
		float mediaSizeGapPt = mediaGapPt + bleedBoxGapPt;
		float mediaSizePtWidth = pageWidthPt + mediaGapPt * 2 + bleedBoxGapPt * 2;
		float mediaSizePtHeight = pageHeightPt + mediaGapPt * 2 + bleedBoxGapPt * 2;

		float txtOffset = mediaGapPt;
		float fontSize = mediaGapPt - 5;

		using (PdfPage page = AddNewPagePt(doc, mediaSizePtWidth, mediaSizePtHeight))
		{
			// FS_RECTF takes left, top, right, bottom, hence the height-based second argument.
			page.BleedBox = new FS_RECTF(mediaGapPt, mediaSizePtHeight - mediaGapPt, mediaSizePtWidth - mediaGapPt, mediaGapPt);
			page.TrimBox = new FS_RECTF(mediaSizeGapPt, mediaSizePtHeight - mediaSizeGapPt, mediaSizePtWidth - mediaSizeGapPt, mediaSizeGapPt);
			// The crop box equals the trim box, so the displayed area is exactly the ordered page
			// size.
			page.CropBox = page.TrimBox;

			// Loads the job image sized to the bleed box, passing height then width in inches, and
			// re-encodes it as JPEG bytes.
			var resizedImage = ResizeImage.BitmapSource2Bytes(
				ResizeImage.GetBitMapSource(file,
				page.BleedBox.Height / 72,
				page.BleedBox.Width / 72,
				borderSize,
				_dpi,
				_context),
				_contexts);
			// The image's lower-left corner sits at the bleed box corner and spans the whole bleed
			// box.
			InsertImageAt(page,
				mediaGapPt, mediaGapPt,
				page.BleedBox.Width, page.BleedBox.Height, resizedImage);

			if (cutMarks)
				DrawCutMarks(page);

			// Text goes only into a non-zero media margin, offset mediaGapPt from each edge.
			if (mediaGapPt > 0)
				InsertText(page, orderNumber,
					txtOffset,
					mediaSizePtWidth, mediaSizePtHeight,
					CreateCalibri(doc),
					FS_COLOR.Black, fontSize);

			var pdfForm = PdfFormObject.Create(page);
			page.PageObjects.Add(pdfForm);

			// Runs last so every object added above is written into the page content before the
			// page is disposed.
			page.GenerateContent();
		}
		return true;
	}
	/// <summary>
	/// Stretches bmp to exactly width x height with no aspect correction.
	/// </summary>
	private System.Drawing.Bitmap ResizeBitmap(System.Drawing.Bitmap bmp, int width, int height)
	{
		var result = new System.Drawing.Bitmap(width, height);
		using (var g = System.Drawing.Graphics.FromImage(result))
			g.DrawImage(bmp, 0, 0, width, height);
		return result;
	}
	/// <summary>
	/// Uniform fit: the smaller ratio is used on both axes. A 100 x 50 target with a 200 x 200
	/// image gives 0.25, so the result is 50 x 50.
	/// </summary>
	private System.Drawing.Size ScaleSize(SizeF pageSizeF, System.Drawing.Size imageSizeF)
	{
		var scaleW = pageSizeF.Width / imageSizeF.Width;
		var scaleH = pageSizeF.Height / imageSizeF.Height;
		scaleW = Math.Min(scaleW, scaleH);
		scaleH = scaleW;

		return new System.Drawing.Size((int)(imageSizeF.Width * scaleW), (int)(imageSizeF.Height * scaleH));
	}
	/// <summary>
	/// When both page and image are landscape, height is fixed at page height times dpi and width
	/// follows the image aspect; otherwise width is fixed. For 10 x 8 in at 100 dpi with a 1000 x
	/// 800 image, the result is 1000 x 800.
	/// </summary>
	private System.Drawing.SizeF ScalePageSize(SizeF pageSizeF, System.Drawing.Size imageSizeF, int dpi)
	{
		var pageSize = new System.Drawing.SizeF(0, 0);
		float imageAspect = imageSizeF.Width / (float)imageSizeF.Height;
		if (pageSizeF.Width > pageSizeF.Height && imageSizeF.Width > imageSizeF.Height)
		{
			pageSize.Height = pageSizeF.Height * dpi;
			pageSize.Width = pageSize.Height * imageAspect;
		}
		else
		{
			pageSize.Width = pageSizeF.Width * dpi;
			pageSize.Height = pageSize.Width / imageAspect;
		}
		return pageSize;
	}
	/// <summary>
	/// Converts inches to points, appends the page at the end, and returns it by last index.
	/// </summary>
	PdfPage AddNewPageIn(PdfDocument doc, float width, float height)
	{
		doc.Pages.InsertPageAt(doc.Pages.Count, width * 72, height * 72);
		return doc.Pages[doc.Pages.Count - 1];
	}
	/// <summary>
	/// Same as AddNewPageIn, with sizes already in points.
	/// </summary>
	PdfPage AddNewPagePt(PdfDocument doc, float widthPt, float heightPt)
	{
		doc.Pages.InsertPageAt(doc.Pages.Count, widthPt, heightPt);
		return doc.Pages[doc.Pages.Count - 1];
	}
	private void InsertImageAt(PdfPage page, float x, float y, float widthPt, float heightPt, System.Drawing.Bitmap image)
	{
		var bitmap = CreateBitmap(image);
		using (var graph = System.Drawing.Graphics.FromImage(bitmap.GetImage()))
			graph.DrawImage(image, 0, 0, image.Width, image.Height);
		var imageObject = PdfImageObject.Create(page.Document, bitmap, 0, 0);
		// Image space is the unit square, so this matrix scales it to widthPt x heightPt and
		// places its lower-left corner at (x, y).
		imageObject.Matrix = new FS_MATRIX(widthPt, 0, 0, heightPt, x, y);
		page.PageObjects.Add(imageObject);

	}
	/// <summary>
	/// JPEG data is loaded directly, with no GDI conversion; placement uses the same matrix as
	/// above.
	/// </summary>
	private void InsertImageAt(PdfPage page, float x, float y, float widthPt, float heightPt, byte[] jpegBytes)
	{
		var imageObject = PdfImageObject.Create(page.Document);
		imageObject.LoadJpegFile(jpegBytes);

		imageObject.Matrix = new FS_MATRIX(widthPt, 0, 0, heightPt, x, y);
		page.PageObjects.Add(imageObject);
	}
	/// <summary>
	/// Wraps the locked GDI pixels (scan line start and stride) in a PdfBitmap and unlocks them
	/// afterwards. GetPdfFormat never yields a null palette, so a palette is always assigned, and
	/// it is empty for non-indexed formats.
	/// </summary>
	private static PdfBitmap CreateBitmap(System.Drawing.Bitmap image)
	{
		BitmapFormats fmt;
		int[] palette;

		GetPdfFormat(image, out fmt, out palette);

		System.Drawing.Imaging.BitmapData bd = image.LockBits(new System.Drawing.Rectangle(0, 0, image.Width, image.Height),
			System.Drawing.Imaging.ImageLockMode.ReadOnly, image.PixelFormat);

		PdfBitmap newBitmap = new PdfBitmap(image.Width, image.Height, fmt, bd.Scan0, bd.Stride);
		image.UnlockBits(bd);

		if (palette != null)
			newBitmap.Palette = palette;

		return newBitmap;
	}
	/// <summary>
	/// Indexed formats return early with their palette; 24- and 32-bit formats get an empty
	/// palette. Any other format throws.
	/// </summary>
	private static void GetPdfFormat(System.Drawing.Bitmap image, out BitmapFormats pdfFormat, out int[] palette)
	{
		switch (image.PixelFormat)
		{
			case System.Drawing.Imaging.PixelFormat.Format1bppIndexed:
				pdfFormat = BitmapFormats.Gray;
				palette = GetPalette(image);
				return;
			case System.Drawing.Imaging.PixelFormat.Format8bppIndexed:
				pdfFormat = BitmapFormats.FXDIB_8bppRgb;
				palette = GetPalette(image);
				return;
			case System.Drawing.Imaging.PixelFormat.Format24bppRgb:
				pdfFormat = BitmapFormats.BGR;
				break;
			case System.Drawing.Imaging.PixelFormat.Format32bppPArgb:
			case System.Drawing.Imaging.PixelFormat.Format32bppArgb:
				pdfFormat = BitmapFormats.BGRA;
				break;
			case System.Drawing.Imaging.PixelFormat.Format32bppRgb:
				pdfFormat = BitmapFormats.BGRx;
				break;
			default:
				throw new Exception("Unsupported Image Format");
		}
		palette = new int[0];
	}
	/// <summary>
	/// One ARGB integer per palette entry, in entry order.
	/// </summary>
	private static int[] GetPalette(System.Drawing.Bitmap image)
	{
		var palette = new int[image.Palette.Entries.Length];
		for (int i = 0; i < palette.Length; i++)
			palette[i] = image.Palette.Entries[i].ToArgb();
		return palette;
	}
	/// <summary>
	/// Places four copies of the text, each centred on a media edge and offset txtOffset from it.
	/// Up sits at the left edge, None at the top, Down at the right and Back at the bottom.
	/// </summary>
	private void InsertText(PdfPage page,
		string text,
		float txtOffset,
		float mediaSizePtWidth, float mediaSizePtHeight, PdfFont font, FS_COLOR color, float fontSize = 15f)
	{
		#region Up
		var objectUp = PdfTextObject.Create(text, txtOffset, mediaSizePtHeight / 2, font, fontSize);
		InsertText(page, objectUp, FS_COLOR.Black, RotateText.Up);
		#endregion

		#region Down

		var objectDown = PdfTextObject.Create(text, mediaSizePtWidth / 2, mediaSizePtHeight - txtOffset, font, fontSize);
		InsertText(page, objectDown, FS_COLOR.Black, RotateText.None);
		#endregion

		#region Left
		var objectLeft = PdfTextObject.Create(text, mediaSizePtWidth - txtOffset, mediaSizePtHeight / 2, font, fontSize);
		InsertText(page, objectLeft, FS_COLOR.Black, RotateText.Down);

		#endregion
		#region Right
		var objectRight = PdfTextObject.Create(text, mediaSizePtWidth / 2, txtOffset, font, fontSize);
		InsertText(page, objectRight, FS_COLOR.Black, RotateText.Back);
		#endregion
	}
	/// <summary>
	/// Rotation matrices turn the text 90 degrees counter-clockwise (Up), 90 clockwise (Down) or
	/// 180 degrees (Back). The anchor is then moved half the text width against the reading
	/// direction so the text centres on the given point.
	/// </summary>
	private void InsertText(PdfPage page,
		PdfTextObject textObject,
		FS_COLOR color, RotateText rotateText)
	{
		var matrixA = textObject.Location.X;
		var matrixF = textObject.Location.Y;
		textObject.FillColor = color;
		// Measured before the rotation is applied, so this is the text's own length.
		float textWidth = textObject.BoundingBox.Width;
		switch (rotateText)
		{
			case RotateText.Up:
				textObject.Matrix = new FS_MATRIX(0, 1, -1, 0, matrixA, matrixF);
				textObject.Location = new FS_POINTF(textObject.Location.X, textObject.Location.Y - textWidth / 2);
				break;
			case RotateText.Down:
				textObject.Matrix = new FS_MATRIX(0, -1, 1, 0, matrixA, matrixF);
				textObject.Location = new FS_POINTF(textObject.Location.X, textObject.Location.Y + textWidth / 2);
				break;
			case RotateText.Back:
				textObject.Matrix = new FS_MATRIX(-1, 0, 0, -1, matrixA, matrixF);
				textObject.Location = new FS_POINTF(textObject.Location.X + textWidth / 2, textObject.Location.Y);
				break;
			default:
				textObject.Location = new FS_POINTF(textObject.Location.X - textWidth / 2, textObject.Location.Y);
				break;
		}

		page.PageObjects.Add(textObject);
	}
	private PdfFont CreateCalibri(PdfDocument doc)
	{
		return PdfFont.CreateFont(doc, "Calibri", FontCharSet.Default, false, false, false);
	}
	/// <summary>
	/// At each trim corner, draws two strokes continuing the trim edges outward. Each runs from
	/// markGap (4 pt) past the corner out to the media edge. With gaps of 18 and 9 pt, bleedGap is
	/// 27, so each mark spans 4 to 27 pt beyond the corner and never enters the trim area.
	/// </summary>
	private void DrawCutMarks(PdfPage page)
	{
		var tmpTrimBox = page.TrimBox;
		float markGap = 4;
		float bleedGap = page.TrimBox.left - page.MediaBox.left;
		#region PdfPathObject
		// The path is stroked, with strokes 0.8 pt wide.
		var path = PdfPathObject.Create(FillModes.Winding, true);

		path.FillColor = FS_COLOR.Black;
		path.LineWidth = 0.8f;

		//2 lines left-top
		path.Path.Add(new FS_PATHPOINTF(tmpTrimBox.left, tmpTrimBox.top + markGap, PathPointFlags.Move));
		path.Path.Add(new FS_PATHPOINTF(tmpTrimBox.left, tmpTrimBox.top + bleedGap, PathPointFlags.Line));

		path.Path.Add(new FS_PATHPOINTF(tmpTrimBox.left - markGap, tmpTrimBox.top, PathPointFlags.Move));
		path.Path.Add(new FS_PATHPOINTF(tmpTrimBox.left - bleedGap, tmpTrimBox.top, PathPointFlags.Line));

		//2 lines left-bottom
		path.Path.Add(new FS_PATHPOINTF(tmpTrimBox.left, tmpTrimBox.bottom - markGap, PathPointFlags.Move));
		path.Path.Add(new FS_PATHPOINTF(tmpTrimBox.left, tmpTrimBox.bottom - bleedGap, PathPointFlags.Line));

		path.Path.Add(new FS_PATHPOINTF(tmpTrimBox.left - markGap, tmpTrimBox.bottom, PathPointFlags.Move));
		path.Path.Add(new FS_PATHPOINTF(tmpTrimBox.left - bleedGap, tmpTrimBox.bottom, PathPointFlags.Line));

		//2 lines right-buttom
		path.Path.Add(new FS_PATHPOINTF(tmpTrimBox.right + markGap, tmpTrimBox.bottom, PathPointFlags.Move));
		path.Path.Add(new FS_PATHPOINTF(tmpTrimBox.right + bleedGap, tmpTrimBox.bottom, PathPointFlags.Line));

		path.Path.Add(new FS_PATHPOINTF(tmpTrimBox.right, tmpTrimBox.bottom - markGap, PathPointFlags.Move));
		path.Path.Add(new FS_PATHPOINTF(tmpTrimBox.right, tmpTrimBox.bottom - bleedGap, PathPointFlags.Line));

		//2 lines right-top
		path.Path.Add(new FS_PATHPOINTF(tmpTrimBox.right + markGap, tmpTrimBox.top, PathPointFlags.Move));
		path.Path.Add(new FS_PATHPOINTF(tmpTrimBox.right + bleedGap, tmpTrimBox.top, PathPointFlags.Line));

		path.Path.Add(new FS_PATHPOINTF(tmpTrimBox.right, tmpTrimBox.top + markGap, PathPointFlags.Move));
		path.Path.Add(new FS_PATHPOINTF(tmpTrimBox.right, tmpTrimBox.top + bleedGap, PathPointFlags.Line));
		page.PageObjects.Add(path);
		 
		#endregion
	}
	/// <summary>
	/// Draws one vertical line, 2 pt wide and 80 pt long, upward from pointf.
	/// </summary>
	void DrawCutMarks(PdfPage page, FS_POINTF pointf)
	{
		#region PdfPathObject
		var path = PdfPathObject.Create(FillModes.Winding, true);

		path.FillColor = FS_COLOR.Black;
		path.LineWidth = 2;

		path.Path.Add(new FS_PATHPOINTF(pointf.X, pointf.Y, PathPointFlags.Move));
		path.Path.Add(new FS_PATHPOINTF(pointf.X, pointf.Y + 80, PathPointFlags.Line));

		page.PageObjects.Add(path);
		#endregion 
	}

	/// <summary>
	/// Selects the rotation and centring shift applied by InsertText.
	/// </summary>
	private enum RotateText
	{
		None,
		Down,
		Up,
		Back
	}
	#endregion
	/// <summary>
	/// The null-conditional invoke makes this a no-op when nothing is subscribed.
	/// </summary>
	protected virtual void OnPdfProgress(ProgressEventArgs eventargs)
	{
		PdfProgress?.Invoke(this, eventargs);
	}
}
