using CommunityToolkit.Mvvm.ComponentModel;

namespace SettingsUserControls.ImageflowXML
{
    /// <summary>
    /// The editable settings of an Imageflow XML input.
    /// </summary>
    public partial class XmlViewData : ObservableObject
    {
        public XmlViewData(string name, string folder, bool delete)
        {
            Name = name;
            Folder = folder;
            Delete = delete;
        }

        public XmlViewData Copy()
        {
            return new XmlViewData(Name, Folder, Delete);
        }

        [ObservableProperty]
        private string _name;

        [ObservableProperty]
        private string _folder;

        /// <summary>
        /// True to delete the input order once it is printed.
        /// </summary>
        [ObservableProperty]
        private bool _delete;
    }
}
