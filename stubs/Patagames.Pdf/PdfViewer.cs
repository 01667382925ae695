// Stand-in for the PDF SDK (Patagames.Pdf.*): its viewer control, here a plain class holding a document.
namespace Patagames.Pdf.Net.Controls.Wpf;

public class PdfViewer
{
    public PdfDocument? Document { get; set; }
}
