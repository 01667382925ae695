using System.Net;
using System.Net.Sockets;
using Grpc.Net.Client;
using Grpc.Net.Client.Web;
using ProtoLibrary.ImageflowServices;
using QueueMonitor;
using ServiceReferences;

namespace BackEnd.Tests;

/// <summary>The status service on its fixed port 9948, fed by a gRPC-Web client as the remote PCs feed it.</summary>
[Collection("ports")]
public class GrpcTests
{
    internal static ImageflowStatusService.ImageflowStatusServiceClient StatusClient() =>
        new(GrpcChannel.ForAddress("http://127.0.0.1:9948", new GrpcChannelOptions
        {
            HttpHandler = new GrpcWebHandler(GrpcWebMode.GrpcWeb, new HttpClientHandler()),
            HttpVersion = HttpVersion.Version11
        }));

    [Fact]
    public async Task StatusServiceRaisesTheEventsWithTheValuesSentAndStopFreesThePort()
    {
        var (started, service) = await QueueManager.QueueManagerInstance.StartService();
        Assert.True(started);
        PrinterStatus? status = null; InkStatus? ink = null; PcSettings? pc = null;
        service!.PrinterStatusReceived += (_, s) => status = s;
        service.InkStatusReceived += (_, s) => ink = s;
        service.PcSettingReceived += (_, s) => pc = s;
        var id = new GPrinterId { PcName = "PC-7", PcType = GPcType.WinPrinter, PcIp = { "10.0.0.7" } };
        var client = StatusClient();

        await client.SetPrinterStatusAsync(new GPrinterStatus
            { PrinterId = id, PrinterName = "P1", PrinterState = (uint)PrinterState.Printing, PrintCount = 12, Message = "ok" });
        await client.SetInkStatusAsync(new GInkStatus
            { PrinterId = id, PrinterName = "P1", InkState = GInkState.InkLow, Color = (int)InkColor.Magenta, Percent = 9 });
        await client.SetPcSettingAsync(new GPcSettings
            { PrinterId = id, PrinterSettings = { new GPrinterSetting { PrinterName = "P1", PrinterModel = "M", PaperSources = 2, IsEnabled = true } } });

        Assert.Equal(("PC-7", PcType.WinPrinter, "10.0.0.7"), (status!.PrinterId1.PcName, status.PrinterId1.PcId, status.PrinterId1.PcIps.Single()));
        Assert.Equal((PrinterState.Printing, 12, "ok"), (status.State, status.PrintCount, status.Message));
        Assert.Equal((InkState.InkLow, InkColor.Magenta, 9), (ink!.InkState, ink.Color, ink.Percent));
        Assert.Equal(("P1", "M", 2, true), (pc!.PrinterSettings.Single().PrinterName, pc.PrinterSettings[0].PrinterModel,
                                             pc.PrinterSettings[0].PaperSources, pc.PrinterSettings[0].IsEnabled));

        Assert.True(await QueueManager.QueueManagerInstance.StopService());
        var listener = new TcpListener(IPAddress.Any, 9948);
        listener.Start();
        listener.Stop();
    }
}
