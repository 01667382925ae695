using CommunityToolkit.Mvvm.ComponentModel;
using IfCommonData.Enums;
using IfCommonData.InputOutputSettings;

namespace SettingsUserControls.HotFolder
{
    /// <summary>
    /// The editable settings of a hot folder input, plain ("Z") or by size ("Y").
    /// </summary>
    public partial class HotFolderViewData : ObservableObject, IEquatable<HotFolderViewData>
    {
        public HotFolderViewData()
        {
        }

        /// <summary>
        /// isPlain tells a plain hot folder from one by size; both edit the same fields.
        /// </summary>
        public HotFolderViewData(HotFolderSettings settings, bool isPlain)
        {
            InputId = settings.InputId;
            Name = settings.Name;
            Folder = settings.Folder;
            Delete = settings.ArchiveMode;
            SelectedHotfolderSortMode = settings.SortMode;
            SelectedHotfolderSortOrder = settings.SortOrder;
            WaitTime = settings.WaitTime;
        }

        /// <summary>
        /// Copies the values Equals compares, so a copy equals its source.
        /// </summary>
        public HotFolderViewData Copy()
        {
            return new HotFolderViewData
                   {
                       InputId                    = InputId,
                       Name                       = Name,
                       Folder                     = Folder,
                       Delete                     = Delete,
                       SelectedHotfolderSortMode  = SelectedHotfolderSortMode,
                       SelectedHotfolderSortOrder = SelectedHotfolderSortOrder,
                       WaitTime                   = WaitTime,
                   };
        }

        /// <summary>
        /// Folder is compared case-insensitively, the other values exactly.
        /// </summary>
        public bool Equals(HotFolderViewData? other)
        {
            if (other == null)
                return false;
            if (!string.Equals(other.Folder, Folder, StringComparison.InvariantCultureIgnoreCase)) return false;
            if (other.InputId != InputId) return false;
            if (other.Name != Name) return false;
            if (other.Delete != Delete) return false;
            if (other.SelectedHotfolderSortMode != SelectedHotfolderSortMode) return false;
            if (other.SelectedHotfolderSortOrder != SelectedHotfolderSortOrder) return false;
            if (other.WaitTime != WaitTime) return false;
            return true;
        }

        [ObservableProperty]
        private Guid _inputId;

        [ObservableProperty]
        private string _name = string.Empty;

        [ObservableProperty]
        private string _folder = string.Empty;

        /// <summary>
        /// What is done with the input files after printing.
        /// </summary>
        [ObservableProperty]
        private DeleteMode _delete;

        [ObservableProperty]
        private HotfolderSortMode _selectedHotfolderSortMode;

        [ObservableProperty]
        private HotfolderSortOrder _selectedHotfolderSortOrder;

        /// <summary>
        /// Seconds between polls of the folder.
        /// </summary>
        [ObservableProperty]
        private int _waitTime;
    }
}
