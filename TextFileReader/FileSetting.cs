/*
 * Holds one settings-file section: its header and its key/value pairs.
 */
using System.Collections.Generic;

namespace TextFileReader
{
    public class FileSetting
    {
        public string Header = string.Empty;
        public Dictionary<string, string> Settings = new Dictionary<string, string>();
    }
}
