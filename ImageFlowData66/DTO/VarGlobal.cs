namespace ImageFlowData66.DTO;

/// <summary>
/// Values shared by the whole data layer. TargetFolder is the folder that a minilab output created
/// by SetMinilabOutput writes its target files to.
/// </summary>
public static class VarGlobal
{
    public static string TargetFolder = string.Empty;
}
