using System.Windows.Controls;

namespace SettingsUserControls.ImageflowXML
{
    /// <summary>
    /// Editor for an Imageflow XML input; the view data is the DataContext.
    /// </summary>
    public partial class UserControlXml : UserControl
    {
        public UserControlXml()
        {
            InitializeComponent();
        }
    }
}
