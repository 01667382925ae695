using System.Windows.Controls;

namespace SettingsUserControls.FujiC8
{
    /// <summary>
    /// Editor for a Fuji C8 input; the view data is the DataContext.
    /// </summary>
    public partial class UserControlC8 : UserControl
    {
        public UserControlC8()
        {
            InitializeComponent();
        }
    }
}
