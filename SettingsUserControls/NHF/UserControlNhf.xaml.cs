using System.Windows.Controls;

namespace SettingsUserControls.NHF
{
    /// <summary>
    /// Editor for a Noritsu hot folder (NHF) input; the view data is the DataContext.
    /// </summary>
    public partial class UserControlNhf : UserControl
    {
        public UserControlNhf()
        {
            InitializeComponent();
        }
    }
}
