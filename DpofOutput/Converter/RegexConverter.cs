using System.Text.RegularExpressions;

namespace DpofOutput.Converter
{
    internal class RegexConverter
    {
        /// <summary>
        /// Drops every non-ASCII character. A null input, or one left empty or blank, gives
        /// "filename".
        /// </summary>
        public static string AsciiString(string s)
        {
            string result = Regex.Replace(s ?? string.Empty, @"[^\x00-\x7F]", string.Empty);
            if (string.IsNullOrWhiteSpace(result))
                result = "filename";
            return result;
        }
    }
}
