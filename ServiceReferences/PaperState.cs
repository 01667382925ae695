/*
 * Lists paper states as signed bytes, numbered 0 to 3 in order.
 */
namespace ServiceReferences;

public enum PaperState : sbyte
{
    PaperEnd,
    NoPaper,
    Idle,
    Printing
}
