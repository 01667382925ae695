/*
 * Holds the settings page for one minilab. Assigning Minilab maps its type code to a MinilabMode,
 * shows that mode's panel and starts loading the stored settings. Each load wraps the stored data
 * in an editable view data object, keeps a Copy as a saved snapshot and subscribes a change
 * handler. That handler compares the two copies and sets IsSaveEnabled, which drives SaveCommand.
 * Saving renames the minilab if needed, writes the output (target) or input (source) settings for
 * the type, refreshes the snapshot and persists application settings; WinPrinterCommand runs
 * printer and page-size actions chosen by a string parameter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ImageFlowData66.Data;
using ImageFlowExpress6.Main;
using ImageFlowExpress6.Main.ViewModel;
using ImageFlowExpress6.ViewData;
using IfCommonData;
using IfCommonData.Enums;
using IfCommonData.InputOutputSettings;
using IfCommonData.Minilabs;
using IfCommonData.Sld;
using IfCommonData.WinPrinter;
using IfCommonData.Pdf;
using ImageInterfaces;
using OMInterfaces.Interfaces;
using Serilog;
using PdfSetupOutput;
using SettingsUserControls.Dpof;
using SettingsUserControls.FujiC8;
using SettingsUserControls.HotFolder;
using SettingsUserControls.ImageflowXML;
using SettingsUserControls.NHF;
using SettingsUserControls.Surelab;
using SettingsUserControls.Sld;
using SettingsUserControls.ViewData;
using SettingsUserControls.WinPrinter;
using WinPrinter;
using IPdfSettings = IfCommonData.Pdf.PdfCommonSettings.IPdfSettings;

// ReSharper disable RedundantStringFormatCall
// ReSharper disable ConvertPropertyToExpressionBody
namespace ImageFlowExpress6.Settings
{
    public partial class SettingsViewData : ObservableObject
    {
        /// <summary>
        /// MinilabModel produces only C8, Pdf, Hot, HotSize, Nhf, Sld, Sld3000, WinPrinter, Dpof,
        /// Xml and Surelab; Mrk, Nto and Ezc appear only in the visibility checks of SetMinilab.
        /// </summary>
        public enum MinilabMode { Nhf, C8, Mrk, Xml, Nto, Surelab, WinPrinter, Hot, HotSize, Ezc, Sld, Sld3000, Pdf, Dpof }

        /// <summary>
        /// Passed to WinprinterHelper as the owner of the page add and edit dialogs; it is not
        /// assigned in this class, so it holds whatever the caller sets.
        /// </summary>
        public Window OwnerWindow;

        /// <summary>
        /// All panels start collapsed, and SetMinilab later shows the one that matches the loaded
        /// type. The commands are created here, before Minilab can be assigned, because the
        /// IsSaveEnabled setter and the load and WinPrinter paths call NotifyCanExecuteChanged on
        /// them.
        /// </summary>
        public SettingsViewData()
        {
            SldVisibility = Visibility.Collapsed;
            Sld3000Visibility = Visibility.Collapsed;
            SurelabVisibility = Visibility.Collapsed;
            NhfVisibility = Visibility.Collapsed;
            NtoVisibility = Visibility.Collapsed;
            C8Visibility = Visibility.Collapsed;
            MrkVisibility = Visibility.Collapsed;
            XmlVisibility = Visibility.Collapsed;
            WinPrinterVisibility = Visibility.Collapsed;
            HotFolderVisibility = Visibility.Collapsed;
            HotFolderSizeVisibility = Visibility.Collapsed;
            PdfVisibility = Visibility.Collapsed;
            EzcVisibility = Visibility.Collapsed;
            DpofVisibility = Visibility.Collapsed;
            CloseCommand = new RelayCommand(OnClose, CanClose);
            SaveCommand = new RelayCommand(OnSave, CanSave);
            FolderCommand = new RelayCommand(OnFolder, CanFolder);
            WinPrinterCommand = new RelayCommand<object>(OnWinPrinter, CanWinPrinter);
        }

        /// <summary>
        /// Runs on every change of PdfData. A blank or whitespace name is put back to the saved
        /// name, so clearing a name such as "Pdf A" restores it instead of keeping it empty. Save
        /// is then enabled only while PdfData differs from the last saved snapshot, so undoing an
        /// edit disables Save again.
        /// </summary>
        private void _pdfSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
           if (string.IsNullOrWhiteSpace(PdfData.Name))
           {
               PdfData.Name = PdfDataSaved.Name;
           }
           IsSaveEnabled = !PdfDataSaved.Equals(PdfData);
        }

        /// <summary>
        /// Also used by OnClose to decide whether to offer saving before the window closes.
        /// </summary>
        private bool CanSave()
        {
            return IsSaveEnabled;
        }

        /// <summary>
        /// IsSaveEnabled is cleared before the await so Save is disabled while writing. It stays false
        /// after a failure, so the user must edit again to re-enable Save.
        /// </summary>
        private async void OnSave()
        {
            IsSaveEnabled = false;
            try
            {
                await SaveSettings();
                // Updated is set even when a type-specific write inside SaveSettings failed,
                // because those failures only show a message; only an exception skips this
                // assignment.
                Updated = true;
            }
            catch (Exception e)
            {
                // Exceptions from any data call in SaveSettings end here; the dialog shows a fixed
                // text and the log holds the exception itself.
                Log.Logger.Error(e, "{error}", "Could not save all settings");
                MessageBox.Show("Could not save all settings", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private bool CanFolder()
        {
            return true;
        }

        /// <summary>
        /// Writes the chosen folder straight into the active view data, which raises its change
        /// handler and so updates IsSaveEnabled. Modes without a case only get a title and nothing is
        /// opened.
        /// </summary>
        private void OnFolder()
        {
            string title;
            switch (_minilabMode)
            {
                case MinilabMode.Nhf:
                    title = "Locate Noritsu Hot Folder output folder";
                    // LocateFolder.GetFolder receives the current folder as its starting point,
                    // and its result is assigned back, so the view data's change handler decides
                    // whether Save becomes enabled.
                    NoritsuNhfViewDataSettings.Folder = LocateFolder.GetFolder(NoritsuNhfViewDataSettings.Folder, title);
                    break;
                case MinilabMode.Surelab:
                    title = "Locate Order Controller monitoring folder";
                    SurelabSettingsViewData.Folder = LocateFolder.GetFolder(SurelabSettingsViewData.Folder, title);
                    break;
                case MinilabMode.C8:
                    title = "Locate folder, usually name Frontier Orders";
                    C8ViewData.Folder = LocateFolder.GetFolder(C8ViewData.Folder, title);
                    break;
                case MinilabMode.Pdf:
                    title = "Locate folder where pdf files will be copied to";
                    PdfData.Folder = LocateFolder.GetFolder(PdfData.Folder, title);
                    break;
                case MinilabMode.Hot:
                    title = "Locate folder where image files will be copied to";
                    HotFolderViewDataSettings.Folder = LocateFolder.GetFolder(HotFolderViewDataSettings.Folder, title);
                    break;
                case MinilabMode.HotSize:
                    title = "Locate folder where image files will be copied to";
                    HotFolderSizeViewDataSettings.Folder = LocateFolder.GetFolder(HotFolderSizeViewDataSettings.Folder, title);
                    break;
                case MinilabMode.Dpof:
                    title = "Locate Noritsu monitoring folder";
                    DpofViewDatas.Folder = LocateFolder.GetFolder(DpofViewDatas.Folder, title);
                    break;
                case MinilabMode.Xml:
                    title = "Locate XMl monitoring folder";
                    XmlViewDataSettings.Folder = LocateFolder.GetFolder(XmlViewDataSettings.Folder, title);
                    break;
                default:
                    title = "Locate folder";
                    break;
            }
        }

        /// <summary>
        /// The single dirty flag for every mode. The setter notifies SaveCommand only when the
        /// value actually flips, so handlers that recompute it on every property change cause no
        /// extra re-queries.
        /// </summary>
        private bool IsSaveEnabled
        {
            get => _isSaveEnabled;


            set
            {
                if (_isSaveEnabled == value)
                {
                    return;
                }

                _isSaveEnabled = value;
                SaveCommand.NotifyCanExecuteChanged();
            }
        }
        /// <summary>
        /// Resolves the folder of the active mode's view data, and the save methods read it instead
        /// of the view data directly. Sld gives null; WinPrinter, Dpof and Sld3000 fall to the
        /// default and throw NotSupportedException. SaveSettings reads it only on the source path
        /// and in SaveOrderController, and every mode reaching those has a case here.
        /// </summary>
        private string Folder
        {
            get
            {
                switch (_minilabMode)
                {
                    case MinilabMode.Surelab:
                        return SurelabSettingsViewData.Folder;
                    case MinilabMode.Sld:
                        return null;
                    case MinilabMode.Hot:
                        return HotFolderViewDataSettings.Folder;
                    case MinilabMode.HotSize:
                        return HotFolderSizeViewDataSettings.Folder;
                    case MinilabMode.Nhf:
                        return NoritsuNhfViewDataSettings.Folder;
                    case MinilabMode.C8:
                        return C8ViewData.Folder;
                    case MinilabMode.Pdf:
                        return PdfData.Folder;
                    case MinilabMode.Xml:
                        return XmlViewDataSettings.Folder;
                    default:
                        throw new NotSupportedException("Folder Not supported");
                }
            }
        }

        /// <summary>
        /// Raises a change on every assignment, even when the same instance is assigned again.
        /// </summary>
        public AdjustValuesEventArgs EventArgs
        {
            get => _eventArgs;
            set
            {
                _eventArgs = value;
                OnPropertyChanged(nameof(EventArgs));
            }
        }

        /// <summary>
        /// Is the folder name a root folder?
        /// </summary>
        /// <param name="folderName">Folder which may be a root folder</param>
        private static bool IsNotRootFolder(string folderName)
        {
            // Returns false only when the path has no parent: "C:\" gives false and "C:\Orders"
            // gives true, so true means the folder is not a root. A null or empty name makes the
            // DirectoryInfo constructor throw.
            var directoryInfo = new System.IO.DirectoryInfo(folderName);
            if (directoryInfo.Parent == null)
            {
                return false;
            }

            return true;
        }

        private bool CanClose()
        {
            return true;
        }

        private void OnClose()
        {
            // Asks only when there are unsaved edits. Yes starts OnSave, which returns at its
            // first await, so CallClose is raised without waiting for the write to finish. No
            // closes without saving, and Cancel keeps the window open.
            if (CanSave())
            {
                switch (MessageBox.Show("Save settings before close?", "Close", MessageBoxButton.YesNoCancel, MessageBoxImage.Warning))
                {
                    case MessageBoxResult.Yes:
                        OnSave();
                        break;
                    case MessageBoxResult.Cancel:
                        return;
                }
            }
            OnCallClose();
        }

        /// <summary>
        /// SaveSettings stores this value as a byte in the OrderPrintWinPrinter application setting
        /// when a target is saved.
        /// </summary>
        public OrderIndexEnum OrderIndex
        {
            get { return _orderIndex; }
            set
            {
                if (value == _orderIndex)
                {
                    return;
                }

                _orderIndex = value;
                OnPropertyChanged(nameof(OrderIndex));
            }
        }


        /// <summary>
        /// Its parameter is a string action name: add, delete, addpage, editpage, savepage,
        /// deletepage, sizepage or clear. CanWinPrinter disables it for any other value or for a
        /// non-string parameter.
        /// </summary>
        public RelayCommand<object> WinPrinterCommand { get; set; }

        /// <summary>
        /// add is offered only while no printer name is set, and delete and addpage only once one
        /// is. Page actions use the selected page. savepage and sizepage compare it with the copy
        /// in WinPrinterPageSavedSettings that has the same Id, and stay disabled when no such copy
        /// exists.
        /// </summary>
        private bool CanWinPrinter(object? arg)
        {
            if (arg is not string s)
            {
                return false;
            }

            if (WinPrinterViewDataSetting == null)
            {
                return false;
            }

            switch (s)
            {
                case "add":
                    return (string.IsNullOrWhiteSpace(WinPrinterViewDataSetting.PrinterName));
                case "delete":
                    return (!string.IsNullOrWhiteSpace(WinPrinterViewDataSetting.PrinterName));
                case "addpage":
                    return (!string.IsNullOrWhiteSpace(WinPrinterViewDataSetting.PrinterName));
                case "editpage":
                    return SelectedWinPrinterPageSetting != null;
                case "savepage":
                {
                    if (WinPrinterPageViewDataSetting == null)
                    {
                        return false;
                    }
                    // WinPrinterPageViewDataSetting mirrors the selection through
                    // OnSelectedWinPrinterPageSettingChanged, so this compares the edited page
                    // with its saved copy.
                    WinPrinterPageViewData? orig = GetWinPrinterPageSetting(WinPrinterPageViewDataSetting.Id);
                    return orig != null && !orig.Equals(WinPrinterPageViewDataSetting);
                }
                case "deletepage":
                    return SelectedWinPrinterPageSetting != null;
                case "clear":
                    return true;
                case "sizepage" :
                {
                    if (SelectedWinPrinterPageSetting == null)
                    {
                        return false;
                    }
                    WinPrinterPageViewData? orig = GetWinPrinterPageSetting(SelectedWinPrinterPageSetting.Id);
                    if (orig == null)
                    {
                        return false;
                    }
                    // Only the image size counts here. With a saved image size of 6 x 4 inches and
                    // an edited height of 5, the heights differ and sizepage becomes available;
                    // other page fields are left to savepage.
                    if (!SelectedWinPrinterPageSetting.ImageHeightIn.Equals(orig.ImageHeightIn))
                    {
                        return true;
                    }
                    if (!SelectedWinPrinterPageSetting.ImageWidthIn.Equals(orig.ImageWidthIn))
                    {
                        return true;
                    }

                    return false;
                }
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns the first saved copy with this Id, or null for a page added since the settings
        /// were loaded, because AddWinPrinterPage does not put new pages into the saved list.
        /// </summary>
        private WinPrinterPageViewData? GetWinPrinterPageSetting(Guid id)
        {
            return WinPrinterPageSavedSettings.FirstOrDefault(p => p.Id == id);
        }

        /// <summary>
        /// success is set only by the page actions. When it is true, the printer-level snapshot is
        /// refreshed from the live data, so page changes already written do not count as unsaved
        /// the next time WinPrinterViewDataSetting_PropertyChanged compares. add and delete
        /// re-query the command themselves, and clear does nothing.
        /// </summary>
        private async void OnWinPrinter(object? obj)
        {
            if (obj is not string s)
            {
                return;
            }
            var success = false;
            switch (s)
            {
                case "add":
                    await AddWinPrinter();
                    break;
                case "delete":
                    await DeleteWinPrinter();
                    break;
                case "addpage":
                    success = await AddWinPrinterPage();
                    break;
                case "savepage":
                    // Both objects are checked here because SaveWinPrinterPage reads
                    // WinPrinterViewDataSetting.OutputId without its own null check.
                    if (WinPrinterViewDataSetting == null || SelectedWinPrinterPageSetting == null)
                    {
                        return;
                    }
                    success = await SaveWinPrinterPage();
                    break;
                case "editpage":
                    success = await EditWinPrinterPage();
                    break;
                case "deletepage":
                    success = await DeleteWinPrinterPage();
                    break;
                case "sizepage":
                    // The result is ignored: SaveImageSizeAsync either clamps the size and warns,
                    // or writes it and updates the saved copy. Re-querying afterwards disables
                    // sizepage once the saved copy matches.
                    await SaveImageSizeAsync();
                    WinPrinterCommand.NotifyCanExecuteChanged();
                    break;
                case "clear":
                    break;
            }
            if (success)
            {
                WinPrinterSavedSetting = WinPrinterViewDataSetting.Copy();
            }
        }

        private async Task AddWinPrinter()
        {
            if (WinPrinterViewDataSetting == null)
            {
                return;
            }
            // The chosen printer becomes the setting's printer before the write and stays set even
            // if the write fails. After the notify below, add is disabled and delete and addpage
            // are enabled.
            WinPrinterViewDataSetting.PrinterName = SelectedPrinter;

            IImageflowData data = new DataV66();
            if (!await data.UpdateWinPrinterAsync(WinPrinterViewDataSetting.GetWinPrinterSetting()))
            {
                MessageBox.Show("Error encountered while accessing printer properties", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            WinPrinterCommand.NotifyCanExecuteChanged();
        }

        private async Task DeleteWinPrinter()
        {
            if (WinPrinterViewDataSetting == null)
            {
                return;
            }

            // The dialog defaults to No, so confirming with Enter keeps the settings.
            if (MessageBox.Show("Delete " + WinPrinterViewDataSetting.MinilabName + " printer settings?",
                    "Delete", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.No)
            {
                return;
            }

            WinPrinterViewDataSetting.PrinterName = SelectedPrinter;

            IImageflowData data = new DataV66();
            // The delete is made by OutputId. On success the settings are read again, which
            // replaces WinPrinterViewDataSetting and its snapshot with fresh objects and
            // subscribes the handlers to them.
            if (!await data.DeleteWinPrinterAsync(WinPrinterViewDataSetting.OutputId))
            {
                MessageBox.Show("Error encountered while accessing printer properties", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                await GetWinPrinterSettingsAsync();
            }

            // The printer name is cleared whether or not the delete worked, so add becomes
            // available again after the notify.
            WinPrinterViewDataSetting.PrinterName = string.Empty;
            WinPrinterCommand.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// The helper receives the existing pages and returns null when it made no page. A new page
        /// joins Pages and becomes the selection, but not WinPrinterPageSavedSettings, so savepage
        /// and sizepage find no saved copy for it.
        /// </summary>
        private async Task<bool> AddWinPrinterPage()
        {
            WinPrinterPageViewData? pageSettings = await WinprinterHelper.AddWinPrinterPage(
                SelectedPrinter, OwnerWindow, WinPrinterViewDataSetting.OutputId, WinPrinterViewDataSetting.Pages);
            if (pageSettings != null)
            {
                WinPrinterViewDataSetting.Pages.Add(pageSettings);
                SelectedWinPrinterPageSetting = pageSettings;
                return true;
            }
            MessageBox.Show("Error encountered while setting printer page size", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            return false;
        }


        private async Task<bool> DeleteWinPrinterPage()
        {
            if (WinPrinterViewDataSetting == null)
            {
                return false;
            }

            if (SelectedWinPrinterPageSetting == null)
            {
                return false;
            }
            if (MessageBox.Show("Delete " + SelectedWinPrinterPageSetting.Name + " page setting?",
                    "Delete", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.No)
            {
                return false;
            }

            IImageflowData data = new DataV66();
            // The page leaves the live list only after the database delete succeeds. Returning
            // true makes OnWinPrinter refresh the printer snapshot.
            if (await data.DeleteWinPrinterPageAsync(SelectedWinPrinterPageSetting.Id))
            {
                WinPrinterViewDataSetting.Pages.Remove(SelectedWinPrinterPageSetting);
                return true;
            }

            MessageBox.Show("Error encountered while setting printer page size", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            return false;
        }


        private async Task<bool> SaveWinPrinterPage()
        {
            if (SelectedWinPrinterPageSetting == null)
            {
                return false;
            }
            // Writes the selected page under the printer's OutputId, then re-queries the command
            // so the page actions reflect the new state.
            if (await SaveWinPrinterPage(WinPrinterViewDataSetting.OutputId, SelectedWinPrinterPageSetting))
            {
                WinPrinterCommand.NotifyCanExecuteChanged();
                MessageBox.Show("Printer page settings for " + SelectedWinPrinterPageSetting.Name + " have been saved","Ok", MessageBoxButton.OK, MessageBoxImage.Information);
                return true;
            }

            MessageBox.Show("Error encountered while setting printer page size", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            return false;
        }

        private static async Task<bool> SaveWinPrinterPage(Guid outputId, WinPrinterPageViewData selectedWinPrinterPageViewData)
        {
            if (await WinprinterHelper.SaveWinPrinterPage(outputId, selectedWinPrinterPageViewData))
            {
                return true;
            }
            return false;

        }
        
        private async Task<bool> SaveImageSizeAsync()
        {
            if (WinPrinterViewDataSetting == null)
            {
                return false;
            }
            if (SelectedWinPrinterPageSetting == null)
            {
                return false;
            }

            // Each call clamps at most one dimension and then returns without saving. With a 6 x 4
            // inch page and a 7 x 5 image, the first call sets the width to 6 and stops. The
            // second call clamps the height to 4, and only a third call writes 6 x 4.
            if (SelectedWinPrinterPageSetting.ImageWidthIn > SelectedWinPrinterPageSetting.WidthIn)
            {
                ShowTooLargeWarning(SelectedWinPrinterPageSetting.ImageWidthIn, SelectedWinPrinterPageSetting.WidthIn);
                SelectedWinPrinterPageSetting.ImageWidthIn = SelectedWinPrinterPageSetting.WidthIn ;
                return false;
            }

            if (SelectedWinPrinterPageSetting.ImageHeightIn > SelectedWinPrinterPageSetting.HeightIn)
            {
                ShowTooLargeWarning(SelectedWinPrinterPageSetting.ImageHeightIn, SelectedWinPrinterPageSetting.HeightIn);
                SelectedWinPrinterPageSetting.ImageHeightIn = SelectedWinPrinterPageSetting.HeightIn;
                return false;
            }

            IImageflowData data = new DataV66();
            var success = await data.SaveImageSizeAsync(SelectedWinPrinterPageSetting.Id,
                                                        SelectedWinPrinterPageSetting.ImageWidthIn,
                                                        SelectedWinPrinterPageSetting.ImageHeightIn);
            if (success)
            {
                // On success the saved copy takes the new image size, so the sizepage check sees
                // no difference and the action disables.
                WinPrinterPageViewData? savedSetting = GetWinPrinterPageSetting(SelectedWinPrinterPageSetting.Id);
                if (savedSetting != null)
                {
                    savedSetting.ImageHeightIn = SelectedWinPrinterPageSetting.ImageHeightIn;
                    savedSetting.ImageWidthIn = SelectedWinPrinterPageSetting.ImageWidthIn;
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// A null value prints as an empty string in the interpolated message.
        /// </summary>
        internal static void ShowTooLargeWarning(double? setting, double? maxSetting)
        {
            MessageBox.Show($"{setting} is larger than {maxSetting}", "Invalid",MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        private async Task<bool> EditWinPrinterPage()
        {
            // An empty printer name still passes this check; only a missing view data or a null
            // name stops it.
            if (WinPrinterViewDataSetting?.PrinterName == null)
            {
                return false;
            }

            if (SelectedWinPrinterPageSetting == null)
            {
                return false;
            }

            // When the helper returns true, the page is written at once through
            // SaveWinPrinterPage, which also shows the outcome to the user.
            if (WinprinterHelper.EditWinPrinterPage(SelectedWinPrinterPageSetting, WinPrinterViewDataSetting, OwnerWindow))
            {
                return await SaveWinPrinterPage();
            }

            return false;
        }

        
        /// <summary>
        /// Plain ordinal name match; a null name matches pages whose Name is null.
        /// </summary>
        private bool NameExists(IList<WinPrinterPageViewData> pages, string name)
        {
            foreach (var p in pages)
            {
                if (p.Name == name)
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Follows SelectedWinPrinterPageSetting and is used by the savepage check. The Equals
        /// guard stops a change notification when the same page is assigned again.
        /// </summary>
        private WinPrinterPageViewData WinPrinterPageViewDataSetting
        {
            get => _winPrinterPageViewDataSetting;


            set
            {
                if (Equals(value, _winPrinterPageViewDataSetting))
                {
                    return;
                }

                _winPrinterPageViewDataSetting = value;
                OnPropertyChanged(nameof(WinPrinterPageViewDataSetting));
            }
        }

        /// <summary>
        /// Generated hook for the observable selection; it keeps WinPrinterPageViewDataSetting
        /// equal to the selected page.
        /// </summary>
        partial void OnSelectedWinPrinterPageSettingChanged(WinPrinterPageViewData? value)
        {
            WinPrinterPageViewDataSetting = value;
        }
        
        // ReSharper disable once MemberCanBePrivate.Global
        public IList<string> Printers => DevModeSetup.GetPrinterNames();

        /// <summary>
        /// async void; IsSaveEnabled is cleared after loading because the loads assign view data that
        /// may raise change events.
        /// </summary>
        private async void Settings_OnLoaded()
        {
            await LoadSettings();
            IsSaveEnabled = false;
        }

        /// <summary>
        /// LoadSettings sets it for most type codes; the D and P branches leave it unchanged.
        /// </summary>
        public string Title
        {
            get => _title;


            set
            {
                if (value != _title)
                {
                    _title = value;
                    OnPropertyChanged(nameof(Title));
                }
            }
        }

        /// <summary>
        /// Fills the common fields first, then the type code picks which stored settings to read.
        /// Each branch with an editor reads the data, wraps it in view data, takes Copy as the
        /// saved snapshot and only then subscribes the change handler, so assignments made while
        /// wrapping are not seen by it. A read error shows a message and returns early, leaving
        /// SelectedFilename unchanged.
        /// </summary>
        private async Task LoadSettings()
        {
            MinilabId = _minilab.MinilabId;
            MinilabName = _minilab.MinilabName;
            ArchiveFolder = Properties.Settings.Default.ArchiveFolder;
            // A missing count becomes 0. Assigning PrintCount runs OnPrintCountChanged when the
            // value changes, which sets IsSaveEnabled; Settings_OnLoaded clears it once loading
            // ends.
            PrintCount = new DataV66().GetTotalPrintCount(_minilab.MinilabName) ?? 0;

            // Every branch that sets filename sets OrderNumber, so SelectedFilename ends as
            // OrderNumber whenever loading reaches its end.
            var filename = FilenameMode.OrderNumber;

            switch (_minilab.MinilabType)
            {
                case "7": //SLD OC
                {
                    Title = $"SLD Order Controller";
                    // Both SLD types overwrite MinilabName with a fixed label. SaveSettings
                    // renames the minilab to this label on save when the stored name differs.
                    MinilabName = @"SLD Order Controller";
                    await GetSldSettings();
                    break;
                }
                case "8": //SLD3000 OC
                {
                    Title = $"SLD3000 Order Controller";
                    MinilabName = @"SLD3000 Order Controller";
                    await GetSld3000Settings(MinilabId);
                    break;
                }
                case "P":
                    break;
                case "D": //Dci
                {
                    // GetDpofSettings leaves DpofViewDatas unset when nothing is stored, and that
                    // case is caught here before a handler is subscribed.
                    await GetDpofSettings(MinilabId);
                    if (DpofViewDatas == null)
                    {
                        MessageBox.Show("Cannot access settings", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                    DpofViewDatas.PropertyChanged += DpofSettings_PropertyChanged;
                    break;
                }
                case "F":
                {
                    Title = $"Fuji C8 settings";
                    IImageflowData data = new DataV66();
                    FujiC8Settings settings;
                    try
                    {
                        settings = await data.GetFujiC8Settings(MinilabId);
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show("Cannot access settings " + e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    C8ViewData = new FujiC8ViewData(settings);

                    C8ViewDataSaved = C8ViewData.Copy();
                    C8ViewData.PropertyChanged += C8ViewData_PropertyChanged;
                    break;
                }
                case "H":
                {
                    Title = $"Noritsu Hot Folder settings";
                    IImageflowData data = new DataV66();
                    NoritsuHotFolderSettings settings;
                    try
                    {
                        settings = await data.GetNoritsuHotFolderSettingsAsync(MinilabId);
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show("Cannot access settings " + e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    NoritsuNhfViewDataSettings = new NoritsuNhfViewData(settings);

                    NoritsuNhfViewDataSettingsSaved = NoritsuNhfViewDataSettings.Copy();
                    NoritsuNhfViewDataSettings.PropertyChanged += NoritsuNhfViewDataSettings_PropertyChanged;
                    break;
                }
                case "T":
                    Title = $"Noritsu NTO settings";
                    break;
                case "S":
                {
                    Title = $"Surelab Order Controller settings";
                    IImageflowData? data = new DataV66();
                    SurelabSettings? settings;
                    try
                    {
                        settings = await data.GetOrderController(MinilabId);
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show("Unable to get settings " + e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    // The queue size comes from the application settings, not the database. It is
                    // set before the snapshot is taken, so it does not count as an edit.
                    settings.MaxControllerSize = Properties.Settings.Default.MaxQueueSize;
                    SurelabSettingsViewData = new SurelabViewData(settings);
                    SurelabSettingsSaved = SurelabSettingsViewData.Copy();
                    SurelabSettingsViewData.PropertyChanged += SurelabSettings_PropertyChanged;
                    filename = FilenameMode.OrderNumber;
                    break;
                }
                case "M":
                {
                    filename = FilenameMode.OrderNumber;
                    Title = "XML settings";
                    IImageflowData? data = new DataV66();

                    // A stored delete value above 0 turns on Delete, and a missing folder becomes
                    // an empty string, so the view data gets an empty string rather than null.
                    var inputDelete = data.GetInputDelete(MinilabId);
                    string? folder = await data.GetInputFolderAsync(MinilabId);
                    if (folder == null)
                    {
                        folder = string.Empty;
                    }

                    XmlViewDataSettings = new XmlViewData(MinilabName, folder, inputDelete > 0);
                    XmlViewDataSaved = XmlViewDataSettings.Copy();
                    XmlViewDataSettings.PropertyChanged += XmlViewDataSettings_PropertyChanged;

                    break;
                }
                case "Z":
                {
                    Title = $"Hotfolder settings";
                    IImageflowData? data = new DataV66();
                    HotFolderSettings? settings;
                    try
                    {
                        settings = await data.GetHotFolderSettings(MinilabId);
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show("Cannot access settings " + e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    // The second constructor argument is true for the plain hot folder and false
                    // for the size variant, which share HotFolderViewData.
                    HotFolderViewDataSettings = new HotFolderViewData(settings, true);

                    HotFolderViewDataSettingsSaved = HotFolderViewDataSettings.Copy();
                    HotFolderViewDataSettings.PropertyChanged += HotFolderViewDataSettings_PropertyChanged;
                    filename = FilenameMode.OrderNumber;
                    break;
                }
                case "Y":
                {
                    Title = $"HotfolderSize settings";
                    IImageflowData? data = new DataV66();
                    HotFolderSettings? settings;
                    try
                    {
                        settings = await data.GetHotFolderSizeSettings(MinilabId);
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show("Cannot access settings " + e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    HotFolderSizeViewDataSettings = new HotFolderViewData(settings, false);

                    HotFolderSizeViewDataSettingsSaved = HotFolderSizeViewDataSettings.Copy();
                    HotFolderSizeViewDataSettings.PropertyChanged += HotFolderSizeViewDataSettings_PropertyChanged;
                    filename = FilenameMode.OrderNumber;
                    break;
                }
                case "W":
                {
                    Title = "Win printer";
                    try
                    {
                        await GetWinPrinterSettingsAsync();
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show("Cannot access settings " + e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                    break;
                }
                case "A":
                {
                    Title = "Pdf";
                    IImageflowData? data = new DataV66();
                    IPdfSettings? settings;
                    try
                    {
                        settings = await data.GetPdfSettings(MinilabId);
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show("Cannot access settings " + e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    PdfData = new PdfViewData(settings);

                    PdfDataSaved = PdfData.Copy();
                    PdfData.PropertyChanged += _pdfSettings_PropertyChanged;
                    break;
                }
                default:
                    MessageBox.Show("Invalid type");
                    break;
            }
            SelectedFilename = filename;
        }

        /// <summary>
        /// Keeps track of changes to xml settings
        /// </summary>
        private void XmlViewDataSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Checks the name, folder and delete flag in turn and stops at the first difference.
            // The name is compared only while the saved name is non-null, so with a null saved
            // name a name edit alone does not enable Save. The folder uses string equality, so
            // null and an empty string differ.
            if ((XmlViewDataSaved.Name != null && !XmlViewDataSaved.Name.Equals(XmlViewDataSettings.Name)))
            {
                IsSaveEnabled = true;
                return;
            }

            if (XmlViewDataSaved.Folder != XmlViewDataSettings.Folder)
            {
                IsSaveEnabled = true;
                return;
            }

            if (!XmlViewDataSaved.Delete.Equals(XmlViewDataSettings.Delete))
            {
                IsSaveEnabled = true;
                return;
            }

            IsSaveEnabled = false;
        }

        private void DpofSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // determine if there are any more changes
            if (_dpofViewDatasSaved.Name != null && !_dpofViewDatasSaved.Name.Equals(DpofViewDatas.Name))
            {
                IsSaveEnabled = true;
                return;
            }

            // The same pattern as the XML handler: the first field that differs from the saved
            // values enables Save, and no difference disables it.
            if (!_dpofViewDatasSaved.Folder.Equals(DpofViewDatas.Folder))
            {
                IsSaveEnabled = true;
                return;
            }

            if (!_dpofViewDatasSaved.DpofId.Equals(DpofViewDatas.DpofId))
            {
                IsSaveEnabled = true;
                return;
            }

            IsSaveEnabled = false;
        }

        private async Task GetSldSettings()
        {
            IImageflowData data = new DataV66();
            SldData sldData;
            try
            {
                sldData = await data.GetSldSettings(MinilabId);
            }
            catch (Exception e)
            {
                MessageBox.Show("Cannot access settings " + e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // The SLD's IpAddress is shown as PcName, and SaveSld maps it back to IpAddress.
            SldViewDataSettings = new SldViewData
            {
                PcName = sldData.IpAddress,
                SldName = sldData.Name,
                Id = sldData.Id,
                OutputId = sldData.OutputId
            };
            // Each printer setting is subscribed before its PcName is set from the SLD, so the
            // handler may run during loading; Settings_OnLoaded clears IsSaveEnabled afterwards.
            // The snapshot is taken after the list is filled, so it includes the printers.
            foreach (SldPrinterSetting setting in sldData.SldPrinterSettings)
            {
                setting.PropertyChanged += SldSettingsSurelabPrinterSetting_PropertyChanged;
                setting.PcName = SldViewDataSettings.PcName;
                SldViewDataSettings.SldPrinterSettings.Add(setting);
            }

            SldViewDataSettingsSaved = SldViewDataSettings.Copy();
            SldViewDataSettings.PropertyChanged += SldViewDataSettings_PropertyChanged;
            // Raises a change for the name SldPrinterSettings so that bindings using that path
            // refresh.
            OnPropertyChanged("SldPrinterSettings");
        }

        private async Task GetSld3000Settings(Guid id)
        {
            // A fresh empty Sld3000ViewData is in place before the read, so a failed read leaves
            // an empty editor with no snapshot and no change handler.
            Sld3000ViewDataSettings = new Sld3000ViewData();
            IImageflowData data = new DataV66();
            Sld3000Data sldData;
            try
            {
                sldData = await data.GetSld3000Settings(MinilabId);
            }
            catch (Exception e)
            {
                MessageBox.Show("Cannot access settings " + e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            Sld3000ViewDataSettings.IpAddress = sldData.IpAddress;
            Sld3000ViewDataSettings.Sld3000Name = sldData.Name;
            Sld3000ViewDataSettings.Id = sldData.Id;
            Sld3000ViewDataSettings.OutputId = sldData.OutputId;
            Sld3000ViewDataSettings.PrinterId = sldData.PrinterId;
            Sld3000ViewDataSettings.PrinterName = sldData.PrinterName;
            foreach (IfCommonData.Sld.Sld3000Page page in sldData.Sld3000PageList)
            {
                Sld3000ViewDataSettings.D3000Pages.Add(page);
            }

            Sld3000ViewDataSettingsSaved = Sld3000ViewDataSettings.Copy();
            Sld3000ViewDataSettings.PropertyChanged += Sld3000ViewDataSettings_PropertyChanged;
            OnPropertyChanged("D3000Pages");
        }

        private async Task GetDpofSettings(Guid id)
        {
            IImageflowData data = new DataV66();
            var settings = await data.GetDpofSettingsAsync(id);
            if (settings != null)
            {
                DpofViewDatas = new DpofViewData(settings);
                // Copy here fills the existing saved object from the live one, as n.Copy(p) does
                // for WinPrinter pages. _dpofViewDatasSaved therefore stays the same instance and
                // only its values change.
                _dpofViewDatasSaved.Copy(DpofViewDatas);
            }
        }

        /// <summary>
        /// Throws when the database has no row for this printer; LoadSettings shows it as an error.
        /// </summary>
        private async Task GetWinPrinterSettingsAsync()
        {
            IImageflowData? data = new DataV66();
            WinPrinterSetting? settings = await data.WinprinterSettingAsync(MinilabId);
            if (settings == null)
            {
                throw new NullReferenceException("Missing winprinter data");
            }

            // Saved page copies are new instances filled from the stored pages, so edits to the
            // live pages leave them as loaded. Lookups by Id take the first match.
            foreach (WinPrinterPageViewData p in settings.Pages)
            {
                WinPrinterPageViewData n = new WinPrinterPageViewData();
                n.Copy(p);
                WinPrinterPageSavedSettings.Add(n);
            }

            WinPrinterViewDataSetting = new WinPrinterViewData(settings);
            // SelectedPrinter starts at the stored printer name, which add and delete later write
            // back into the setting.
            SelectedPrinter = WinPrinterViewDataSetting.PrinterName;
            WinPrinterSavedSetting = WinPrinterViewDataSetting.Copy();

            WinPrinterViewDataSetting.PropertyChanged += WinPrinterViewDataSetting_PropertyChanged;

            foreach (WinPrinterPageViewData page in WinPrinterViewDataSetting.Pages)
            {
                // Page handlers only re-query WinPrinterCommand. Page edits do not change
                // IsSaveEnabled, because pages are written through their own actions.
                page.PropertyChanged += WinPrinterPageSetting_PropertyChanged;
            }
        }




        private void WinPrinterPageSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            WinPrinterCommand.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// Save tracks printer-level differences against WinPrinterSavedSetting, which OnWinPrinter
        /// refreshes after page actions and SaveSettings refreshes after a save.
        /// </summary>
        private void WinPrinterViewDataSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IsSaveEnabled = !WinPrinterSavedSetting.Equals(WinPrinterViewDataSetting);
        }

        /// <summary>
        /// A change on any single SLD printer setting compares the whole SLD view data with its
        /// snapshot.
        /// </summary>
        private void SldSettingsSurelabPrinterSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IsSaveEnabled = !SldViewDataSettings.Equals(SldViewDataSettingsSaved);
        }

        private void Sld3000ViewDataSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IsSaveEnabled = !Sld3000ViewDataSettings.Equals(Sld3000ViewDataSettingsSaved);
        }

        private void SldViewDataSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IsSaveEnabled = !SldViewDataSettingsSaved.Equals(SldViewDataSettings);
        }

        

        /// <summary>
        /// Follows the same rule as the PDF handler: a blank name is restored from the snapshot
        /// before comparing, so the name cannot be emptied.
        /// </summary>
        private void NoritsuNhfViewDataSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(NoritsuNhfViewDataSettings.Name))
            {
                NoritsuNhfViewDataSettings.Name = NoritsuNhfViewDataSettingsSaved.Name;
            }
            IsSaveEnabled = !NoritsuNhfViewDataSettings.Equals(NoritsuNhfViewDataSettingsSaved);
        }

        private void HotFolderViewDataSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(HotFolderViewDataSettings.Name))
            {
                HotFolderViewDataSettings.Name = HotFolderViewDataSettingsSaved.Name;
            }
            IsSaveEnabled = !HotFolderViewDataSettingsSaved.Equals(HotFolderViewDataSettings);
        }

        private void HotFolderSizeViewDataSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(HotFolderSizeViewDataSettings.Name))
            {
                HotFolderSizeViewDataSettings.Name = HotFolderSizeViewDataSettingsSaved.Name;
            }

            IsSaveEnabled = !HotFolderSizeViewDataSettingsSaved.Equals(HotFolderSizeViewDataSettings);
        }

        /// <summary>
        /// C8 keeps its name in C8Name, which is restored the same way when cleared.
        /// </summary>
        private void C8ViewData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(C8ViewData.C8Name))
            {
                C8ViewData.C8Name = C8ViewDataSaved.C8Name;
            }

            IsSaveEnabled = !C8ViewDataSaved.Equals(C8ViewData);
        }

        private void SurelabSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(SurelabSettingsViewData.Name))
            {
                SurelabSettingsViewData.Name = SurelabSettingsSaved.Name;
            }

            IsSaveEnabled = !SurelabSettingsSaved.Equals(SurelabSettingsViewData);
        }

        /// <summary>
        /// Always returns true. A failed single write shows a message and the rest of the save goes
        /// on; only exceptions stop it, and they reach OnSave. The rename runs first, so the later
        /// reads by name use the new name when the rename succeeds.
        /// </summary>
        private async Task<bool> SaveSettings()
        {
            IImageflowData data = new DataV66();
            if (_minilab.MinilabName != MinilabName)
            {
                // The first argument of RenameMinilabAsync is false for targets and true for
                // sources. _minilab keeps its old name when the rename is refused.
                if (_isTarget)
                {
                    if (await data.RenameMinilabAsync(false, _minilab.MinilabName, MinilabName))
                    {
                        _minilab.MinilabName = MinilabName;
                    }
                }
                else
                {
                    if (await data.RenameMinilabAsync(true, _minilab.MinilabName, MinilabName))
                    {
                        _minilab.MinilabName = MinilabName;
                    }
                }
            }

            if (_isTarget)
            {
                // The print count is written only when it differs from the stored count of this target; the
                // stored result becomes the cached total.
                int? printCount = data.GetTotalPrintCount(_minilab.MinilabName);
                if (printCount != PrintCount)
                {
                    _minilab.TotalPrints = await data.ChangePrintCountAsync(_minilab.MinilabName, PrintCount);
                }

                // Written for every target type, not only WinPrinter; the unchecked cast keeps the
                // low byte of the enum value.
                Properties.Settings.Default.OrderPrintWinPrinter = (byte)OrderIndex;
                switch (_minilab.MinilabType)
                {
                    case "S":
                        if (!await SaveOrderController())
                        {
                            MessageBox.Show(SaveError, "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                            break;
                        }

                        // After a successful order controller save, every cached Surelab target
                        // output copies its own Monitor onto its printers' outputs and gets the
                        // new queue size, not only this minilab.
                        foreach (var md in MinilabOutputData.TargetOutputs.Where(p => p.MinilabType == "S"))
                        {
                            foreach (var mp in md.Printers)
                            {
                                mp.MinilabOutput.Monitor = md.Monitor;
                                mp.MaxControllerSize = Properties.Settings.Default.MaxQueueSize;
                            }
                        }

                        break;
                    case "7":
                        if (!await SaveSld())
                        {
                            MessageBox.Show(SaveError, "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }

                        break;
                    case "8":
                        if (!await SaveSld3000())
                        {
                            MessageBox.Show(SaveError, "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }

                        break;
                    case "W":
                    {
                        if (!await WinprinterHelper.SaveWinPrinter(WinPrinterViewDataSetting))
                        {
                            MessageBox.Show(SaveError, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                            break;
                        }


                        // The snapshot is refreshed only after a successful write, so the next
                        // change is compared against what was stored.
                        WinPrinterSavedSetting = WinPrinterViewDataSetting.Copy();
                        break;
                    }
                    case "D":
                    {
                        if (!await SaveDpof())
                        {
                            MessageBox.Show(SaveError, "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }

                        break;
                    }
                }
                // Reloads the cached output of this minilab after the type-specific save, whatever
                // that save returned.
                await MinilabsData.LoadOutput(_minilab.MinilabId);
            }
            else
            {
                // The stored input folder is read by the current name and written by id. Nothing
                // is written when the folder is unchanged or Folder is null, and a refusal shows
                // the message returned with it while the type-specific save still runs.
                string? imageFolder = await data.GetInputFolderAsync(_minilab.MinilabName);
                if (imageFolder != Folder && Folder is not null)
                {
                    (var done, var failMsg) = await data.SetInputFolderAsync(_minilab.MinilabId, Folder);
                    if (done)
                    {
                        _minilab.Folder = Folder;
                    }
                    else
                    {
                        MessageBox.Show(failMsg, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }

                switch (_minilab.MinilabType)
                {
                    case "H":
                        if (!await SaveNhf())
                        {
                            MessageBox.Show(SaveError, "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }

                        break;
                    case "M":
                        if (!await SaveXml())
                        {
                            MessageBox.Show(SaveError, "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }

                        break;

                    case "F":
                        if (!await SaveFujiC8())
                        {
                            MessageBox.Show(SaveError, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        }

                        break;
                    case "Z":
                        if (!await SaveHotFolder())
                        {
                            MessageBox.Show(SaveError, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        }

                        break;
                    case "Y":
                        if (!await SaveHotFolderSize())
                        {
                            MessageBox.Show(SaveError, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        }

                        break;

                    case "A":
                        if (!await SavePdf())
                        {
                            MessageBox.Show(SaveError, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        }

                        break;
                    case "N":
                    default:
                        break;
                }

                // Hands the saved name and folder to the running source.
                var input = (await data.Inputs()).FirstOrDefault(p => p.MinilabId == _minilab.MinilabId);
                if (input is not null) MinilabsData.UpdateSourceMinilab(input);
            }

            // Persists the application settings changed above, such as OrderPrintWinPrinter and
            // MaxQueueSize, on both the target and source paths.
            Properties.Settings.Default.Save();
            return true;
        }

        private const string SaveError = "Settings not saved.";


        private async Task<bool> SaveOrderController()
        {
            IImageflowData data = new DataV66();
            // The folder is written before validation. A null result means the change failed and
            // is reported, false leaves _minilab.Folder as it was, and true updates it. A
            // VerifySave failure afterwards returns false without restoring the folder.
            bool? done = await data.SetOutputFolderAsync(_minilab.MinilabId, Folder);
            if (!done.HasValue)
            {
                MessageBox.Show("Unable to change folder", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else if (done.Value)
            {
                _minilab.Folder = Folder;
            }

            var failMsg = SurelabSettingsViewData.VerifySave;
            // VerifySave gives an empty string when the settings pass; any other text is shown and
            // stops the save.
            if (failMsg != string.Empty)
            {
                MessageBox.Show(failMsg);
                return false;
            }

            // The cached order pause, monitor and monitor type change on _minilab before the
            // database update, so they stay changed even when the update fails. MaxQueueSize
            // likewise reaches the application settings that SaveSettings persists.
            MinilabOutput target = (MinilabOutput)_minilab;
            target.OrderPause = SurelabSettingsViewData.Delay;
            target.Monitor = SurelabSettingsViewData.Monitor;
            target.MonitorType = SurelabSettingsViewData.MonitorType;
            Properties.Settings.Default.MaxQueueSize = SurelabSettingsViewData.MaxControllerSize;

            if (await data.UpdateOrderControllerAsync(MinilabId, SurelabSettingsViewData.GetSurelabSettings()))
            {
                // On success the cached target output gets the new folder and the snapshot is
                // refreshed.
                UpdateFolder(SurelabSettingsViewData.Folder);
                SurelabSettingsSaved = SurelabSettingsViewData.Copy();
                return true;
            }

            return false;
        }

        private async Task<bool> SaveDpof()
        {
            IImageflowData data = new DataV66();
            var setting = new DpofSettings
            {
                Name = DpofViewDatas.Name,
                Folder = DpofViewDatas.Folder,
                DpofId = DpofViewDatas.DpofId,
                OutputId = DpofViewDatas.OutputId,
                PrinterName = DpofViewDatas.PrinterName
            };

            // A non-null result from AddDpofOutputAsync counts as success; the cached target
            // folder and the saved values are then updated.
            if (await data.AddDpofOutputAsync(DpofViewDatas.OutputId, setting) != null)
            {
                UpdateFolder(DpofViewDatas.Folder);
                _dpofViewDatasSaved.Copy(DpofViewDatas);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Updates the cached target output that has this minilab's id; when none matches, nothing
        /// changes.
        /// </summary>
        private void UpdateFolder(string folder)
        {
            MinilabOutput? target = MinilabOutputData.TargetOutputs.FirstOrDefault(p => p.MinilabId == MinilabId);
            if (target != null)
            {
                target.Folder = folder;
            }
        }


        private async Task<bool> SaveSld()
        {
            // PcName goes back into IpAddress, mirroring how GetSldSettings filled it, and the
            // printer list is handed over with the rest.
            SldData sldData = new SldData
            {
                IpAddress = SldViewDataSettings.PcName,
                Name = SldViewDataSettings.SldName,
                Id = SldViewDataSettings.Id,
                OutputId = SldViewDataSettings.OutputId,
                SldPrinterSettings = SldViewDataSettings.SldPrinterSettings
            };

            IImageflowData data = new DataV66();
            if (await data.SaveSldSettings(sldData))
            {
                SldViewDataSettingsSaved = SldViewDataSettings.Copy();
                return true;
            }

            return false;
        }

        private async Task<bool> SaveSld3000()
        {
            // Fields map back as they were loaded: Sld3000Name goes to Name and D3000Pages goes to
            // Sld3000PageList.
            Sld3000Data sldData = new Sld3000Data
            {
                PrinterId = Sld3000ViewDataSettings.PrinterId,
                PrinterName = Sld3000ViewDataSettings.PrinterName,
                IpAddress = Sld3000ViewDataSettings.IpAddress,
                Name = Sld3000ViewDataSettings.Sld3000Name,
                Id = Sld3000ViewDataSettings.Id,
                OutputId = Sld3000ViewDataSettings.OutputId,
                Sld3000PageList = Sld3000ViewDataSettings.D3000Pages
            };

            IImageflowData data = new DataV66();
            if (await data.SaveSld3000Settings(sldData))
            {
                Sld3000ViewDataSettingsSaved = Sld3000ViewDataSettings.Copy();
                return true;
            }

            return false;
        }

        private async Task<bool> SaveNhf()
        {
            var dbSettings = new NoritsuHotFolderSettings
            {
                Name = NoritsuNhfViewDataSettings.Name,
                DeleteMode = NoritsuNhfViewDataSettings.Delete
            };
            // OPTIONS holds only UseOrderId, which is set when order names come from the order id;
            // no other option is set here.
            InputOption option = 0;
            if(NoritsuNhfViewDataSettings.OrderNameMode == OrderNameMode.OrderId)
            {
                OptionSetter.SetOption(ref option, InputOption.UseOrderId);
            }
            dbSettings.OPTIONS = option;
            // The folder is left unset when Folder is null.
            if (Folder != null)
            {
                dbSettings.Folder = Folder;
            }

            IImageflowData data = new DataV66();
            if (await data.UpdateHotFolderSettings(MinilabId, dbSettings))
            {
                NoritsuNhfViewDataSettingsSaved = NoritsuNhfViewDataSettings.Copy();
                return true;
            }

            return false;
        }

        private async Task<bool> SaveXml()
        {
            var settings = new XmlSettings();
            settings.XmlName = XmlViewDataSettings.Name;
            settings.DeleteMode = XmlViewDataSettings.Delete;
            // For this mode, Folder resolves to the XML view data's folder.
            settings.XmlFolder = Folder;

            IImageflowData data = new DataV66();
            if (await data.SaveImageFlowXmlSettingsAsync(MinilabId, settings))
            {
                XmlViewDataSaved = XmlViewDataSettings.Copy();
                return true;
            }

            return false;
        }

        private async Task<bool> SaveFujiC8()
        {
            var settings = new FujiC8Settings();
            settings.OrderHeader = C8ViewData.OrderHeader;
            settings.Name = C8ViewData.C8Name;
            settings.Folder = Folder;
            // DeleteOrder selects ArchiveAndDelete; otherwise orders are only archived.
            if (C8ViewData.DeleteOrder)
            {
                settings.Delete = DeleteMode.ArchiveAndDelete;
            }
            else
            {
                settings.Delete = DeleteMode.Archive;
            }

            IImageflowData data = new DataV66();
            if (await data.SetFujiC8SettingsAsync(MinilabId, settings))
            {
                C8ViewDataSaved = C8ViewData.Copy();
                return true;
            }

            return false;
        }

        private async Task<bool> SaveHotFolder()
        {
            IImageflowData data = new DataV66();
            var dbSettings = new HotFolderSettings();
            dbSettings.InputId = HotFolderViewDataSettings.InputId;
            dbSettings.SortOrder = HotFolderViewDataSettings.SelectedHotfolderSortOrder;
            dbSettings.SortMode = HotFolderViewDataSettings.SelectedHotfolderSortMode;
            dbSettings.ArchiveMode = HotFolderViewDataSettings.Delete;
            dbSettings.WaitTime = HotFolderViewDataSettings.WaitTime;
            dbSettings.Name = HotFolderViewDataSettings.Name;
            dbSettings.Folder = Folder;
            // The poller's wait time changes before the database write, so it applies to the
            // running poller even if the write fails.
            JobsViewData.SetPollerTimer(HotFolderViewDataSettings.InputId, HotFolderViewDataSettings.WaitTime);
            if (await data.SetHotFolderSettingsAsync(MinilabId, dbSettings))
            {
                HotFolderViewDataSettingsSaved = HotFolderViewDataSettings.Copy();
                return true;
            }
            return false;
        }

        private async Task<bool> SaveHotFolderSize()
        {
            IImageflowData data = new DataV66();
            var dbSettings = new HotFolderSettings();
            dbSettings.InputId = HotFolderSizeViewDataSettings.InputId;
            dbSettings.SortOrder = HotFolderSizeViewDataSettings.SelectedHotfolderSortOrder;
            dbSettings.SortMode = HotFolderSizeViewDataSettings.SelectedHotfolderSortMode;
            dbSettings.ArchiveMode = HotFolderSizeViewDataSettings.Delete;
            dbSettings.WaitTime = HotFolderSizeViewDataSettings.WaitTime;
            dbSettings.Name = HotFolderSizeViewDataSettings.Name;
            dbSettings.Folder = Folder;
            // Follows the same order as SaveHotFolder, using the size variant's view data and save
            // call.
            JobsViewData.SetPollerTimer(HotFolderSizeViewDataSettings.InputId, HotFolderSizeViewDataSettings.WaitTime);
            if (await data.SetHotFolderSizeSettingsAsync(MinilabId, dbSettings))
            {
                HotFolderSizeViewDataSettingsSaved = HotFolderSizeViewDataSettings.Copy();
                return true;
            }
            return false;
        }

        private async Task<bool> SavePdf()
        {
            // With no PDF data loaded, nothing is written and SaveSettings reports the failure.
            if (PdfData == null)
            {
                return false;
            }
            // The settings object is built fresh from PdfData; its Folder is left unset when
            // Folder is null.
            IPdfSettings settings = new PdfInputSettings();
            settings.Dpi = PdfData.Dpi;
            settings.Crop = PdfData.PdfCrop;
            if (Folder != null)
            {
                settings.Folder = Folder;
            }

            settings.Delete = PdfData.Delete;
            settings.Cm.PdfCmMode = PdfData.PdfCmMode;
            settings.Name = PdfData.Name;
            IImageflowData data = new DataV66();
            if (await data.SavePdfSettings(MinilabId, settings))
            {
                PdfDataSaved = PdfData.Copy();

                return true;
            }

            return false;
        }

        /// <summary>
        /// OnClose raises this unless the user cancels the save prompt.
        /// </summary>
        public event CallCloseDel? CallClose;

        protected virtual void OnCallClose()
        {
            CallClose?.Invoke(this);
        }

        public IRelayCommand CloseCommand { get; set; }
        public IRelayCommand SaveCommand { get; set; }
        public IRelayCommand FolderCommand { get; set; }

        /// <summary>
        /// Set by SetMinilab on each Minilab assignment; OnFolder and Folder switch on it.
        /// </summary>
        private MinilabMode _minilabMode;

        /// <summary>
        /// SetMinilab sets it to true for Sld, Sld3000, Surelab, WinPrinter and Dpof, and other
        /// modes keep false. It chooses the target or source path in SaveSettings and the flag
        /// passed to RenameMinilabAsync.
        /// </summary>
        private bool _isTarget;

        private bool _isSaveEnabled;
        /// <summary>
        /// Set to true by OnSave after SaveSettings completes without an exception.
        /// </summary>
        public bool Updated;

        /// <summary>
        /// Snapshot of the SLD data as last loaded or saved; the SLD handlers compare against it.
        /// </summary>
        private SldViewData SldViewDataSettingsSaved;
        private Sld3000ViewData Sld3000ViewDataSettingsSaved;

        /// <summary>
        /// Assigning a different minilab is the entry point: SetMinilab picks the mode and panel,
        /// then loading starts. SetMinilab assigns Minilab again with the same value, which the
        /// Equals guard turns into an immediate return.
        /// </summary>
        public Minilab Minilab
        {
            get => _minilab;
            set
            {
                if (Equals(value, _minilab))
                {
                    return;
                }

                _minilab = value;
                SetMinilab(_minilab);
                // Settings_OnLoaded is async void, so it returns at its first await. The reset of
                // IsSaveEnabled below runs before loading finishes, and Settings_OnLoaded clears it
                // once more after loading.
                Settings_OnLoaded();
                OnPropertyChanged(nameof(Minilab));
                OnPropertyChanged(nameof(MinilabModel));
                IsSaveEnabled = false;
            }
        }

        /// <summary>
        /// MinilabModel throws for type codes it does not map, so such a minilab stops here before
        /// any loading starts. Each branch shows one panel and returns.
        /// </summary>
        private void SetMinilab(Minilab minilab)
        {
            Minilab = minilab;
            _minilabMode = MinilabModel;
            if (_minilabMode == MinilabMode.Sld)
            {
                SldVisibility = Visibility.Visible;
                _isTarget = true;
                return;
            }

            if (_minilabMode == MinilabMode.Sld3000)
            {
                Sld3000Visibility = Visibility.Visible;
                _isTarget = true;
                return;
            }

            if (_minilabMode == MinilabMode.Nhf)
            {
                NhfVisibility = Visibility.Visible;
                return;
            }

            if (_minilabMode == MinilabMode.Nto)
            {
                NtoVisibility = Visibility.Visible;
                return;
            }
            if (_minilabMode == MinilabMode.C8)
            {
                C8Visibility = Visibility.Visible;
                return;
            }
            if (_minilabMode == MinilabMode.Mrk)
            {
                MrkVisibility = Visibility.Visible;
                return;
            }
            if (_minilabMode == MinilabMode.Surelab)
            {
                SurelabVisibility = Visibility.Visible;
                _isTarget = true;
                return;
            }

            if (_minilabMode == MinilabMode.Xml)
            {
                XmlVisibility = Visibility.Visible;
                return;
            }

            if (_minilabMode == MinilabMode.WinPrinter)
            {
                WinPrinterVisibility = Visibility.Visible;
                _isTarget = true;
                return;
            }

            if (_minilabMode == MinilabMode.Dpof)
            {
                DpofVisibility = Visibility.Visible;
                _isTarget = true;
                return;
            }

            if (_minilabMode == MinilabMode.Hot)
            {
                HotFolderVisibility = Visibility.Visible;
                return;
            }

            if (_minilabMode == MinilabMode.HotSize)
            {
                HotFolderSizeVisibility = Visibility.Visible;
                return;
            }

            if (_minilabMode == MinilabMode.Ezc)
            {
                EzcVisibility = Visibility.Visible;
                return;
            }

            if (_minilabMode == MinilabMode.Pdf)
            {
                PdfVisibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Maps the one-character type code to a mode. Codes not listed, such as P, T and N, throw.
        /// </summary>
        public MinilabMode MinilabModel
        {
            get
            {
                switch (Minilab.MinilabType)
                {
                    case "F":
                        return MinilabMode.C8;
                    case "A":
                        return MinilabMode.Pdf;
                    case "Z":
                        return MinilabMode.Hot;
                    case "Y":
                        return MinilabMode.HotSize;
                    case "H":
                        return MinilabMode.Nhf;
                    case "7":
                        return MinilabMode.Sld;
                    case "8":
                        return MinilabMode.Sld3000;
                    case "W":
                        return MinilabMode.WinPrinter;
                    case "D":
                        return MinilabMode.Dpof;
                    case "M":
                        return MinilabMode.Xml;
                    case "S":
                        return MinilabMode.Surelab;
                    default:
                        throw new Exception("Invalid minilab");
                }
            }
        }
        /// <summary>
        /// Built once from the MasterAdjust application setting when the object is created.
        /// </summary>
        private AdjustValuesEventArgs _eventArgs = new AdjustValuesEventArgs(Properties.Settings.Default.MasterAdjust);

        /// <summary>
        /// Gets or sets the SLD settings
        /// </summary>
        [ObservableProperty]
        private SldViewData _sldViewDataSettings = new SldViewData();

        /// <summary>
        /// Gets or sets the SLD3000 settings
        /// </summary>
        [ObservableProperty]
        private Sld3000ViewData _sld3000ViewDataSettings = new Sld3000ViewData();

        /// <summary>
        /// Gets or sets a value indicating whether gets or sets the surelab visibility
        /// </summary>
        [ObservableProperty]
        private Visibility _surelabVisibility;

        /// <summary>
        /// Gets or sets the surelab settings
        /// </summary>
        [ObservableProperty]
        private SurelabViewData _surelabSettingsViewData = new SurelabViewData();

        /// <summary>
        /// Gets or sets a value indicating whether gets or sets the Xml visibility
        /// </summary>
        [ObservableProperty]
        private Visibility _xmlVisibility;

        /// <summary>
        /// Gets or sets a value indicating whether gets or sets the Winprinter visibility
        /// </summary>
        [ObservableProperty]
        private Visibility _winPrinterVisibility;

        /// <summary>
        /// Gets or sets a value indicating whether gets or sets the Dpof visibility
        /// </summary>
        [ObservableProperty]
        private Visibility _dpofVisibility;
        
        /// <summary>
        /// Gets or sets a value indicating whether gets or sets the Nhf visibility
        /// </summary>
        [ObservableProperty]
        private Visibility _nhfVisibility;

        /// <summary>
        /// Gets or sets a value indicating whether gets or sets the NTo visibility
        /// </summary>
        [ObservableProperty]
        private Visibility _ntoVisibility;

        /// <summary>
        /// Gets or sets a value indicating whether gets or sets the SLD visibility
        /// </summary>
        [ObservableProperty]
        private Visibility _sldVisibility;

        /// <summary>
        /// Gets or sets a value indicating whether gets or sets the SLD3000 visibility
        /// </summary>
        [ObservableProperty]
        private Visibility _sld3000Visibility;
        
        /// <summary>
        /// Gets or sets a value indicating whether gets or sets the C8 visibility
        /// </summary>
        [ObservableProperty]
        private Visibility _c8Visibility;

        /// <summary>
        /// Gets or sets a value indicating whether gets or sets the Ezc visibility
        /// </summary>
        [ObservableProperty]
        private Visibility _ezcVisibility;

        /// <summary>
        /// Gets or sets a value indicating whether gets or sets the Mrk visibility
        /// </summary>
        [ObservableProperty]
        private Visibility _mrkVisibility;

        /// <summary>
        /// Gets or sets a value indicating whether gets or sets the hot folder visibility
        /// </summary>
        [ObservableProperty]
        private Visibility _hotFolderVisibility;
        
        /// <summary>
        /// Gets or sets a value indicating whether gets or sets the hot folder size visibility
        /// </summary>
        [ObservableProperty]
        private Visibility _hotFolderSizeVisibility;
        
        /// <summary>
        /// Gets or sets a value indicating whether gets or sets pdf visibility
        /// </summary>
        [ObservableProperty]
        private Visibility _pdfVisibility;

        /// <summary>
        /// Gets or sets the id of the minilab settings.
        /// </summary>
        [ObservableProperty]
        private Guid _minilabId;

        /// <summary>
        /// Gets or sets the name of the minilab settings.
        /// </summary>
        [ObservableProperty]
        private string _minilabName;

        /// <summary>
        /// Snapshot for the hot folder editor. LoadSettings replaces it, and it is replaced again
        /// after each successful hot folder save.
        /// </summary>
        private HotFolderViewData HotFolderViewDataSettingsSaved = new HotFolderViewData();
        /// <summary>
        /// Gets or sets the hot folder settings
        /// </summary>
        [ObservableProperty]
        private HotFolderViewData _hotFolderViewDataSettings = new HotFolderViewData();

        private HotFolderViewData HotFolderSizeViewDataSettingsSaved = new HotFolderViewData();
        /// <summary>
        /// Gets or sets the hot folder size settings
        /// </summary>
        [ObservableProperty]
        private HotFolderViewData _hotFolderSizeViewDataSettings = new HotFolderViewData();

        /// <summary>
        /// Gets or sets a value indicating whether gets or sets the ml enabled
        /// </summary>
        [ObservableProperty]
        private bool _isMlEnabled;

        /// <summary>
        /// Gets or sets the print count
        /// </summary>
        [ObservableProperty]
        private int _printCount;

        /// <summary>
        /// Any change of PrintCount, including the one LoadSettings makes, marks the page dirty.
        /// The comparison with the stored count happens only in SaveSettings.
        /// </summary>
        partial void OnPrintCountChanged(int value) => IsSaveEnabled = true;

        [ObservableProperty]
        private string? _archiveFolder;

        /// <summary>
        /// Saved copies of the printer's pages. The savepage and sizepage checks look them up by
        /// Id, and SaveImageSizeAsync updates them.
        /// </summary>
        [ObservableProperty]
        private IList<WinPrinterPageViewData> _winPrinterPageSavedSettings = new List<WinPrinterPageViewData>();

        private OrderIndexEnum _orderIndex;

        private WinPrinterPageViewData _winPrinterPageViewDataSetting;

        [ObservableProperty] 
        private bool? _isArchive;

        [ObservableProperty] 
        private bool _deleteNhf;

        [ObservableProperty] private FilenameMode _selectedFilename;

        private string _title;

        [ObservableProperty]
        private PdfViewData? _pdfData;
        private SurelabViewData SurelabSettingsSaved;

        [ObservableProperty]
        private WinPrinterViewData _winPrinterViewDataSetting;
        private WinPrinterViewData WinPrinterSavedSetting;

        /// <summary>
        /// Changing the selection re-queries WinPrinterCommand, because most page actions depend on
        /// it.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(WinPrinterCommand))]
        private WinPrinterPageViewData? _selectedWinPrinterPageSetting;
        /// <summary>
        /// Changing SelectedPrinter also re-queries the command; add and delete copy it into the
        /// printer setting.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(WinPrinterCommand))]
        private string _selectedPrinter;

        [ObservableProperty]
        private XmlViewData _xmlViewDataSettings;
        private XmlViewData XmlViewDataSaved;

        [ObservableProperty]
        private DpofViewData _dpofViewDatas;
        /// <summary>
        /// Starts as an empty instance because GetDpofSettings and SaveDpof fill it in place with
        /// Copy instead of replacing it.
        /// </summary>
        private DpofViewData _dpofViewDatasSaved = new DpofViewData();

        [ObservableProperty] 
        private NoritsuNhfViewData _noritsuNhfViewDataSettings;

        private NoritsuNhfViewData NoritsuNhfViewDataSettingsSaved;

        [ObservableProperty] 
        private FujiC8ViewData _c8ViewData;
        private FujiC8ViewData C8ViewDataSaved;
        private PdfViewData PdfDataSaved;
        /// <summary>
        /// Set by the Minilab setter; SaveSettings updates its name, folder and print total after
        /// successful writes.
        /// </summary>
        private Minilab _minilab;
    }
}
