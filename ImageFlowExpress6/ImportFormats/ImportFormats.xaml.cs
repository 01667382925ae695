/*
 * Opens the import dialog for one folder and file type, handing both to the ImportViewData
 * resource declared in XAML. Its CloseEvent value becomes DialogResult, which closes the window.
 * On load it attaches the DatagridProperties resource and then calls SetFormats.
 */
using System.Windows;

namespace ImageFlowExpress6.ImportFormats;

/// <summary>Interaction logic for ImportFormats.xaml</summary>
public partial class ImportFormats
{
    private readonly ImportViewData importViewData;

    public ImportFormats(string folder, string fileType)
    {
        InitializeComponent();
        // Resources are only available after InitializeComponent; a missing resource makes the
        // cast null and the next line throw.
        importViewData = Resources["ImportViewData"] as ImportViewData;
        importViewData.Folder = folder;
        importViewData.FileType = fileType;
        importViewData.CloseEvent += ImportViewData_CloseEvent;
    }

    private void ImportViewData_CloseEvent(object sender, bool e)
    {
        DialogResult = e;
    }

    private void ImportFormats_OnLoaded(object sender, RoutedEventArgs e)
    {
        // Attached here rather than in the constructor, so SetFormats runs only after the window
        // has loaded.
        importViewData.DatagridProperties = Resources["DatagridProperties"] as DatagridProperties;
        importViewData.SetFormats();
    }
}
