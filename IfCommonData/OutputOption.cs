namespace IfCommonData;

/// <summary>
/// Option flags of an output, stored as Output.Options. GROUP_ON_CUT_MARK and INVERT_NEGATIVES are
/// the order controller's names for the Group and ReversePrint bits.
/// </summary>
[Flags]
public enum OutputOption
{
    Group = 1,
    ReversePrint = 2,
    LookForBestChannelMatched = 4,
    GROUP_ON_CUT_MARK = Group,
    INVERT_NEGATIVES = ReversePrint
}
