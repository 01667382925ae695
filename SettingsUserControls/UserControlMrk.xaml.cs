using System.Windows.Controls;

namespace SettingsUserControls
{
    /// <summary>
    /// Panel for a Noritsu MRK input: only its name.
    /// </summary>
    public partial class UserControlMrk : UserControl
    {
        public UserControlMrk()
        {
            InitializeComponent();
        }
    }
}
