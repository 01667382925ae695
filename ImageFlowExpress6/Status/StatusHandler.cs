/*
 * Handles status service events by applying printer reports to the outputs in
 * MinilabOutputData.TargetOutputs whose PC name matches the reporting PC, compared
 * case-insensitively. State reports overwrite the printer state and controller size of each
 * matching output. A PC settings report replaces the stored printer list of each matching SLD
 * controller output in the database. Ink, maintenance, paper, settings and request events are only
 * logged.
 */
using ImageFlowExpress6.Main;
using IfCommonData.Minilabs;
using IfCommonData.Sld;
using ImageFlowData66.Data;
using Serilog;
using ServiceReferences;

namespace ImageFlowExpress6.Status;

/// <summary>
/// Applies what the controllers report to the status service to the target outputs of the same PC,
/// for the printer display.
/// </summary>
public class StatusHandler
{
    public void ServiceManageInstance_StatusUpdate(object sender, PrinterStatus printerStatus)
    {
        // The match is by PC name only, so every output of that PC receives the same state.
        foreach (var output in GetOutputs(printerStatus.PrinterId))
        {
            output.PrinterStateStatus = printerStatus.State;
            output.ControllerSize = printerStatus.OrderControllerSize;
        }
    }

    public async void StatusService_PcSettingReceived(object sender, PcSettings pcSettings)
    {
        Log.Information("{message} {pc}: {printers}", "Printers", pcSettings.PrinterId.PcName,
            string.Join(", ", pcSettings.PrinterSettings.Select(p => p.PrinterName)));
        try
        {
            var data = new DataV66();
            foreach (var output in GetOutputs(pcSettings.PrinterId).Where(p => p.PcType == PcType.SldController))
            {
                var sld = await data.GetSldSettings(output.MinilabId);
                // The list is rebuilt from the report. A printer already stored under the same
                // name keeps its Id, a new name gets a fresh Guid, and stored printers missing
                // from the report are dropped. For example, stored A and B with reported A and C
                // gives A with its old Id and C with a new one.
                sld.SldPrinterSettings = pcSettings.PrinterSettings.Select(p => new SldPrinterSetting
                {
                    Id = sld.SldPrinterSettings.FirstOrDefault(s => s.PrinterName == p.PrinterName)?.Id ?? Guid.NewGuid(),
                    PrinterName = p.PrinterName, PrinterModel = p.PrinterModel, PaperSources = p.PaperSources
                }).ToList();
                await data.SaveSldSettings(sld);
            }
        }
        catch (Exception e)
        {
            // A failure stops the loop, but outputs saved before it stay saved.
            Log.Error(e, "{error}", "Cannot store the printers of " + pcSettings.PrinterId.PcName);
        }
    }

    public void ServiceManageInstance_InkStatusUpdate(object sender, InkStatus inkStatus)
    {
        Log.Information("{printer} ink {color} {state} {percent}%", inkStatus.PrinterName, inkStatus.Color, inkStatus.InkState, inkStatus.Percent);
    }

    public void ServiceManageInstance_MaintStatusUpdate(object sender, MaintStatus maintStatus)
    {
        Log.Information("{printer} maintenance {state} {usage}", maintStatus.PrinterName, maintStatus.InkState, maintStatus.Usage);
    }

    public void ServiceManageInstance_PaperStatusUpdate(object sender, PaperStatus paperStatus)
    {
        Log.Information("{printer} paper {source} {state} {remaining}", paperStatus.PrinterName, paperStatus.SourceName, paperStatus.PaperState, paperStatus.Remaining);
    }

    public void ServiceManageInstance_SettingsUpdate(object sender, PrinterSetting printerSetting)
    {
        Log.Information("{printer} enabled {enabled}", printerSetting.PrinterName, printerSetting.IsEnabled);
    }

    public void StatusService_RequestPcSettingReceived(object sender)
    {
        Log.Information("{message}", "PC settings requested");
    }

    /// <summary>
    /// ToList returns a snapshot, so callers iterate a copy of the matches.
    /// </summary>
    private static List<MinilabOutput> GetOutputs(PrinterId printerId)
    {
        return MinilabOutputData.TargetOutputs
            .Where(p => string.Equals(p.PcName, printerId.PcName, StringComparison.OrdinalIgnoreCase))
            .ToList();
    }
}
