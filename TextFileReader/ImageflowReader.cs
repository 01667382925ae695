/*
 * Loads an order from the first XML file in a folder and points each print's image path into that
 * folder. Prints that have no channel get one built from their size before the PrintOrder is
 * created.
 */
using System.Windows;
using IfCommonData.PrintOrders;
using IfCommonData.XML;
using Serilog;

namespace TextFileReader;

public class ImageflowReader
{
    public PrintOrder GetOrder(string folder)
    {
        // No XML raises NullReferenceException, and an XML file that does not deserialize raises
        // ArgumentException without its inner error.
        var xmlFilename = Directory.GetFiles(folder, "*.xml").FirstOrDefault();
        if (xmlFilename == null)
            throw new NullReferenceException("Missing XML file in " + folder);
        var fileName = Path.Combine(folder, xmlFilename);
        XmlOrder xOrder;
        try
        {
            xOrder = Printorder2Xml.DeserializeFromFile(fileName, folder);
        }
        catch (Exception)
        {
            throw new ArgumentException("Invalid XML file in " + folder)!;
        }

        GetChannel(xOrder);
        return new PrintOrder(xOrder);
    }

    private static void GetChannel(XmlOrder printOrder)
    {
        foreach (var printXml in printOrder.Prints)
            if (string.IsNullOrWhiteSpace(printXml.Channel))
            {
                // A print that already has both inch sizes keeps an empty channel.
                if (printXml.WidthIn != null && printXml.LengthIn != null)
                    continue;

                Size? size = null;
                try
                {
                    // If decoding fails, the error is logged, and the channel is built from the
                    // millimetre values the print already had.
                    size = ImageManager.GetImageSizeMm(printXml.ImageFilename)!;
                }
                catch (Exception exception)
                {
                    Log.Error(exception, "{error}", $"XML Image error: {printXml.ImageFilename}");
                }

                if (size != null)
                {
                    printXml.WidthhMm = size.Value.Width;
                    printXml.LengthMm = size.Value.Height;
                }

                // The channel is "width x length" in millimetres, for example "152 x 102" for a 6
                // by 4 inch image.
                printXml.Channels.Add($"{printXml.WidthhMm} x {printXml.LengthMm}");
            }
    }
    
    public static class Printorder2Xml
    {
        public static XmlOrder DeserializeFromFile(string fileName, string folder)
        {
            var ser = new System.Xml.Serialization.XmlSerializer(typeof(XmlOrder));
            XmlOrder? obj;
            using (var stream = new FileStream(fileName, FileMode.Open))
            {
                var rdr = System.Xml.XmlReader.Create(stream);
                try
                {
                    obj = ((XmlOrder)ser.Deserialize(rdr)!)!;
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    stream.Close();
                }

                if (obj == null) throw new ArgumentException("Invalid xml file");
            }

            // Image names from the XML are combined with the order folder, so relative names are
            // resolved against it.
            foreach (var xmlPrint in obj.Prints) xmlPrint.ImageFilename = Path.Combine(folder, xmlPrint.ImageFilename);
            return obj;
        }
    }

    public class PrintOrderXml
    {
    }

    public class PrintJobXml
    {
    }
}
