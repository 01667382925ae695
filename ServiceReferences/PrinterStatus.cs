/*
 * Immutable snapshot of a printer's state, print count, message and order-controller size, tied to
 * the printer by id and name.
 */
namespace ServiceReferences;

public class PrinterStatus(
    PrinterId printerId,
    string printerName,
    PrinterState? state,
    long orderControllerSize,
    int printCount,
    string message)
{
    public PrinterId PrinterId { get; } = printerId;
    public string PrinterName { get; } = printerName;
    /// <summary>
    /// State is nullable, so a snapshot can report no state at all.
    /// </summary>
    public PrinterState? State { get; } = state;

    public long OrderControllerSize { get; } = orderControllerSize;

    public int PrintCount { get; } = printCount;
    public string Message { get; } = message;
}
