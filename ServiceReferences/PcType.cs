/*
 * Kinds of PC used in a printer id, numbered from zero in order.
 */
namespace ServiceReferences;

public enum PcType
{
    OrderController,
    SldController,
    WinPrinter,
    Drylab,
    Orbit2,
    Other
}
