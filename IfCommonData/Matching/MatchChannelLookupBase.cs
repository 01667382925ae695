namespace IfCommonData.Matching;

/// <summary>
/// Which fields identify a channel of a minilab, as flags.
/// </summary>
[Flags]
public enum ChannelMode
{
    None = 0,
    Channel = 1,
    Size = 2,
    Length = 4,
    ChannelList = 8,
    WidthList = 16
}

/// <summary>
/// How the channels of a minilab are matched and which column header they get.
/// </summary>
public class ChannelSetting
{
    public ChannelMode Channel { get; set; }
    public bool IsSurface { get; set; }
    public bool IsPrinter { get; set; }
    public string Header { get; set; } = string.Empty;

    /// <summary>
    /// The channel setting of a minilab model type. Inputs that name their channels ("F", "N",
    /// "D", "Z") match by channel; "H" and "A" by size in mm ("H" also by surface), "Y" and the
    /// XML source "M" by size in inches. Outputs: "S" takes a preset channel, "8" and "W" a page
    /// from their list, "7" a width from its list with length, surface and printer.
    /// </summary>
    public static ChannelSetting FromMinilabType(string? minilabType)
    {
        return minilabType switch
        {
            "F" or "N" or "D" or "Z" => new ChannelSetting { Channel = ChannelMode.Channel, Header = "Channel" },
            "H" => new ChannelSetting { Channel = ChannelMode.Size, IsSurface = true, Header = "mm" },
            "A" => new ChannelSetting { Channel = ChannelMode.Size, Header = "mm" },
            "Y" or "M" => new ChannelSetting { Channel = ChannelMode.Size, Header = "inch" },
            "S" => new ChannelSetting { Channel = ChannelMode.Channel, Header = "Preset" },
            "8" or "W" => new ChannelSetting { Channel = ChannelMode.ChannelList, Header = "Page" },
            "7" => new ChannelSetting
            {
                Channel = ChannelMode.Length | ChannelMode.WidthList, IsSurface = true,
                IsPrinter = true, Header = "inch"
            },
            _ => new ChannelSetting()
        };
    }
}

/// <summary>
/// One row of the channel lookup table: a source (input minilab, channel or size and surface)
/// and what it prints as on the destination (output minilab, channel or size, surface, printer).
/// Sizes are kept as the strings stored in the table; SourceWidth/SourceLength read and write them
/// as numbers. Two lookups are equal when all their fields but Id are equal.
/// </summary>
public class MatchChannelLookupBase : IEquatable<MatchChannelLookupBase>
{
    public MatchChannelLookupBase()
    {
    }

    public MatchChannelLookupBase(string channel)
    {
        SourceChannel = channel;
    }

    public MatchChannelLookupBase(double width, double length)
    {
        SourceWidth = width;
        SourceLength = length;
    }

    public MatchChannelLookupBase(string minilabSource, string? channel, double? width, double? length, string? surface)
    {
        MinilabSource = minilabSource;
        SourceChannel = channel;
        SourceWidth = width;
        SourceLength = length;
        SourceSurface = surface;
    }

    public MatchChannelLookupBase(Guid id, string minilabSource, string? channelIn, string? widthIn, string? lengthIn,
        string? surfaceIn, string minilabDest, string? channelOut, string? widthOut, string? lengthOut,
        string? surfaceOut, string? printerName)
    {
        Id = id;
        MinilabSource = minilabSource;
        SourceChannel = channelIn;
        SourceWidthString = widthIn;
        SourceLengthString = lengthIn;
        SourceSurface = surfaceIn;
        MinilabDest = minilabDest;
        DestChannel = channelOut;
        DestWidthString = widthOut;
        DestLengthString = lengthOut;
        DestSurface = surfaceOut;
        DestPrinter = printerName;
    }

    public MatchChannelLookupBase(MatchChannelLookup lookup)
    {
        Id = lookup.Id;
        MinilabSource = lookup.MinilabSource;
        SourceChannel = lookup.SourceChannel;
        SourceWidthString = lookup.SourceWidthString;
        SourceLengthString = lookup.SourceLengthString;
        SourceSurface = lookup.SourceSurface;
        MinilabDest = lookup.MinilabDest;
        DestChannel = lookup.DestChannel;
        DestWidthString = lookup.DestWidthString;
        DestLengthString = lookup.DestLengthString;
        DestSurface = lookup.DestSurface;
        DestPrinter = lookup.DestPrinter;
    }

    public Guid Id { get; set; }
    public string? MinilabSource { get; set; }
    public string? SourceChannel { get; set; }
    public string? SourceWidthString { get; set; }
    public string? SourceLengthString { get; set; }
    public string? SourceSurface { get; set; }
    public string? MinilabDest { get; set; }
    public string? DestChannel { get; set; }
    public string? DestWidthString { get; set; }
    public string? DestLengthString { get; set; }
    public string? DestSurface { get; set; }
    public string? DestPrinter { get; set; }

    public double? SourceWidth
    {
        get => ToDouble(SourceWidthString);
        set => SourceWidthString = value?.ToString();
    }

    public double? SourceLength
    {
        get => ToDouble(SourceLengthString);
        set => SourceLengthString = value?.ToString();
    }

    internal static double? ToDouble(string? value)
    {
        return double.TryParse(value, out var result) ? result : null;
    }

    public bool Equals(MatchChannelLookupBase? other)
    {
        return other != null
               && MinilabSource == other.MinilabSource
               && SourceChannel == other.SourceChannel
               && SourceWidthString == other.SourceWidthString
               && SourceLengthString == other.SourceLengthString
               && SourceSurface == other.SourceSurface
               && MinilabDest == other.MinilabDest
               && DestChannel == other.DestChannel
               && DestWidthString == other.DestWidthString
               && DestLengthString == other.DestLengthString
               && DestSurface == other.DestSurface
               && DestPrinter == other.DestPrinter;
    }

    public override bool Equals(object? obj)
    {
        return Equals(obj as MatchChannelLookupBase);
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(MinilabSource, SourceChannel, SourceWidthString, SourceLengthString, SourceSurface,
            MinilabDest, DestChannel, HashCode.Combine(DestWidthString, DestLengthString, DestSurface, DestPrinter));
    }
}
