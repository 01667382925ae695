using System.Windows.Controls;

namespace SettingsUserControls.Surelab
{
    /// <summary>
    /// Editor for a Surelab order controller output; the view data is the DataContext.
    /// </summary>
    public partial class UserControlSurelab : UserControl
    {
        public UserControlSurelab()
        {
            InitializeComponent();
        }
    }
}
