using CommunityToolkit.Mvvm.ComponentModel;
using IfCommonData.Enums;
using IfCommonData.InputOutputSettings;

namespace SettingsUserControls.FujiC8
{
    /// <summary>
    /// The editable settings of a Fuji C8 input.
    /// </summary>
    public partial class FujiC8ViewData : ObservableObject, IEquatable<FujiC8ViewData>
    {
        public FujiC8ViewData()
        {
        }

        /// <summary>
        /// DeleteOrder is checked when the input archives and then deletes its orders.
        /// </summary>
        public FujiC8ViewData(FujiC8Settings settings)
        {
            C8Name = settings.Name;
            Folder = settings.Folder;
            OrderHeader = settings.OrderHeader;
            DeleteOrder = settings.Delete == DeleteMode.ArchiveAndDelete;
        }

        /// <summary>
        /// Copies the values Equals compares, so a copy equals its source.
        /// </summary>
        public FujiC8ViewData Copy()
        {
            return new FujiC8ViewData
                   {
                       C8Name      = C8Name,
                       Folder      = Folder,
                       OrderHeader = OrderHeader,
                       DeleteOrder = DeleteOrder,
                   };
        }

        /// <summary>
        /// Folder is compared case-insensitively, the other values exactly.
        /// </summary>
        public bool Equals(FujiC8ViewData? other)
        {
            if (other == null)
                return false;
            if (!string.Equals(other.Folder, Folder, StringComparison.InvariantCultureIgnoreCase)) return false;
            if (other.C8Name != C8Name) return false;
            if (other.OrderHeader != OrderHeader) return false;
            if (other.DeleteOrder != DeleteOrder) return false;
            return true;
        }

        [ObservableProperty]
        private string _c8Name = string.Empty;

        [ObservableProperty]
        private string _folder = string.Empty;

        /// <summary>
        /// First character of the order folders of this input.
        /// </summary>
        [ObservableProperty]
        private string? _orderHeader;

        [ObservableProperty]
        private bool _deleteOrder;
    }
}
