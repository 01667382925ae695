/*
 * Lists print job outcomes; no values are assigned, so Unknown is 0 and is the enum's default.
 */
namespace OMInterfaces
{
    public enum SuccessStatus
    {
        Unknown,
        NotPrinted,
        Error,
        Held,
        Skipped,
    
        IsPrinting,
        Warning,
        Event,

        Printed,
        Cancelled,
        Creating,
        Confirmed,
        Unverified,
        
    }
}
