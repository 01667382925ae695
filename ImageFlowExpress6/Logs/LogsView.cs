using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;

namespace ImageFlowExpress6.Logs;

internal static class LogsView
{
    public static void ShowLog()
    {
        var file = LastLogFile();
        if (file is not null)
        {
            Process.Start("Notepad.exe", file);
        }
        else
        {
            MessageBox.Show("No log file found", "Logs", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }


    public static void ShowFolder()
    {
        var file = LastLogFile();
        // File.Exists returns false for null, so a missing log file leads to the warning.
        if (File.Exists(file))
        {
            ProcessStartInfo process = new()
            {
                FileName = "explorer.exe",
                Arguments = @"/select, " + file,
            };
            Process.Start(process);
        }
        else
        {
            MessageBox.Show("No log file found", "Logs", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

    }

    /// <summary>
    /// Reads the "logs" folder relative to the working directory; the newest file is picked by
    /// creation time, and null is returned when the folder is missing or has no files.
    /// </summary>
    private static string? LastLogFile()
    {
        if (!Directory.Exists("logs")) return null;
        IEnumerable<string> fileNames = Directory.EnumerateFiles("logs");
        IList<FileInfo> logFiles = new List<FileInfo>();
        foreach (string fileName in fileNames)
        {
            var fileIn = new FileInfo(fileName);
            logFiles.Add(fileIn);
        }

        if (!logFiles.Any()) return null;
        return logFiles.MaxBy(p => p.CreationTime)?.FullName;
    }
}
