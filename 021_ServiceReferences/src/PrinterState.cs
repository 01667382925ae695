namespace ServiceReferences;

/// <summary>
/// Bit flags, so several states can combine in one value.
/// </summary>
[Flags]
public enum PrinterState : uint
{
    /// <summary>
    /// Zero value: OffLine is also what an empty combination reads as.
    /// </summary>
    OffLine = 0x00000000,
    WaitingStartWork = 0x00000001,
    StartingWork = 0x00000002,
    ClosingWork = 0x00000004,
    Printable = 0x00000010,
    ReceivingData = 0x00000020,
    Printing = 0x00000040,
    ForcePrinting = 0x00000080,
    Pausing = 0x00000100,
    Maintaining = 0x40000000,
    EventOccurs = 0x80000000,
    /// <summary>
    /// Composite value, 0x80000010: an event while the printer stays printable.
    /// </summary>
    EventOccursPrintable = EventOccurs | Printable
}
