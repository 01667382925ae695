/*
 * Surface codes step by 16 from zero, with Unknown set below them at -2.
 */
namespace ServiceReferences;

public enum PaperSurface
{
    Unknown = -2,
    Glossy = 0X00000000,
    Luster = 0X00000010,
    Matte = 0X00000020
}
