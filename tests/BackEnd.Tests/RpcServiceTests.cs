/*
 * Runs the SLD controller program in-process and drives the controller clients against it on
 * 127.0.0.1. One test sends an SLD3000 page order, follows its status reports to Finished, then
 * cancels a second order from inside the report handler. Another runs two settings calls at once
 * and checks that no connection to 9943 stays open. A third reads printers and channels, has the
 * controller push its settings to the status service, and cancels an order streaming on it. The
 * last checks that a port which accepts connections but never answers yields empty or false
 * results.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using IfCommonData.PrintOrders;
using ProtoLibrary.ImageflowServices;
using QueueMonitor;
using RpcService;
using ServiceReferences;

namespace BackEnd.Tests;

/// <summary>
/// The controller clients against the SldController stand-in, run in-process on the fixed ports the
/// clients use (9941 SLD, 9943 SLD3000) with its sample settings; the controller is 127.0.0.1.
/// </summary>
[Collection("ports")]
public class RpcServiceTests : IDisposable
{
    private const string Server = "127.0.0.1";
    /// <summary>
    /// Each instance gets its own temp folder for the test images and the controller's output,
    /// removed on dispose.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("rpc").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>
    /// Writes the given number of small files named number-index.jpg and adds one job per file,
    /// each with quantity 2 and the same channel id.
    /// </summary>
    private PrintOrder Order(string number, int images)
    {
        var order = new PrintOrder(number);
        for (var i = 1; i <= images; i++)
        {
            var file = Path.Combine(_dir, $"{number}-{i}.jpg");
            File.WriteAllBytes(file, [0xFF, 0xD8, (byte)i]);
            order.PrintJobs.Add(new PrintJob(i, file, 2) { Channel = "6f1d3c4e-2b7a-4c59-9d1e-0a5b8c7d6e01" });
        }
        return order;
    }

    [Fact]
    public async Task Sld3000PageOrderIsPrintedWithProgressAndACancelledTokenEndsItAsCancelled()
    {
        var output = Path.Combine(_dir, "out");
        // Given --output, the controller writes received images under a folder named after the
        // order Id, which the next assert lists.
        await using var sld = await SldController.Program.StartAsync(["--output", output]);
        var client = new Sld3000ControllerClient();
        var reports = new List<OrderStatus>();
        client.ReportOrderStatusEvent += (_, s) => reports.Add(s);
        var order = Order("1001", 3);

        Assert.Equal(PrintingStatus.Finished, await client.SendPageOrderAsync(Server, order, "test", CancellationToken.None));
        Assert.Equal(["1001-1.jpg", "1001-2.jpg", "1001-3.jpg"],
            Directory.GetFiles(Path.Combine(output, order.Id.ToString())).Select(Path.GetFileName).Order());
        // Distinct keeps first-seen order, so this also checks that the statuses arrive as
        // Processing, then Printing, then Finished.
        Assert.Equal([PrintingStatus.Processing, PrintingStatus.Printing, PrintingStatus.Finished],
            reports.Select(r => r.PrintingStatus).Distinct());
        // Three images at quantity 2 each give 6 printed in the last report.
        Assert.Equal(6, reports.Last().Printed);

        using var cts = new CancellationTokenSource();
        // This second handler makes the first status report of the next order cancel the token.
        // The call must then end as Cancelled and record that in PrintingStatuses under the order
        // Id.
        client.ReportOrderStatusEvent += (_, s) => cts.Cancel();
        var cancelled = Order("1002", 3);
        Assert.Equal(PrintingStatus.Cancelled, await client.SendPageOrderAsync(Server, cancelled, "test", cts.Token));
        Assert.Equal(PrintingStatus.Cancelled, client.PrintingStatuses[cancelled.Id]);
    }

    [Fact]
    public async Task Sld3000CallsThatOverlapEachShutDownTheirOwnChannel()
    {
        await using var sld = await SldController.Program.StartAsync(["--output", Path.Combine(_dir, "out")]);
        var client = new Sld3000ControllerClient();

        // The two calls run at once on one client, and each must shut down its own channel, so no
        // established connection to 9943 remains afterwards.
        var settings = await Task.WhenAll(client.GetSld3000PageSettingAsync(Server), client.GetSld3000PageSettingAsync(Server));
        Assert.All(settings, s => Assert.NotEmpty(s.Item2));
        Assert.DoesNotContain(IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections(),
            c => c.RemoteEndPoint.Port == 9943 && c.State == TcpState.Established);
    }

    [Fact]
    public async Task SldControllerGivesItsPrintersChannelsAndSettingsAndTakesACancel()
    {
        await using var sld = await SldController.Program.StartAsync(["--output", Path.Combine(_dir, "out")]);
        // The status service must be running, because RequestAllSettings makes the controller send
        // its settings to that service rather than back to the caller.
        var (started, service) = await QueueManager.QueueManagerInstance.StartService();
        Assert.True(started);
        try
        {
            var printers = await new SldControllerClient().GetSldPrinterSettingAsync(Server);
            Assert.Equal(["SLD Printer 1", "SLD Printer 2"], printers.Select(p => p.PrinterName));
            var channels = await new SldControllerClient().GetSldPrinterChannelsAsync(Server);
            Assert.Equal([("101", 4d, 6d), ("102", 5d, 7d)], channels.Select(c => (c.Id, c.WidthIn, c.HeightIn)));

            var received = new TaskCompletionSource<PcSettings>();
            service!.PcSettingReceived += (_, s) => received.TrySetResult(s);
            var orderClient = new SldControllerOrderClient();
            await orderClient.RequestAllSettings(Server);
            // WaitAsync caps the wait at 10 seconds, so a missing reply fails the test instead of
            // hanging it.
            var pc = await received.Task.WaitAsync(TimeSpan.FromSeconds(10));
            // The controller is identified by its address as PcName, with both printers in its
            // settings.
            Assert.Equal(("127.0.0.1", PcType.SldController, 2), (pc.PrinterId.PcName, pc.PrinterId.PcType, pc.PrinterSettings.Count));

            // An order running on the controller (sent as SendPrintOrderAsync sends it) is cancelled by id.
            var id = Guid.NewGuid();
            // A plain gRPC channel on 9941 starts a streamed order, so the order is running when
            // the cancel is sent.
            using var channel = Grpc.Net.Client.GrpcChannel.ForAddress($"http://{Server}:9941");
            using var call = new ImageflowStatusService.ImageflowStatusServiceClient(channel).SendSldPrintOrder(new GPrintOrder
            {
                Id = id.ToString(), OrderNumber = "2001", WidthIn = 4, Sender = "test",
                Remoteprints = { new GRemotePrint { HeightIn = 6, Quantity = 1, ImageFileName = "a.jpg", ImageFileBytes = Google.Protobuf.ByteString.CopyFrom(1, 2) } }
            });
            // The first streamed reply shows the controller has taken the order before it is
            // cancelled by id.
            Assert.True(await call.ResponseStream.MoveNext(CancellationToken.None));
            Assert.True(await orderClient.CancelOrderAsync(Server, id));
            // Reads replies until one is marked finished, and that last reply must carry
            // Cancelled.
            while (await call.ResponseStream.MoveNext(CancellationToken.None) && !call.ResponseStream.Current.Isfinished) { }
            Assert.Equal(GPrintingStatus.Cancelled, call.ResponseStream.Current.PrintingStatus);
        }
        finally
        {
            await QueueManager.QueueManagerInstance.StopService();
        }
    }

    [Fact]
    public async Task AControllerThatDoesNotAnswerGivesTheFailureValue()
    {
        // A listener that accepts connections on 9941 but never answers makes the controller calls
        // fail.
        var silent = new TcpListener(IPAddress.Loopback, 9941);
        silent.Start();
        try
        {
            var client = new SldControllerClient();
            string? error = null;
            client.ReportErrorEvent += e => error = e;
            // The channel request returns an empty result and raises ReportErrorEvent instead of
            // throwing. The 30 second WaitAsync keeps a hang from stalling the run.
            Assert.Empty(await client.GetSldPrinterChannelsAsync(Server).WaitAsync(TimeSpan.FromSeconds(30)));
            Assert.NotNull(error);
            // CancelOrderAsync reports the same failure as false.
            Assert.False(await new SldControllerOrderClient().CancelOrderAsync(Server, Guid.NewGuid()).WaitAsync(TimeSpan.FromSeconds(30)));
        }
        finally
        {
            // Stopping the listener in finally frees 9941 for the other tests in the ports
            // collection.
            silent.Stop();
        }
    }
}
