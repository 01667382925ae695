/*
 * Loads settings from a named file, returning success and a message.
 */
namespace OMInterfaces
{
    public interface IXmlBackup
    {
        bool GetSettings(string filename, out string message);
    }

}
