/*
 * Warns the user in a message box when a fixed, ready drive falls below a free-space threshold.
 * Drive readiness is probed with a one-second timeout so that an unresponsive drive cannot stall
 * the check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using ErrorReporter;

namespace ImageFlowExpress6.Datafiles;

internal static class DataFileHelper
{
	public static async Task CheckFreeSpace()
	{
		try
		{
			// The threshold is 10,000,000 bytes, and a drive is listed only when it has strictly
			// less free space.
			var drives = await GetAllFreeSpace(10000000).ConfigureAwait(false);
			if (!drives.Any())
			{
				return;
			}

			StringBuilder message = new();
			foreach (var drive in drives)
			{
				// Dividing by 1073741824 (2^30) converts bytes to GiB. Because of the threshold,
				// every listed value prints as 0.00 or 0.01, for example 9,000,000 bytes becomes
				// 0.0084, shown as "0.01".
				message.AppendLine($"{drive.Key}: {drive.Value / 1073741824:F2}GB");
			}

			MessageBox.Show($"Warning: Available disk space on one or more drives is low:{Environment.NewLine}{message}",
				"Low disk space", MessageBoxButton.OK, MessageBoxImage.Warning);
		}
		catch (Exception)
		{
		}
	}

	private static async Task<Dictionary<string, double>> GetAllFreeSpace(int minSpace)
	{
		Dictionary<string, double> totalDictionary = new();
		long freebytes = 0;
		foreach (var drive in DriveInfo.GetDrives())
		{
			// Removable drives are never checked.
			if (drive.DriveType == DriveType.Removable)
			{
				continue;
			}

			if (!await GetIsReady(drive))
			{
				continue;
			}

			// The field is reused for each drive and reassigned before each comparison.
			freebytes = drive.TotalFreeSpace;

			if (freebytes < minSpace)
				totalDictionary.Add(drive.Name, freebytes);
		}

		return totalDictionary;
	}

	private static async Task<bool> GetIsReady(DriveInfo drive)
	{
		// Reading IsReady can block on a slow or disconnected drive, so it runs on the thread pool
		// and may keep running after the timeout.
		var readyTask = Task.Run(() => drive.IsReady);
		var timeoutTask = Task.Delay(1000);
		// A probe that takes longer than one second counts as not ready. Reading Result is
		// non-blocking here because the task has already finished.
		return (await Task.WhenAny(readyTask, timeoutTask) == readyTask) && readyTask.Result;
	}
}
