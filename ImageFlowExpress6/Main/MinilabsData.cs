/*
 * Keeps the shared source and target minilab lists in MinilabOutputData in step with the data
 * source and with user edits. Single entries are added, edited or removed by matching on
 * MinilabId. LoadInputsOutputs fills both lists from DataV66, then asks every SldController output
 * that has a PC name for its settings. LoadOutput refreshes one output in place, so objects
 * already bound elsewhere keep pointing at current data.
 */
using IfCommonData;
using IfCommonData.Minilabs;
using ImageFlowData66.Data;
using RpcService;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace ImageFlowExpress6.Main;

public sealed class MinilabsData
{
    public MinilabsData()
    {
    }

    public static MinilabInput AddSourceMinilab(string type, Guid id, string name, string folder)
    {
        // The constructor takes folder, id, name and type in that order, which is not the order of
        // this method's parameters.
        MinilabInput newMl = new(folder, id, name, type);
        MinilabOutputData.SourceMinilabs.Add(newMl);
        return newMl;
    }

    public static MinilabOutput AddTargetMinilab(string type, Guid id, string name, string folder, string pcName)
    {
        // The one name argument fills both MinilabName and Name.
        MinilabOutput newMl = new()
        {
            MinilabId = id,
            MinilabName = name,
            MinilabType = type,
            Folder = folder,
            Name = name,
            IsOutput = true,
            PcName = pcName,
        };

        MinilabOutputData.TargetOutputs.Add(newMl);
        return newMl;
    }

    public static Minilab UpdateSourceMinilab(MinilabInput minilab)
    {
        // SingleOrDefault throws if two source minilabs share an id. A missing id returns null
        // despite the non-nullable return type.
        MinilabInput? loadedMinilab = MinilabOutputData.SourceMinilabs.SingleOrDefault(p => p.MinilabId == minilab.MinilabId);
        if (loadedMinilab is null) return null!;

        // Only the folder, name and delete mode are copied; the id and type of the loaded entry
        // stay as they were.
        loadedMinilab.Folder = minilab.Folder;
        loadedMinilab.MinilabName = minilab.MinilabName;
        loadedMinilab.FileDeleteMode = minilab.FileDeleteMode;
        return loadedMinilab;
    }

    public static void RemoveOutput(MinilabOutput output)
    {
        // Matching is by MinilabId, so a copy of an output with the same id removes the stored
        // instance.
        MinilabOutput? loadedOutput = MinilabOutputData.TargetOutputs.SingleOrDefault(p => p.MinilabId == output.MinilabId);
        if (loadedOutput is null) return;

        MinilabOutputData.TargetOutputs.Remove(loadedOutput);
    }

    public static async Task<bool> LoadInputsOutputs(bool clear = false)
    {
        // Without clear, the inputs from the data source are appended to any that are already
        // loaded.
        if (clear)
        {
            MinilabOutputData.SourceMinilabs.Clear();
            MinilabOutputData.TargetOutputs.Clear();
        }

        IImageflowData data = new DataV66();
        var dbinputs = await data.Inputs();
        foreach (var inputMinilab in dbinputs)
        {
            MinilabOutputData.SourceMinilabs.Add(inputMinilab);
        }

        var dboutputs = await data.Outputs();
        // Outputs are taken from the data source only when the target list is empty, so a call
        // without clear keeps the outputs already loaded.
        if (!MinilabOutputData.TargetOutputs.Any())
        {
            foreach (var targetMinilab in dboutputs)
            {
                foreach (var minilabPrinter in targetMinilab.Printers)
                {
                    // Every printer's MaxControllerSize is overwritten with the MaxQueueSize
                    // setting, whatever value the data source gave.
                    minilabPrinter.MaxControllerSize = Properties.Settings.Default.MaxQueueSize;
                }

                MinilabOutputData.TargetOutputs.Add(targetMinilab);
            }
        }

        SldControllerOrderClient orderClient = new();
        var sldControllers = MinilabOutputData.TargetOutputs
            .Where(p => p.PcType == ServiceReferences.PcType.SldController)
            .ToList();

        foreach (var sldController in sldControllers)
        {
            if (!string.IsNullOrWhiteSpace(sldController.PcName))
            {
                // A failing controller is logged and reported in a message box, and the loop goes
                // on to the next controller.
                try
                {
                    await orderClient.RequestAllSettings(sldController.PcName);
                }
                catch (Exception e)
                {
                    Log.Logger.Error(e, "{error}", "Cannot get settings");
                    MessageBox.Show($"Cannot get settings. Name= {sldController.MinilabName} address= {sldController.PcName}",
                        "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        // True only when both lists hold at least one entry, for example one input and zero
        // outputs gives false.
        if (!MinilabOutputData.TargetOutputs.Any()) return false;
        return MinilabOutputData.SourceMinilabs.Any();
    }

    public static async Task<bool> LoadOutput(Guid outputId)
    {
        var targetOutput = MinilabOutputData.TargetOutputs.FirstOrDefault(p => p.MinilabId == outputId);
        if (targetOutput is null) return false;

        IImageflowData data = new DataV66();
        // All outputs are fetched again and the one with the matching id is chosen; false if it no
        // longer exists.
        var latestMl = (await data.Outputs()).FirstOrDefault(p => p.MinilabId == outputId);
        if (latestMl is null) return false;

        UpdateMinilabOutput(targetOutput, latestMl);
        return true;
    }

    private static void UpdateMinilabOutput(MinilabOutput targetOutput, MinilabOutput updatedMinilab)
    {
        targetOutput.MinilabName = updatedMinilab.MinilabName;
        targetOutput.Name = updatedMinilab.Name;
        targetOutput.Prints = updatedMinilab.Prints;
        targetOutput.PcType = updatedMinilab.PcType;
        targetOutput.PcName = updatedMinilab.PcName;
        targetOutput.MonitorQueue = updatedMinilab.MonitorQueue;
        targetOutput.MonitorType = updatedMinilab.MonitorType;
        targetOutput.ControllerSize = updatedMinilab.ControllerSize;
        targetOutput.OrderPause = updatedMinilab.OrderPause;
        targetOutput.IdPreset = updatedMinilab.IdPreset;
        targetOutput.Monitor = updatedMinilab.Monitor;

        // The Printers collection is emptied and refilled rather than replaced, so holders of the
        // existing collection see the new printers. MinilabId, Folder, MinilabType and IsEnabled
        // are not copied.
        targetOutput.Printers.Clear();
        foreach (var printer in updatedMinilab.Printers)
        {
            targetOutput.Printers.Add(printer);
        }
    }

    public static bool AnyOrderControllers()
    {
        return MinilabOutputData.TargetOutputs.Any(p => p.MinilabType == "S" || p.MinilabType == "7");
    }
}
