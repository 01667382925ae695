/*
 * Event data passed by WinPrinting to report progress, carrying the printing job, a JobStatus and
 * a message text.
 */
using IfCommonData.Enums;
using IfCommonData.PrintOrders;

namespace ImageFlowExpress6.PrintJobs
{
    public class WinPrintProgress : EventArgs
    {
        public PrintingJob PrintingJob;
        public string Message;
        public JobStatus Status;
        public WinPrintProgress(PrintingJob printingJob, JobStatus status, string message)
        {
            PrintingJob = printingJob;
            Status = status;
            Message = message;
        }
    }
}
