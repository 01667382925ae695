using System.Windows.Controls;

namespace SettingsUserControls
{
    /// <summary>
    /// Editor for an SLD3000 controller output; the view data is the DataContext.
    /// </summary>
    public partial class UserControlSld3000 : UserControl
    {
        public UserControlSld3000()
        {
            InitializeComponent();
        }
    }
}
