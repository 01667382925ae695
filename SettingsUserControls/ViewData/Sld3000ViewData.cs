using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using IfCommonData.Sld;

namespace SettingsUserControls.ViewData
{
    /// <summary>
    /// The editable settings of an SLD3000 controller output and the pages its printer offers.
    /// </summary>
    public partial class Sld3000ViewData : ObservableObject, IEquatable<Sld3000ViewData>
    {
        /// <summary>
        /// The copy has its own page list holding the same pages.
        /// </summary>
        public Sld3000ViewData Copy()
        {
            var copy = new Sld3000ViewData
                       {
                           IpAddress   = IpAddress,
                           Sld3000Name = Sld3000Name,
                           Id          = Id,
                           OutputId    = OutputId,
                           PrinterName = PrinterName,
                       };
            foreach (Sld3000Page page in D3000Pages)
            {
                copy.D3000Pages.Add(page);
            }
            return copy;
        }

        /// <summary>
        /// Equal when the values match and both hold the same pages in the same order.
        /// </summary>
        public bool Equals(Sld3000ViewData? other)
        {
            if (other == null)
                return false;
            if (other.IpAddress != IpAddress) return false;
            if (other.Sld3000Name != Sld3000Name) return false;
            if (other.Id != Id) return false;
            if (other.OutputId != OutputId) return false;
            if (other.PrinterName != PrinterName) return false;
            if (!other.D3000Pages.SequenceEqual(D3000Pages)) return false;
            return true;
        }

        /// <summary>
        /// Name or IP address of the PC that runs the SLD3000 controller.
        /// </summary>
        [ObservableProperty]
        private string _ipAddress = string.Empty;

        [ObservableProperty]
        private string _sld3000Name = string.Empty;

        [ObservableProperty]
        private Guid _id;

        [ObservableProperty]
        private Guid _outputId;

        [ObservableProperty]
        private Guid _printerId;

        [ObservableProperty]
        private string? _printerName;

        public ObservableCollection<Sld3000Page> D3000Pages { get; } = new ObservableCollection<Sld3000Page>();
    }
}
