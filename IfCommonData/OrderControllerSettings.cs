namespace IfCommonData;

/// <summary>
/// Where the file name of a print comes from when an order is sent to an order controller.
/// </summary>
public enum FilenameMode
{
    None,
    OrderNumber,
    FromXml,
    Backprint1,
    Backprint2
}

/// <summary>
/// Where the order number of a split order comes from.
/// </summary>
public enum OrderMode
{
    Local,
    FromXml,
    Backprint1,
    Backprint2,
    IfNextBackprint,
    CodeBackprint
}

/// <summary>
/// Settings of an order controller output that decide how an order is split and named.
/// </summary>
public class OrderControllerSettings
{
    public FilenameMode? FilenameMode { get; set; }
    public OrderMode? OrderIdMode { get; set; }
    public bool? Group { get; set; }
    public bool Reverse { get; set; }
}
