// In namespace System so that every file sees it without a using (DpofOutput DpofHdr, ImageFlowExpress6 SplitOrderHelper).
namespace System;

public static class StringExtensions
{
    /// <summary>
    /// Cuts value to at most maxLength characters; shorter strings are returned as they are.
    /// </summary>
    public static string Truncate(this string value, int maxLength)
    {
        return value.Length <= maxLength ? value : value.Substring(0, maxLength);
    }
}
