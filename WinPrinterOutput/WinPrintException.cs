/*
 * Defines a serializable exception type that can carry an optional message and inner exception.
 */
using System;

namespace WinPrinterOutput;

[Serializable]
public class WinPrintException : Exception
{
    public WinPrintException() { }
    public WinPrintException(string message) : base(message) { }
    public WinPrintException(string message, Exception inner) : base(message, inner) { }
}
