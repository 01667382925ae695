using System.Reflection;

namespace ImageFlowExpress6.AppVersion;

/// <summary>
/// The program's version, as sent with error reports.
/// </summary>
public static class Version
{
    public static string GetVersion => Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? string.Empty;
}
