/*
 * Declares an empty reader type with no members or behavior.
 */
namespace TextFileReader
{
    public class FcimReader
    {
    }
}
