/*
 * Describes one printer on a PC: its name, model and paper source count are fixed, while IsEnabled
 * can be changed later.
 */
namespace ServiceReferences;

public class PrinterSetting(
    PrinterId printerId,
    string printerName,
    string printerModel,
    int paperSources,
    bool isEnabled)
{
    public bool IsEnabled { get; set; } = isEnabled;
    public PrinterId PrinterId { get; } = printerId;
    public string PrinterName { get; } = printerName;
    public int PaperSources { get; } = paperSources;
    public string PrinterModel { get; } = printerModel;
}
