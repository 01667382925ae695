/*
 * Describes a PDF service that builds print orders, reads page sizes, makes or saves thumbnails,
 * and prints a document with bleed-box and media-box gaps in points.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Imaging;

namespace PdfSetupOutput;

public interface IPdfManage
{
    public PdfPrintOrder GetPrintOrder(string filename, string imageFolder);
    public List<Size> GetSizes(string filename);

    public List<BitmapSource> ThumbNails(string pdfFile, int pixels);
    public bool SaveThumbNails(string pdfFile, string destFolder);
    bool PrintDoc(PdfPrintOrder psPdfPrintOrder, string fileName, float bleedBoxGapPt, float mediaBoxGapPt, bool cutMarks = true);
}
