using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using IfCommonData.Enums;
using IfCommonData.Minilabs;

namespace IfCommonData.PrintOrders;

/// <summary>
/// A job in the print queue: the input it came from, its order, its status and its place in the
/// queue (Sequence). Jobs sort by Sequence.
/// </summary>
public partial class PrintingJob : ObservableObject, IComparable<PrintingJob>, IComparable
{
    [ObservableProperty]
    private JobStatus _jobStatusSetting;
    [ObservableProperty]
    private string _message;
    [ObservableProperty]
    private string? _orderId;
    [ObservableProperty]
    private int _sequence;
    [ObservableProperty]
    private bool _release;
    [ObservableProperty]
    private string? _channel;
    [ObservableProperty]
    private int _imageCount;
    [ObservableProperty]
    private MinilabOutput? _targetMinilab;

    /// <summary>
    /// A job whose order is already read: it waits to be printed.
    /// </summary>
    public PrintingJob(MinilabInput minilabInput, PrintOrder printOrder, DateTime created, string message,
        bool release, int sequence)
        : this(minilabInput, created, message, printOrder.OrderNumber, release, sequence)
    {
        PrintOrder = printOrder;
        Channel = printOrder.Channel;
        ImageCount = printOrder.PrintJobs.Count;
        JobStatusSetting = JobStatus.Waiting;
    }

    /// <summary>
    /// A job whose order is still being read (status Loading).
    /// </summary>
    public PrintingJob(MinilabInput minilabInput, DateTime created, string message, string orderId, bool release,
        int sequence)
    {
        MinilabInputJob = minilabInput;
        SourceMinilabName = minilabInput.MinilabName;
        Created = created;
        _message = message;
        _orderId = orderId;
        _release = release;
        _sequence = sequence;
        _jobStatusSetting = JobStatus.Loading;
    }

    public Guid JobPrintingId { get; } = Guid.NewGuid();
    public DateTime Created { get; }
    public MinilabInput MinilabInputJob { get; }
    public string? SourceMinilabName { get; }
    public PrintOrder? PrintOrder { get; set; }
    public CancellationTokenSource TokenSource { get; } = new();

    /// <summary>
    /// Holds a job while it prints (status Paused) or releases a paused one (status Executing).
    /// </summary>
    [RelayCommand]
    private void Hold(object? parameter)
    {
        if (JobStatusSetting == JobStatus.Paused)
        {
            JobStatusSetting = JobStatus.Executing;
        }
        else if (TargetMinilab is not null && JobStatusSetting < JobStatus.Cancelling)
        {
            JobStatusSetting = JobStatus.Paused;
        }
    }

    public int CompareTo(PrintingJob? other)
    {
        return other == null ? 1 : Sequence.CompareTo(other.Sequence);
    }

    public int CompareTo(object? obj)
    {
        return CompareTo(obj as PrintingJob);
    }
}
