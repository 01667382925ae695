/*
 * Names three paper sources, whose values default to 0, 1 and 2.
 */
namespace ServiceReferences;

public enum PaperSource
{
    Source1,
    Source2,
    Source3
}
