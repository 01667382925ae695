namespace ServiceReferences;

public class MaintStatus(
    PrinterId printerId1,
    string printerId,
    InkState inkState,
    int usage)
{
    public PrinterId PrinterId1 { get; } = printerId1;
    /// <summary>
    /// Despite the name, this string takes the constructor's printerId argument, not a PrinterId
    /// object.
    /// </summary>
    public string PrinterId { get; } = printerId;
    public InkState InkState { get; } = inkState;

    public int Usage { get; } = usage;
}
