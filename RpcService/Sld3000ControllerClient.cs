/*
 * Talks to a print server's gRPC status service, fetching page specifications and sending page
 * orders whose status updates stream back. Both public methods build a client through GetClient
 * and shut its channel down in a finally block. Each order status passes through
 * OnReportOrderStatusEvent, which records it in PrintingStatuses before raising
 * ReportOrderStatusEvent; a failed page-specification request goes to ReportErrorEvent instead.
 */
using System.Collections.Concurrent;
using Grpc.Core;
using IfCommonData.PrintOrders;
using IfCommonData.Sld;
using ProtoLibrary.ImageflowServices;
using static ProtoLibrary.ImageflowServices.ImageflowStatusService;

namespace RpcService
{
    /// <summary>
    /// Opens a new insecure channel per call on port 9943 and shuts it down when that call ends.
    /// </summary>
    public class Sld3000ControllerClient
    {
        public event ReportOrderStatus ReportOrderStatusEvent;
        public event ReportError ReportErrorEvent;
        private static readonly string port = "9943";

        /// <summary>
        /// Last known status per order id, written by every status event of the concurrent orders.
        /// </summary>
        public ConcurrentDictionary<Guid, PrintingStatus> PrintingStatuses = new ConcurrentDictionary<Guid, PrintingStatus>();

        /// <summary>
        /// Returns the printer name and its pages; a failed request raises ReportErrorEvent and
        /// returns an empty name with an empty list.
        /// </summary>
        public async Task<(string, IList<Sld3000Page>)> GetSld3000PageSettingAsync(string server)
        {
            IList<Sld3000Page> sld3000Pages = new List<Sld3000Page>(20);
            var client = GetClient(server, out var channel);
            GPageSpecifications response;
            try
            {
                response = await client.GetPageSpecificationsAsync(new GEmpty());
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                OnReportErrorEvent("Server error: " + ex.Message);
                return (string.Empty, sld3000Pages);
            }
            finally
            {
                // Runs on success and on the early return, so the channel closes before the
                // already received response is read.
                await channel.ShutdownAsync();
            }

            foreach (var pageSpec in response.PageSpecifications)
            {
                // Guid.Parse sits outside the try, so a page id that is not a GUID throws
                // FormatException to the caller instead of reaching ReportErrorEvent.
                var printPage = new Sld3000Page
                {
                    Description = pageSpec.Description,
                    Id = Guid.Parse(pageSpec.Id),
                    WidthIn = pageSpec.WidthIn,
                    HeightIn = pageSpec.HeightIn,
                    Name = pageSpec.PageName
                };
                sld3000Pages.Add(printPage);
            }

            return (response.Printer, sld3000Pages);
        }

        private ImageflowStatusServiceClient GetClient(string server, out Channel channel)
        {
            // Each call gets its own channel, so overlapping calls shut down only their own.
            channel = new Channel(server + ":" + port, ChannelCredentials.Insecure);
            return new ImageflowStatusServiceClient(channel);
        }

        /// <summary>
        /// Returns the status of the finishing response, Error after a failure, or Cancelled when
        /// the call is cancelled.
        /// </summary>
        public async Task<PrintingStatus> SendPageOrderAsync(string server, PrintOrder printOrder, string sender, CancellationToken token)
        {
            var printingStatus = PrintingStatus.NotPrinted;
            // Seeding NotPrinted gives the order an entry in PrintingStatuses before any response
            // arrives.
            this.PrintingStatuses[printOrder.Id] = printingStatus;

            // Built before the channel opens, so an unreadable image file throws to the caller
            // with no channel to shut down.
            var gPageOrder = GetGPageOrder(printOrder, sender);
            var client = GetClient(server, out var channel);
            try
            {
                // No headers or deadline are passed; cancelling the token ends the stream with an
                // RpcException whose status is Cancelled.
                using var call = client.SendSldPageOrder(gPageOrder, null, null ,token);
                {
                    try
                    {
                        // If the stream closes without a finishing response, the method returns
                        // NotPrinted although PrintingStatuses holds the last reported status.
                        while (await call.ResponseStream.MoveNext())
                        {
                            var response = call.ResponseStream.Current;
                            OnReportOrderStatusEvent(new OrderStatus(printOrder, (PrintingStatus)response.PrintingStatus, response.Progress, response.Printed));

                            if (response.Isfinished)
                            {
                                // The finishing response was already reported above, so
                                // subscribers receive it twice.
                                OnReportOrderStatusEvent(new OrderStatus(printOrder, (PrintingStatus)response.PrintingStatus,response.Progress, response.Printed));
                                printingStatus = (PrintingStatus)response.PrintingStatus;
                                break;
                            }
                        }
                    }

                    catch (RpcException e) when (e.StatusCode == StatusCode.Cancelled) { throw; }
                    catch (RpcException e)
                    {
                        // Cancelled RPCs are rethrown by the filter above to the outer catch;
                        // other RPC failures report the server's status detail as progress with 0
                        // printed.
                        var progress = e.Status.Detail;
                        OnReportOrderStatusEvent(new OrderStatus(printOrder, PrintingStatus.Error, progress, 0)
                        { exception = e });
                        printingStatus = PrintingStatus.Error;
                    }

                    catch (Exception e)
                    {
                        // Also catches exceptions thrown by ReportOrderStatusEvent handlers inside
                        // the loop, reporting them as Error.
                        OnReportOrderStatusEvent(new OrderStatus(printOrder, PrintingStatus.Error, "Error", 0)
                        { exception = e });
                        printingStatus = PrintingStatus.Error;
                    }
                }
            }
            catch (RpcException e) when (e.StatusCode == StatusCode.Cancelled)
            {
                // Reached through the inner rethrow, so a cancelled call reports Cancelled rather
                // than Error.
                OnReportOrderStatusEvent(new OrderStatus(printOrder, PrintingStatus.Cancelled, "Cancelled", 0));
                printingStatus = PrintingStatus.Cancelled;
            }
            finally
            {
                await channel.ShutdownAsync();
            }

            return printingStatus;
        }

        /// <summary>
        /// Maps each print job to one GPagePrint with a fresh GUID id, the whole image in memory,
        /// and the job's Channel as PageId.
        /// </summary>
        private GPageOrder GetGPageOrder(PrintOrder printOrder, string sender)
        {
            var gPageOrder =
                new GPageOrder
                {
                    Id = printOrder.Id.ToString(),
                    Border = false,
                    IndexPrint = 0,
                    OrderNumber = printOrder.OrderNumber,
                    Sender = "Imageflow"
                };

            foreach (var printJob in printOrder.PrintJobs)
            {
                var imageFilename = System.IO.Path.GetFileName(printJob.ImageFilename);
                // ReadAllBytes loads the full file and ByteString.CopyFrom copies it, so each
                // image exists twice while the message is built.
                var imageFileBytes = System.IO.File.ReadAllBytes(printJob.ImageFilename);

                var gPagePrint = new GPagePrint
                {
                    Id = Guid.NewGuid().ToString(),
                    ImageFileBytes = Google.Protobuf.ByteString.CopyFrom(imageFileBytes),
                    Quantity = printJob.Quantity,
                    ImageFileName = imageFilename,
                    PageId = printJob.Channel,
                    ColorManage = true
                };
                gPageOrder.PagePrints.Add(gPagePrint);
            }

            return gPageOrder;
        }

        private void OnReportOrderStatusEvent(OrderStatus orderstatus)
        {
            // Stored before the event fires, so handlers reading PrintingStatuses already see this
            // status.
            PrintingStatuses[orderstatus.PrintOrder.Id] = orderstatus.PrintingStatus;
            ReportOrderStatusEvent?.Invoke(this, orderstatus);
        }
        private void OnReportErrorEvent(string error)
        {
            // With no subscribers the message is dropped.
            ReportErrorEvent?.Invoke(error);
        }
    }
}
