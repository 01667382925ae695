/*
 * Wraps one MatchChannelLookupBase row for editing. The toolkit's source generator turns each
 * marked field into a property that raises PropertyChanged. MatchChannelLookupBase's own
 * constructor copies the edited fields back.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace IfCommonData.Matching;

/// <summary>
/// An editable row of the channel match grid; raises PropertyChanged on each edit.
/// </summary>
public partial class MatchChannelLookup : ObservableObject
{
    [ObservableProperty]
    private Guid _id;
    [ObservableProperty]
    private string? _minilabSource;
    [ObservableProperty]
    private string? _sourceChannel;
    /// <summary>
    /// A change to the width string also raises PropertyChanged for SourceWidth, so bound numeric
    /// views refresh.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SourceWidth))]
    private string? _sourceWidthString;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SourceLength))]
    private string? _sourceLengthString;
    [ObservableProperty]
    private string? _sourceSurface;
    [ObservableProperty]
    private string? _minilabDest;
    /// <summary>
    /// A change here also notifies DestChannelInt; the destination width and length strings have no
    /// such derived property.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(DestChannelInt))]
    private string? _destChannel;
    [ObservableProperty]
    private string? _destWidthString;
    [ObservableProperty]
    private string? _destLengthString;
    [ObservableProperty]
    private string? _destSurface;
    [ObservableProperty]
    private string? _destPrinter;

    /// <summary>
    /// Sets the backing fields directly, so building the row raises no PropertyChanged.
    /// </summary>
    public MatchChannelLookup(MatchChannelLookupBase lookup)
    {
        _id = lookup.Id;
        _minilabSource = lookup.MinilabSource;
        _sourceChannel = lookup.SourceChannel;
        _sourceWidthString = lookup.SourceWidthString;
        _sourceLengthString = lookup.SourceLengthString;
        _sourceSurface = lookup.SourceSurface;
        _minilabDest = lookup.MinilabDest;
        _destChannel = lookup.DestChannel;
        _destWidthString = lookup.DestWidthString;
        _destLengthString = lookup.DestLengthString;
        _destSurface = lookup.DestSurface;
        _destPrinter = lookup.DestPrinter;
    }

    /// <summary>
    /// Length comes before width in the parameters. Id, MinilabSource and MinilabDest are not set,
    /// so they stay Guid.Empty and null.
    /// </summary>
    public MatchChannelLookup(string? sourceLength, string? sourceWidth, string? sourceSurface, string? sourceChannel,
        string? destChannel, string? destLength, string? destWidth, string? destSurface, string? destPrinter)
    {
        _sourceLengthString = sourceLength;
        _sourceWidthString = sourceWidth;
        _sourceSurface = sourceSurface;
        _sourceChannel = sourceChannel;
        _destChannel = destChannel;
        _destLengthString = destLength;
        _destWidthString = destWidth;
        _destSurface = destSurface;
        _destPrinter = destPrinter;
    }

    /// <summary>
    /// Parsed with double.TryParse on each read, e.g. "4" gives 4 and "abc" or null gives null.
    /// </summary>
    public double? SourceWidth => MatchChannelLookupBase.ToDouble(SourceWidthString);
    public double? SourceLength => MatchChannelLookupBase.ToDouble(SourceLengthString);

    /// <summary>
    /// The destination channel as a number, for ordering; 0 when it is not a number.
    /// </summary>
    public int DestChannelInt => int.TryParse(DestChannel, out var channel) ? channel : 0;
}
