/*
 * Carries one status report for a print order: the order, its status, a progress text, a printed
 * count, and any exception behind an error.
 */
using IfCommonData.PrintOrders;

namespace RpcService
{
    public class OrderStatus
    {
        public PrintOrder PrintOrder;
        public string Progress;
        public Exception exception;
        public int Printed;
        public PrintingStatus PrintingStatus;

        public OrderStatus(PrintOrder printOrder, PrintingStatus printingStatus, string progress, int printed = 0)
        {
            PrintOrder = printOrder;
            PrintingStatus = printingStatus;
            Progress = progress;
            Printed = printed;
        }
    }
}
