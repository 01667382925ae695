/*
 * Backs a WPF view that edits the channel-match lookups between a selected source minilab and a
 * selected target minilab. GetDataAsync loads the pair's rows into MatchChannelLookups and hooks
 * change events that raise the ListChanged dirty flag, then fills the destination choice lists by
 * target type. The import commands merge rows from other minilab pairs, from an import-format
 * dialog or from the MissingChannels bag. Incoming rows match existing ones by source channel or
 * by source size and surface, depending on the source mode. The Save command's CanExecute runs the
 * same validation as OnSave and writes any problem to SaveMessage; OnSave then gives new rows Ids
 * and sends every row to the data layer.
 */
using CommunityToolkit.Mvvm.Input;
using IfCommonData;
using IfCommonData.Matching;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using System.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using IfCommonData.Minilabs;
using System.Collections;
using ImageFlowExpress6.Views;
using ImageFlowData66.Data;
using ImageFlowExpress6.ImportFormats;
using System.Text;
using System.Collections.Concurrent;

namespace ImageFlowExpress6.Matching;
public partial class ChannelMatchViewData : ObservableObject
{
    /// <summary>
    /// The editable rows for the current source and target pair. GetDataAsync appends to this list
    /// and never clears it, and OnSave sends its whole contents.
    /// </summary>
    public SortableBindingList<MatchChannelLookup> MatchChannelLookups { get; } = new SortableBindingList<MatchChannelLookup>();
    /// <summary>
    /// Rows from outside this view, tagged by MinilabSource. Only those whose MinilabSource equals
    /// the selected source minilab's name are offered or imported.
    /// </summary>
    public ConcurrentBag<MatchChannelLookupBase> MissingChannels = new ConcurrentBag<MatchChannelLookupBase>();

    /// <summary>
    /// Dirty flag. Any change re-queries CanSave and CanDelete, and setting it to true clears
    /// SaveMessage through OnListChangedChanged.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    [NotifyCanExecuteChangedFor(nameof(DeleteCommand))]
    private bool _listChanged;

    [ObservableProperty]
    private int _count;

    [ObservableProperty]
    private Minilab _selectedTargetMinilab;

    /// <summary>
    /// Units is derived from this, so changing the source also raises a change notification for
    /// Units.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Units))]
    private Minilab _selectedSourceMinilab;

    /// <summary>
    /// Minilab names loaded by GetDataAsync for the target's type and the source's type.
    /// OnImportInputChannels pairs them up as places to import lookups from.
    /// </summary>
    private IList<string> AlternateOutputMinilabs { get; set; } = new List<string>();
    private IList<string> AlternateInputMinilabs { get; set; } = new List<string>();

    /// <summary>
    /// The source and target channel modes behind every *Enabled and header property in this class.
    /// </summary>
    [ObservableProperty]
    private ChannelSetting _channelModeSource = new ChannelSetting();

    [ObservableProperty]
    private ChannelSetting _channelModeTarget = new ChannelSetting();

    //Save
    public RelayCommand SaveCommand { get; set; }

    /// <summary>
    /// Changing the selection re-queries CanDelete.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(DeleteCommand))]
    private MatchChannelLookup _selectedMatchChannelLookup;


    public RelayCommand DeleteCommand { get; set; }
    public RelayCommand ImportInputChannelsCommand { get; set; }
    public RelayCommand ImportSurelabCommand { get; set; }
    public RelayCommand ImportFormatsCommand { get; set; }

    public RelayCommand ImportMissingChannelsCommand { get; set; }

    [ObservableProperty]
    private string _saveMessage;

    /// <summary>
    /// Set as a side effect of CanImportMissingChannels, so it only updates when that CanExecute is
    /// queried.
    /// </summary>
    [ObservableProperty]
    private Visibility _missingChannelsVisibility;
    public ChannelMatchViewData()
    {
        ImportInputChannelsCommand = new RelayCommand(OnImportInputChannels, CanImportInputChannels);

        SaveCommand = new RelayCommand(OnSave, CanSave);
        DeleteCommand = new RelayCommand(OnDelete, CanDelete);

        ImportSurelabCommand = new RelayCommand(OnImportSurelab, CanImportSurelab);

        ImportFormatsCommand = new RelayCommand(OnImportFormats, CanImportFormats);

        ImportMissingChannelsCommand = new RelayCommand(OnImportMissingChannels, CanImportMissingChannels);

    }

    /// <summary>
    /// Validation runs here as well as in OnSave, so each CanExecute query rewrites SaveMessage
    /// with the first problem found, or with an empty string when there is none.
    /// </summary>
    private bool CanSave()
    {
        if (!ListChanged)
        {
            return false;
        }

        SaveMessage = VerifyLookups();
        if (!string.IsNullOrWhiteSpace(SaveMessage))
        {
            return false;
        }

        SaveMessage = CheckChannels();
        if (!string.IsNullOrWhiteSpace(SaveMessage))
        {
            return false;
        }
        return ListChanged;

    }

    /// <summary>
    /// Bounds used by CheckLength; a destination length must lie in minIn..maxIn inclusive.
    /// </summary>
    private const int minIn = 2;
    private const int maxIn = 50;
    private const int minMm = 50;
    private const int maxMm = 1000;

    /// <summary>
    /// Rejects null, text that double.TryParse cannot read (it uses the current culture), zero, and
    /// anything outside 2..50. For example "4.5" passes, while "60" and "abc" fail.
    /// </summary>
    private bool CheckLength(string length)
    {
        if (length == null)
        {
            return false;
        }
        if (!double.TryParse(length, out double dlen))
        {
            return false;
        }
        if (dlen == 0)
        {
            return false;
        }
        if (dlen > maxIn || dlen < minIn)
        {
            return false;
        }
        return true;
    }


    /// <summary>
    /// async void, so callers cannot await it and an exception thrown after the await is not seen
    /// by the caller. It stops silently if either minilab is unselected and shows the reason
    /// through SaveMessage otherwise.
    /// </summary>
    public async void OnSave()
    {
        if(SelectedSourceMinilab == null)
        {
            return;
        }

        if (SelectedTargetMinilab == null)
        {
            return;
        }

        SaveMessage = VerifyLookups();
        if (!string.IsNullOrWhiteSpace(SaveMessage))
        {
            return;
        }

         SaveMessage = CheckChannels();
        if (!string.IsNullOrWhiteSpace(SaveMessage))
        {
            return;
        }



        // The length check applies only when the target mode has the Length flag. It stops at the
        // first bad row and blanks that row's length, so later rows are not checked until the next
        // save.
        if (DestLengthEnabled)
        {
            foreach(var channel in MatchChannelLookups)
            {
                if (!CheckLength(channel.DestLengthString))
                {
                    MessageBox.Show($"{channel.DestLengthString} is not a valid length ({minIn} to {maxIn})", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    channel.DestLengthString = string.Empty;
                    return;
                }
            }
        }

        // assign new Ids
        foreach (var newitems in MatchChannelLookups.Where(p => p.Id == Guid.Empty))
        {
            newitems.Id = Guid.NewGuid();
        }

        // The data layer takes the base type, so each row is wrapped in a new
        // MatchChannelLookupBase built from it.
        IList<MatchChannelLookupBase> saveMatchChannelLookup = MatchChannelLookups.Select(matchChannelLookup => new MatchChannelLookupBase(matchChannelLookup)).ToList();
        IImageflowData data = new DataV66();
        // A null result means the save failed; any other value is the count of saved items that is
        // reported back.
        int? result = await data.UpdateLookupsAsync(SelectedSourceMinilab.MinilabName, SelectedTargetMinilab.MinilabName, saveMatchChannelLookup);
        if(result != null)
        {
            if(result==1)
            {
                SaveMessage = "1 item saved";
            }
            else
            {
                SaveMessage = $"{result} items saved";
            }
            // Clearing the flag disables Save and re-queries Delete until the list changes again.
            ListChanged = false;
        }
        else
        {
            SaveMessage = "Error while saving data";
        }
    }

    

    /// <summary>
    /// An empty property name in PropertyChanged tells WPF bindings that every property may have
    /// changed, so the view re-reads all the *Enabled and header values.
    /// </summary>
    public void Refresh()
    {
        OnPropertyChanged(string.Empty);
    }

    /// <summary>
    /// Needs SelectedSourceMinilab to be non-null. In channel mode the duplicate key is
    /// SourceChannel. Otherwise it is width, length and surface, e.g. two rows of width "4", length
    /// "6" and surface "Glossy" both give "4x6(Glossy)". Each duplicated key is listed on its own
    /// line before the message.
    /// </summary>
    private string CheckChannels()
    {
        if (SelectedSourceMinilab.ChannelMode.Channel == ChannelMode.Channel)
        {
            var duplicatedChannels = MatchChannelLookups.Select(s => s.SourceChannel).GroupBy(x => x).Where(g => g.Count() > 1).Select(y => y.Key).ToList();
            if (duplicatedChannels.Any())
            {
                StringBuilder dups = new StringBuilder();
                foreach (string channel in duplicatedChannels)
                {
                    dups.AppendLine(channel);
                }

                return $"{dups} Cannot save: Duplicate source channel";
            }
        }
        else
        {
            var duplicatedChannels = MatchChannelLookups.Select(s => $"{s.SourceWidthString}x{s.SourceLengthString}({s.SourceSurface})").GroupBy(x => x).Where(g => g.Count() > 1).Select(y => y.Key).ToList();
            if (duplicatedChannels.Any())
            {
                StringBuilder dups = new StringBuilder();
                foreach (string channel in duplicatedChannels)
                {
                    dups.AppendLine(channel);
                }

                return $"{dups} Cannot save: Duplicate width and length";
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// Returns the first problem found, checking the source columns and then the destination
    /// columns, or an empty string. An empty list always passes. Source checks run only when the
    /// source mode is exactly Channel or exactly Size.
    /// </summary>
    private string VerifyLookups()
    {
        if (SourceChannelEnabled)
        {
            // make sure all source channels are filled in
            var result = MatchChannelLookups.FirstOrDefault(p => string.IsNullOrWhiteSpace(p.SourceChannel));
            if (result != null)
            {
                return $"{result.DestChannel} No source channel";
            }
        }
        else if (SourceSizeEnabled)
        {
            var result = MatchChannelLookups.FirstOrDefault(p => string.IsNullOrWhiteSpace(p.SourceLengthString));
            if (result != null)
            {
                return $"{result.DestChannel} No source length";
            }

            result = MatchChannelLookups.FirstOrDefault(p => string.IsNullOrWhiteSpace(p.SourceWidthString));
            if (result != null)
            {
                return $"{result.DestChannel} No source width";
            }
        }

        // Size uses a flag test and Channel an exact match, so a target whose mode includes the
        // Size flag is checked for sizes and skips the channel check.
        if (DestSizeEnabled)
        {
            if (MatchChannelLookups.Any(p => string.IsNullOrWhiteSpace(p.DestWidthString)))
            {
                return $"There is a blank width";
            }
            if (MatchChannelLookups.Any(p => string.IsNullOrWhiteSpace(p.DestLengthString)))
            {
                return $"There is a blank length";
            }
        }
        else if (DestChannelEnabled)
        {
            if (MatchChannelLookups.Any(p => string.IsNullOrWhiteSpace(p.DestChannel)))
            {
                return "There is a blank destination channel";
            }
        }
        return string.Empty;
    }
    /// <summary>
    /// Asks about each alternate input and output pair in turn, skipping the pair being edited. Yes
    /// imports that pair and stops after the first pair that returns rows. No moves on to the next
    /// pair, and Cancel stops. If a fetch fails or comes back empty, a message is shown and the
    /// next pair is offered.
    /// </summary>
    private async void OnImportInputChannels()
    {
        foreach (string alternateInput in AlternateInputMinilabs)
        {
            foreach (var alternateOutput in AlternateOutputMinilabs)
            {
                if(alternateOutput == SelectedTargetMinilab.MinilabName && alternateInput == SelectedSourceMinilab.MinilabName)
                {
                    continue;
                }
                var result = MessageBox.Show($"Import sizes from {alternateInput} to {SelectedSourceMinilab.MinilabName} - {alternateOutput}", "Import", MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Yes);

                if (result == MessageBoxResult.Yes)
                {
                    IImageflowData data = new DataV66();
                    List<MatchChannelLookupBase> matchChannels = await data.GetLookupsAsync(alternateInput, alternateOutput);
                    if (matchChannels == null)
                    {
                        MessageBox.Show("There was an error retrieving data", "Matching", MessageBoxButton.OK, MessageBoxImage.Information);
                        continue;
                    }
                    if (!matchChannels.Any())
                    {
                        MessageBox.Show("No items found", "Matching", MessageBoxButton.OK, MessageBoxImage.Information);
                        continue;
                    }
                    foreach (MatchChannelLookupBase matchChannel in matchChannels)
                    {
                        // Uses the one-argument overload, so in size mode a matching row is
                        // overwritten field by field.
                        AddMatchChannelLookup(matchChannel);
                    }
                    return;
                }
                if (result == MessageBoxResult.Cancel)
                {
                    return;
                }
            }
        }
    }

    /// <summary>
    /// True when at least one alternate input name differs from the selected source's name, so the
    /// list holds more than the current source alone.
    /// </summary>
    private bool CanImportInputChannels()
    {
        return AlternateInputMinilabs.Any(p => p != SelectedSourceMinilab?.MinilabName);
    }

    private bool CanDelete()
    {
        if (SelectedMatchChannelLookup != null)
        {
            return true;
        }
        return false;
    }

    private void OnDelete()
    {
        if (SelectedMatchChannelLookup != null)
        {
            // Removing a row raises the list's ListChanged event, which marks the list dirty once
            // GetDataAsync has hooked the handler.
            MatchChannelLookups.Remove(SelectedMatchChannelLookup);

        }
    }

    private bool CanImportSurelab()
    {
        return SelectedTargetMinilab?.MinilabType == "S";
    }

    /// <summary>
    /// Opens the import dialog with no folder and the "OC" type, then merges whatever it left in
    /// ImportViewData.SizeCollection. Any incoming size that matched a row but carried no preset is
    /// counted as a duplicate and listed for the user.
    /// </summary>
    private void OnImportSurelab()
    {
        if(new ImportFormats.ImportFormats(null, "OC").ShowDialog() == true)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var size in ImportViewData.SizeCollection)
            {
                AddMatchChannelLookup(size, out bool isDup);
                if(isDup)
                {
                    sb.AppendLine($"{size.SourceWidth}x{size.SourceLength} {size.SourceSurface} Preset:{size.DestChannel}");
                }
            }
            SaveMessage = "Sizes imported";

            if (sb.Length > 0)
            {
                MessageBox.Show($"These sizes are duplicated in the import and only one item was imported:{Environment.NewLine} {sb.ToString()}{Environment.NewLine}Edit the Preset if it is incorrect.", "Dupicate sizes", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
    }


    private bool CanImportFormats()
    {
        return true;
    }


    /// <summary>
    /// Does nothing without a source folder. Duplicates reported through isDup are ignored here,
    /// unlike in OnImportSurelab.
    /// </summary>
    private void OnImportFormats()
    {
        if (SelectedSourceMinilab?.Folder != null)
        {
            if (new ImportFormats.ImportFormats(SelectedSourceMinilab.Folder, SelectedSourceMinilab.MinilabType).ShowDialog() == true)
            {
                foreach (var size in ImportViewData.SizeCollection)
                {
                    AddMatchChannelLookup(size, out bool isDup);
                }
            }
        }
    }

    /// <summary>
    /// The visibility side effect keeps the missing-channels control hidden whenever no entry
    /// belongs to the current source.
    /// </summary>
    private bool CanImportMissingChannels()
    {
        bool result = false;
        if (MissingChannels.Any())
        {
            result = MissingChannels.Where(p => p.MinilabSource == SelectedSourceMinilab?.MinilabName).Any();
        }
        MissingChannelsVisibility = result? Visibility.Visible: Visibility.Collapsed; 
        return result;
    }

    /// <summary>
    /// Only the missing channels of the current source are added, as CanExecute counts them.
    /// </summary>
    private void OnImportMissingChannels()
    {
        foreach (var missingChannel in MissingChannels.Where(p => p.MinilabSource == SelectedSourceMinilab?.MinilabName))
        {
            AddMatchChannelLookup(missingChannel, out bool isDup);
        }
    }

    /// <summary>
    /// A row matches on SourceChannel in channel mode, and on length, width and surface otherwise.
    /// An imported row is a new row of this pair, so it gets an empty Id and a new one on save.
    /// In channel mode only a non-empty DestChannel overwrites an existing row. In size mode every
    /// field of the matching row is replaced.
    /// </summary>
    private void AddMatchChannelLookup(MatchChannelLookupBase matchChannelLookupBase)
    {
        if(SourceChannelEnabled)
        {
            // FirstOrDefault means only the first row with the same source channel is updated, if
            // the list already holds duplicates.
            var existingMatch = MatchChannelLookups.Where(p => p.SourceChannel == matchChannelLookupBase.SourceChannel).FirstOrDefault();
            if (existingMatch == null)
            {
                MatchChannelLookup matchChannel = new MatchChannelLookup(matchChannelLookupBase) { Id = Guid.Empty };
                MatchChannelLookups.Add(matchChannel);
            }
            else
            {
                if (!string.IsNullOrEmpty(matchChannelLookupBase.DestChannel))
                {
                    existingMatch.DestChannel = matchChannelLookupBase.DestChannel;
                }
            }
        }
        else
        {
            var existingMatch = MatchChannelLookups.Where(p => p.SourceLengthString == matchChannelLookupBase.SourceLengthString && p.SourceWidthString == matchChannelLookupBase.SourceWidthString && p.SourceSurface == matchChannelLookupBase.SourceSurface).FirstOrDefault();
            if (existingMatch == null)
            {
                MatchChannelLookup matchChannel = new MatchChannelLookup(matchChannelLookupBase) { Id = Guid.Empty };
                MatchChannelLookups.Add(matchChannel);
            }
            else
            {
                UpdateMatchChannelLookup(existingMatch, matchChannelLookupBase);
            }
        }
    }

    /// <summary>
    /// Copies every source and destination field onto the existing row but keeps its Id, so saving
    /// updates that stored row instead of adding a new one.
    /// </summary>
    private void UpdateMatchChannelLookup(MatchChannelLookup matchchannel, MatchChannelLookupBase matchChannelLookupBase)
    {

        matchchannel.SourceChannel = matchChannelLookupBase.SourceChannel;
        matchchannel.SourceLengthString = matchChannelLookupBase.SourceLengthString;
        matchchannel.SourceWidthString = matchChannelLookupBase.SourceWidthString;
        matchchannel.SourceSurface = matchChannelLookupBase.SourceSurface;
        matchchannel.DestWidthString = matchChannelLookupBase.DestWidthString;
        matchchannel.DestLengthString = matchChannelLookupBase.DestLengthString;
        matchchannel.DestSurface = matchChannelLookupBase.DestSurface;
        matchchannel.DestChannel = matchChannelLookupBase.DestChannel;
        matchchannel.DestPrinter = matchChannelLookupBase.DestPrinter;
        if (!string.IsNullOrEmpty(matchChannelLookupBase.DestChannel))
        {
            matchchannel.DestChannel = matchChannelLookupBase.DestChannel;
        }
    }

    /// <summary>
    /// New rows are built only from the source fields and DestChannel, with the destination size,
    /// surface and printer left null. The source channel is kept only when the source matches by
    /// channel; a size source's row has none, or it would be matched by channel. An existing match
    /// with an empty incoming DestChannel is reported through isDup and left unchanged.
    /// </summary>
    private void AddMatchChannelLookup(MatchChannelLookupBase newchannel, out bool isDup)
    {
        // Defaults to false, so a newly added row or an updated row reports no duplicate.
        isDup = false;
        MatchChannelLookup existingMatch;
        if (SourceChannelEnabled)
        {
            existingMatch = MatchChannelLookups.Where(p => p.SourceChannel == newchannel.SourceChannel).FirstOrDefault();
        }
        else
        {
            existingMatch = MatchChannelLookups.Where(p => p.SourceLengthString == newchannel.SourceLengthString && p.SourceWidthString == newchannel.SourceWidthString && p.SourceSurface == newchannel.SourceSurface).FirstOrDefault();
        }
        if (existingMatch == null)
        {
            // The source length and width come from the numeric SourceLength and SourceWidth
            // turned into text, while matching above compares the string fields.
            MatchChannelLookup matchChannel = new MatchChannelLookup(newchannel.SourceLength.ToString(), newchannel.SourceWidth.ToString(), newchannel.SourceSurface, SourceChannelEnabled ? newchannel.SourceChannel : null, newchannel.DestChannel, null, null, null, null);
            MatchChannelLookups.Add(matchChannel);
        }
        else
        {
            if (!string.IsNullOrEmpty(newchannel.DestChannel))
            {
                existingMatch.DestChannel = newchannel.DestChannel;
            }
            else
            {
                isDup = true;
            }
        }
    }

    /// <summary>
    /// The list handler is detached first so that loading rows does not mark the list dirty, and so
    /// that repeated calls never attach it twice. On an early return it stays detached.
    /// </summary>
    public async Task GetDataAsync()
    {
        MatchChannelLookups.ListChanged -= MatchChannelLookups_ListChanged;
        if (SelectedTargetMinilab == null || SelectedSourceMinilab == null)
        {
            return;
        }

        IImageflowData data = new DataV66();
       
        // Loads the stored rows synchronously; only the alternate-name lookups below are awaited.
        IList<MatchChannelLookupBase> baseMatches = data.GetLookupsWithChannelsList(SelectedSourceMinilab.MinilabName, SelectedTargetMinilab.MinilabName);

        List<MatchChannelLookup> matches = new List<MatchChannelLookup>();
        foreach (var bm in baseMatches)
        {
            MatchChannelLookup match = new MatchChannelLookup(bm);
            matches.Add(match);
        }
        // Rows are shown in DestChannelInt order. Each loaded row's own PropertyChanged marks the
        // list dirty when it is edited.
        foreach (var m in matches.OrderBy(p => p.DestChannelInt))
        {
            MatchChannelLookups.Add(m);
            m.PropertyChanged += ChannelLookup_PropertyChanged;
        }

        AlternateOutputMinilabs = await data.OutputNamesAlternateAsync(SelectedTargetMinilab.MinilabType);
        AlternateInputMinilabs = await data.InputNamesAlternateAsync(SelectedSourceMinilab.MinilabType);
        // The alternate input names were just replaced, so the import command's enabled state is
        // re-queried.
        ImportInputChannelsCommand.NotifyCanExecuteChanged();

        Count = MatchChannelLookups.Count;

        // Target types S, 7, 8 and W get destination width or channel lists, and type 7 also gets
        // its printer list.
        if (SelectedTargetMinilab.MinilabType == "S" || SelectedTargetMinilab.MinilabType == "7" || SelectedTargetMinilab.MinilabType == "8" || SelectedTargetMinilab.MinilabType == "W")
        {
            await GetWidths();
        }

        if (SelectedTargetMinilab.MinilabType == "7")
        {
            await GetSldPrinters();
        }
        // Attached only after loading, so from now on every add, remove or item change marks the
        // list dirty.
        MatchChannelLookups.ListChanged += MatchChannelLookups_ListChanged;

    }


    private void ChannelLookup_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        ListChanged = true;
    }

    /// <summary>
    /// Returns " (mm)" for source types H and A and an empty string otherwise, including when no
    /// source is selected.
    /// </summary>
    public string Units
    {

        get
        {
            if (SelectedSourceMinilab == null)
            {
                return string.Empty;
            }
            if (SelectedSourceMinilab.MinilabType == "H")
            {
                return " (mm)";
            }
            if (SelectedSourceMinilab.MinilabType == "A")
            {
                return " (mm)";
            }
            return string.Empty;
        }
    }
    /// <summary>
    /// Types S and 7 get a fixed width list plus the shared surface list. S keys widths in
    /// millimetres with "0" and "A4" added, while 7 keys the same sizes by inch number. Types 8 and
    /// W instead load a destination channel list from the data layer for the target minilab's Id.
    /// </summary>
    private async Task GetWidths()
    {
        if (SelectedTargetMinilab == null)
        {
            return;
        }
        string minilabType = SelectedTargetMinilab.MinilabType;
        if (minilabType == "S")
        {
            DestWidthList = new Dictionary<string, string>();
            DestWidthList.Add("0", "--");
            DestWidthList.Add("102", "102mm (4inch)");
            DestWidthList.Add("127", "127mm (5inch)");
            DestWidthList.Add("152", "152mm (6inch)");
            DestWidthList.Add("203", "203mm (8inch)");
            DestWidthList.Add("254", "254mm (10inch)");
            DestWidthList.Add("305", "305mm (12inch)");
            DestWidthList.Add("A4", "A4");
            GetD3000Surfaces();
        }
        else if (minilabType == "7")
        {
            DestWidthList = new Dictionary<string, string>();
            DestWidthList.Add("4", "102mm (4inch)");
            DestWidthList.Add("5", "127mm (5inch)");
            DestWidthList.Add("6", "152mm (6inch)");
            DestWidthList.Add("8", "203mm (8inch)");
            GetD3000Surfaces();
        }
        else if(minilabType == "8")
        {
            DestChannelList = new Dictionary<string, string>();
            DestChannelList = await new DataV66().Sld3000PrintChannels(SelectedTargetMinilab.MinilabId);
        }
        else if (minilabType == "W")
        {
            DestChannelList = new Dictionary<string, string>();
            DestChannelList = await new DataV66().WinPrinterChannels(SelectedTargetMinilab.MinilabId);
        }

    }

    /// <summary>
    /// DestSurfaceList is static, so replacing it here changes it for every instance of this class.
    /// </summary>
    private void GetD3000Surfaces()
    {
        DestSurfaceList = new Dictionary<string, string>();
        DestSurfaceList.Add("0", "--");
        DestSurfaceList.Add("1", "Glossy");
        DestSurfaceList.Add("2", "Lustre");
        DestSurfaceList.Add("3", "Matte");
    }
    /// <summary>
    /// "---" is always the first entry, ahead of the printers returned for the target minilab. The
    /// list is static and shared across instances.
    /// </summary>
    private async Task GetSldPrinters()
    {
        if (SelectedTargetMinilab == null)
        {
            return;
        }

        DestPrinterList = new List<string>();

        DestPrinterList.Add("---");
        var printers = await new DataV66().GetSldPrinters(SelectedTargetMinilab.MinilabId);
        foreach (string printer in printers)
        {
            DestPrinterList.Add(printer);
        }
    }

    /// <summary>
    /// The source properties compare modes for exact equality, while most destination properties
    /// test flags. A target whose mode includes both Size and Length therefore has DestSizeEnabled
    /// and DestLengthEnabled both true.
    /// </summary>
    public bool SourceChannelEnabled
    {
        get
        {
            return ChannelModeSource.Channel == ChannelMode.Channel;
        }
    }
    public bool SourceSizeEnabled
    {
        get
        {
            return ChannelModeSource.Channel == ChannelMode.Size;
        }
    }

    public bool SourceSurfaceEnabled
    {
        get
        {
            return ChannelModeSource.IsSurface;
        }
    }

    public bool DestSizeEnabled
    {
        get
        {
            return ChannelModeTarget.Channel.HasFlag(ChannelMode.Size);
        }
    }

    public bool DestSurfaceEnabled
    {
        get
        {
            return ChannelModeTarget.IsSurface;
        }
    }
    public bool DestPrinterEnabled
    {

        get
        {
            return ChannelModeTarget.IsPrinter;
        }
    }
    public bool DestLengthEnabled
    {
        get
        {
            return ChannelModeTarget.Channel.HasFlag(ChannelMode.Length);
        }
    }

    /// <summary>
    /// True only when the target mode is exactly Channel, unlike the flag tests around it.
    /// </summary>
    public bool DestChannelEnabled
    {
        get
        {
            return ChannelModeTarget.Channel == ChannelMode.Channel;
        }
    }
    public bool DestChannelListEnabled
    {
        get
        {
            return ChannelModeTarget.Channel.HasFlag(ChannelMode.ChannelList);
        }
    }

    public bool DestWidthListEnabled
    {
        get
        {
            return ChannelModeTarget.Channel.HasFlag(ChannelMode.WidthList);
        }
    }

    // Headers for different settings
    public string DestChannelHeader
    {
        get
        {
            return ChannelModeTarget.Header;
        }
    }

    /// <summary>
    /// required, so every object initializer that creates this class must set both lists. GetWidths
    /// may replace them later.
    /// </summary>
    public required Dictionary<string, string> DestChannelList { get; set; }
    public required Dictionary<string, string> DestWidthList{ get; set; }
    public static Dictionary<string, string> DestSurfaceList { get; set; } = new Dictionary<string, string>();

    public string SourceChannelHeader
    {
        get
        {
            return ChannelModeSource.Header;
        }
    }
    /// <summary>
    /// Wraps the source mode's header in parentheses, e.g. a header "mm" gives "Width (mm)".
    /// </summary>
    public string SourceWidthHeader
    {
        get
        {
            return "Width (" + ChannelModeSource.Header + ")";
        }
    }
    public string SourceLengthHeader
    {
        get
        {
            return "Length (" + ChannelModeSource.Header + ")";
        }
    }
    public string DestWidthHeader
    {
        get
        {
            return "Width";
        }
    }

    public string DestLengthHeader
    {
        get
        {
            return "Length(ins)";
        }
    }

    public static IList<string> DestPrinterList { get; set; } = new List<string>();

    /// <summary>
    /// Reading this property writes SaveMessage for a missing channel, a missing size or a
    /// duplicate. In channel-list mode it returns after the channel check and skips the duplicate
    /// check. Every other non-Channel mode needs both a destination length and width.
    /// </summary>
    public bool IsValid 
    { 
        get 
        {
            if (DestChannelEnabled)
            {
                if (MatchChannelLookups.Any(p => string.IsNullOrWhiteSpace(p.DestChannel)))
                {
                    SaveMessage = "Missing channel";
                    return false;
                }
            }
            if(DestChannelListEnabled)
            {
                if (MatchChannelLookups.Any(p => string.IsNullOrWhiteSpace(p.DestChannel)))
                {
                    return false;
                }
                return true;
            }
            if (!DestChannelEnabled)
            {
                if (MatchChannelLookups.Any(p => string.IsNullOrWhiteSpace(p.DestLengthString) || string.IsNullOrWhiteSpace(p.DestWidthString)))
                {
                    SaveMessage = "Missing size";
                    return false;
                }
            }

            SaveMessage = CheckChannels();
            if(!string.IsNullOrWhiteSpace(SaveMessage))
            {
                return false;
            }
            return true;
        }
    }
    /// <summary>
    /// Setting the flag to false first means the following true is always a real change, so each
    /// list event raises the notifications again. That re-queries Save and Delete and clears
    /// SaveMessage. Count is kept in step with the list.
    /// </summary>
    private void MatchChannelLookups_ListChanged(object? sender, ListChangedEventArgs e)
    {
        if(ListChanged)
        {
            ListChanged = false;
        }
        ListChanged = true;
        Count = MatchChannelLookups.Count;
    }

    /// <summary>
    /// Generated hook for the ListChanged property. A fresh edit clears the previous save or
    /// validation message.
    /// </summary>
    partial void OnListChangedChanged(bool value)
    {
        if(value)
        {
            SaveMessage = string.Empty;
        }
    }

}
