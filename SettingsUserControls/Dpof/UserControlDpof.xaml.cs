using System.Windows.Controls;

namespace SettingsUserControls.Dpof
{
    /// <summary>
    /// Editor for a DPOF output; the view data is the DataContext.
    /// </summary>
    public partial class UserControlDpof : UserControl
    {
        public UserControlDpof()
        {
            InitializeComponent();
        }
    }
}
