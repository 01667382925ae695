/*
 * Holds printing result event data with status, message and exception, and a named checkbox item
 * for settings lists.
 */
namespace OMInterfaces
{
    public class PrintingSuccess : EventArgs
    {
        public SuccessStatus Status;
        public string Message;
        public Exception ExceptionError;
    }

    public class SettingsCheckList
    {
        public string Name { get; set; }
        public bool IsChecked { get; set; }
    }
}
