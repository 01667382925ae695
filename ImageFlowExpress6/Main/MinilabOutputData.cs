using System.Collections.ObjectModel;
using IfCommonData.Minilabs;

namespace ImageFlowExpress6.Main;

/// <summary>
/// The loaded sources and targets, shared by the watchers, the printer matching and the screens.
/// </summary>
public static class MinilabOutputData
{
    public static ObservableCollection<MinilabInput> SourceMinilabs { get; } = new();

    public static ObservableCollection<MinilabOutput> TargetOutputs { get; } = new();
}
