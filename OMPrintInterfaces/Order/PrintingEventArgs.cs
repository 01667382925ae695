/*
 * Carries printing status for one job identified by Id: a message, page position, an error flag
 * with an optional exception, and whether printing finished.
 */
using System;

namespace OMPrintInterfaces.Order
{
    public class PrintingEventArgs : EventArgs
    {
        public Guid Id;
        public string Message = string.Empty;
        public int Page;
        public int TotalPages;
        public bool IsError;
        public Exception ExceptionError;
        public bool Printed;

        public PrintingEventArgs(Guid id, bool isError, bool isPrinted , string message)
        {
            Id = id;
            IsError = isError;
            Printed = isPrinted;
            Message = message;
        }
    }
}
