/*
 * Loads a print ticket as XML and walks its top-level elements in the Print Schema Framework
 * namespace. It gathers the name attributes of the ParameterInit elements and the Option children
 * of each element.
 */
using System.Printing;
using System.Xml.Linq;

namespace WinPrinterOutput;

internal class PrintTicketXmlReader
{
    public static void ReadXml(PrintTicket printTicket)
    {
        XNamespace psf = "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework";
        XNamespace psk = "http://schemas.microsoft.com/windows/2003/08/printing/printschemakeywords";
        
        var ticketXml = XElement.Load(printTicket.GetXmlStream());

        List<XElement> list = ticketXml.Elements().ToList();

        XAttribute[] names = list.Where(p => p.Name == (psf + "ParameterInit")).ToList().Attributes("name").ToArray();

        foreach (var xEl in list)
        {
            var options = xEl.Elements(psf + "Option").ToList();
        }

    }
}
