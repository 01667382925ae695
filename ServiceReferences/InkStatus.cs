/*
 * Immutable record of one ink slot's state, color and percent level, tied to a printer by its id
 * and name and set once at construction.
 */
namespace ServiceReferences;

public class InkStatus(
    PrinterId printerId,
    string printerName,
    InkState inkState,
    InkColor color,
    int percent)
{
    public PrinterId PrinterId { get; } = printerId;
    public string PrinterName { get; } = printerName;

    public InkState InkState { get; } = inkState;

    public InkColor Color { get; } = color;

    public int Percent { get; } = percent;
}
