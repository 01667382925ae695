using System.Windows.Controls;

namespace SettingsUserControls
{
    /// <summary>
    /// Panel for a Noritsu NTO input: only its name.
    /// </summary>
    public partial class UserControlNto : UserControl
    {
        public UserControlNto()
        {
            InitializeComponent();
        }
    }
}
