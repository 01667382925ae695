/*
 * A window for matching channels between a source and a target minilab. The constructor stores the
 * two minilabs and an optional bag of missing channels, and takes the view data object from the
 * window resources. On load, these values are pushed into that view data. The window then awaits
 * its data load, copies both channel modes, re-queries the import commands and refreshes the view.
 * The close button asks whether to save only when the view data reports a changed list.
 */
using IfCommonData.Matching;
using IfCommonData.Minilabs;
using System.Collections.Concurrent;
using System.Windows;

namespace ImageFlowExpress6.Matching;

/// <summary>
///     Interaction logic for ChannelMatch.xaml
/// </summary>
public sealed partial class ChannelMatch
{
    private readonly Minilab _selectedSourceMinilab;
    private readonly Minilab _selectedTargetMinilab;
    private readonly ConcurrentBag<MatchChannelLookupBase> _missingChannels;

    private readonly ChannelMatchViewData _channelMatchViewData;

    /// <summary>
    /// Sets no fields. Only the public constructor supplies the minilabs, the missing channels and
    /// the view data that Window_Loaded reads.
    /// </summary>
    private ChannelMatch()
    {
    }

    public ChannelMatch(ConcurrentBag<MatchChannelLookupBase> missingChannels, Minilab selectedSource,
                        Minilab selectedTarget)
    {
        InitializeComponent();
        _missingChannels = missingChannels;
        _selectedSourceMinilab = selectedSource;
        _selectedTargetMinilab = selectedTarget;
        // The `as` cast gives null when the resource is of another type, so every later use of the
        // view data depends on this key holding a ChannelMatchViewData.
        _channelMatchViewData = Resources["ChannelMatchViewData"] as ChannelMatchViewData;
    }

    private async void Window_Loaded(object sender, RoutedEventArgs e)
    {
        _channelMatchViewData.SelectedTargetMinilab = this._selectedTargetMinilab;
        // The Surelab import command's ability to run is re-queried only after the target minilab
        // has been set, so it sees the new target.
        _channelMatchViewData.ImportSurelabCommand.NotifyCanExecuteChanged();
        _channelMatchViewData.SelectedSourceMinilab = this._selectedSourceMinilab;
        // The data load is awaited before the channel modes and missing channels are assigned.
        // Because the handler is async void, an exception here surfaces on the dispatcher rather
        // than to a caller.
        await _channelMatchViewData.GetDataAsync();
        _channelMatchViewData.ChannelModeTarget = _selectedTargetMinilab.ChannelMode;
        _channelMatchViewData.ChannelModeSource = _selectedSourceMinilab.ChannelMode;
        // A null bag leaves whatever MissingChannels the view data already holds.
        if (_missingChannels != null)
        {
            _channelMatchViewData.MissingChannels = _missingChannels;
        }
        _channelMatchViewData.ImportMissingChannelsCommand.NotifyCanExecuteChanged();
        _channelMatchViewData.Refresh();
    }

    private void OnClose()
    {
        // With no changes the window closes at once. No closes without saving. Cancel keeps the
        // window open. Yes saves only when IsValid holds; invalid data shows an error and keeps
        // the window open.
        if (_channelMatchViewData.ListChanged)
        {
            MessageBoxResult result = MessageBox.Show("Save before closing?", "Close", MessageBoxButton.YesNoCancel,
                                                      MessageBoxImage.Question);
            switch (result)
            {
                case MessageBoxResult.No:
                    break;
                case MessageBoxResult.Cancel:
                    return;
                case MessageBoxResult.Yes:
                    if (!_channelMatchViewData.IsValid)
                    {
                        MessageBox.Show("There is invalid data that should be fixed", "Close", MessageBoxButton.OK,
                                        MessageBoxImage.Error);
                        return;
                    }
                    else
                    {
                        _channelMatchViewData.OnSave();
                    }

                    break;
            }
        }
        Close();
    }

    private void ButtonClose_OnClick(object sender, RoutedEventArgs e)
    {
        OnClose();
    }
}
