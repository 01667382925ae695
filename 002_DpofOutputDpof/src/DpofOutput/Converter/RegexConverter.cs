using System.Text.RegularExpressions;

namespace DpofOutput.Converter
{
    internal class RegexConverter
    {
        /// <summary>
        /// Drops every non-ASCII character. The check is on the input, so an input that is all
        /// non-ASCII gives an empty result, not "filename".
        /// </summary>
        public static string AsciiString(string s)
        {
            string result = Regex.Replace(s, @"[^\x00-\x7F]", string.Empty);
            if (string.IsNullOrWhiteSpace(s))
                result = "filename";
            return result;
        }
    }
}
