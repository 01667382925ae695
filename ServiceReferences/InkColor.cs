/*
 * Names the ink slots and the maintenance tank by signed byte code.
 */
namespace ServiceReferences;

public enum InkColor : sbyte
{
    Cyan = 0,
    Magenta = 1,
    Yellow = 2,
    Black = 3,
    Reserved = 4,
    LightCyan = 5,
    LightMagenta = 6,
    MaintTank = 7
}
