/*
 * Read-only snapshot of a printer's maintenance status: the owning computer, printer name, an
 * ink-state category and a usage count.
 */
namespace ServiceReferences;

public class MaintStatus(
    PrinterId printerId,
    string printerName,
    InkState inkState,
    int usage)
{
    public PrinterId PrinterId { get; } = printerId;
    public string PrinterName { get; } = printerName;
    public InkState InkState { get; } = inkState;

    /// <summary>
    /// Stored as passed to the constructor, with no range check.
    /// </summary>
    public int Usage { get; } = usage;
}
