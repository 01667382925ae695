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

    /// <summary>
    /// Creates a source and registers it in the shared source list.
    /// </summary>
    public static MinilabInput AddSourceMinilab(string type, Guid id, string name, string folder)
    {
        MinilabInput newMl = new(folder, id, name, type);
        MinilabOutputData.SourceMinilabs.Add(newMl);
        return newMl;
    }

    /// <summary>
    /// Creates an output and registers it in the shared output list; the name fills both
    /// MinilabName and Name.
    /// </summary>
    public static MinilabOutput AddTargetMinilab(string type, Guid id, string name, string folder, string pcName)
    {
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
        // Returns null when no source has this id; SingleOrDefault throws if two sources share the
        // id.
        MinilabInput? newMl = MinilabOutputData.SourceMinilabs.SingleOrDefault(p => p.MinilabId == minilab.MinilabId);
        if (newMl is null) return null!;

        newMl.Folder = minilab.Folder;
        newMl.MinilabName = minilab.MinilabName;
        newMl.FileDeleteMode = minilab.FileDeleteMode;
        return newMl;
    }

    public static void RemoveOutput(MinilabOutput newMl)
    {
        // Matches by id, so a different instance with the same id is removed as well.
        MinilabOutput? ml = MinilabOutputData.TargetOutputs.SingleOrDefault(p => p.MinilabId == newMl.MinilabId);
        if (ml is null) return;

        MinilabOutputData.TargetOutputs.Remove(ml);
    }

    public static async Task<bool> LoadInputsOutputs(bool clear = false)
    {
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
        // Outputs from the data store are only loaded when the list is empty, so without clear a
        // repeated call adds inputs again but keeps the existing outputs.
        if (!MinilabOutputData.TargetOutputs.Any())
        {
            foreach (var targetMinilab in dboutputs)
            {
                foreach (var minilabPrinter in targetMinilab.Printers)
                {
                    // Every printer of a freshly loaded output takes the queue limit from the
                    // application settings, overriding whatever the store held.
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
                // A controller that cannot be reached is logged and reported, and loading goes on
                // with the remaining controllers.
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

        // True only when at least one output and at least one input are loaded.
        if (!MinilabOutputData.TargetOutputs.Any()) return false;
        return MinilabOutputData.SourceMinilabs.Any();
    }

    /// <summary>
    /// Refreshes one loaded output from the data store; false when it is not loaded or no longer
    /// stored.
    /// </summary>
    public static async Task<bool> LoadOutput(Guid outputId)
    {
        var targetOutput = MinilabOutputData.TargetOutputs.FirstOrDefault(p => p.MinilabId == outputId);
        if (targetOutput is null) return false;

        IImageflowData data = new DataV66();
        var latestMl = (await data.Outputs()).FirstOrDefault(p => p.MinilabId == outputId);
        if (latestMl is null) return false;

        UpdateMinilabOutput(targetOutput, latestMl);
        return true;
    }

    private static void UpdateMinilabOutput(MinilabOutput targetOutput, MinilabOutput updatedminilab)
    {
        targetOutput.MinilabName = updatedminilab.MinilabName;
        targetOutput.Name = updatedminilab.Name;
        targetOutput.Prints = updatedminilab.Prints;
        targetOutput.PcType = updatedminilab.PcType;
        targetOutput.PcName = updatedminilab.PcName;
        targetOutput.MonitorQueue = updatedminilab.MonitorQueue;
        targetOutput.MonitorType = updatedminilab.MonitorType;
        targetOutput.ControllerSize = updatedminilab.ControllerSize;
        targetOutput.OrderPause = updatedminilab.OrderPause;
        targetOutput.IdPreset = updatedminilab.IdPreset;
        targetOutput.Monitor = updatedminilab.Monitor;

        // The printer list is cleared and refilled in place, so holders of the collection see the
        // new printers.
        targetOutput.Printers.Clear();
        foreach (var printer in updatedminilab.Printers)
        {
            targetOutput.Printers.Add(printer);
        }
    }

    public static bool AnyOrderControllers()
    {
        // Types "S" and "7" are the ones counted as order controllers here.
        return MinilabOutputData.TargetOutputs.Any(p => p.MinilabType == "S" || p.MinilabType == "7");
    }
}
