/*
 * Tests the settings database through DataV66, using the calls the program makes. Inputs and
 * outputs of each kind are saved and read back, and channel lookups, print counts, Windows printer
 * pages and SLD printers are checked. Backup, Restore and the database-version check run through
 * CheckUpgrade. The _data field is built before the constructor sets DataDirectory, yet its saves
 * still reach _dir. The missing-folder test shows why: the database location is read when a save
 * opens the database. A few helpers write straight through ImageFlowContext or the version 4
 * context, for rows DataV66 is not used to create here.
 */
using IfCommonData;
using IfCommonData.Enums;
using IfCommonData.InputOutputSettings;
using IfCommonData.Matching;
using IfCommonData.Pdf;
using IfCommonData.Sld;
using ImageFlowData66.Data;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Serilog;
using Upgrade;

namespace BackEnd.Tests;

/// <summary>
/// The settings database through DataV66 as the program calls it, each test on its own folder set
/// as the AppDomain's DataDirectory (a process-wide value, hence one collection).
/// </summary>
[Collection("data")]
public class DataTests : IDisposable
{
    /// <summary>
    /// A new temp folder for each test instance, removed in Dispose.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("data").FullName;
    /// <summary>
    /// Built by a field initializer, so before the constructor body sets DataDirectory.
    /// </summary>
    private readonly IImageflowData _data = new DataV66();

    public DataTests() => AppDomain.CurrentDomain.SetData("DataDirectory", _dir);

    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>
    /// A logger with no sinks, so CheckUpgrade's log output goes nowhere. Each access builds a new
    /// one.
    /// </summary>
    private static ILogger Logger => new LoggerConfiguration().CreateLogger();

    /// <summary>
    /// Uses a fresh DataV66 and a folder path under the system temp folder named after the input.
    /// The folder itself is not created. The null-forgiving operator asserts that the add returned
    /// an id.
    /// </summary>
    private async Task<Guid> AddInput(string type, string name) =>
        (await new DataV66().AddInputAsync(type, name, Path.Combine(Path.GetTempPath(), name)))!.Value;

    [Fact]
    public async Task InputsOfEachKindKeepTheirSettings()
    {
        var hot = await AddInput("Z", "hot");
        Assert.True(await _data.SetHotFolderSettingsAsync(hot, new HotFolderSettings
            { Name = "hot", SortMode = HotfolderSortMode.Name, SortOrder = HotfolderSortOrder.Descending, ArchiveMode = DeleteMode.OneYear, WaitTime = 7 }));
        var hotSettings = await _data.GetHotFolderSettings(hot);
        Assert.Equal((HotfolderSortMode.Name, HotfolderSortOrder.Descending, DeleteMode.OneYear, 7),
            (hotSettings.SortMode, hotSettings.SortOrder, hotSettings.ArchiveMode, hotSettings.WaitTime));

        var size = await AddInput("Y", "size");
        // A size hot folder reads a WaitTime of 10 before any settings are saved for it.
        Assert.Equal(10, (await _data.GetHotFolderSizeSettings(size)).WaitTime);
        Assert.True(await _data.SetHotFolderSizeSettingsAsync(size, new HotFolderSettings
            { Name = "size", SortMode = HotfolderSortMode.Name, SortOrder = HotfolderSortOrder.Descending, ArchiveMode = DeleteMode.Delete, WaitTime = 4 }));
        Assert.Equal(4, (await _data.GetHotFolderSizeSettings(size)).WaitTime);
        var sort = await _data.GetHotFolderSizeSortMode(size);
        Assert.Equal((HotfolderSortMode.Name, HotfolderSortOrder.Descending), (sort.SortMode, sort.SortOrder));

        var nhf = await AddInput("H", "nhf");
        // The UseOrderId input option is stored and read back as OrderNameMode.OrderId.
        Assert.True(await _data.UpdateHotFolderSettings(nhf, new NoritsuHotFolderSettings
            { Name = "nhf", Folder = "n", DeleteMode = DeleteMode.Delete, OPTIONS = InputOption.UseOrderId }));
        var nhfSettings = await _data.GetNoritsuHotFolderSettingsAsync(nhf);
        Assert.Equal((DeleteMode.Delete, OrderNameMode.OrderId), (nhfSettings.DeleteMode, nhfSettings.OrderNameMode));

        var c8 = await AddInput("F", "c8");
        Assert.True(await _data.SetFujiC8SettingsAsync(c8, new FujiC8Settings
            { Name = "c8", Folder = "f", OrderHeader = "K", Delete = DeleteMode.ArchiveAndDelete }));
        // ArchiveAndDelete reads back as delete-on-success true, alongside the order header "K".
        Assert.Equal((true, "K"), await _data.GetFujiC8ParseSettings(c8));
        Assert.Equal(DeleteMode.ArchiveAndDelete, (await _data.GetFujiC8Settings(c8))!.Delete);
        await _data.SetFujiC8SettingsAsync(c8, new FujiC8Settings { Name = "c8", Folder = "f", OrderHeader = "K", Delete = DeleteMode.Archive });
        // Archive alone reads back as delete-on-success false.
        Assert.False((await _data.GetFujiC8ParseSettings(c8)).deleteOnSuccess);

        var pdf = await AddInput("A", "pdf");
        Assert.True(await _data.SavePdfSettings(pdf, new PdfInputSettings
            { Name = "pdf", Folder = "p", Dpi = 150, Crop = PdfCrop.CropBox, Delete = DeleteMode.Archive, Cm = new PdfCm { PdfCmMode = PdfCmMode.On } }));
        var pdfSettings = await _data.GetPdfSettings(pdf);
        Assert.Equal((150, PdfCrop.CropBox, DeleteMode.Archive, PdfCmMode.On),
            (pdfSettings.Dpi, pdfSettings.Crop, pdfSettings.Delete, pdfSettings.Cm.PdfCmMode));

        var xml = await AddInput("M", "xml");
        // The XML settings hold delete as a boolean, and the value true reads back as
        // DeleteMode.Delete.
        Assert.True(await _data.SaveImageFlowXmlSettingsAsync(xml, new XmlSettings { XmlName = "xml", XmlFolder = "x", DeleteMode = true }));
        Assert.Equal(DeleteMode.Delete, _data.GetInputDelete(xml));
        // The synchronous getter returns true when the settings are found and passes the delete
        // flag out.
        Assert.True(new DataV66().GetImageFlowXmlSettings(xml, out var xmlDelete, out _) && xmlDelete);
        Assert.Equal("x", await _data.GetInputFolderAsync(xml));

        var inputs = await _data.Inputs();
        // Six inputs of six types were added, and each appears exactly once. They are sorted
        // because the listing order is not asserted.
        Assert.Equal(new[] { "A", "F", "H", "M", "Y", "Z" }, inputs.Select(p => p.MinilabType).Order());
    }

    [Fact]
    public async Task PdfInputProfileReachesTheColourSettings()
    {
        var id = Guid.NewGuid();
        // SetPdfInput returns the id it was given.
        Assert.Equal(id, await new DataV66().SetPdfInput(id, new PdfInputSettings
            { Name = "pdf", Folder = "p", Cm = new PdfCm { PdfCmMode = PdfCmMode.UseDirectDeviceIndependtColorSpaces }, Profile = "lab.icc" }));

        // The Profile saved with the input comes back as the colour settings' IccFile.
        Assert.Equal("lab.icc", (await _data.GetPdfSettings(id)).Cm.IccFile);
    }

    [Fact]
    public async Task SavesThatFailToOpenTheDatabaseLeaveLaterSavesFree()
    {
        // A data folder that is missing fails each save as it opens the database.
        AppDomain.CurrentDomain.SetData("DataDirectory", Path.Combine(_dir, "missing"));
        var data = new DataV66();
        // WaitAsync caps each call at 10 seconds. A save that blocks fails with a timeout instead
        // of hanging the test run.
        var wait = TimeSpan.FromSeconds(10);
        await Assert.ThrowsAsync<SqliteException>(() => data.SetPdfInput(Guid.NewGuid(), new PdfInputSettings { Name = "pdf", Folder = "p" }).WaitAsync(wait));
        await Assert.ThrowsAsync<SqliteException>(() => data.CreateFujiC8InputAsync(Guid.NewGuid(), new FujiC8Settings { Name = "c8", Folder = "f" }).WaitAsync(wait));
        await Assert.ThrowsAsync<SqliteException>(() => data.SetNoritsuHotfolderInput(new NoritsuHotFolderSettings { Name = "nhf", Folder = "n" }, Guid.NewGuid()).WaitAsync(wait));
        // Puts the good folder back before the next save.
        AppDomain.CurrentDomain.SetData("DataDirectory", _dir);

        // The later save succeeds under the same DataV66, so the three failed opens left nothing
        // that blocks it.
        Assert.NotNull(await data.AddInputAsync("Z", "hot", "h").WaitAsync(wait));
    }

    [Fact]
    public async Task OutputsOfEachKindKeepTheirSettings()
    {
        var data = new DataV66();
        var oc = Guid.NewGuid();
        await data.SetSurelabOutput(new SurelabSettings
            { Name = "oc", PcName = "pc", Folder = "o", PrinterName = "Order Controller", Delay = 5, Monitor = true, IdPreset = "12" }, oc);
        var surelab = await _data.GetOrderController(oc);
        // Saving with Monitor true reads back with MonitorType Hot_Folder__OC.
        Assert.Equal((5, true, MonitorType.Hot_Folder__OC), (surelab.Delay, surelab.Monitor, surelab.MonitorType));
        surelab.Group = true;
        surelab.OrderIdMode = OrderMode.FromXml;
        Assert.True(await _data.UpdateOrderControllerAsync(oc, surelab));
        var print = await _data.GetOrderControllerPrintAsync(oc);
        // The print settings read back the saved Group and OrderIdMode, and Reverse stays false
        // because it was never set.
        Assert.Equal((true, false, OrderMode.FromXml), (print.Group, print.Reverse, print.OrderIdMode));

        var dpof = Guid.NewGuid();
        await _data.AddDpofOutputAsync(dpof, new DpofSettings { Name = "dpof", Folder = "d", DpofId = DpofIdEnum.Extended, PrinterName = "n" });
        var dpofSettings = (await _data.GetDpofSettingsAsync(dpof))!;
        Assert.Equal((DpofIdEnum.Extended, "n"), (dpofSettings.DpofId, dpofSettings.PrinterName));

        var sld = await data.AddSldSettingsAsync(Guid.NewGuid(), new SldData { Name = "sld", IpAddress = "127.0.0.1" });
        // The row's Id and OutputId are both the id returned by the add, and the printer list is
        // replaced by the one given.
        Assert.True(await _data.SaveSldSettings(new SldData
        {
            Id = sld, OutputId = sld, Name = "sld", IpAddress = "127.0.0.1",
            SldPrinterSettings = [new SldPrinterSetting { Id = Guid.NewGuid(), PrinterName = "Fuji_1", PrinterModel = "Sld" }]
        }));
        Assert.Equal("Fuji_1", (await _data.GetSldSettings(sld)).SldPrinterSettings.Single().PrinterName);

        var sld3000 = await data.AddSld3000SettingsAsync(Guid.NewGuid(), new Sld3000Data { Name = "d3000", IpAddress = "127.0.0.1" });
        Assert.True(await _data.SaveSld3000Settings(new Sld3000Data
        {
            Id = sld3000, OutputId = sld3000, Name = "d3000", IpAddress = "127.0.0.1", PrinterId = Guid.NewGuid(), PrinterName = "Crystal_1",
            Sld3000PageList = [new() { Id = Guid.NewGuid(), Name = "4x6", WidthIn = 4, HeightIn = 6, PageNumber = 1 },
                new() { Id = Guid.NewGuid(), Name = "5x7", WidthIn = 5, HeightIn = 7, PageNumber = 2 }]
        }));
        // The settings screen saves what it loaded.
        Assert.True(await _data.SaveSld3000Settings(await _data.GetSld3000Settings(sld3000)));
        var saved = await _data.GetSld3000Settings(sld3000);
        Assert.Equal("Crystal_1", saved.PrinterName);
        var pages = saved.Sld3000PageList;
        // After the load-and-save round trip there are still exactly two pages with their heights.
        // They are sorted by name because the read order is not asserted.
        Assert.Equal(new[] { ("4x6", 6.0), ("5x7", 7.0) }, pages.Select(p => (p.Name, p.HeightIn)).Order());

        var outputs = await _data.Outputs();
        // The four outputs added above, one of each type, sorted.
        Assert.Equal(new[] { "7", "8", "D", "S" }, outputs.Select(p => p.MinilabType).Order());
        // IdPreset, set only when the Surelab output was created, survives the later update.
        Assert.Equal("12", outputs.Single(p => p.Name == "oc").IdPreset);
    }

    [Fact]
    public async Task Sld3000TargetsKeepTheirOwnPrinters()
    {
        var targets = new[] { "Crystal_1", "Crystal_2" };
        var ids = new List<Guid>();
        foreach (var printer in targets)
        {
            // Added in setup, then given its printer and a page on the settings screen.
            var id = await new DataV66().AddSld3000SettingsAsync(Guid.NewGuid(), new Sld3000Data { Name = printer, IpAddress = "127.0.0.1" });
            var settings = await _data.GetSld3000Settings(id);
            settings.PrinterName = printer;
            // The page is added to the list the load returned, as the screen does.
            settings.Sld3000PageList.Add(new() { Id = Guid.NewGuid(), Name = "4x6", WidthIn = 4, HeightIn = 6, PageNumber = 1 });
            Assert.True(await _data.SaveSld3000Settings(settings));
            ids.Add(id);
        }
        // The settings screen saves each target with the printer id it loaded.
        foreach (var id in ids) Assert.True(await _data.SaveSld3000Settings(await _data.GetSld3000Settings(id)));

        foreach (var (id, printer) in ids.Zip(targets))
        {
            var saved = await _data.GetSld3000Settings(id);
            // Each target keeps its own printer name and exactly one page, so the second save
            // neither swaps printers between targets nor duplicates the page.
            Assert.Equal((printer, "4x6"), (saved.PrinterName, saved.Sld3000PageList.Single().Name));
        }
    }

    [Fact]
    public async Task ANewMinilabKeepsItsPrinters()
    {
        var data = new DataV66();
        // The printer list is the only one filled in. The null check asserts that the create
        // succeeded.
        Assert.NotNull(await data.CreateMinilab("lab", 0, [new PrinterItem(Guid.NewGuid(), "Fuji_1", "Sld")], [], ServiceReferences.PcType.Orbit2));
        var lab = (await _data.Outputs()).Single(p => p.Name == "lab").MinilabId;
        // The printers are read back by the minilab's own output id and returned by name.
        Assert.Equal("Fuji_1", Assert.Single(await data.GetSldPrinters(lab)));
    }

    /// <summary>
    /// The printer settings and page view data carry System.Printing types, which load only on
    /// Windows, so the printer and its pages are stored here as the settings screen stores them;
    /// the rest goes through DataV66 as printing and matching call it.
    /// </summary>
    private static async Task<Guid> AddWindowsPrinter(params string[] pages)
    {
        var output = Guid.NewGuid();
        await using var context = new ImageFlowContext();
        // Single requires exactly one seeded minilab model of type "W" and throws otherwise.
        var model = context.MinilabModels.Single(p => p.Type == "W").Id;
        context.Outputs.Add(new Output { Id = output, MinilabModelId = model, Name = "win", Folder = "", IsEnabled = true });
        // The printer row is keyed by the output id, and each page points at it through
        // WinPrinterId.
        context.WinPrinters.Add(new ImageFlowData66.Data.WinPrinter { OutputId = output, PrinterName = "HP" });
        for (var number = 1; number <= pages.Length; number++)
        {
            context.WinPrinterPages.Add(new WinPrinterPage
                { Id = Guid.NewGuid(), WinPrinterId = output, Name = pages[number - 1], PageNumber = number, Width96 = 96 * (3 + number), Height96 = 96 * 6, Duplex = 1 });
        }
        await context.SaveChangesAsync();
        return output;
    }

    [Fact]
    public async Task WindowsPrinterPagesArePrintedWith()
    {
        var output = await AddWindowsPrinter("4x6", "5x7");

        // Pages 1 and 2 exist, so the next free page number is 3.
        Assert.Equal(3, await _data.GetNextPageNumber());
        // WinPrinterChannels keys each page name by its page id as a string, so the id is parsed
        // back from the key.
        var channels = await new DataV66().WinPrinterChannels(output);
        var page = Guid.Parse(channels.Single(p => p.Value == "5x7").Key);
        // Sets the image width to 4.5 inches and leaves the other value null.
        Assert.True(await _data.SaveImageSizeAsync(page, 4.5, null));
        var print = (await _data.GetWinPrintSettings(page))!;
        // widthIn is 5.0, which is page 2's stored width of 480 divided by 96.
        Assert.Equal(("HP", "5x7", 5.0, 4.5), (print.selectedPrinter, print.pageName, print.widthIn, print.imageWidthIn));

        Assert.True(await _data.DeleteWinPrinterPageAsync(page));
        // After deleting page 2, only "4x6" remains as a channel.
        Assert.Equal("4x6", (await new DataV66().WinPrinterChannels(output)).Single().Value);
    }

    [Fact]
    public async Task RenameEnableAndPrintCounts()
    {
        var data = new DataV66();
        await data.SetSurelabOutput(new SurelabSettings { Name = "a", Folder = "a", PrinterName = "p" }, Guid.NewGuid());
        await data.SetSurelabOutput(new SurelabSettings { Name = "b", Folder = "b", PrinterName = "q" }, Guid.NewGuid());

        // Renaming "a" to "b" is refused because "b" already exists. Renaming to the free name "c"
        // then succeeds.
        Assert.False(await _data.RenameMinilabAsync(false, "a", "b"));
        Assert.True(await _data.RenameMinilabAsync(false, "a", "c"));
        Assert.True(await _data.SetIsEnabledAsync("c", false));
        Assert.False((await _data.Outputs()).Single(p => p.Name == "c").IsEnabled);

        // ChangePrintCountAsync sets the count and returns it: 5.
        Assert.Equal(5, await _data.ChangePrintCountAsync("c", 5));
        // UpdatePrintCountAsync adds to the count: 5+3=8 for "c", and 0+2=2 for "b", making a
        // total of 10.
        Assert.Equal(8, await data.UpdatePrintCountAsync("c", 3));
        Assert.Equal(2, await data.UpdatePrintCountAsync("b", 2));
        Assert.Equal(10, _data.GetTotalPrintCount());
        // Setting "c" back to 0 leaves only b's 2 in the total.
        await _data.ChangePrintCountAsync("c", 0);
        Assert.Equal(2, _data.GetTotalPrintCount());
    }

    /// <summary>
    /// Each lookup maps one source channel on input "in" to one destination channel on output "out"
    /// for printer "p".
    /// </summary>
    private static MatchChannelLookupBase Lookup(string channelIn, string channelOut) =>
        new(Guid.NewGuid(), "in", channelIn, null, null, null, "out", channelOut, null, null, null, "p");

    [Fact]
    public async Task ChannelLookupsAreReplacedAndTheCacheFollows()
    {
        await AddInput("Z", "in");
        await new DataV66().SetSurelabOutput(new SurelabSettings { Name = "out", Folder = "o", PrinterName = "p" }, Guid.NewGuid());

        // The update returns how many rows it saved.
        Assert.Equal(2, await _data.UpdateLookupsAsync("in", "out", [Lookup("1", "A"), Lookup("2", "B")]));
        Assert.Equal(2, (await _data.GetLookupsAsync("in", "out"))!.Count);
        // A second update for the same pair replaces the earlier rows instead of adding to them,
        // so only "3" remains.
        Assert.Equal(1, await _data.UpdateLookupsAsync("in", "out", [Lookup("3", "C")]));
        Assert.Equal("3", (await _data.GetLookupsAsync("in", "out"))!.Single().SourceChannel);
        // The synchronous list reads the cache, which already shows the replaced row.
        Assert.Equal("C", _data.GetLookupsWithChannelsList("in", "out").Single().DestChannel);

        // An unknown input saves nothing and keeps the lookups there are.
        Assert.Null(await _data.UpdateLookupsAsync("unknown", "out", [Lookup("4", "D")]));
        Assert.Equal("3", _data.GetLookupsWithChannelsList("in", "out").Single().SourceChannel);
        // So does a row whose id another pair holds.
        await new DataV66().SetSurelabOutput(new SurelabSettings { Name = "out2", Folder = "o2", PrinterName = "q" }, Guid.NewGuid());
        // This row keeps the id under which it is stored for the in/out pair.
        var taken = _data.GetLookupsWithChannelsList("in", "out").Single();
        await _data.UpdateLookupsAsync("in", "out2", [Lookup("5", "E")]);
        // Saving that row under in/out2 returns null, and out2 keeps the "5" row it had.
        Assert.Null(await _data.UpdateLookupsAsync("in", "out2", [taken]));
        Assert.Equal("5", _data.GetLookupsWithChannelsList("in", "out2").Single().SourceChannel);
    }

    [Fact]
    public async Task MatchingReadsTheStoredLookupsAfterARenameAndARestore()
    {
        await AddInput("Z", "in");
        await new DataV66().SetSurelabOutput(new SurelabSettings { Name = "out", Folder = "o", PrinterName = "p" }, Guid.NewGuid());
        await _data.UpdateLookupsAsync("in", "out", [Lookup("1", "A")]);
        var backup = Path.Combine(_dir, "backup.db");
        // The backup is taken while the lookup exists under the input name "in".
        await new BackupRestore().Backup(backup);
        Assert.Single((await _data.GetLookupsAsync("in", "out"))!);

        // Renaming an input, with the first argument true, carries its lookups over to the new
        // name.
        Assert.True(await _data.RenameMinilabAsync(true, "in", "renamed"));
        Assert.Single((await _data.GetLookupsAsync("renamed", "out"))!);

        // Restoring the backup brings back the name "in", and matching finds the lookup under it
        // again.
        await new CheckUpgrade(Logger).Restore(backup);
        Assert.Single((await _data.GetLookupsAsync("in", "out"))!);
    }

    [Fact]
    public async Task BackupIsRestoredThroughCheckUpgrade()
    {
        var hot = await AddInput("Z", "hot");
        await _data.SetHotFolderSettingsAsync(hot, new HotFolderSettings { Name = "hot", SortMode = HotfolderSortMode.Name, WaitTime = 9 });
        var oc = Guid.NewGuid();
        await new DataV66().SetSurelabOutput(new SurelabSettings { Name = "oc", Folder = "o", PrinterName = "p", Monitor = true }, oc);
        var win = await AddWindowsPrinter("4x6");
        var pages = await new DataV66().WinPrinterChannels(win);
        var backup = Path.Combine(_dir, "backup.db");

        // Backup returns one report per step, and every step succeeds.
        Assert.All(await new BackupRestore().Backup(backup), p => Assert.True(p.Success));
        // Both changes come after the backup, so the restore must undo them.
        await _data.SetHotFolderSettingsAsync(hot, new HotFolderSettings { Name = "changed", WaitTime = 1 });
        await _data.RenameMinilabAsync(false, "oc", "renamed");

        var reports = await new CheckUpgrade(Logger).Restore(backup);
        Assert.All(reports, p => Assert.True(p.Success));
        var restored = await _data.GetHotFolderSettings(hot);
        // The name and wait time return to the values saved before the backup.
        Assert.Equal(("hot", 9), (restored.Name, restored.WaitTime));
        Assert.True((await _data.GetOrderController(oc)).Monitor);
        // The Windows printer's channels, keyed by page id, come back exactly as they were.
        Assert.Equal(pages, await new DataV66().WinPrinterChannels(win));
    }

    [Fact]
    public async Task RestoreRefusesAFileOfUnknownVersion()
    {
        var file = Path.Combine(_dir, "other.db");
        await using (var context = new ImageFlowVersionContext(file))
        {
            await context.Database.EnsureCreatedAsync();
            // A file that claims version 5.0 is neither a database Restore can use nor one it can
            // upgrade.
            context.DBVersion.Add(new Upgrade.DBVersion { Id = 1, Date = DateTime.Now, Version = 5.0 });
            await context.SaveChangesAsync();
        }

        // Restore gives one report, "Invalid file", which is unsuccessful.
        var report = Assert.Single(await new CheckUpgrade(Logger).Restore(file));
        Assert.Equal(("Invalid file", false), (report.Item, report.Success));
    }

    /// <summary>
    /// Restore's version check reads the newest DBVersions row through ImageFlowVersionContext; the V4
    /// upgrade that follows writes through the 6.5 model, which loads only on Windows.
    /// </summary>
    [Fact]
    public async Task VersionCheckReadsAVersion4File()
    {
        var file = Path.Combine(_dir, "ImageFlowExpress4.db");
        await using (var context = new ImageFlowData4.ImageFlowVer4Context(file))
        {
            await context.Database.EnsureCreatedAsync();
            context.DBVersions.Add(new ImageFlowData4.DBVersion { Id = 1, Date = DateTime.Now, Version = 4 });
            await context.SaveChangesAsync();
        }

        await using var versions = new ImageFlowVersionContext(file);
        // The newest row by Date holds the version, here 4.
        Assert.Equal(4, versions.DBVersions.OrderByDescending(p => p.Date).First().Version);
    }

    [Fact]
    public async Task Version4PagesAndLookupsLinkThroughTheirStoredKeys()
    {
        await using var context = new ImageFlowData4.ImageFlowVer4Context(Path.Combine(_dir, "ImageFlowExpress4.db"));
        await context.Database.EnsureCreatedAsync();
        var output = new ImageFlowData4.Output { Id = Guid.NewGuid() };
        var size = new ImageFlowData4.D700Sizes { Id = Guid.NewGuid(), Width = 152 };
        // The page points at the printer through OutputId, which equals the printer's Output_Id.
        // The lookup points at its size through D700SizeId.
        context.AddRange(output, size, new ImageFlowData4.WinPrinter { Output_Id = output.Id },
            new ImageFlowData4.WinPrinterPage { Id = Guid.NewGuid(), OutputId = output.Id, Name = "4x6" },
            new ImageFlowData4.D700Lookup { Id = Guid.NewGuid(), D700SizeId = size.Id,
                D700 = new() { Id = Guid.NewGuid(), OutputId = output.Id }, D700Media = new() { Id = Guid.NewGuid(), Surface = "G" } });
        await context.SaveChangesAsync();
        // Clearing the tracker makes the Include queries load the relations from the database
        // instead of from the entities still in memory.
        context.ChangeTracker.Clear();

        // Loading the printer with its pages finds the page through the stored key.
        Assert.Equal("4x6", (await context.WinPrinters.Include(p => p.WinPrinterPages).SingleAsync()).WinPrinterPages.Single().Name);
        // Loading the lookup with its size finds the 152 width through D700SizeId.
        Assert.Equal(152, (await context.D700Lookup.Include(p => p.D700Sizes).SingleAsync()).D700Sizes.Width);
    }

    [Fact]
    public async Task CheckIfUpgradeCreatesTheDatabaseOrLeavesAFilledOneAlone()
    {
        // On an empty folder, every step reports success and the 6.6 database file exists
        // afterwards.
        Assert.All(await new CheckUpgrade(Logger).CheckIfUpgrade(), p => Assert.True(p.Success));
        Assert.True(File.Exists(Path.Combine(_dir, "ImageFlowExpress66.db")));

        // Gives the 6.6 database a row, so it is no longer empty.
        await AddInput("Z", "hot");
        // A 6.5 file beside it would be upgraded over an empty 6.6 database.
        File.WriteAllText(Path.Combine(_dir, "ImageFlowExpress65.db"), "not a database");
        // The unreadable 6.5 file is ignored, every step still succeeds, and the one stored input
        // survives.
        Assert.All(await new CheckUpgrade(Logger).CheckIfUpgrade(), p => Assert.True(p.Success));
        Assert.Equal("hot", (await _data.Inputs()).Single().MinilabName);
    }
}
