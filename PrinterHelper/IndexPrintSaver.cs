/*
 * Keeps one temp folder made at construction and writes single text summary images into it through
 * IndexPrint's static save, returning each path.
 */
using System.Windows;

namespace PrinterHelper;

public class IndexPrintSaver
{
    private readonly string folder;

    public IndexPrintSaver()
    {
        folder = TempFolder.GetTempFolder(out _);
    }

    public string GetIdPrint(Size printSize, string orderNumber, string kioskId, string customerName, string size, int quantity)
    {
        return IndexPrint.SaveIdPrint(printSize, orderNumber, kioskId, customerName, size, quantity, folder);
    }
}
