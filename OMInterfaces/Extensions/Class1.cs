/*
 * Declares an empty internal class with no members.
 */
namespace OMInterfaces.Extensions
{
    internal class Class1
    {
    }
}
