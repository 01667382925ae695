using CommunityToolkit.Mvvm.ComponentModel;
using IfCommonData.Enums;
using IfCommonData.InputOutputSettings;

namespace SettingsUserControls.Dpof
{
    /// <summary>
    /// The editable settings of a DPOF output.
    /// </summary>
    public partial class DpofViewData : ObservableObject
    {
        public DpofViewData()
        {
        }

        public DpofViewData(DpofSettings settings)
        {
            OutputId = settings.OutputId;
            Name = settings.Name;
            Folder = settings.Folder;
            DpofId = settings.DpofId;
            PrinterName = settings.PrinterName;
        }

        /// <summary>
        /// Copies every value of source into this instance.
        /// </summary>
        public void Copy(DpofViewData source)
        {
            OutputId = source.OutputId;
            Name = source.Name;
            Folder = source.Folder;
            DpofId = source.DpofId;
            PrinterName = source.PrinterName;
        }

        [ObservableProperty]
        private Guid _outputId;

        [ObservableProperty]
        private string _name = string.Empty;

        /// <summary>
        /// The folder the DPOF orders are written to.
        /// </summary>
        [ObservableProperty]
        private string _folder = string.Empty;

        [ObservableProperty]
        private DpofIdEnum _dpofId;

        [ObservableProperty]
        private string? _printerName;
    }
}
