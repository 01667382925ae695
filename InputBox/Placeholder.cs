/*
 * Declares an empty class with no members in this namespace.
 */
namespace InputBox
{
    public class Placeholder
    {
    }
}
