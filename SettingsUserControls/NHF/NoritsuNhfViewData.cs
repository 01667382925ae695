/*
 * Holds the editable values of a Noritsu hot folder input as observable properties, filled from
 * NoritsuHotFolderSettings by the constructor. Copy and Equals cover the same four fields, so a
 * copy equals its source until either one is edited.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using IfCommonData.Enums;
using IfCommonData.InputOutputSettings;

namespace SettingsUserControls.NHF
{
    /// <summary>
    /// The editable settings of a Noritsu hot folder (NHF) input.
    /// </summary>
    public partial class NoritsuNhfViewData : ObservableObject, IEquatable<NoritsuNhfViewData>
    {
        /// <summary>
        /// Used by Copy's initializer: Name and Folder start empty and the enums start at their
        /// default values.
        /// </summary>
        public NoritsuNhfViewData()
        {
        }

        public NoritsuNhfViewData(NoritsuHotFolderSettings settings)
        {
            Name = settings.Name;
            Folder = settings.Folder;
            Delete = settings.DeleteMode;
            OrderNameMode = settings.OrderNameMode;
        }

        /// <summary>
        /// Copies the values Equals compares, so a copy equals its source.
        /// </summary>
        public NoritsuNhfViewData Copy()
        {
            return new NoritsuNhfViewData
                   {
                       Name          = Name,
                       Folder        = Folder,
                       Delete        = Delete,
                       OrderNameMode = OrderNameMode,
                   };
        }

        /// <summary>
        /// Folder is compared case-insensitively, the other values exactly.
        /// </summary>
        public bool Equals(NoritsuNhfViewData? other)
        {
            if (other == null)
                return false;
            // Folder ignores case, so "C:\Orders" equals "c:\orders"; two null folders also count
            // as equal.
            if (!string.Equals(other.Folder, Folder, StringComparison.InvariantCultureIgnoreCase)) return false;
            // Name is compared exactly, so "Lab" and "lab" differ.
            if (other.Name != Name) return false;
            if (other.Delete != Delete) return false;
            if (other.OrderNameMode != OrderNameMode) return false;
            return true;
        }

        [ObservableProperty]
        private string _name = string.Empty;

        [ObservableProperty]
        private string _folder = string.Empty;

        [ObservableProperty]
        private DeleteMode _delete;

        [ObservableProperty]
        private OrderNameMode _orderNameMode;
    }
}
