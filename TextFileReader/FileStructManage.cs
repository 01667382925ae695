/*
 * Scans folder trees for image files and turns each one into a PrintJob whose channels come from
 * the names of the folders that hold it. GetFileStructs must run first: it fills the shared
 * _fileStructs list, and a stack tracks the folder path during the recursive walk.
 * ParseFileStructs then sorts that list and sets each job's quantity from the file name, or else
 * from a folder name.
 */
using System.Text.RegularExpressions;

namespace TextFileReader;

using IfCommonData;
using IfCommonData.Enums;
using IfCommonData.PrintOrders;

internal class FileStructManage
{
    private static readonly List<string> FileExts = new() { "*.jpg", "*.jpeg", "*.tif", "*.tiff" };

    /// <summary>
    /// Pushed when a folder is entered and popped when it is left, so it always holds the path from
    /// the start folder down to the current one.
    /// </summary>
    private readonly Stack<string> _stack = new();
    /// <summary>
    /// Nothing here clears it, so every GetFileStructs call adds to the entries found by earlier
    /// calls.
    /// </summary>
    private List<FileStruct> _fileStructs = new();

    internal FileStructManage()
    {
    }

    public void GetFileStructs(IEnumerable<string> folders)
    {
        foreach (var folder in folders) GetFileStructs(folder);
    }

    /// <summary>
    /// The count from the file name wins. A folder count is used only while the quantity is still
    /// 1, so a name with "(1)" ends up the same as a name with no count at all.
    /// </summary>
    public List<PrintJob> ParseFileStructs(HotfolderSort hotfolderSort)
    {
        var printJobs = new List<PrintJob>();
        
        SortFileStructs(hotfolderSort);

        foreach (var fileStruct in _fileStructs)
        {
            int? qtyRemoteFromFilename = null;
            var job = 0;
            var qty = 1; //default qty to 1
            var qtyFromFilename = GetQtyFromFilename(Path.GetFileName(fileStruct.FileSysInfo.FullName));
            if (qtyFromFilename != null) qty = (int)qtyFromFilename;
            else if (qtyRemoteFromFilename != null) qty = (int)qtyRemoteFromFilename;

            var groupName = fileStruct.Grouping;
            PrintJob pjob = new(job + 1, fileStruct.FileSysInfo.FullName, qty);
                    
            pjob.Group = groupName;
            foreach (var folderName in fileStruct.FolderNames)
            {
                var p = fileStruct.FolderWithQty(folderName);
                if (p == null) continue;
                pjob.Channels.Add(p.Value.Item1);
                // A name without a count comes back unchanged and keeps the quantity of the folders
                // above it.
                if (p.Value.Item1 != folderName) qtyRemoteFromFilename = p.Value.Item2;
            }
                    
            // Only the last folder in FolderNames that gave a count is kept: "a.jpg" under a
            // folder with count 4 goes from 1 to 4, while "a(2).jpg" stays 2.
            if (qtyRemoteFromFilename != null)
                if (pjob.Quantity == 1)
                    pjob.Quantity = (int)qtyRemoteFromFilename;

            printJobs.Add(pjob);
        }

        return printJobs;
    }

    private void GetFileStructs(string folder)
    {
        var folderName = Path.GetFileName(folder);
        _stack.Push(folderName);
        
        var files = FindFiles(folder);
        if (files.Any())
        {
            // A Stack enumerates newest first, so reversing it gives the path from the start
            // folder down, and the last item is this folder's own name.
            var list = _stack.Reverse().ToList();
            var lastFolderName = list.Last();

            var folders = SplitFolderName(lastFolderName);
            // A folder name that holds the delimiter fans out. Each file is added once per part,
            // and each copy gets only that part as its folder list, so two parts give two entries
            // per file.
            if (folders.Count > 1) //split subfolders into multiple folders
                foreach (var subFolder in folders)
                    foreach (var file in files)
                    {
                        _fileStructs.Add(new FileStruct(new FileInfo(file), new List<string> { subFolder }));
                    }
            else
                foreach (var file in files)
                {
                    _fileStructs.Add(new FileStruct(new FileInfo(file), list));
                }
        }

        var di = new DirectoryInfo(folder);
        foreach (var dInfo in di.EnumerateDirectories("*.*", SearchOption.TopDirectoryOnly).ToList()) GetFileStructs(dInfo.FullName);

        _ = _stack.Pop();
    }

    private void SortFileStructs(HotfolderSort hotfolderSort)
    {
        IOrderedEnumerable<FileStruct> orderedEnumerable;
        if (hotfolderSort.SortMode == HotfolderSortMode.Date)
        {
            if (hotfolderSort.SortOrder == HotfolderSortOrder.Descending)
                orderedEnumerable = _fileStructs.OrderByDescending(p => p.FileSysInfo.CreationTime);
            else
                orderedEnumerable = _fileStructs.OrderBy(p => p.FileSysInfo.CreationTime);
        }
        else
        {
            if (hotfolderSort.SortOrder == HotfolderSortOrder.Descending)
                orderedEnumerable = _fileStructs.OrderByDescending(p => p.FileSysInfo.Name);
            else
                orderedEnumerable = _fileStructs.OrderBy(p => p.FileSysInfo.Name);
        }

        _fileStructs = orderedEnumerable.Select(p => p).ToList();
    }

    private IList<string> FindFiles(string folder)
    {
        var files = new List<string>();
        foreach (var ext in FileExts)
        {
            var found = Directory.EnumerateFiles(folder, ext, SearchOption.TopDirectoryOnly);
            files.AddRange(found);
        }

        return files;
    }

    private static IList<string> SplitFolderName(string folder)
    {
        var name = Path.GetFileName(folder);
        return name.Split(HotFolderReader.Delim);
    }

        
    /// <summary>
    /// Uses the first "(" and the first ")": "photo(3).jpg" gives 3. Missing brackets or
    /// non-numeric text between them give null, so the default of 1 applies.
    /// </summary>
    private static int? GetQtyFromFilename(string? filename)
    {
        if (filename == null) return 0;

        if (filename.Contains("[") && filename.Contains("]")) //ignore any crop files
            return null;

        var start = filename.IndexOf("(");
        var end = filename.IndexOf(")");
        if (end == -1 || start == -1) return null; //no qty brackets

        string sub;
        try
        {
            sub = filename.Substring(start + 1, end - start - 1);
        }
        catch (Exception)
        {
            // Reached when ")" comes before "(", as in "a)b(c.jpg", because the length is then
            // negative.
            return 1;
        }

        if (int.TryParse(sub, out var v))
            return v;

        return null;
    }
}
