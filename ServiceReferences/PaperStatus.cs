/*
 * Immutable snapshot of one paper source on a printer: its name, surface, optional width, state
 * and remaining count, all set once at construction.
 */
namespace ServiceReferences;

public class PaperStatus(
    PrinterId printerId,
    string printerName,
    string sourceName,
    PaperSource paperSource,
    MediaPaperSurface paperSurface,
    double? paperWidth,
    PaperState paperState,
    int remaining)
{
    public string SourceName { get; } = sourceName;
    public PrinterId PrinterId { get; } = printerId;
    public string PrinterName { get; } = printerName;
    public PaperSource PaperSource { get; } = paperSource;

    public MediaPaperSurface PaperSurface { get; } = paperSurface;

    /// <summary>
    /// Width is nullable, so a snapshot can carry no width at all.
    /// </summary>
    public double? PaperWidth { get; } = paperWidth;

    public PaperState PaperState { get; } = paperState;

    public int Remaining { get; } = remaining;
}
