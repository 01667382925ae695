/*
 * Tests the back end's printer matching, order-folder states, job queue and printer status with no
 * UI. Each test points the process-wide DataDirectory at a fresh temp folder, so the settings
 * database and the order folders land there. The tests also fill two static collections,
 * MinilabOutputData.TargetOutputs and JobData.JobCollection, which FindPrinter, Printing.CleanUp,
 * JobData and StatusHandler read. Dispose empties both before deleting the folder, so one test's
 * targets and jobs never reach the next. The Job helper builds the PrintingJob most tests feed to
 * those calls.
 */
using IfCommonData;
using IfCommonData.Enums;
using IfCommonData.InputOutputSettings;
using IfCommonData.Matching;
using IfCommonData.Minilabs;
using IfCommonData.PrintOrders;
using ImageFlowData66.Data;
using ImageFlowExpress6;
using ImageFlowExpress6.JobCollectionData;
using ImageFlowExpress6.Main;
using ImageFlowExpress6.PrintJobs;
using ImageFlowExpress6.Status;
using RpcService;
using ServiceReferences;
using TextFileReader;

namespace BackEnd.Tests;

/// <summary>
/// The program's own WPF-free paths: printer matching, the order states on disk, printer status.
/// </summary>
[Collection("data")]
public class AppTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own temp folder with the
    /// "app" prefix.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("app").FullName;

    /// <summary>
    /// Runs before each test body, so any database or order folder the test creates resolves under
    /// _dir.
    /// </summary>
    public AppTests() => AppDomain.CurrentDomain.SetData("DataDirectory", _dir);

    /// <summary>
    /// Order matters: the statics are cleared first, then the folder is removed recursively, along
    /// with any state folders the rename tests left inside it.
    /// </summary>
    public void Dispose()
    {
        MinilabOutputData.TargetOutputs.Clear();
        JobData.JobCollection.Clear();
        Directory.Delete(_dir, true);
    }

    /// <summary>
    /// Builds order "1001" with one print line per channel, each with one copy. With no channels
    /// the order is empty, and the size tests then add their own lines.
    /// </summary>
    private static PrintingJob Job(MinilabInput input, params string[] channels)
    {
        var order = new PrintOrder("1001");
        var line = 1;
        foreach (var channel in channels)
        {
            // The id argument is read before line++ runs, so the first line gets id 1 and
            // "img1.jpg", the second gets id 2 and "img2.jpg".
            var printJob = new PrintJob(line, $"img{line++}.jpg", 1);
            printJob.Channels.Add(channel);
            order.PrintJobs.Add(printJob);
        }
        return new PrintingJob(input, order, DateTime.Now, "", true, 1);
    }

    [Fact]
    public async Task FindPrinterMatchesChannelsAndRecordsTheOnesItCannot()
    {
        // A DPOF output "lab" and a hot-folder input "hot" exist in the database, so the lookup
        // below can name both.
        var data = new DataV66();
        var inputId = (await data.AddInputAsync("Z", "hot", _dir))!.Value;
        var outputId = (await data.AddDpofOutputAsync(Guid.NewGuid(), new DpofSettings { Name = "lab", Folder = _dir, PrinterName = "lab" }))!.Value;
        // The only lookup maps source channel "4x6" on "hot" to channel "101" on printer "p1" of
        // "lab".
        await data.UpdateLookupsAsync("hot", "lab",
            [new MatchChannelLookupBase(Guid.NewGuid(), "hot", "4x6", null, null, null, "lab", "101", null, null, null, "p1")]);
        // The target carries the database id of "lab" and is registered in TargetOutputs, as well
        // as being passed to GetMinilab.
        var target = new MinilabOutput { MinilabId = outputId, MinilabName = "lab", MinilabType = "D", IsEnabled = true };
        MinilabOutputData.TargetOutputs.Add(target);
        var input = new MinilabInput(_dir, inputId, "hot", "Z");

        // Both lines are "4x6", so every line has a lookup. The match returns the target and
        // writes "101" and "p1" back into each print job.
        var matched = Job(input, "4x6", "4x6");
        var (minilab, _) = await FindPrinter.GetMinilab(matched, [target]);
        Assert.Same(target, minilab);
        Assert.All(matched.PrintOrder.PrintJobs, p => Assert.Equal(("101", "p1"), (p.Channel, p.PrinterName)));

        // The second line's "5x7" has no lookup, so the order gets no minilab. The message starts
        // with "Cannot match 1", and the static MissingChannels list holds just that one source
        // channel.
        var (none, message) = await FindPrinter.GetMinilab(Job(input, "4x6", "5x7"), [target]);
        Assert.Null(none);
        Assert.StartsWith("Cannot match 1", message);
        Assert.Equal("5x7", Assert.Single(FindPrinter.MissingChannels).SourceChannel);
    }

    [Fact]
    public async Task SizeSourcesMatchByTheirSizesAndEachSurfaceIsOfferedApart()
    {
        var data = new DataV66();
        var outputId = (await data.AddDpofOutputAsync(Guid.NewGuid(), new DpofSettings { Name = "lab", Folder = _dir, PrinterName = "lab" }))!.Value;
        var target = new MinilabOutput { MinilabId = outputId, MinilabName = "lab", MinilabType = "D", IsEnabled = true };
        MinilabOutputData.TargetOutputs.Add(target);

        // An XML source matches by inch size, as its own import makes its rows.
        Assert.Equal((ChannelMode.Size, "inch"), (ChannelSetting.FromMinilabType("M").Channel, ChannelSetting.FromMinilabType("M").Header));
        // Input type "M" is the XML source whose channel mode was just checked to be inch size.
        var xmlId = (await data.AddInputAsync("M", "xml", _dir))!.Value;
        // This lookup has no channel name, only width "4" and length "6", so a line can reach it
        // only by its size.
        await data.UpdateLookupsAsync("xml", "lab", [new MatchChannelLookupBase(Guid.NewGuid(), "xml", null, "4", "6", null, "lab", "101", null, null, null, "p1")]);
        var xmlJob = Job(new MinilabInput(_dir, xmlId, "xml", "M"));
        // An inch size of 4 by 6 matches the lookup's width and length, so the target is chosen.
        xmlJob.PrintOrder.PrintJobs.Add(new PrintJob(1, "a.jpg", 1) { WidthIn = 4, LengthIn = 6 });
        Assert.Same(target, (await FindPrinter.GetMinilab(xmlJob, [target])).Item1);

        // One size on two surfaces is offered twice.
        var nhfId = (await data.AddInputAsync("H", "nhf", _dir))!.Value;
        // This input has no lookups at all, so neither line can match.
        var nhfJob = Job(new MinilabInput(_dir, nhfId, "nhf", "H"));
        foreach (var surface in new[] { "G", "L" })
        {
            // Both lines share one millimetre size and differ only in surface.
            nhfJob.PrintOrder.PrintJobs.Add(new PrintJob(1, "a.jpg", 1) { WidthMm = 102, LengthMm = 152, SurfaceIn = surface });
        }
        Assert.Null((await FindPrinter.GetMinilab(nhfJob, [target])).Item1);
        // MissingChannels gets one entry per surface, so a size printed on two surfaces is
        // reported twice. It is sorted because the order of entries is not fixed.
        Assert.Equal(["G", "L"], FindPrinter.MissingChannels.Select(p => p.SourceSurface).Order());
    }

    [Fact]
    public async Task FailedPrintEndsItsJobAndFreesItsPrinter()
    {
        // Filename and WorkingFilename point at a folder that really exists, so CleanUp has a
        // folder on disk.
        var order = Directory.CreateDirectory(Path.Combine(_dir, "order1")).FullName;
        var job = Job(new MinilabInput(_dir, Guid.NewGuid(), "hot", "Z") { Filename = order, WorkingFilename = order }, "4x6");
        // A "W" target on a Processing job is what makes the job count as holding a printer before
        // CleanUp.
        job.TargetMinilab = new MinilabOutput { MinilabName = "win", MinilabType = "W" };
        job.JobStatusSetting = JobStatus.Processing;
        JobData.JobCollection.Add(job);

        // Cleans up the job as Failed. The last argument is passed as null.
        await new Printing().CleanUp(job, PrintingStatus.Failed, 0, null!);

        // Only the enum order is checked: the failed job ends in some state past Completed.
        Assert.True(job.JobStatusSetting > JobStatus.Completed);
        // After a failed cleanup, GetBusyMinilabs lists nothing, so the printer can take work
        // again.
        Assert.Empty(JobData.GetBusyMinilabs());
    }

    [Fact]
    public async Task GroupedSurelabOrderIsSplitOncePerChannelAndGroupInJobOrder()
    {
        var data = new DataV66();
        var oc = Guid.NewGuid();
        // Saves a Surelab order controller, then loads it so grouping can be switched on.
        await data.SetSurelabOutput(new SurelabSettings { Name = "oc", Folder = _dir, PrinterName = "p" }, oc);
        var surelab = await data.GetOrderController(oc);
        (surelab.Group, surelab.OrderIdMode) = (true, OrderMode.Backprint1);
        Assert.True(await data.UpdateOrderControllerAsync(oc, surelab));
        var order = new PrintOrder("1");
        for (var i = 0; i < 40; i++)
        {
            order.PrintJobs.Add(new PrintJob(i, $"img{i}.jpg", 1) { Channel = "101", BackprintLine1 = i < 20 ? "a" : "b" });
        }

        // Reads the grouping settings for the controller named by MinilabId and splits the order.
        var splits = await SplitOrderHelper.GetSplitOrderList(new MinilabOutput { MinilabId = oc, MinilabType = "S" }, order);

        // One channel and two backprint values give exactly two splits, each named after its
        // value, in the order the lines first appear.
        Assert.Equal(["a", "b"], splits.Select(p => p.OrderNumber));
        // Joining the splits back together gives ids 0 to 39 in order, so no line is lost,
        // repeated or reordered.
        Assert.Equal(Enumerable.Range(0, 40), splits.SelectMany(p => p.PrintJobs).Select(p => p.Id));
    }

    [Fact]
    public void OrderMovesThroughItsStatesAndIsFoundAgainAfterARestart()
    {
        var order = Directory.CreateDirectory(Path.Combine(_dir, "order1")).FullName;
        File.WriteAllText(Path.Combine(order, "a.jpg"), "a");
        var input = new MinilabInput(_dir, Guid.NewGuid(), "hot", "Z") { Filename = order, WorkingFilename = order };

        // Loading moves the whole folder into a state folder and updates WorkingFilename: the file
        // follows, and the original path is gone.
        RenameHelper.RenameLoaded(input, JobStatus.Loaded);
        Assert.True(File.Exists(Path.Combine(input.WorkingFilename, "a.jpg")));
        Assert.False(Directory.Exists(order));
        Assert.True(RenameHelper.IsStateFolder(Path.GetDirectoryName(input.WorkingFilename)!));

        // A restart finds the queued order and moves it back where the watcher sees it.
        var temp = Assert.Single(RenameHelper.GetTempOrders(_dir));
        // RestoreTempOrder gives back the path the watcher polls, which is the original order
        // folder.
        Assert.Equal(order, RenameHelper.RestoreTempOrder(temp));
        Assert.Empty(RenameHelper.GetTempOrders(_dir));

        // The restored folder is back at its original path, so WorkingFilename must point there
        // before it is loaded again.
        input.WorkingFilename = order;
        RenameHelper.RenameLoaded(input, JobStatus.Loaded);
        var job = new PrintingJob(input, new PrintOrder("1"), DateTime.Now, "", true, 1);
        // A printed order lands in a "PrintJobComplete" folder under the input folder and keeps
        // its own folder name.
        RenameHelper.RenamePrinted(job, JobStatus.PrintJobComplete);
        Assert.Equal(Path.Combine(_dir, nameof(JobStatus.PrintJobComplete), "order1"), input.WorkingFilename);
        Assert.Empty(RenameHelper.GetTempOrders(_dir));
        // Deleting the hot folder's temp folders removes the now-empty "Loaded" state folder.
        RenameHelper.DeleteHotfolderTempFolder(_dir);
        Assert.False(Directory.Exists(Path.Combine(_dir, nameof(JobStatus.Loaded))));

        // A source that deletes on success leaves nothing, and a failed move leaves no working file.
        Directory.CreateDirectory(order);
        input.WorkingFilename = order;
        input.FileDeleteMode = DeleteMode.Success;
        // With DeleteMode.Success, a completed print deletes the folder instead of moving it.
        RenameHelper.RenamePrinted(job, JobStatus.PrintJobComplete);
        Assert.False(Directory.Exists(order));
        // Moving a folder that no longer exists leaves WorkingFilename empty, not pointing at a
        // missing path.
        RenameHelper.RenamePrinted(job, JobStatus.ErrorProcessing);
        Assert.Equal(string.Empty, input.WorkingFilename);
    }

    [Fact]
    public async Task OrdersOfOneHotFolderKeepItUntilTheLastEnds()
    {
        var order = Path.Combine(_dir, "ORDER1");
        foreach (var channel in new[] { "4x6(2)", "5x7" })
        {
            // One subfolder per channel, each holding one image, so the reader yields more than
            // one order from a single hot folder.
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(order, channel)).FullName, "a.jpg"), "a");
        }
        var input = new MinilabInput(_dir, Guid.NewGuid(), "hot", "Z") { Filename = order, WorkingFilename = order };
        RenameHelper.RenameLoaded(input, JobStatus.Loaded);
        var sort = new HotfolderSort { SortMode = HotfolderSortMode.Name, SortOrder = HotfolderSortOrder.Ascending };
        // Reads the loaded folder, not the original one, so the image paths point inside the state
        // folder.
        var jobs = new HotFolderReader(sort).GetOrder(input.WorkingFilename)
            .Select(o => new PrintingJob(input, o, DateTime.Now, "", true, 1)).ToList();
        jobs.ForEach(JobData.JobCollection.Add);

        // While the second job from the same folder is still in the queue, cleaning up the first
        // leaves the shared folder in place, so the second job's image stays reachable.
        await new Printing().CleanUp(jobs[0], PrintingStatus.Finished, 2, "");
        Assert.True(File.Exists(jobs[1].PrintOrder.PrintJobs[0].ImageFilename));

        // Cleaning up the last job from the folder moves it to "PrintJobComplete".
        await new Printing().CleanUp(jobs[1], PrintingStatus.Finished, 1, "");
        Assert.Equal(Path.Combine(_dir, nameof(JobStatus.PrintJobComplete), "ORDER1"), input.WorkingFilename);
        Assert.Empty(RenameHelper.GetTempOrders(_dir));
    }

    [Fact]
    public void OrderWhoseNameIsTakenReachesItsStateUnderAFreeName()
    {
        // A folder with the order's name already sits in "PrintJobComplete".
        Directory.CreateDirectory(Path.Combine(_dir, nameof(JobStatus.PrintJobComplete), "order1.r"));
        var order = Directory.CreateDirectory(Path.Combine(_dir, "order1.r")).FullName;
        var input = new MinilabInput(_dir, Guid.NewGuid(), "nhf", "H") { Filename = order, WorkingFilename = order };

        RenameHelper.RenameLoaded(input, JobStatus.Loaded);
        RenameHelper.RenamePrinted(new PrintingJob(input, new PrintOrder("1"), DateTime.Now, "", true, 1), JobStatus.PrintJobComplete);

        // The taken name gets " (1)" inserted before its extension, so "order1.r" becomes "order1
        // (1).r", and the folder really exists there.
        Assert.Equal(Path.Combine(_dir, nameof(JobStatus.PrintJobComplete), "order1 (1).r"), input.WorkingFilename);
        Assert.True(Directory.Exists(input.WorkingFilename));
    }

    [Fact]
    public void NumericOrderFolderIsPolledAndNotMovedAsAStateFolder()
    {
        var order = Directory.CreateDirectory(Path.Combine(_dir, "10234")).FullName;
        File.WriteAllText(Path.Combine(order, "a.jpg"), "a");

        // A folder named only by digits is an order, not a state folder, so a restart neither
        // lists it as a temp order nor moves it.
        Assert.False(RenameHelper.IsStateFolder(order));
        Assert.Empty(RenameHelper.GetTempOrders(_dir));
        Assert.True(File.Exists(Path.Combine(order, "a.jpg")));
    }

    [Fact]
    public void FujiC8OrderFindsItsImagesWhilePrinting()
    {
        var order = Directory.CreateDirectory(Path.Combine(_dir, "c8")).FullName;
        File.WriteAllText(Path.Combine(order, "img1.jpg"), "a");
        // An order description file sits beside the image, and C8Reader reads it.
        File.WriteAllText(Path.Combine(order, "condition.txt"), "[ImageList]\n1=img1.jpg\n[img1.jpg]\nPrintCnt=1\nSizeName=4x6\n");
        var input = new MinilabInput(_dir, Guid.NewGuid(), "c8", "F") { Filename = order, WorkingFilename = order };

        RenameHelper.RenameLoaded(input, JobStatus.Loaded);
        // The order is read from the loaded folder before the folder moves to ProcessingImage.
        var printOrder = new C8Reader().GetOrder(input.WorkingFilename, 3, out _)!;
        RenameHelper.Rename(input, JobStatus.ProcessingImage);

        // The image path read before the move still names an existing file after it.
        Assert.True(File.Exists(Assert.Single(printOrder.PrintJobs).ImageFilename));
    }

    [Fact]
    public void PrintedJobIsFoundAndRemoved()
    {
        var job = Job(new MinilabInput(_dir, Guid.NewGuid(), "hot", "Z"), "4x6");
        // PrintJobComplete counts as printed: GetAnyPrintedJobs is true and GetWaitingJobs leaves
        // the job out.
        job.JobStatusSetting = JobStatus.PrintJobComplete;
        JobData.JobCollection.Add(job);

        Assert.True(JobData.GetAnyPrintedJobs());
        Assert.DoesNotContain(job, JobData.GetWaitingJobs());
        JobData.RemoveJobsPrinted();
        Assert.DoesNotContain(job, JobData.JobCollection);
    }

    [Fact]
    public void PrinterStatusUpdatesTheTargetOfThatPc()
    {
        var target = new MinilabOutput { MinilabName = "lab", PcName = "PC1" };
        var other = new MinilabOutput { MinilabName = "other", PcName = "PC2" };
        MinilabOutputData.TargetOutputs.Add(target);
        MinilabOutputData.TargetOutputs.Add(other);

        // The status names the PC as "pc1", and the target is stored as "PC1", so the match on PC
        // name ignores case.
        new StatusHandler().ServiceManageInstance_StatusUpdate(this,
            new PrinterStatus(new PrinterId("pc1", PcType.OrderController, []), "p1", PrinterState.Busy, 1234, 5, ""));

        // The status's state and its 1234 value land on the target with that PC name, the value as
        // ControllerSize.
        Assert.Equal((PrinterState.Busy, 1234L), (target.PrinterStateStatus, target.ControllerSize));
        // The target of the other PC is untouched, and its state stays null.
        Assert.Null(other.PrinterStateStatus);
    }
}
