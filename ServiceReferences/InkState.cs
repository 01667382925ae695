/*
 * Gives four ink levels as unsigned 32-bit codes, zero meaning normal.
 */
namespace ServiceReferences;

public enum InkState : uint
{
    Normal = 0x00000000,
    InkLow = 0x00000001,
    InkEnd = 0x00000002,
    NotExists = 0x00000003
}
