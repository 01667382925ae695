namespace IfCommonData.Enums;

/// <summary>
/// What happens to an input's files once they are handled. The numbers are stored as
/// Input.ArchiveMode (0 none, 1 delete, 2 one year, 3 two years, 4 forever).
/// </summary>
public enum DeleteMode
{
    None,
    Delete,
    OneYear,
    TwoYears,
    Forever,
    Keep,
    Move,
    Directory,
    Archive_On_Output,
    Archive,
    ArchiveAndDelete,
    Success
}

/// <summary>
/// How a Noritsu hot-folder order is named: by its JobID (0, stored as the UseOrderId/KEEP_ORDER
/// input flag) or by its folder name.
/// </summary>
public enum OrderNameMode
{
    OrderId = 0,
    Max_Nameing = OrderId,
    None = 1
}

/// <summary>
/// Option flags of an input, stored as Input.Options.
/// </summary>
[Flags]
public enum InputOption
{
    KEEP_ORDER = 1,
    UseOrderId = KEEP_ORDER
}

public static class OptionSetter
{
    public static void SetOption(ref InputOption options, InputOption option)
    {
        options |= option;
    }
}

public enum HotfolderSortMode
{
    Date,
    Name,
    First_In_Out_Print
}

public enum HotfolderSortOrder
{
    Ascending,
    Descending,
    ASC = Ascending
}

/// <summary>
/// What the printer monitor of an output watches.
/// </summary>
public enum MonitorType
{
    Queue,
    Total,
    Hot_Folder__D3000,
    Hot_Folder__OC
}

/// <summary>
/// The DeleteMode codes stored as Input.ArchiveMode, as constants for switch patterns.
/// </summary>
public static class ModesNoritsu
{
    public const byte None = 0;
    public const byte Delete = 1;
    public const byte OneYear = 2;
    public const byte TwoYears = 3;
    public const byte Eternal = 4;
}

/// <summary>
/// The DPOF layout of a DPOF output; Extended is stored as Output.Options 1.
/// </summary>
public enum DpofIdEnum
{
    Normal,
    Extended
}

/// <summary>
/// Options of an XML input, stored as Input.Options.
/// </summary>
[Flags]
public enum XmlOption
{
    NoSettings = 0
}
