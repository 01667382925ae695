// Stand-in for the SLD/SLD3000 controller devices: serves the rpcs the program's controller
// clients (RpcService) call. Printers, page channels and page sizes come from its settings
// file; the images of each order are written into the output folder, one folder per order id.
using System.Collections.Concurrent;
using System.Net;
using Grpc.Core;
using Grpc.Net.Client;
using Grpc.Net.Client.Web;
using ProtoLibrary.ImageflowServices;

namespace SldController
{
    public class SldControllerService(SldControllerSettings settings, string outputFolder)
        : ImageflowStatusService.ImageflowStatusServiceBase
    {
        private readonly ConcurrentDictionary<string, CancellationTokenSource> _orders = new();

        public override Task<GPrinterSettings> GetAllPrinterSettings(GEmpty request, ServerCallContext context)
        {
            return Task.FromResult(new GPrinterSettings { PrinterSettings = { GetPrinterSettings() } });
        }

        public override Task<GPrinterList> GetPrinterChannelSpec(GCancel request, ServerCallContext context)
        {
            var list = new GPrinterList();
            list.PageChannels.Add(settings.PageChannels.Select(c => new GPageChannel
            {
                Printer = c.Printer, Description = c.Description, HeightIn = c.HeightIn, WidthIn = c.WidthIn,
                PageName = c.PageName, Id = c.Id, HasBorder = c.HasBorder, PageNumber = c.PageNumber
            }));
            return Task.FromResult(list);
        }

        public override Task<GPageSpecifications> GetPageSpecifications(GEmpty request, ServerCallContext context)
        {
            var specs = new GPageSpecifications { Printer = settings.Sld3000Printer };
            specs.PageSpecifications.Add(settings.PageSpecifications.Select(p => new GPageSpecification
            {
                Id = p.Id, Description = p.Description, WidthIn = p.WidthIn, HeightIn = p.HeightIn, PageName = p.PageName
            }));
            return Task.FromResult(specs);
        }

        public override Task<GResponse> RequestPcSettings(GResponse request, ServerCallContext context)
        {
            // The settings go back through the program's status service, as a separate call.
            _ = Task.Run(SendPcSettingsAsync);
            return Task.FromResult(new GResponse { Success = true });
        }

        public override Task<GResponse> CancelSldOrder(GCancel request, ServerCallContext context)
        {
            var found = _orders.TryGetValue(request.Id, out var cts);
            cts?.Cancel();
            Console.WriteLine($"Cancel {request.Id}: {(found ? "cancelling" : "no such order")}");
            return Task.FromResult(new GResponse { Success = found });
        }

        public override Task SendSldPrintOrder(GPrintOrder request, IServerStreamWriter<GOrderStatus> responseStream, ServerCallContext context)
        {
            Console.WriteLine($"Print order {request.OrderNumber} ({request.Remoteprints.Count} prints, {request.WidthIn} in, {request.SurfaceType}) from {request.Sender}");
            return PrintAsync(request.Id, request.Remoteprints.Select(p => (p.ImageFileName, p.ImageFileBytes, p.Quantity)).ToList(),
                              responseStream, context.CancellationToken);
        }

        public override Task SendSldPageOrder(GPageOrder request, IServerStreamWriter<GOrderStatus> responseStream, ServerCallContext context)
        {
            Console.WriteLine($"Page order {request.OrderNumber} ({request.PagePrints.Count} pages) from {request.Sender}");
            return PrintAsync(request.Id, request.PagePrints.Select(p => (p.ImageFileName, p.ImageFileBytes, p.Quantity)).ToList(),
                              responseStream, context.CancellationToken);
        }

        private async Task PrintAsync(string orderId, List<(string Name, Google.Protobuf.ByteString Bytes, int Quantity)> prints,
                                      IServerStreamWriter<GOrderStatus> stream, CancellationToken callToken)
        {
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(callToken);
            _orders[orderId] = cts;
            var printed = 0;
            try
            {
                var folder = Path.Combine(outputFolder, Path.GetFileName(orderId));
                Directory.CreateDirectory(folder);
                await stream.WriteAsync(Status(GPrintingStatus.Processing, $"Preparing {prints.Count} images", 0, false));
                foreach (var print in prints)
                {
                    await Task.Delay(settings.PrintDelayMs, cts.Token);
                    await File.WriteAllBytesAsync(Path.Combine(folder, Path.GetFileName(print.Name)), print.Bytes.ToByteArray(), cts.Token);
                    printed += print.Quantity;
                    await stream.WriteAsync(Status(GPrintingStatus.Printing, $"Printing {print.Name}", printed, false));
                }
                await stream.WriteAsync(Status(GPrintingStatus.Finished, $"Printed {printed}", printed, true));
            }
            catch (OperationCanceledException) when (!callToken.IsCancellationRequested)
            {
                await stream.WriteAsync(Status(GPrintingStatus.Cancelled, "Cancelled", printed, true));
            }
            finally
            {
                _orders.TryRemove(orderId, out _);
            }
        }

        private static GOrderStatus Status(GPrintingStatus status, string progress, int printed, bool finished) =>
            new() { PrintingStatus = status, Progress = progress, Printed = printed, Isfinished = finished };

        private GPrinterId GetPrinterId() =>
            new() { PcName = settings.PcName, PcType = GPcType.SldController, PcIp = { settings.PcIps } };

        private IEnumerable<GPrinterSetting> GetPrinterSettings() =>
            settings.Printers.Select(p => new GPrinterSetting
            {
                PrinterId = GetPrinterId(), PrinterName = p.PrinterName, PrinterModel = p.PrinterModel,
                PaperSources = p.PaperSources, IsEnabled = p.IsEnabled
            });

        /// <summary>
        /// Sends this controller's printers to the program's status service, which speaks gRPC-Web.
        /// The program asks before it starts that service, so a send that fails is tried again each
        /// second for 30 seconds.
        /// </summary>
        public async Task SendPcSettingsAsync()
        {
            for (var attempt = 1; attempt <= 30; attempt++)
            {
                try
                {
                    var handler = new GrpcWebHandler(GrpcWebMode.GrpcWeb, new HttpClientHandler());
                    using var channel = GrpcChannel.ForAddress($"http://{settings.AppHost}:{settings.AppPort}",
                        new GrpcChannelOptions { HttpHandler = handler, HttpVersion = HttpVersion.Version11 });
                    var client = new ImageflowStatusService.ImageflowStatusServiceClient(channel);
                    var pcSettings = new GPcSettings { PrinterId = GetPrinterId(), PrinterSettings = { GetPrinterSettings() } };
                    var response = await client.SetPcSettingAsync(pcSettings, deadline: DateTime.UtcNow.AddSeconds(10));
                    Console.WriteLine($"PC settings sent to {settings.AppHost}:{settings.AppPort}: {response.Success}");
                    return;
                }
                catch (Exception e)
                {
                    Console.WriteLine($"PC settings not sent (try {attempt}): {e.Message}");
                    await Task.Delay(1000);
                }
            }
        }
    }
}
