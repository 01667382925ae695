/*
 * Static file-system helpers. They cover temp folders under a fixed IPSTEMP subfolder, text reads
 * that retry on failure, and free-space checks that can warn the user with a message box. They
 * also cover age-based cleanup of folders and files, directory creation with retries, and path
 * naming. The async variants wrap blocking calls in Task.Run. Retry loops recurse with a
 * decremented counter until it drops below zero.
 */
using System.IO;
using System.Text;
using System.Windows;

namespace OMInterfaces;

public static class FileHelper
{
	private const string Tempfolder = "IPSTEMP";
	public static async Task<bool> FileExists(string file) => await Task.Run(() => File.Exists(file));

	/// <summary>
	/// Retries after a 500 ms pause when the check throws. With the default of 4, that allows up to
	/// six attempts before returning false.
	/// </summary>
	public static async Task<bool> DirectoryExistsAsync(string folder, int retry = 4)
	{
		try
		{
			return await Task.Run(() => Directory.Exists(folder));
		}
		catch (Exception)
		{
			if (retry < 0)
				return false;
			await Task.Delay(500);
			return await DirectoryExistsAsync(folder, --retry);
		}
	}

	/// <summary>
	/// Returns the shared IPSTEMP folder under the system temp path, creating it if missing. Every
	/// call yields the same path.
	/// </summary>
	public static string GetTempPath()
	{
		var path = Path.GetTempPath();

		path = Path.Combine(path, Tempfolder);
		if (!Directory.Exists(path))
			Directory.CreateDirectory(path);
		return path;
	}

	/// <summary>
	/// Creates a fresh IPSTEMP subfolder named from the day, 12-hour clock hour, minute, second and
	/// trimmed milliseconds. An existing folder with that name is first deleted along with its
	/// contents. On failure msg holds the error and the method returns null; on success msg is
	/// null.
	/// </summary>
	public static string GetTempFolder(out string msg)
	{
		string rootTemp;
		try
		{
			rootTemp = Path.GetTempPath();
		}
		catch (Exception ex)
		{
			msg = ex.Message;
			return null;
		}

		var newFolder = new DirectoryInfo(Path.Combine(new DirectoryInfo(rootTemp).FullName, Tempfolder, DateTime.Now.ToString("ddhhmmssFFF")));
		if (newFolder.Exists)
			newFolder.Delete(true);
		newFolder.Create();
		msg = null;
		return newFolder.FullName;
	}

	/// <summary>
	/// Reads until ReadLineAsync returns null. Any failure waits one second and restarts from the
	/// beginning. With the default of 5, the file is tried seven times before the wrapped exception
	/// is thrown.
	/// </summary>
	public static async Task<IList<string>> ReadLinesAsync1(string path, int retry = 5)
	{
		IList<string> lines = new List<string>();

		try
		{
			using (var fs = File.OpenRead(path))
			using (var sr = new StreamReader(fs))
			{
				while (true)
				{
					var line = await sr.ReadLineAsync();
					if (line == null) break;
					lines.Add(line);
				}
				sr.Close();
			}

			return lines;
		}
		catch (Exception ex)
		{
			if (retry < 0)
				throw new Exception("Cannot read order file", ex);

			await Task.Delay(1000);
			return await ReadLinesAsync1(path, --retry);
		}
	}
	/// <summary>
	/// Uses the same retry scheme as ReadLinesAsync1, but stops on EndOfStream instead of on a null
	/// line.
	/// </summary>
	public static async Task<IList<string>> ReadLinesAsync(string path, int retry = 5)
	{
		IList<string> lines = new List<string>();

		try
		{
			using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read))
			using (var sr = new StreamReader(fs))
			{
				while (!sr.EndOfStream)
					lines.Add(await sr.ReadLineAsync());
				sr.Close();
			}

			return lines;
		}
		catch (Exception ex)
		{
			if (retry < 0)
				throw new Exception("Cannot read order file", ex);

			await Task.Delay(1000);
			return await ReadLinesAsync(path, --retry);
		}
	}

	/// <summary>
	/// Only IOException is retried, after one second. Any other error is wrapped and thrown at
	/// once.
	/// </summary>
	public static async Task<string> ReadFileAsync(string filename, int retry = 5)
	{
		try
		{
			using (TextReader tr = new StreamReader(new FileStream(filename, FileMode.Open, FileAccess.Read)))
			{
				var message = await tr.ReadToEndAsync();
				tr.Close();
				return message;
			}
		}
		catch (IOException ext)
		{
			if (retry < 0)
				throw new Exception("Cannot read order file io", ext);

			await Task.Delay(1000);
			return await ReadFileAsync(filename, --retry);
		}
		catch (Exception ex)
		{
			throw new Exception("Cannot read order file", ex);
		}
	}

	/// <summary>
	/// The blocking twin of ReadFileAsync. Thread.Sleep holds the calling thread during each wait.
	/// </summary>
	public static string ReadFile(string filename, int retry = 5)
	{
		try
		{
			using (TextReader tr = new StreamReader(new FileStream(filename, FileMode.Open, FileAccess.Read)))
			{
				var message = tr.ReadToEnd();
				tr.Close();
				return message;
			}
		}
		catch (IOException ext)
		{
			if (retry < 0)
				throw new Exception("Cannot read order file io", ext);

			Thread.Sleep(1000);
			return ReadFile(filename, --retry);
		}
		catch (Exception ex)
		{
			throw new Exception("Cannot read order file", ex);
		}
	}

	/// <summary>
	/// driveName must match DriveInfo.Name exactly, trailing backslash included, for example C:\. A
	/// result of -1 means no ready drive has that name.
	/// </summary>
	public static long GetTotalFreeSpace(string driveName)
	{
		foreach (var drive in DriveInfo.GetDrives())
			if (drive.IsReady && drive.Name == driveName)
				return drive.TotalFreeSpace;
		return -1;
	}

	/// <summary>
	/// Returns the sum over ready drives in decimal gigabytes. For example, 250,000,000,000 free
	/// bytes gives 250.
	/// </summary>
	public static double GetTotalFreeSpace()
	{
		long totalFreeSpace = 0;

		foreach (var drive in DriveInfo.GetDrives())
			if (drive.IsReady)
				totalFreeSpace += drive.TotalFreeSpace;

		return totalFreeSpace / 1e9;
	}

	/// <summary>
	/// Collects non-removable drives whose free bytes are below minSpace. Drives not ready within
	/// the timeout are skipped.
	/// </summary>
	private static async Task<Dictionary<string, double>> GetAllFreeSpace(int minSpace)
	{
		var totalDictionary = new Dictionary<string, double>();
		long freeSpace = 0;

		foreach (var drive in DriveInfo.GetDrives())
		{
			if (drive.DriveType == DriveType.Removable) continue;

			if (await GetIsReady(drive))
			{
				freeSpace = drive.TotalFreeSpace;
				if (freeSpace < minSpace)
					totalDictionary.Add(drive.Name, freeSpace);
			}
		}

		return totalDictionary;
	}

	/// <summary>
	/// Races IsReady against a one-second delay so a slow drive cannot stall the scan. A timeout
	/// counts as not ready.
	/// </summary>
	private static async Task<bool> GetIsReady(DriveInfo drive)
	{
		var t1 = Task.Run(() => drive.IsReady);
		var t2 = Task.Delay(1000);

		return await Task.WhenAny(t1, t2) == t1 && t1.Result;
	}

	/// <summary>
	/// Warns only when some drive is under the limit, and shows sizes in binary gigabytes (1024³
	/// bytes). Any exception is swallowed.
	/// </summary>
	public static async Task CheckFreeSpace()
	{
		try
		{ 
			Dictionary<string, double> drives = await GetAllFreeSpace(10000000).ConfigureAwait(false); // 10Mb minimal
			
			if (!drives.Any()) return; // no drives with less space
			
			var returnString = new StringBuilder();
			
			foreach (var value in drives)
				returnString.AppendLine($"{value.Key}: {value.Value / (1024 * 1024 * 1024.0):F2}GB");

			MessageBox.Show($"Warning: Available disk space on one or more drives is low:{Environment.NewLine}{returnString}", "Low disk space", MessageBoxButton.OK, MessageBoxImage.Warning);
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Deletes top-level subfolders created before the cutoff day, comparing dates only. With
	/// daysOffset 7 on the 15th, the cutoff is the 8th: a folder from the 8th stays and one from
	/// the 7th is removed. Returns false if the folder is missing or any delete fails, but still
	/// processes the rest.
	/// </summary>
	public static bool ClearFolders(string folder, int daysOffset, string searchPattern = "*.")
	{
		if (!Directory.Exists(folder))
			return false;

		var success = true;

		// Ensure date comparison happens on whole days only
		var cutoffDate = DateTime.Now.Date.AddDays(-daysOffset);

		var directory = new DirectoryInfo(folder);

		foreach (var dir in directory.EnumerateDirectories(searchPattern, SearchOption.TopDirectoryOnly))
		{
			var creationDate = dir.CreationTime.Date;

			// Skip recently created folders
			if (creationDate >= cutoffDate)
				continue;

			try
			{
				dir.Delete(true);
			}
			catch (Exception)
			{
				success = false;
			}
		}

		return success;
	}
	
	/// <summary>
	/// Applies the same rule once per pattern. A folder already deleted under an earlier pattern is
	/// not found again.
	/// </summary>
	public static bool ClearFolders(string folder, int daysOffset, List<string> searchPatterns)
	{
		if (!Directory.Exists(folder))
			return false;
		
		var ret = true;
	
		// Ensure date comparison happens on whole days only
		var cutOffDate = DateTime.Now.Date.AddDays(-daysOffset);
		var directory  = new DirectoryInfo(folder);
	
		foreach (var searchPattern in searchPatterns)
		{
			foreach (var dir in directory.EnumerateDirectories(searchPattern, SearchOption.TopDirectoryOnly))
			{
				var creationDate = dir.CreationTime.Date;
				if (creationDate >= cutOffDate) continue;
				try
				{
					dir.Delete(true);
				}
				catch (Exception)
				{
					ret = false;
				}
			}
		}
		
		return ret;
	}
	
	/// <summary>
	/// The file counterpart of ClearFolders, with the same date-only cutoff and the same result of
	/// false on any failure.
	/// </summary>
	public static bool ClearFiles(string folder, int daysOffset, string searchPattern = "*.")
	{
		if (!Directory.Exists(folder)) return false;
		bool ret = true;
		// Ensure date comparison happens on whole days only
		var cutDate       = DateTime.Now.Date;
		var directory     = new DirectoryInfo(folder);
		var daysOffDate = cutDate.AddDays(-daysOffset);
		foreach (var file in directory.EnumerateFiles(searchPattern, SearchOption.TopDirectoryOnly))
		{
			var creationDate = file.CreationTime.Date;
			if (creationDate >= daysOffDate) continue;
			
			try
			{
				file.Delete();
			}
			catch (Exception)
			{
				ret = false;
			}
		}
		return ret;
	}

	/// <summary>
	/// Runs DirectoryCreate on the thread pool and returns the folder's full path.
	/// </summary>
	public static async Task<string> DirectoryCreateAsync(string folder) => await Task.Run(() => DirectoryCreate(folder).FullName);

	/// <summary>
	/// Path-too-long and access errors are rethrown at once with the folder in the message.
	/// IOException is retried after 500 ms, giving five attempts with the default of 3.
	/// </summary>
	public static DirectoryInfo DirectoryCreate(string folder, int retry = 3)
	{
		try
		{
			return Directory.CreateDirectory(folder);
		}
		catch (PathTooLongException ex)
		{
			throw new Exception("Path is too long " + folder, ex);
		}
		catch (UnauthorizedAccessException ex)
		{
			throw new Exception("Unauthorized " + folder, ex);
		}
		catch (IOException ex)
		{
			if (retry < 0)
				throw new Exception("Cannot create " + folder, ex);
			Thread.Sleep(500);
			return DirectoryCreate(folder, --retry);
		}
		catch (Exception)
		{
			throw new Exception("Cannot create directory");
		}
	}

	/// <summary>
	/// Appends _1, _2 and so on to the original name until no file exists. For example, if a.txt is
	/// taken the result is a_1.txt, then a_2.txt. Suffixes never stack on a previous try.
	/// </summary>
	public static string GetUniqueFile(string filename, string originalFile = null, int counter = 0)
	{
		if (!File.Exists(filename)) return filename;

		originalFile ??= filename;
		var extension = Path.GetExtension(originalFile) ?? string.Empty;
		var fn = Path.GetFileNameWithoutExtension(originalFile);
		var path = Path.GetDirectoryName(originalFile) ?? string.Empty;

		var name = $"{fn}_{++counter}";

		return GetUniqueFile(Path.Combine(path, name + extension), originalFile, counter);
	}

	public static string GetRelativePath(string fullPath, string basePath)
	{
		// The trailing backslash makes Uri treat basePath as a folder. So C:\Jobs with
		// C:\Jobs\A\b.jpg gives A\b.jpg rather than Jobs\A\b.jpg.
		if (!basePath.EndsWith("\\"))
			basePath += "\\";
		var baseUri = new Uri(basePath);
		var fileUri = new Uri(fullPath);
		return Uri.UnescapeDataString(baseUri.MakeRelativeUri(fileUri).ToString()).Replace("/", "\\");
	}
}
