namespace IfCommonData.Upgrade;

/// <summary>
/// The result of one upgrade or restore step: what was copied and whether it succeeded.
/// </summary>
public class UpgradeReport
{
    public UpgradeReport(string item, bool success)
    {
        Item = item;
        Success = success;
    }

    public string Item { get; }
    public bool Success { get; }
}
