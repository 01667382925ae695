/*
 * Holds three bindable flags for the import grid; SizeEnabled is the inverse of
 * SourceChannelEnabled, so changing that flag also raises a change notice for SizeEnabled.
 */
using CommunityToolkit.Mvvm.ComponentModel;

// ReSharper disable CheckNamespace

namespace ImageFlowExpress6.ImportFormats;

public partial class DatagridProperties : ObservableObject
{
    [ObservableProperty, NotifyPropertyChangedFor(nameof(SizeEnabled))]
    private bool _sourceChannelEnabled;

    [ObservableProperty]
    private bool _destChannelEnabled;

    [ObservableProperty]
    private bool _destPresetEnabled;

    public bool SizeEnabled => !SourceChannelEnabled;
}
