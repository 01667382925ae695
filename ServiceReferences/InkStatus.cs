namespace ServiceReferences;

public class InkStatus(
    PrinterId printerId1,
    string printerName,
    InkState inkState,
    InkColor color,
    int percent)
{
    public PrinterId PrinterId1 { get; } = printerId1;
    public string PrinterName { get; } = printerName;

    /// <summary>
    /// Ink level category reported alongside the numeric percent.
    /// </summary>
    public InkState InkState { get; } = inkState;

    public InkColor Color { get; } = color;

    public int Percent { get; } = percent;
}
