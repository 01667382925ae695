/*
 * Bit flags for printer state, so one value can combine several bits.
 */
namespace ServiceReferences;

[Flags]
public enum PrinterState : uint
{
    /// <summary>
    /// OffLine is zero, so it means no bit is set, and HasFlag(OffLine) returns true for every
    /// value; test for it with equality instead.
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
    /// Combines the event and printable bits, so its value is 0x80000010.
    /// </summary>
    EventOccursPrintable = EventOccurs | Printable,
    Idle = 0x00000200,
    Receiving = 0x00000400,
    ReadyToPrint = 0x00000800,
    OperatorPanelOpen = 0x00001000,
    OfflineError = 0x00002000,
    Busy = 0x00004000,
    PRINTER_STATUS_DOOR_OPEN = 0x00008000,
    PRINTER_STATUS_OFFLINE = 0x00010000,
    PRINTER_STATUS_PAUSED = 0x00020000,
    PRINTER_STATUS_WARMING_UP = 0x00040000,
    PRINTER_STATUS_PROCESSING = 0x00080000,
    PRINTER_STATUS_DATA_REMAINING = 0x00100000,
    PRINTER_STATUS_BUSY = 0x00200000,
    PRINTER_STATUS_IDLE = 0x00400000
}
