/*
 * Runs the gRPC status service and the SLD settings round trip end to end. GrpcTests starts the
 * service through QueueManager.QueueManagerInstance and subscribes to its three events. It then
 * sends one message of each kind from a gRPC-Web client to port 9948 and checks that each event
 * argument carries the values sent, converted from the G-prefixed message types. Finally it stops
 * the service and binds the port itself. SldSettingsTests stores an SLD target in a temporary
 * database, starts an SLD controller program, asks it for its settings and waits until its two
 * printers are stored.
 */
using System.Net;
using System.Net.Sockets;
using Grpc.Net.Client;
using Grpc.Net.Client.Web;
using IfCommonData.Sld;
using ImageFlowData66.Data;
using ImageFlowExpress6.Main;
using ImageFlowExpress6.Status;
using ProtoLibrary.ImageflowServices;
using QueueMonitor;
using RpcService;
using ServiceReferences;

namespace BackEnd.Tests;

/// <summary>The fixed ports are shared with the SLD test of the "data" collection, so these run alone.</summary>
[CollectionDefinition("ports", DisableParallelization = true)]
public class PortsCollection;

/// <summary>The status service on its fixed port 9948, fed by a gRPC-Web client as the remote PCs feed it.</summary>
[Collection("ports")]
public class GrpcTests
{
    /// <summary>
    /// Builds a new channel on each call. gRPC-Web framing over HTTP/1.1 replaces the HTTP/2 that
    /// plain gRPC needs.
    /// </summary>
    internal static ImageflowStatusService.ImageflowStatusServiceClient StatusClient() =>
        new(GrpcChannel.ForAddress("http://127.0.0.1:9948", new GrpcChannelOptions
        {
            HttpHandler = new GrpcWebHandler(GrpcWebMode.GrpcWeb, new HttpClientHandler()),
            HttpVersion = HttpVersion.Version11
        }));

    [Fact]
    public async Task StatusServiceRaisesTheEventsWithTheValuesSentAndStopFreesThePort()
    {
        // StartService returns whether it started, together with the service whose events are
        // subscribed below. The handlers are attached before any client call, so no event can be
        // missed.
        var (started, service) = await QueueManager.QueueManagerInstance.StartService();
        Assert.True(started);
        PrinterStatus? status = null; InkStatus? ink = null; PcSettings? pc = null;
        // Each handler keeps the last argument raised. The asserts read these after the awaited
        // calls, so they rely on each event having been raised before its unary reply returns.
        service!.PrinterStatusReceived += (_, s) => status = s;
        service.InkStatusReceived += (_, s) => ink = s;
        service.PcSettingReceived += (_, s) => pc = s;
        var id = new GPrinterId { PcName = "PC-7", PcType = GPcType.WinPrinter, PcIp = { "10.0.0.7" } };
        var client = StatusClient();

        // The printer state and the ink colour travel as numbers cast from the app's enums. The
        // asserts check that they come back as the same enum values.
        await client.SetPrinterStatusAsync(new GPrinterStatus
            { PrinterId = id, PrinterName = "P1", PrinterState = (uint)PrinterState.Printing, PrintCount = 12, Message = "ok" });
        await client.SetInkStatusAsync(new GInkStatus
            { PrinterId = id, PrinterName = "P1", InkState = GInkState.InkLow, Color = (int)InkColor.Magenta, Percent = 9 });
        await client.SetPcSettingAsync(new GPcSettings
            { PrinterId = id, PrinterSettings = { new GPrinterSetting { PrinterName = "P1", PrinterModel = "M", PaperSources = 2, IsEnabled = true } } });

        // PcIps is a collection, so Single fails if the one IP sent arrived zero times or more
        // than once.
        Assert.Equal(("PC-7", PcType.WinPrinter, "10.0.0.7"), (status!.PrinterId.PcName, status.PrinterId.PcType, status.PrinterId.PcIps.Single()));
        Assert.Equal((PrinterState.Printing, 12, "ok"), (status.State, status.PrintCount, status.Message));
        Assert.Equal((InkState.InkLow, InkColor.Magenta, 9), (ink!.InkState, ink.Color, ink.Percent));
        Assert.Equal(("P1", "M", 2, true), (pc!.PrinterSettings.Single().PrinterName, pc.PrinterSettings[0].PrinterModel,
                                             pc.PrinterSettings[0].PaperSources, pc.PrinterSettings[0].IsEnabled));

        // Starting a new listener on 9948 throws if the stopped service still holds the port, so a
        // clean Start and Stop is the check.
        Assert.True(await QueueManager.QueueManagerInstance.StopService());
        var listener = new TcpListener(IPAddress.Any, 9948);
        listener.Start();
        listener.Stop();
    }
}

/// <summary>An SLD target stored in the database, asked for its settings as the program asks it once it is loaded.</summary>
[Collection("data")]
public class SldSettingsTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own temp folder, which the constructor sets as the app domain's
    /// DataDirectory value.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("sld").FullName;

    public SldSettingsTests() => AppDomain.CurrentDomain.SetData("DataDirectory", _dir);

    public void Dispose()
    {
        // TargetOutputs is static, so the targets this test added are cleared to keep them out of
        // later tests.
        MinilabOutputData.TargetOutputs.Clear();
        Directory.Delete(_dir, true);
    }

    [Fact]
    public async Task AnSldTargetFromTheDatabaseIsAskedAndThePrintersItSendsAreStored()
    {
        var data = new DataV66();
        var id = await data.AddSldSettingsAsync(Guid.NewGuid(), new SldData { Name = "sld", IpAddress = "127.0.0.1" });
        // await using disposes the controller program when the test ends.
        await using var sld = await SldController.Program.StartAsync(["--output", _dir]);
        var (started, service) = await QueueManager.QueueManagerInstance.StartService();
        Assert.True(started);
        try
        {
            // The settings the controller sends back arrive through this event. The test expects
            // this handler to store the printers under the SLD id.
            service!.PcSettingReceived += new StatusHandler().StatusService_PcSettingReceived;
            // As MinilabsData.LoadInputsOutputs loads the targets and asks each SLD controller.
            foreach (var target in await data.Outputs()) MinilabOutputData.TargetOutputs.Add(target);
            // Only targets of type SldController are asked for their settings, each addressed by
            // its PcName.
            foreach (var target in MinilabOutputData.TargetOutputs.Where(p => p.PcType == PcType.SldController))
                await new SldControllerOrderClient().RequestAllSettings(target.PcName);

            // The reply comes back asynchronously through the status service. The test therefore
            // polls up to 100 times at 100 ms, about 10 seconds, until two printers are stored.
            for (var i = 0; i < 100 && (await data.GetSldPrinters(id)).Count < 2; i++) await Task.Delay(100);
            Assert.Equal(["SLD Printer 1", "SLD Printer 2"], (await data.GetSldPrinters(id)).Order());
        }
        finally
        {
            // Stopping in finally frees the status port even when an assert fails.
            await QueueManager.QueueManagerInstance.StopService();
        }
    }
}
