using CommunityToolkit.Mvvm.ComponentModel;
using IfCommonData.Enums;
using IfCommonData.InputOutputSettings;

namespace SettingsUserControls.Surelab
{
    /// <summary>
    /// The editable settings of a Surelab order controller output. The settings it was made from
    /// are kept, so GetSurelabSettings hands back every value, the edited ones updated.
    /// </summary>
    public partial class SurelabViewData : ObservableObject, IEquatable<SurelabViewData>
    {
        private SurelabSettings _settings = new SurelabSettings();

        public SurelabViewData()
        {
        }

        public SurelabViewData(SurelabSettings settings)
        {
            _settings = settings;
            Name = settings.Name;
            Folder = settings.Folder;
            Delay = settings.Delay;
            Monitor = settings.Monitor;
            MonitorType = settings.MonitorType;
            MaxControllerSize = settings.MaxControllerSize;
        }

        /// <summary>
        /// Empty when the values can be saved, otherwise the reason they cannot.
        /// </summary>
        public string VerifySave
        {
            get
            {
                if (Delay < 0)
                {
                    return "The pause between orders cannot be negative";
                }
                if (MaxControllerSize < 0)
                {
                    return "The maximum queue size cannot be negative";
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// The settings this view data was made from, with the edited values written into them.
        /// </summary>
        public SurelabSettings GetSurelabSettings()
        {
            _settings.Name = Name;
            _settings.Folder = Folder;
            _settings.Delay = Delay;
            _settings.Monitor = Monitor;
            _settings.MonitorType = MonitorType;
            _settings.MaxControllerSize = MaxControllerSize;
            return _settings;
        }

        /// <summary>
        /// Copies the values Equals compares, so a copy equals its source.
        /// </summary>
        public SurelabViewData Copy()
        {
            return new SurelabViewData
                   {
                       _settings         = _settings,
                       Name              = Name,
                       Folder            = Folder,
                       Delay             = Delay,
                       Monitor           = Monitor,
                       MonitorType       = MonitorType,
                       MaxControllerSize = MaxControllerSize,
                   };
        }

        /// <summary>
        /// Folder is compared case-insensitively, the other values exactly.
        /// </summary>
        public bool Equals(SurelabViewData? other)
        {
            if (other == null)
                return false;
            if (!string.Equals(other.Folder, Folder, StringComparison.InvariantCultureIgnoreCase)) return false;
            if (other.Name != Name) return false;
            if (other.Delay != Delay) return false;
            if (other.Monitor != Monitor) return false;
            if (other.MonitorType != MonitorType) return false;
            if (other.MaxControllerSize != MaxControllerSize) return false;
            return true;
        }

        [ObservableProperty]
        private string _name = string.Empty;

        /// <summary>
        /// The folder the order controller reads its orders from.
        /// </summary>
        [ObservableProperty]
        private string? _folder;

        /// <summary>
        /// Seconds to pause after each order.
        /// </summary>
        [ObservableProperty]
        private int _delay;

        [ObservableProperty]
        private bool _monitor;

        [ObservableProperty]
        private MonitorType _monitorType;

        /// <summary>
        /// Queue limit in millions of bytes; 0 is no limit.
        /// </summary>
        [ObservableProperty]
        private long _maxControllerSize;
    }
}
