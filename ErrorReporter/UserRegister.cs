/*
 * UserId holds the process-wide user name and version that Errors copies into each outgoing
 * report. UserRegister is the activation request body, and RegisterAction tags each alert.
 */
namespace ErrorReporter;

public static class UserId
{
    public static string UserName { get; set; } = string.Empty;
    public static string Version { get; set; } = string.Empty;
}

public class UserRegister
{
    public string UserName { get; set; }
    public string RegType { get; set; } = "IF";
    public string BoxDetails { get; set; }
    public string? Key { get; set; }
    public Guid Guid { get; set; }
    public bool Reset { get; set; } = false;
}

public enum RegisterAction
{
    Cancel,
    Activate,
    Deactivate,
    NoDemoClick
}
