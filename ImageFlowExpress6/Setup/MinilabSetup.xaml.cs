/*
 * Registers new input and output minilabs in the database through DataV66 and mirrors each change
 * into the shared lists that the window's two list boxes show. On load, the model combo is filled
 * with the models from GetMinilabModelsAsync(false) and then those from
 * GetMinilabModelsAsync(true). GetEntry reads the combo, name and folder, and decides by the
 * model's type letter whether it is a target. A source stores an input; a target stores its type's
 * settings and is then loaded by id. Removing is blocked when jobs existed at opening, and
 * failures are logged and shown in a message box.
 */
using System.Windows;
using IfCommonData.InputOutputSettings;
using IfCommonData.Minilabs;
using IfCommonData.Sld;
using IfCommonData.WinPrinter;
using ImageFlowData66.Data;
using ImageFlowExpress6.Main;
using ImageFlowExpress6.ViewData;
using Serilog;
using MinilabModel = IfCommonData.Minilabs.MinilabModel;

namespace ImageFlowExpress6.Setup;

/// <summary>
/// Adds sources and targets of the seeded minilab models, and removes them while no jobs are queued.
/// Their settings are then edited in the settings screen.
/// </summary>
public partial class MinilabSetup : Window
{
    /// <summary>
    /// This is a snapshot taken when the window opens, so jobs that start later do not change it.
    /// </summary>
    private readonly bool _anyJobs;
    private readonly ILogger _logger;
    private readonly DataV66 _data = new();

    public MinilabSetup(bool anyJobs, ILogger logger)
    {
        InitializeComponent();
        _anyJobs = anyJobs;
        _logger = logger;
        ButtonRemove.IsEnabled = !anyJobs;
        // Both lists are bound directly to the shared static collections, not to copies.
        ListSources.ItemsSource = MinilabOutputData.SourceMinilabs;
        ListTargets.ItemsSource = MinilabOutputData.TargetOutputs;
    }

    private async void MinilabSetup_OnLoaded(object sender, RoutedEventArgs e)
    {
        var models = await _data.GetMinilabModelsAsync(false);
        // These models are appended after the first group, so the combo lists both groups.
        foreach (var model in await _data.GetMinilabModelsAsync(true))
        {
            models.Add(model);
        }
        ComboModels.ItemsSource = models;
    }

    private void ButtonFolder_OnClick(object sender, RoutedEventArgs e)
    {
        // LocateFolder returns the current text on cancel, so cancelling leaves the field
        // unchanged.
        TextFolder.Text = LocateFolder.GetFolder(TextFolder.Text, "Locate folder");
    }

    private async void ButtonAddSource_OnClick(object sender, RoutedEventArgs e)
    {
        if (!GetEntry(false, out var model, out var name, out var folder)) return;
        try
        {
            var id = await _data.AddInputAsync(model.Type, name, folder);
            // A null id counts as failure, so the in-memory list changes only after the database
            // has accepted the input.
            if (id is null) throw new Exception("Cannot add " + name);
            MinilabsData.AddSourceMinilab(model.Type, id.Value, name, folder);
        }
        catch (Exception ex)
        {
            ShowError(ex);
        }
    }

    private async void ButtonAddTarget_OnClick(object sender, RoutedEventArgs e)
    {
        if (!GetEntry(true, out var model, out var name, out var folder)) return;
        try
        {
            var id = Guid.NewGuid();
            // Each output letter builds its own settings record. For "S", the PC is this machine
            // and the printer name repeats the entered name. For "7" and "8", the folder field
            // carries the controller's IP address. Any other letter gives null, which the next
            // check turns into an error.
            Guid? added = model.Type switch
            {
                "S" => await _data.SetSurelabOutput(new SurelabSettings { Name = name, Folder = folder, PcName = Environment.MachineName, PrinterName = name }, id),
                "D" => await _data.AddDpofOutputAsync(id, new DpofSettings { Name = name, Folder = folder, PrinterName = name }),
                "W" => await _data.AddWinPrinterOutputAsync(id, new WinPrinterSetting { MinilabName = name }),
                "7" => await _data.AddSldSettingsAsync(id, new SldData { Name = name, IpAddress = folder }),
                "8" => await _data.AddSld3000SettingsAsync(id, new Sld3000Data { Name = name, IpAddress = folder }),
                _ => null
            };
            if (added is null) throw new Exception("Cannot add " + name);
            var pcName = model.Type is "7" or "8" ? folder : Environment.MachineName;
            MinilabsData.AddTargetMinilab(model.Type, added.Value, name, folder, pcName);
            await MinilabsData.LoadOutput(added.Value);
        }
        catch (Exception ex)
        {
            ShowError(ex);
        }
    }

    private async void ButtonRemove_OnClick(object sender, RoutedEventArgs e)
    {
        if (_anyJobs) return;
        try
        {
            // Source and target selections are handled independently, so one click can remove one
            // of each. Each list changes only when its delete by MinilabName returns true.
            if (ListSources.SelectedItem is MinilabInput source && await _data.DeleteInputAsync(source.MinilabName))
            {
                MinilabOutputData.SourceMinilabs.Remove(source);
            }
            if (ListTargets.SelectedItem is MinilabOutput target && await _data.DeleteOutputAsync(target.MinilabName))
            {
                MinilabsData.RemoveOutput(target);
            }
        }
        catch (Exception ex)
        {
            ShowError(ex);
        }
    }

    private void ButtonClose_OnClick(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private bool GetEntry(bool isOutput, out MinilabModel model, out string name, out string folder)
    {
        model = (ComboModels.SelectedItem as MinilabModel)!;
        name = TextName.Text.Trim();
        folder = TextFolder.Text.Trim();
        // S, D, W, 7 and 8 are the output types, and every other type counts as a source. For
        // example, a model of type "S" passes for Add Target but shows the message for Add Source.
        var isOutputModel = model is not null && model.Type is "S" or "D" or "W" or "7" or "8";
        // Both fields were trimmed, so entries of only whitespace count as empty.
        if (model is null || isOutputModel != isOutput || name.Length == 0 || folder.Length == 0)
        {
            MessageBox.Show(this, $"Choose a {(isOutput ? "target" : "source")} model, a name and a folder",
                Title, MessageBoxButton.OK, MessageBoxImage.Information);
            return false;
        }
        return true;
    }

    private void ShowError(Exception ex)
    {
        _logger.Error(ex, "{error}", "Minilab setup");
        MessageBox.Show(this, ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
    }
}
