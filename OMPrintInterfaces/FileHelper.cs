/*
 * Static helpers for file and directory work: reading text with delayed retries, creating temp,
 * unique and relative paths, measuring free disk space, and deleting aged folders and files. The
 * retrying methods call themselves with a decremented counter and pause between attempts. They
 * give up only once the counter has gone below zero, so a default of 5 allows seven attempts.
 * GetTempPath and GetTempFolder share the IPSTEMP subfolder under the system temp path.
 * CheckFreeSpace chains GetAllFreeSpace and GetIsReady, and shows a WPF message box when any fixed
 * drive falls under its threshold.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace OMPrintInterfaces
{
    public static class FileHelper
    {
        /// <summary>
        /// Subfolder under the system temp path that both temp helpers build on.
        /// </summary>
        private const string Tempfolder = "IPSTEMP";

        /// <summary>
        /// Runs File.Exists on the thread pool so the awaiting caller is not blocked by a slow disk
        /// or network path.
        /// </summary>
        public static async Task<bool> FileExists(string file) => await Task.Run(() => File.Exists(file));

        /// <summary>
        /// An exception triggers a retry after 500 ms with retry reduced by one. The default of 4
        /// allows six attempts, running retry 4 down to -1, before false is returned.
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
                return await DirectoryExistsAsync(folder, retry - 1);
            }
        }

        /// <summary>
        /// Creates the IPSTEMP folder if it is absent, so repeated calls return the same existing
        /// path.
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
        /// Builds a new folder under IPSTEMP, named from the current time, and returns its full
        /// path. A failure in Path.GetTempPath is reported through msg along with a null result.
        /// Errors while deleting or creating the folder are not caught and reach the caller.
        /// </summary>
        public static string GetTempFolder(out string msg)
        {
            string tempPath;

            try
            {
                tempPath = Path.GetTempPath();
            }
            catch (Exception exc)
            {
                msg = exc.Message;
                return null;
            }

            // The name holds the day, the hour on a 12-hour clock, minutes, seconds and fractional
            // milliseconds without trailing zeros. For example, the 5th at 14:03:07.120 gives
            // "0502030712". Any existing folder of that name is wiped below before being
            // recreated.
            var tempFolder = new DirectoryInfo(Path.Combine(new DirectoryInfo(tempPath).FullName, Tempfolder, DateTime.Now.ToString("ddhhmmssFFF")));
            if (tempFolder.Exists)
                tempFolder.Delete(true);
            tempFolder.Create();
            msg = null;
            return tempFolder.FullName;
        }

        /// <summary>
        /// Reading stops when ReadLineAsync returns null, which the `is { } line` pattern turns
        /// into loop exit. Any exception retries after one second with a fresh list, so lines from
        /// a failed attempt are discarded. Once retry drops below zero, the last exception is
        /// wrapped and thrown.
        /// </summary>
        public static async Task<IList<string>> ReadLinesAsync1(string path, int retry = 5)
        {
            IList<string> lines = new List<string>();

            try
            {
                using (var str = File.OpenRead(path))
                {
                    using (var sr = new StreamReader(str))
                    {
                        while (await sr.ReadLineAsync() is { } line)
                            lines.Add(line);
                        sr.Close();
                    }
                }

                return lines;
            }
            catch (Exception exc)
            {
                if (retry < 0)
                    throw new Exception("Cannot read order file", exc);
                await Task.Delay(1000);
                return await ReadLinesAsync1(path, retry - 1);
            }
        }

        /// <summary>
        /// Gives the same result and retry rules as ReadLinesAsync1, but loops on EndOfStream and
        /// skips any null line. The counter is pre-decremented on each retry.
        /// </summary>
        public static async Task<IList<string>> ReadLinesAsync(string path, int retry = 5)
        {
            IList<string> lines = new List<string>();
            string text;

            try
            {
                await using var str = new FileStream(path, FileMode.Open, FileAccess.Read);
                using (var sr = new StreamReader(str))
                {
                    while (!sr.EndOfStream)
                    {
                        text = await sr.ReadLineAsync();
                        if (text != null)
                        {
                            lines.Add(text);
                        }
                    }

                    sr.Close();
                }

                return lines;
            }
            catch (Exception exc)
            {
                if (retry < 0)
                    throw new Exception("Cannot read order file", exc);
                await Task.Delay(1000);
                return await ReadLinesAsync(path, --retry);
            }
        }

        /// <summary>
        /// Returns the whole file as one string. Only IOException, such as a file still locked by a
        /// writer, is retried, after one second, for up to seven attempts with the default. Any
        /// other exception is wrapped at once without retrying.
        /// </summary>
        public static async Task<string> ReadFileAsync(string filename, int retry = 5)
        {
            try
            {
                using (TextReader tr = new StreamReader(new FileStream(filename, FileMode.Open, FileAccess.Read)))
                {
                    var filecontent = await tr.ReadToEndAsync();
                    tr.Close();
                    return filecontent;
                }
            }
            catch (IOException ex)
            {
                if (retry < 0)
                    throw new Exception("Cannot read order file io", ex);
                await Task.Delay(1000);
                return await ReadFileAsync(filename, --retry);
            }
            catch (Exception exc)
            {
                throw new Exception("Cannot read order file", exc);
            }
        }

        /// <summary>
        /// Synchronous counterpart of ReadFileAsync with the same retry rules. Thread.Sleep blocks
        /// the calling thread for each one-second pause.
        /// </summary>
        public static string ReadFile(string filename, int retry = 5)
        {
            try
            {
                using (TextReader tr = new StreamReader(new FileStream(filename, FileMode.Open, FileAccess.Read)))
                {
                    var filecontent = tr.ReadToEnd();
                    tr.Close();
                    return filecontent;
                }
            }
            catch (IOException ex)
            {
                if (retry < 0)
                    throw new Exception("Cannot read order file io", ex);
                Thread.Sleep(1000);
                return ReadFile(filename, --retry);
            }
            catch (Exception exc)
            {
                throw new Exception("Cannot read order file", exc);
            }
        }

        /// <summary>
        /// Compares against DriveInfo.Name exactly, which on Windows includes the trailing
        /// separator. "C:\" matches, but "C:" does not and yields -1. The result is in bytes, and
        /// -1 also covers a drive that is not ready.
        /// </summary>
        public static long GetTotalFreeSpace(string driveName)
        {
            foreach (var drive in DriveInfo.GetDrives())
            {
                if (drive.IsReady == false)
                    continue;
                if (drive.Name == driveName)
                    return drive.TotalFreeSpace;
            }

            return -1;
        }

        /// <summary>
        /// Sums free bytes over all ready drives and divides by 1E9, giving decimal gigabytes. For
        /// example, 250,000,000,000 bytes returns 250.0.
        /// </summary>
        public static double GetTotalFreeSpace()
        {
            long totalFreeSpace = 0;
            foreach (var drive in DriveInfo.GetDrives())
            {
                if (drive.IsReady == false)
                    continue;
                totalFreeSpace += drive.TotalFreeSpace;
            }


            return totalFreeSpace / 1E9;
        }

        /// <summary>
        /// Collects fixed drives whose free bytes are below minSpace, keyed by drive name with the
        /// byte count as value. Removable, network and optical drives are skipped.
        /// </summary>
        private static async Task<Dictionary<string, double>> GetAllFreeSpace(int minSpace)
        {
            Dictionary<string, double> totalDictionary = new Dictionary<string, double>();
            long totalFreeSpace;

            foreach (var drive in DriveInfo.GetDrives())
            {
                if (drive.DriveType != DriveType.Fixed)
                    continue;

                // Readiness is checked through the timeout helper, so an unresponsive drive costs
                // at most about one second.
                if (await GetIsReady(drive) == false)
                    continue;

                totalFreeSpace = drive.TotalFreeSpace;
                if (totalFreeSpace < minSpace)
                    totalDictionary.Add(drive.Name, totalFreeSpace);
            }

            return totalDictionary;
        }

        /// <summary>
        /// Races the IsReady query against a one-second delay and reports false when the delay
        /// wins. The IsReady task is left running in the background. Reading t1.Result cannot
        /// block, because it is read only after t1 has finished.
        /// </summary>
        private static async Task<bool> GetIsReady(DriveInfo drive)
        {
            var t1 = Task.Run<bool>(() => drive.IsReady);
            var t2 = Task.Delay(1000);

            var finished = await Task.WhenAny(t1, t2);

            return finished == t1 && t1.Result;
        }

        public static async Task CheckFreeSpace()
        {
            try
            {
                // The threshold is 10,000,000 bytes, so only drives with less than roughly 10 MB
                // free are reported.
                var spacedrivelist = await GetAllFreeSpace(10000000).ConfigureAwait(false);

                if (spacedrivelist.Any() == false)
                    return;

                var message = new System.Text.StringBuilder();
                // Converts bytes to binary gigabytes with two decimals. For example, 5,368,709,120
                // bytes prints as "5.00GB".
                foreach (var drive in spacedrivelist)
                    message.AppendLine($"{drive.Key}: {drive.Value / (1024 * 1024 * 1024.0):F2}GB");


                // Every exception from the check or the dialog is swallowed, so a failure shows
                // nothing to the user.
                MessageBox.Show($"Warning: Available disk space on one or more drives is low:{Environment.NewLine}{message}", "Low disk space", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Deletes immediate subfolders, with their contents, whose creation date is before today
        /// minus daysOffset. Returns false if the root folder is missing or any deletion fails; a
        /// failed deletion does not stop the remaining folders from being processed.
        /// </summary>
        public static bool ClearFolders(string folder, int daysOffset, string searchPattern = "*.")
        {
            if (Directory.Exists(folder) == false) return false;

            var ret = true;
            var searchDate = DateTime.Now.Date.AddDays(-daysOffset);
            var rootFolder = new DirectoryInfo(folder);

            var dirList = rootFolder.EnumerateDirectories(searchPattern, SearchOption.TopDirectoryOnly);


            foreach (var subfolder in dirList)
            {
                var time = subfolder.CreationTime;
                // Only dates are compared, ignoring time of day. With daysOffset 7 on the 10th, a
                // folder created on the 2nd is deleted and one created on the 3rd is kept.
                if (time.Date < searchDate)
                {
                    try
                    {
                        subfolder.Delete(true);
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
        /// Applies the same age rule once per pattern. A folder already deleted under an earlier
        /// pattern is not enumerated again by later ones.
        /// </summary>
        public static bool ClearFolders(string folder, int daysOffset, List<string> searchPatterns)
        {
            if (Directory.Exists(folder) == false) return false;

            var ret = true;
            var searchDate = DateTime.Now.Date.AddDays(-daysOffset);
            var rootFolder = new DirectoryInfo(folder);

            foreach (var searchPattern in searchPatterns)
            {
                var dirList = rootFolder.EnumerateDirectories(searchPattern, SearchOption.TopDirectoryOnly);
                foreach (var subfolder in dirList)
                {
                    var time = subfolder.CreationTime;
                    if (time.Date < searchDate)
                    {
                        try
                        {
                            subfolder.Delete(true);
                        }
                        catch (Exception)
                        {
                            ret = false;
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// File counterpart of ClearFolders: only files directly in folder are checked, and
        /// subfolders are left untouched.
        /// </summary>
        public static bool ClearFiles(string folder, int daysOffset, string searchPattern = "*.")
        {
            if (Directory.Exists(folder) == false) return false;

            var ret = true;
            var searchDate = DateTime.Now.Date.AddDays(-daysOffset);
            var rootFolder = new DirectoryInfo(folder);
            var fileList = rootFolder.EnumerateFiles(searchPattern, SearchOption.TopDirectoryOnly);

            foreach (var file in fileList)
            {
                var time = file.CreationTime;
                if (time.Date < searchDate)
                {
                    try
                    {
                        file.Delete();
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
        /// Runs the blocking, retrying creation on the thread pool and returns the full path of the
        /// directory.
        /// </summary>
        public static async Task<string> DirectoryCreateAsync(string folder)
        {
            return await Task.Run(() => DirectoryCreate(folder, 3).FullName);
        }

        /// <summary>
        /// A path that is too long or access that is denied fails immediately. An IOException is
        /// retried after 500 ms, for up to five attempts with the default of 3. Any other exception
        /// is replaced by a generic one that carries no inner exception.
        /// </summary>
        private static DirectoryInfo DirectoryCreate(string folder, int retry = 3)
        {
            try
            {
                return Directory.CreateDirectory(folder);
            }
            catch (PathTooLongException exc)
            {
                throw new Exception("Path is too long " + folder, exc);
            }
            catch (UnauthorizedAccessException exc)
            {
                throw new Exception("Unauthorized " + folder, exc);
            }
            catch (IOException exc)
            {
                if (retry < 0)
                    throw new Exception("Cannot create " + folder, exc);
                Thread.Sleep(500);
                return DirectoryCreate(folder, --retry);
            }
            catch (Exception)
            {
                throw new Exception("Cannot create directory");
            }
        }

        /// <summary>
        /// Appends _1, _2 and so on to the original name until no file exists at that path. Each
        /// candidate is built from originalFile, so suffixes do not stack. For example, if
        /// report.txt and report_1.txt both exist, report_2.txt is returned.
        /// </summary>
        public static string GetUniqueFile(string filename,
            string originalFile = null, // used only for recursive calls
            int counter = 0) // used only for recursive calls
        {
            if (File.Exists(filename) == false) return filename;

            originalFile ??= filename;

            var extension = Path.GetExtension(originalFile) ?? string.Empty;

            var fileNameWithoutExt = Path.GetFileNameWithoutExtension(originalFile);

            var directory = Path.GetDirectoryName(originalFile);

            directory ??= string.Empty;

            fileNameWithoutExt = $"{fileNameWithoutExt}_{++counter}";

            return GetUniqueFile(Path.Combine(directory, fileNameWithoutExt + extension), originalFile, counter);
        }

        public static string GetRelativePath(string fullPath, string basePath)
        {
            // Without the trailing backslash, Uri treats the last segment of the base as a file
            // name and drops it from the comparison.
            if (!basePath.EndsWith("\\")) // This is a basic requirement
                basePath += "\\";

            var baseUri = new Uri(basePath);
            var fullUri = new Uri(fullPath);

            // MakeRelativeUri escapes characters such as spaces as %20, so the result is unescaped
            // before the slashes are converted back.
            return
                Uri.UnescapeDataString(baseUri.MakeRelativeUri(
                    fullUri).ToString()).Replace("/", "\\");
        }
    }
}
