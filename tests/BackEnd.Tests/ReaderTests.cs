/*
 * Tests each order reader against real files written under a temporary root, which is removed when
 * the test instance is disposed. Write creates any folders a relative path needs and fills the
 * file with the given text, by default a single character. Each test builds the layout its reader
 * expects: a hot folder tree, a folder with condition.txt, a card with MISC/AUTPRINT.MRK, a folder
 * with command.nhf, an .nto file or a preset export. It then checks the order number, files,
 * quantities, channels, backprint lines and paper sizes the reader produces.
 */
using IfCommonData;
using IfCommonData.Enums;
using IfCommonData.PrintOrders;
using TextFileReader;

namespace BackEnd.Tests;

/// <summary>
/// One order of each input format, written into a temp folder and read as the app reads it.
/// </summary>
public class ReaderTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("readers").FullName;

    public void Dispose() => Directory.Delete(_root, true);

    /// <summary>
    /// Returns the full path, so tests can pass it straight to a reader.
    /// </summary>
    private string Write(string relativePath, string text = "x")
    {
        string path = Path.Combine(_root, relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, text);
        return path;
    }

    [Fact]
    public void HotFolderTakesQuantitiesFromFolderAndFileNames()
    {
        // Quantities come from a "(n)" suffix. The folder's (2) applies to a.jpg, b(3).jpg's own
        // (3) overrides it, and notes.txt yields no job.
        Write("hot/4x6(2)/a.jpg");
        Write("hot/4x6(2)/b(3).jpg");
        Write("hot/4x6(2)/notes.txt");

        // Name ascending sort fixes the job order, so a.jpg comes before b(3).jpg in the asserts.
        var sort = new HotfolderSort { SortMode = HotfolderSortMode.Name, SortOrder = HotfolderSortOrder.Ascending };
        var order = Assert.Single(new HotFolderReader(sort).GetOrder(Path.Combine(_root, "hot")));

        Assert.StartsWith("4x6(2) ", order.OrderNumber);
        Assert.Equal(["a.jpg", "b(3).jpg"], order.PrintJobs.Select(j => Path.GetFileName(j.ImageFilename)));
        Assert.Equal([2, 3], order.PrintJobs.Select(j => j.Quantity));
        // The channel is the folder name with its quantity suffix removed.
        Assert.All(order.PrintJobs, j => Assert.Equal(["4x6"], j.Channels));
        // The file name, suffix included, goes into the second backprint line.
        Assert.Equal("b(3).jpg", order.PrintJobs[1].BackprintLine2);
    }

    [Fact]
    public void HotFolderQuantityStaysInItsFolder()
    {
        // The (2) on 4x6 applies only to files in that folder. The sibling 5x7 has no suffix, so
        // c.jpg gets quantity 1.
        Write("hot/ORDER1/4x6(2)/a.jpg");
        Write("hot/ORDER1/5x7/c.jpg");

        var sort = new HotfolderSort { SortMode = HotfolderSortMode.Name, SortOrder = HotfolderSortOrder.Ascending };
        var jobs = new HotFolderReader(sort).GetOrder(Path.Combine(_root, "hot")).SelectMany(o => o.PrintJobs).ToList();

        Assert.Equal(2, jobs.Single(j => j.ImageFilename.EndsWith("a.jpg")).Quantity);
        Assert.Equal(1, jobs.Single(j => j.ImageFilename.EndsWith("c.jpg")).Quantity);
    }

    [Fact]
    public void HotFolderPlainSubfolderKeepsItsParentsQuantity()
    {
        // Here the quantity sits on the order folder and the channel subfolder has none, so a.jpg
        // inherits 3.
        Write("hot/ORDER1(3)/4x6/a.jpg");

        var sort = new HotfolderSort { SortMode = HotfolderSortMode.Name, SortOrder = HotfolderSortOrder.Ascending };
        var job = Assert.Single(Assert.Single(new HotFolderReader(sort).GetOrder(Path.Combine(_root, "hot"))).PrintJobs);

        Assert.Equal(3, job.Quantity);
    }

    [Fact]
    public void FujiC8FolderReadsConditionTxt()
    {
        Write("c8/img1.jpg");
        Write("c8/img2.jpg");
        // condition.txt lists gone.jpg, which has no file, so only two jobs and a count of 2 are
        // expected. Both images name DSC1.jpg as Original, so the second destination gets a _1
        // suffix. FILLIN and FITIN map to Fill and Fit.
        Write("c8/condition.txt", """
            [ImageList]
            1=img1.jpg
            2=img2.jpg
            3=gone.jpg
            [img1.jpg]
            PrintCnt=2
            Original=DSC1.jpg
            BackPrintLine1=Hello
            Resize=FILLIN
            SizeName=4x6
            [img2.jpg]
            PrintCnt=1
            Original=DSC1.jpg
            Resize=FITIN
            SizeName=5x7
            """);
        string folder = Path.Combine(_root, "c8");

        var order = new C8Reader().GetOrder(folder, 3, out int fileCount);

        Assert.NotNull(order);
        Assert.Equal(2, fileCount);
        // The order number is the folder's own name.
        Assert.Equal("c8", order.OrderNumber);
        Assert.Equal([Path.Combine(folder, "img1.jpg"), Path.Combine(folder, "img2.jpg")], order.PrintJobs.Select(j => j.ImageFilename));
        Assert.Equal([2, 1], order.PrintJobs.Select(j => j.Quantity));
        Assert.Equal(["DSC1.jpg", "DSC1_1.jpg"], order.PrintJobs.Select(j => j.DestFilename));
        Assert.Equal("Hello", order.PrintJobs[0].BackprintLine1);
        Assert.Equal([PageFill.Fill, PageFill.Fit], order.PrintJobs.Select(j => j.FitFill));
        // GetFolders gives the size names of the listed images in list order.
        Assert.Equal(["4x6", "5x7"], new C8Reader().GetFolders(folder, null));
    }

    [Fact]
    public void NoritsuMrkFolderFallsBackToTheBackprintForTheOrderNumber()
    {
        Write("CARD01/a.jpg");
        Write("CARD01/b.jpg");
        // The MRK file sits in MISC and points at the images through ../ paths. PRT PCH in the
        // header gives every job channel 100, and with no other order name the first job's CVP1
        // text becomes the order number.
        Write("CARD01/MISC/AUTPRINT.MRK", """
            [HDR]
            GEN REV = 01.10
            VUQ RGN = BGN
            PRT PSL = NML -PSIZE "4x6"
            PRT PCH = 100
            VUQ RGN = END

            [JOB]
            PRT PID = 001
            PRT QTY = 2
            <IMG SRC = "../a.jpg">
            PRT CVP1 = 1 -STR "ORD42"

            [JOB]
            PRT PID = 002
            PRT QTY = 3
            <IMG SRC = "../b.jpg">
            """);
        string folder = Path.Combine(_root, "CARD01");

        var order = new NoritsuMrkReader().GetOrder(folder, out int jpgCount);

        Assert.NotNull(order);
        Assert.Equal(2, jpgCount);
        Assert.Equal("ORD42", order.OrderNumber);
        // The reader writes Windows paths.
        Assert.Equal([Path.Combine(folder, "a.jpg"), Path.Combine(folder, "b.jpg")],
            order.PrintJobs.Select(j => j.ImageFilename.Replace('\\', '/')));
        Assert.Equal([2, 3], order.PrintJobs.Select(j => j.Quantity));
        Assert.All(order.PrintJobs, j => Assert.Equal(["100"], j.Channels));
        // A folder with no MRK file gives null rather than throwing.
        Assert.Null(new NoritsuMrkReader().GetOrder(Path.Combine(_root, "nothing"), out _));
    }

    [Fact]
    public void NoritsuMrkReadsRepeatedKeysAndEachJobOnce()
    {
        Write("CARD02/a.jpg");
        // USR ADR and PRT CVP1 each appear twice, and an [EXT] section follows the job. The reader
        // must still produce one job and keep the first CVP1 value.
        Write("CARD02/MISC/AUTPRINT.MRK", """
            [HDR]
            USR ADR = "1 High St"
            USR ADR = "Town"
            PRT PCH = 100

            [JOB]
            PRT PID = 001
            PRT QTY = 2
            <IMG SRC = "../a.jpg">
            PRT CVP1 = 1 -STR "ORD43"
            PRT CVP1 = 1 -STR "again"

            [EXT]
            NOTE = 1
            """);

        var order = new NoritsuMrkReader().GetOrder(Path.Combine(_root, "CARD02"), out _);

        Assert.NotNull(order);
        Assert.Equal("ORD43", Assert.Single(order.PrintJobs).BackprintLine1);
    }

    [Fact]
    public void NhfFolderReadsFramesInFrameOrderAndNeedsCommandNhf()
    {
        // The frames are listed out of order, and the second header is written in capitals. Both
        // must be read, and the jobs come out sorted by FrameNum, so frame 1 (a.jpg) is first.
        Write("order1.c/command.nhf", """
            [Order]
            JobID=J100
            CmsFlag=off
            BackPrint1=Order line
            [Frame]
            FrameNum=2
            FileName=b.jpg
            RepeatNum=1
            PaperLength=152
            PaperWidth=102
            [FRAME]
            FrameNum=1
            FileName=a.jpg
            RepeatNum=3
            BackPrint1=Own line
            Surface=G
            """);
        // order2.c holds an image but no command.nhf, which the last assert expects to throw.
        Write("order2.c/a.jpg");

        var order = new NhfReader(OrderNameMode.OrderId).GetOrder(Path.Combine(_root, "order1.c"), out int jpgCount);

        Assert.Equal(2, jpgCount);
        Assert.Equal("J100", order.OrderNumber);
        // CmsFlag=off reads as false.
        Assert.False(order.CmsFlag);
        Assert.Equal(["a.jpg", "b.jpg"], order.PrintJobs.Select(j => j.ImageFilename));
        Assert.Equal([3, 1], order.PrintJobs.Select(j => j.Quantity));
        // Frame 1's own BackPrint1 wins, while frame 2 has none and takes the order-level line.
        Assert.Equal(["Own line", "Order line"], order.PrintJobs.Select(j => j.BackprintLine1));
        // b.jpg, now the second job, carries the 152 by 102 sizes.
        Assert.Equal((152d, 102d), (order.PrintJobs[1].LengthMm!.Value, order.PrintJobs[1].WidthMm!.Value));
        // With OrderNameMode.None the order number is the folder name without its .c ending
        // instead of JobID.
        Assert.Equal("order1", new NhfReader(OrderNameMode.None).GetOrder(Path.Combine(_root, "order1.c"), out _).OrderNumber);
        Assert.ThrowsAny<Exception>(() => new NhfReader(OrderNameMode.OrderId).GetOrder(Path.Combine(_root, "order2.c"), out _));
    }

    [Fact]
    public void PaperSizesReadTheDotAsDecimalPointInAnyCulture()
    {
        // Both files write sizes with a dot. Under de-DE a culture-sensitive parse would treat the
        // dot as a group separator and read 152.4 as 1524.
        Write("order3.c/command.nhf", "[Order]\nJobID=J101\n[Frame]\nFrameNum=1\nFileName=a.jpg\nRepeatNum=1\nPaperLength=152.4\nPaperWidth=101.6\n");
        string nto = Write("ORD8.nto", "[ATT001]\nFILENAME=a.jpg\nCOPY=1\nPRINTSIZE=152.4x101.6mm\nCH=10\nSURFASE=G\nCVP1=\nCVP2=\n");
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        try
        {
            var nhfJob = new NhfReader(OrderNameMode.OrderId).GetOrder(Path.Combine(_root, "order3.c"), out _).PrintJobs.Single();
            var ntoJob = new NtoReader().GetOrder(nto, out _).PrintJobs.Single();

            Assert.Equal((152.4, 101.6), (nhfJob.LengthMm!.Value, nhfJob.WidthMm!.Value));
            Assert.Equal((152.4, 101.6), (ntoJob.LengthMm!.Value, ntoJob.WidthMm!.Value));
        }
        finally
        {
            // CurrentCulture is restored in finally, so later tests on this thread keep their
            // culture.
            System.Globalization.CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void NtoFileReadsItsAttSections()
    {
        // The file name without .nto becomes the order number. The [ORDER] section adds no print
        // job.
        string file = Write("ORD7.nto", """
            [ORDER]
            NAME=Smith
            [ATT001]
            FILENAME=a.jpg
            COPY=2
            PRINTSIZE=152x102mm
            CH=10
            SURFASE=G
            CVP1=line 1
            CVP2=line 2
            [ATT002]
            FILENAME=b.jpg
            COPY=1
            PRINTSIZE=127mm
            CH=11
            SURFASE=L
            CVP1=
            CVP2=
            """);

        var order = new NtoReader().GetOrder(file, out int jpgCount);

        Assert.Equal(2, jpgCount);
        Assert.Equal("ORD7", order.OrderNumber);
        Assert.Equal(["a.jpg", "b.jpg"], order.PrintJobs.Select(j => j.ImageFilename));
        Assert.Equal([2, 1], order.PrintJobs.Select(j => j.Quantity));
        Assert.Equal(["10", "11"], order.PrintJobs.Select(j => j.Channels.Single()));
        // "152x102mm" gives length 152 and width 102. "127mm" has no x and yields 0 for both
        // rather than failing.
        Assert.Equal([152d, 0d], order.PrintJobs.Select(j => j.LengthMm!.Value));
        Assert.Equal([102d, 0d], order.PrintJobs.Select(j => j.WidthMm!.Value));
        // SURFASE feeds SurfaceIn, and CVP1 and CVP2 become the two backprint lines.
        Assert.Equal(("G", "line 1", "line 2"), (order.PrintJobs[0].SurfaceIn, order.PrintJobs[0].BackprintLine1, order.PrintJobs[0].BackprintLine2));
    }

    [Fact]
    public void SurelabPresetExportSkipsRowsNamedNew()
    {
        // The first two lines are a title and a header row. Row 2 is named New and is skipped, and
        // row 4, with size A4, is also absent from the result.
        string file = Write("presets.txt",
            "ESL preset export\nNo.\tName\tSize\n1\t4x6 Glossy\t4x6\n2\tNew\t5x7\n3\t5x7 Matte\t5x7\n4\tBroken\tA4\n");

        var lookups = SurelabPresetReader.GetPresetLookups(file);

        Assert.Equal(["4x6 Glossy", "5x7 Matte"], lookups.Select(l => l.SourceChannel));
        // The preset number becomes the destination channel and the name becomes the source
        // channel.
        Assert.Equal(["1", "3"], lookups.Select(l => l.DestChannel));
        // A 4x6 size reads as width 6 and length 4, the reverse of the written order.
        Assert.Equal([(6d, 4d), (7d, 5d)], lookups.Select(l => (l.SourceWidth!.Value, l.SourceLength!.Value)));
    }

}
