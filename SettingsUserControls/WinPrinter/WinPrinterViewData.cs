using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using IfCommonData.WinPrinter;

namespace SettingsUserControls.WinPrinter
{
    /// <summary>
    /// The editable settings of a Windows printer output and its pages. The values the screen does
    /// not edit are kept, so GetWinPrinterSetting hands them back unchanged.
    /// </summary>
    public partial class WinPrinterViewData : ObservableObject, IEquatable<WinPrinterViewData>
    {
        private bool _isEnabled;
        private byte? _orderPrintType;
        private int? _printMode;

        private WinPrinterViewData()
        {
        }

        public WinPrinterViewData(WinPrinterSetting setting)
        {
            OutputId = setting.OutputId;
            MinilabName = setting.MinilabName;
            PrinterName = setting.PrinterName;
            _isEnabled = setting.IsEnabled;
            _orderPrintType = setting.OrderPrintType;
            _printMode = setting.PrintMode;
            Pages = new ObservableCollection<WinPrinterPageViewData>(setting.Pages);
        }

        public WinPrinterSetting GetWinPrinterSetting()
        {
            return new WinPrinterSetting
                   {
                       OutputId       = OutputId,
                       MinilabName    = MinilabName,
                       PrinterName    = PrinterName,
                       IsEnabled      = _isEnabled,
                       OrderPrintType = _orderPrintType,
                       PrintMode      = _printMode,
                       Pages          = Pages,
                   };
        }

        /// <summary>
        /// The copy has its own page list holding the same pages.
        /// </summary>
        public WinPrinterViewData Copy()
        {
            return new WinPrinterViewData
                   {
                       OutputId        = OutputId,
                       MinilabName     = MinilabName,
                       PrinterName     = PrinterName,
                       _isEnabled      = _isEnabled,
                       _orderPrintType = _orderPrintType,
                       _printMode      = _printMode,
                       Pages           = new ObservableCollection<WinPrinterPageViewData>(Pages),
                   };
        }

        /// <summary>
        /// Equal when the values match and both hold the same pages in the same order.
        /// </summary>
        public bool Equals(WinPrinterViewData? other)
        {
            if (other == null)
                return false;
            if (other.OutputId != OutputId) return false;
            if (other.MinilabName != MinilabName) return false;
            if (other.PrinterName != PrinterName) return false;
            if (!other.Pages.SequenceEqual(Pages)) return false;
            return true;
        }

        [ObservableProperty]
        private Guid _outputId;

        [ObservableProperty]
        private string _minilabName = string.Empty;

        /// <summary>
        /// The Windows printer assigned to this output; empty when none is.
        /// </summary>
        [ObservableProperty]
        private string? _printerName;

        [ObservableProperty]
        private ObservableCollection<WinPrinterPageViewData> _pages = new ObservableCollection<WinPrinterPageViewData>();
    }
}
