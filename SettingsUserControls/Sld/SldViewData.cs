using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using IfCommonData.Sld;

namespace SettingsUserControls.Sld
{
    /// <summary>
    /// The editable settings of an SLD controller output and its printers.
    /// </summary>
    public partial class SldViewData : ObservableObject, IEquatable<SldViewData>
    {
        /// <summary>
        /// The printers are copied too, so edits to the printers of the source do not change the
        /// copy.
        /// </summary>
        public SldViewData Copy()
        {
            var copy = new SldViewData
                       {
                           PcName   = PcName,
                           SldName  = SldName,
                           Id       = Id,
                           OutputId = OutputId,
                       };
            foreach (SldPrinterSetting printer in SldPrinterSettings)
            {
                copy.SldPrinterSettings.Add(new SldPrinterSetting
                                            {
                                                Id            = printer.Id,
                                                PcName        = printer.PcName,
                                                PrinterName   = printer.PrinterName,
                                                PrinterModel  = printer.PrinterModel,
                                                PaperSources  = printer.PaperSources,
                                            });
            }
            return copy;
        }

        /// <summary>
        /// Equal when the values match and the printers match one by one, in order.
        /// </summary>
        public bool Equals(SldViewData? other)
        {
            if (other == null)
                return false;
            if (other.PcName != PcName) return false;
            if (other.SldName != SldName) return false;
            if (other.Id != Id) return false;
            if (other.OutputId != OutputId) return false;
            if (other.SldPrinterSettings.Count != SldPrinterSettings.Count) return false;
            for (int i = 0; i < SldPrinterSettings.Count; i++)
            {
                SldPrinterSetting a = SldPrinterSettings[i];
                SldPrinterSetting b = other.SldPrinterSettings[i];
                if (a.Id != b.Id || a.PcName != b.PcName || a.PrinterName != b.PrinterName
                    || a.PrinterModel != b.PrinterModel || a.PaperSources != b.PaperSources)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Name or IP address of the PC that runs the SLD controller.
        /// </summary>
        [ObservableProperty]
        private string _pcName = string.Empty;

        [ObservableProperty]
        private string _sldName = string.Empty;

        [ObservableProperty]
        private Guid _id;

        [ObservableProperty]
        private Guid _outputId;

        public ObservableCollection<SldPrinterSetting> SldPrinterSettings { get; } = new ObservableCollection<SldPrinterSetting>();
    }
}
