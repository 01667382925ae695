using System.Windows.Controls;

namespace SettingsUserControls.WinPrinter
{
    /// <summary>
    /// Editor for a Windows printer output and its page setups; the view data is the DataContext.
    /// </summary>
    public partial class UserControlWinPrinter : UserControl
    {
        public UserControlWinPrinter()
        {
            InitializeComponent();
        }
    }
}
