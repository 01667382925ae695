using System.Windows.Controls;

namespace SettingsUserControls.Sld
{
    /// <summary>
    /// Editor for an SLD controller output and its printers; the view data is the DataContext.
    /// </summary>
    public partial class UserControlSld : UserControl
    {
        public UserControlSld()
        {
            InitializeComponent();
        }
    }
}
