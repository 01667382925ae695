// Stand-in for the PDF SDK (Patagames.Pdf.*): the exception PdfSetupOutput catches.
namespace Patagames.Pdf.Net.Exceptions;

/// <summary>
/// Thrown when a dictionary entry, such as a page box, is not there.
/// </summary>
public class EntryNotFoundException : Exception
{
    public EntryNotFoundException(string message) : base(message)
    {
    }
}
