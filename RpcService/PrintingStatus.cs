/*
 * Print states reported for an order. The client casts the service's numeric status into this
 * enum, so member order must match the server's numbering.
 */
namespace RpcService
{
    public enum PrintingStatus
    {
        NotPrinted,
        Preparing,
        IsPrinting,
        Event,
        Warning,
        Cancelling,
        Printed,
        Error,
        Cancelled,
        Stopped,
        Done,
        ChannelIsRunning,
        NoResponse,
        Failed,
        Starting,
        Finished,
        Printing,
        PageEmbossing,
        Processing,
        CancelledAfterPrint,
        Timeout
    }
}
