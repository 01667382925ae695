namespace IfCommonData.Enums;

/// <summary>
/// Status of a queued job. The order matters: every status before Completed means the job still
/// occupies its target minilab (JobData.GetBusyMinilabs compares with &lt; Completed); Completed and
/// the statuses after it end the job.
/// </summary>
public enum JobStatus
{
    Identified,
    Loading,
    Loaded,
    LoadingWaiting,
    Waiting,
    WaitingForRelease,
    Reviewing,
    Map,
    MissingLookup,
    Preparing,
    Processing,
    ProcessingImage,
    Executing,
    WaitPrinter,
    WaitingForPrinter,
    ConnectionError,
    NoResponse,
    Printing,
    Event,
    Pause,
    Paused,
    Cancelling,

    Completed,
    PrintJobComplete,
    PrintDone,
    Transferred,
    Dispacted,
    Deleted,
    Skipped,
    NoPrintJobs,
    Cancelled,
    CancelQueue,
    PrintCancelled,
    PrintCommandCancelled,
    Error,
    ErrorPrint,
    ErrorPrinting,
    ErrorProcessing,
    ErrorRip,
    ErrorSendingPrintOrder,
    OrderError,
    ImageMissing,
    PrintFailed,
    PrintCommandFailed,
    PrintTimeError
}
