/*
 * View model for an import dialog. It collects source sizes or channels in one of several formats,
 * chosen by FileType, and adds them to a shared SizeCollection, while setting the editable-column
 * flags on DatagridProperties. FolderCommand lets the user choose Folder, and DataCommand then
 * scans it (for "OC" it asks for a file instead). ImportCommand and CloseCommand raise CloseEvent
 * with true or false. Because SizeCollection is static, entries persist across instances and
 * repeated scans, and most formats add only entries that are not already present.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Forms;
using System.Xml.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ErrorReporter;
using IfCommonData.Matching;
using Serilog;
using TextFileReader;
using MessageBox = System.Windows.MessageBox;

namespace ImageFlowExpress6.ImportFormats
{
    public partial class ImportViewData : ObservableObject
    {
        /// <summary>
        /// Shared by every instance and never cleared in this class. Rows from earlier scans stay,
        /// and duplicate checks run against everything already collected.
        /// </summary>
        public static ObservableCollection<MatchChannelLookupBase> SizeCollection { get; } = [];
        /// <summary>
        /// Must be set in the object initializer, because every scan branch writes its flags.
        /// </summary>
        public required DatagridProperties DatagridProperties;

        #region ObservableObjectProperties

        /// <summary>
        /// The generated Folder property is the root that every format except "OC" reads from.
        /// </summary>
        [ObservableProperty] private string? _folder;

        #endregion ObservableObjectProperties

        #region RelayCommands

        public RelayCommand CloseCommand { get; }
        public RelayCommand<object> FolderCommand { get; }
        public RelayCommand DataCommand { get; }
        public RelayCommand ImportCommand { get; }

        #endregion RelayCommands

        /// <summary>
        /// A format code that selects the branch in OnData and SetFormats. An unrecognised code
        /// matches no branch.
        /// </summary>
        public string FileType = string.Empty;

        public ImportViewData()
        {
            CloseCommand = new RelayCommand(OnClose, CanClose);
            FolderCommand = new RelayCommand<object>(OnFolder, CanFolder);
            DataCommand = new RelayCommand(OnData, CanData);
            ImportCommand = new RelayCommand(OnImport, CanImport);
        }

        #region Command functions

        private bool CanImport()
        {
            return true;
        }

        /// <summary>
        /// Signals acceptance: CloseEvent handlers receive true.
        /// </summary>
        private void OnImport()
        {
            OnCloseEvent(true);
        }

        private bool CanFolder(object command)
        {
            // Folder selection is disabled for "OC", which picks a file in OnData instead.
            return FileType != "OC";
        }

        private bool CanData()
        {
            return true;
        }

        private void OnFolder(object command)
        {
            // Only the command parameter "change" opens the dialog; null or any other value does
            // nothing.
            if (command as string != "change")
            {
                return;
            }

            using var dlg = new FolderBrowserDialog();
            // Starts the browser at the current folder when one is set.
            if (Folder is not null)
            {
                dlg.SelectedPath = Folder;
            }

            var result = dlg.ShowDialog();
            // Cancelling leaves Folder unchanged.
            if (result == DialogResult.OK)
            {
                Folder = dlg.SelectedPath;
            }
        }

        private void OnData()
        {
            // Every type except "OC" reads from Folder; with no folder their run is skipped, while
            // "OC" picks its own file.
            if (string.IsNullOrEmpty(Folder) && FileType != "OC")
            {
                return;
            }

            // Any exception thrown by the branches below is shown in a warning box rather than
            // propagated.
            try
            {
                switch (FileType)
                {
                    case "F":
                        DatagridProperties.SourceChannelEnabled = true;
                        DatagridProperties.DestChannelEnabled = false;
                        // Channel names come from every top-level subfolder. The Any check also
                        // skips names repeated within this same scan, because each new name is
                        // added before the next one is checked.
                        foreach (var channel in GetC8Channels(Folder))
                        {
                            if (SizeCollection.Any(x => x.SourceChannel == channel))
                            {
                                continue;
                            }

                            var mcl = new MatchChannelLookupBase(channel);
                            SizeCollection.Add(mcl);
                        }

                        break;

                    case "N":
                        DatagridProperties.SourceChannelEnabled = true;
                        DatagridProperties.DestChannelEnabled = false;
                        // Each top-level subfolder is read as one order, and its channel is added
                        // once. Subfolders that give no order are skipped.
                        var folderlist = Directory.EnumerateDirectories(Folder, "*.*", SearchOption.TopDirectoryOnly);
                        foreach (var folderpath in folderlist)
                        {
                            var reader = new NoritsuMrkReader();
                            var order = reader.GetOrder(folderpath, out _);
                            var channel = order?.Channel;

                            if (order is not null && !SizeCollection.Where(x => x.SourceChannel == channel).Any())
                            {
                                var mcl = new MatchChannelLookupBase(channel);
                                SizeCollection.Add(mcl);
                            }
                        }

                        break;

                    case "H":
                        DatagridProperties.SourceChannelEnabled = false;
                        DatagridProperties.DestChannelEnabled = false;
                        // The whole Nhf scan runs before anything is added. Duplicates are judged
                        // by width and length together, so a second 102 x 152 size with a
                        // different surface is still skipped.
                        foreach (var mc in NoritsuNhfChannels(Folder))
                        {
                            if (!SizeCollection.Where(p => (p.SourceWidth.Equals(mc.SourceWidth))
                                && p.SourceLength.Equals(mc.SourceLength))
                                    .Any())
                            {
                                SizeCollection.Add(item: mc);
                            }
                        }

                        break;

                    case "M":
                        DatagridProperties.DestChannelEnabled = false;
                        // Searches every level for xml files and reads the folder that holds each
                        // one, so a folder with several xml files is read once per file; the size
                        // check keeps the rows unique.
                        var filelist = Directory.EnumerateFiles(Folder, "*.xml", SearchOption.AllDirectories);
                        foreach (var imagefile in filelist)
                        {
                            string imagefolder = Path.GetDirectoryName(imagefile) ?? string.Empty;
                            // folder that contains the xml data file
                            ImageflowReader imageflowReader = new();
                            IfCommonData.PrintOrders.PrintOrder? order;
                            try
                            {
                                order = imageflowReader.GetOrder(imagefolder);
                            }
                            catch (Exception ex)
                            {
                                // A folder that fails to decode is only logged and skipped, and
                                // the user sees no message for it.
                                Log.Error(ex, messageTemplate:"{message} {file}", "Cannot decode", imagefile);
                                continue;
                            }

                            if (!order.PrintJobs.Any())
                            {
                                continue;
                            }

                            // Only the first print job's size is used. It is read from WidthIn and
                            // LengthIn, while "H" uses the millimetre properties.
                            var wid = order.PrintJobs[0].WidthIn;
                            var len = order.PrintJobs[0].LengthIn;
                            if (wid is null || len is null)
                            {
                                continue;
                            }

                            // The source-channel column is disabled only once a usable order is
                            // found. If none is found, the flag is left as it was.
                            DatagridProperties.SourceChannelEnabled = false;
                            if (SizeCollection.Where(p => p.SourceLength == len && p.SourceWidth == wid).Any())
                            {
                                continue;
                            }

                            var mc = new MatchChannelLookupBase((double)wid, (double)len) { SourceSurface = order.Surface };
                            SizeCollection.Add(item: mc);
                        }

                        break;

                    case "OC":
                        var openFileDialog = new OpenFileDialog();
                        // Cancelling breaks out of the switch, so the "Nothing found" check below
                        // still runs and shows its box if the collection is empty.
                        if (openFileDialog.ShowDialog() != DialogResult.OK)
                        {
                            break;
                        }

                        DatagridProperties.DestPresetEnabled = true;
                        DatagridProperties.SourceChannelEnabled = false;
                        DatagridProperties.DestChannelEnabled = true;
                        var surelabLookups =
                            SurelabPresetReader.GetPresetLookups(openFileDialog.FileName);
                        if (surelabLookups.Any())
                        {
                            // Presets are added without a duplicate check, so reading the same
                            // file twice doubles the rows.
                            foreach (var mc in surelabLookups)
                            {
                                SizeCollection.Add(mc);
                            }

                            break;
                        }

                        // When the collection is also empty, this is followed by the "Nothing
                        // found" box below.
                        MessageBox.Show("No presets found!");
                        break;

                    case "Z":
                        DatagridProperties.SourceChannelEnabled = true;
                        DatagridProperties.DestChannelEnabled = false;
                        List<string> hotfolders;
                        try
                        {
                            hotfolders = HotFolderReader.GetAllFolders(Folder);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(messageBoxText: "Failure: " + ex.Message, caption: "Error",
                                MessageBoxButton.OK, MessageBoxImage.Warning);
                            // Returning here skips the "Nothing found" check, unlike every other
                            // exit from the switch.
                            return;
                        }

                        foreach (var folder in hotfolders)
                        {
                            if (SizeCollection.Where(p => p.SourceChannel == folder).Any())
                            {
                                continue;
                            }

                            var mcl = new MatchChannelLookupBase(folder);
                            SizeCollection.Add(mcl);
                        }

                        break;

                    case "Y":
                        DatagridProperties.SourceChannelEnabled = false;
                        DatagridProperties.DestChannelEnabled = false;
                        // Sizes are added without a duplicate check.
                        foreach (var dims in FileDetails.GetSizes(Folder))
                        {
                            SizeCollection.Add(new MatchChannelLookupBase(dims.Width, dims.Height));
                        }

                        break;

                }
                // Checks the whole shared collection rather than this scan's results. A scan that
                // finds nothing, after earlier scans found rows, shows no message, and a format
                // with no branch here (such as "D") reaches this check directly.
                if (!SizeCollection.Any())
                {
                    MessageBox.Show(messageBoxText: "Nothing found", caption: "Result",
                        MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                MessageBox.Show(ex.Message, caption: "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (PathTooLongException ex)
            {
                MessageBox.Show(ex.Message, caption: "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, caption: "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private bool CanClose()
        {
            return true;
        }

        private void OnClose()
        {
            OnCloseEvent(false);
        }
        #endregion Command functions

        /// <summary>
        /// Sets the column flags for a format without scanning. It covers "D", which OnData has no
        /// branch for, and leaves the flags untouched for "N" and "OC".
        /// </summary>
        public void SetFormats()
        {
            switch (FileType)
            {
                case "F":
                    DatagridProperties.SourceChannelEnabled = true;
                    DatagridProperties.DestChannelEnabled = false;
                    break;
                case "D":
                    DatagridProperties.SourceChannelEnabled = true;
                    DatagridProperties.DestChannelEnabled = false;
                    break;
                case "H":
                    DatagridProperties.SourceChannelEnabled = false;
                    DatagridProperties.DestChannelEnabled = false;
                    break;
                case "M":
                    // For "M", SourceChannelEnabled keeps its previous value here; OnData disables
                    // it only when an order is found.
                    DatagridProperties.DestChannelEnabled = false;
                    break;
                case "Z":
                    DatagridProperties.SourceChannelEnabled = true;
                    DatagridProperties.DestChannelEnabled = false;
                    break;
                case "Y":
                    DatagridProperties.SourceChannelEnabled = false;
                    DatagridProperties.DestChannelEnabled = false;
                    break;
            }
        }

        private void OnCloseEvent(bool e)
        {
            // With no subscriber, nothing happens.
            CloseEvent?.Invoke(this, e);
        }

        private static List<string> GetC8Channels(string folder)
        {
            // Each top-level subfolder is passed to C8Reader.GetFolders with a null second
            // argument, and all results are joined. Repeats are possible and are removed by the
            // caller.
            var folderlist = Directory.EnumerateDirectories(folder, "*.*", SearchOption.TopDirectoryOnly);
            List<string> channels = [];
            foreach (var folderpath in folderlist)
            {
                var reader = new C8Reader();
                var folders = reader.GetFolders(folderpath, null);
                channels.AddRange(folders);
            }

            return channels;
        }

        private static List<MatchChannelLookupBase> NoritsuNhfChannels(string folder)
        {
            // Searches directories at every depth, but keeps only those whose name ends in .c, .r,
            // .q or .p. For example, "order12.c" is read, while "order12" is skipped.
            var folderlist = Directory.EnumerateDirectories(folder, "*.*", SearchOption.AllDirectories);
            List<MatchChannelLookupBase> sizes = new();
            foreach (var folderpath in folderlist)
            {
                var ext = Path.GetExtension(folderpath);
                if (ext is not ".c" and not ".r" and not ".q" and not ".p")
                {
                    continue;
                }

                var reader = new NhfReader();
                IfCommonData.PrintOrders.PrintOrder? order;
                try
                {
                    order = reader.GetOrder(folderpath, out var _);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    // One unreadable folder shows its error and returns an empty list, which
                    // discards sizes already gathered from earlier folders.
                    return [];
                }

                if (order is null || !order.PrintJobs.Any())
                    continue;
                // Every print job with both millimetre dimensions adds a size. Repeats remain in
                // the list and are filtered by OnData.
                foreach (var pj in order.PrintJobs)
                {
                    var wid = pj.WidthMm;
                    var len = pj.LengthMm;
                    if (wid is null || len is null)
                        continue;
                    MatchChannelLookupBase mc = new((double)wid, (double)len)
                    { SourceSurface = pj.SurfaceIn };
                    sizes.Add(mc);
                }
            }

            return sizes;
        }

        /// <summary>
        /// Raised with true by ImportCommand and with false by CloseCommand.
        /// </summary>
        public event EventHandler<bool>? CloseEvent;
    }
}
