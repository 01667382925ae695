/*
 * Holds a printer's id, name and model as public fields.
 */
namespace ImageFlowData66.Data;

public class PrinterItem(Guid id, string printerName, string printerModel)
{
    public Guid Id = id;
    public string PrinterModel = printerModel;
    public string PrinterName = printerName;
}
