using System.Windows.Controls;

namespace SettingsUserControls.HotFolder
{
    /// <summary>
    /// Editor for a hot folder or a hot folder by size; the view data is the DataContext.
    /// </summary>
    public partial class UserControlHotFolder : UserControl
    {
        public UserControlHotFolder()
        {
            InitializeComponent();
        }
    }
}
