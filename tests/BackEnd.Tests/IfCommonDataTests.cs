/*
 * Checks the in-memory behaviour of the shared data types. This covers the sort order of print
 * jobs and printing jobs, the hold command's status changes, and where the status enum places
 * running and finished states around Completed. It also covers how a print order is copied into a
 * split part, string truncation, and value equality of channel lookups.
 */
using IfCommonData.Enums;
using IfCommonData.Matching;
using IfCommonData.Minilabs;
using IfCommonData.PrintOrders;

namespace BackEnd.Tests;

public class IfCommonDataTests
{
    /// <summary>
    /// Every job built here has the same input, a fresh order numbered A1 and the same status text.
    /// Only the sequence varies, which is what the sort tests compare.
    /// </summary>
    private static PrintingJob NewJob(int sequence) =>
        new(new MinilabInput("in", Guid.NewGuid(), "Hot folder", "Z"), new PrintOrder("A1"), DateTime.Now,
            "Waiting for release", true, sequence);

    [Fact]
    public void PrintJobsSortByLineNumber()
    {
        // PrintJob's natural order follows its first constructor argument, read back as Id. The
        // second sort reverses it by calling CompareTo with the operands swapped.
        var jobs = new List<PrintJob> { new(3, "c.jpg", 1), new(1, "a.jpg", 1), new(2, "b.jpg", 1) };

        jobs.Sort();
        Assert.Equal(new[] { 1, 2, 3 }, jobs.Select(p => p.Id));

        jobs.Sort((a, b) => b.CompareTo(a));
        Assert.Equal(new[] { 3, 2, 1 }, jobs.Select(p => p.Id));
    }

    [Fact]
    public void PrintingJobsSortBySequence()
    {
        var jobs = new List<PrintingJob> { NewJob(5), NewJob(2), NewJob(9) };

        jobs.Sort();

        Assert.Equal(new[] { 2, 5, 9 }, jobs.Select(p => p.Sequence));
        // The non-generic IComparable is checked too, so both comparison paths must agree that
        // sequence 5 follows sequence 2.
        Assert.True(((IComparable)jobs[1]).CompareTo(jobs[0]) > 0);
    }

    [Fact]
    public void AJobWithItsOrderWaitsAndHoldPausesItWhilePrinting()
    {
        var job = NewJob(1);
        Assert.Equal(JobStatus.Waiting, job.JobStatusSetting);
        // Hold changes nothing while the job is only waiting with no target minilab. Once the job
        // is printing on a target, the first Hold pauses it and the second resumes it as Executing
        // rather than Printing.
        job.HoldCommand.Execute(job.OrderId);
        Assert.Equal(JobStatus.Waiting, job.JobStatusSetting);

        job.TargetMinilab = new MinilabOutput();
        job.JobStatusSetting = JobStatus.Printing;
        job.HoldCommand.Execute(job.OrderId);
        Assert.Equal(JobStatus.Paused, job.JobStatusSetting);
        job.HoldCommand.Execute(job.OrderId);
        Assert.Equal(JobStatus.Executing, job.JobStatusSetting);
    }

    [Fact]
    public void OnlyRunningStatusesComeBeforeCompleted()
    {
        // These checks rely on the enum's numeric order. Every running status must be below
        // Completed and every finished one above it, so a single comparison with Completed tells
        // them apart.
        foreach (var busy in new[] { JobStatus.Loading, JobStatus.Waiting, JobStatus.Executing, JobStatus.Printing, JobStatus.Paused, JobStatus.Cancelling })
            Assert.True(busy < JobStatus.Completed, busy.ToString());
        foreach (var done in new[] { JobStatus.PrintJobComplete, JobStatus.Cancelled, JobStatus.CancelQueue, JobStatus.Error, JobStatus.ErrorPrinting, JobStatus.Skipped })
            Assert.True(done > JobStatus.Completed, done.ToString());
    }

    [Fact]
    public void ASplitOrderGetsItsOwnIdKeepsItsJobAndStartsEmpty()
    {
        var order = new PrintOrder("A1") { Channel = "4x6" };
        order.PrintJobs.Add(new PrintJob(1, "a.jpg", 2));
        var job = NewJob(1);
        order.printingJob = job;

        // The part shares the original's printing job and token source object, so cancelling
        // through either order reaches the same token.
        var part = new PrintOrder(order, false);

        Assert.NotEqual(order.Id, part.Id);
        Assert.Equal("A1", part.OrderNumber);
        Assert.Equal("4x6", part.Channel);
        Assert.Empty(part.PrintJobs);
        Assert.Same(job, part.printingJob);
        Assert.Same(job.TokenSource, part.TokenSource);
    }

    [Fact]
    public void TruncateCutsOnlyLongerStrings()
    {
        // Truncate keeps the first n characters: "abcdef" cut to 3 gives "abc", and "ab", already
        // shorter, comes back unchanged.
        Assert.Equal("abc", "abcdef".Truncate(3));
        Assert.Equal("ab", "ab".Truncate(3));
    }

    [Fact]
    public void LookupsAreEqualByValueAndReadTheirSizesAsNumbers()
    {
        var a = new MatchChannelLookupBase("Hot folder", "4x6", 4, 6, null);
        var b = new MatchChannelLookupBase("Hot folder", "4x6", 4, 6, null);

        // Distinct collapses the two separately built lookups into one, which shows that equality
        // goes by their field values.
        Assert.Equal(new[] { a }, new[] { a, b }.Distinct());
        Assert.True(a.SourceWidth.Equals(4.0));
        // A lookup built from a name alone has no size, so SourceLength is null rather than zero.
        Assert.Null(new MatchChannelLookupBase("5x7").SourceLength);
    }
}
