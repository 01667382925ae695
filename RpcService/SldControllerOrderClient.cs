/*
 * Sends print orders to a remote controller over gRPC and streams their progress to
 * ReportOrderStatusEvent, and can also request PC settings or cancel an order. GetClient looks up
 * or creates an HTTP/2 channel keyed by server name under a static lock, so instances share
 * channels and each call only wraps the shared channel in a new client. SendPrintOrderAsync first
 * turns the order and its image files into a request with GetGRemoteOrder. It then reads the
 * response stream until the finished message, maps failures to Error or Cancelled, and stores only
 * the final result in PrintingStatuses.
 */
using System.Collections.Concurrent;
using System.Net.Http;
using System.Windows;
using IfCommonData.PrintOrders;
using Grpc.Core;
using Grpc.Net.Client;
using ProtoLibrary.ImageflowServices;
using static ProtoLibrary.ImageflowServices.ImageflowStatusService;

namespace RpcService
{
    /// <summary>
    /// Caches one HTTP/2 channel per server for the whole process and reuses it across instances,
    /// unlike the other clients.
    /// </summary>
    public sealed class SldControllerOrderClient
    {
        /// <summary>
        /// Channel picked by the last GetClient call of this instance; it is set under the lock and
        /// only used there to build the client.
        /// </summary>
        private GrpcChannel _channel;

        public event ReportOrderStatus ReportOrderStatusEvent;
        /// <summary>
        /// Seconds: requests get a 2-second deadline and cancellation a 4-second one.
        /// </summary>
        private int _timeout = 2;

        /// <summary>
        /// Static and shared by all instances, so every access goes through clientLock.
        /// </summary>
        private static readonly Dictionary<string, GrpcChannel> grpcChannels = new Dictionary<string, GrpcChannel>();
        private static object clientLock = new object();
        public ConcurrentDictionary<Guid, PrintingStatus> PrintingStatuses = new ConcurrentDictionary<Guid, PrintingStatus>();

        private ImageflowStatusServiceClient GetClient(string server)
        {
            lock (clientLock)
            {
                // The key is the server string as given, compared case-sensitively, so two
                // spellings of one host get two channels.
                if (grpcChannels.ContainsKey(server))
                    _channel = grpcChannels[server];
                else
                {
                    // Keeps idle pooled connections open indefinitely, pings after 60 seconds of
                    // inactivity and drops the connection if no ping reply arrives within 30
                    // seconds, and opens extra HTTP/2 connections when one reaches its stream
                    // limit.
                    var handler = new SocketsHttpHandler()
                    {
                        PooledConnectionIdleTimeout = Timeout.InfiniteTimeSpan,
                        KeepAlivePingDelay = TimeSpan.FromSeconds(60),
                        KeepAlivePingTimeout = TimeSpan.FromSeconds(30),
                        EnableMultipleHttp2Connections = true,
                    };

                    // Uses the same port as SldControllerClient, with plain http.
                    string address = "http://" + server + ":" + SldControllerClient.port;
                    _channel = GrpcChannel.ForAddress(address, new GrpcChannelOptions { HttpHandler = handler, Credentials = ChannelCredentials.Insecure });
                    // Added inside the lock, so two threads asking for a new server at once create
                    // just one channel.
                    grpcChannels.Add(server, _channel);
                }

                return new ImageflowStatusServiceClient(_channel);
            }
        }

        private DateTime GetDeadline
        {
            get => DateTime.UtcNow.AddSeconds(_timeout);
        }

        private DateTime GetCancelDeadline
        {
            // Cancellation gets twice the normal deadline, 4 seconds.
            get => DateTime.UtcNow.AddSeconds(_timeout * 2);
        }

        /// <summary>
        /// The reply is discarded; there is no catch, so any RpcException, including
        /// DeadlineExceeded after 2 seconds, reaches the caller.
        /// </summary>
        public async Task RequestAllSettings(string server)
        {

            var client = GetClient(server);
            await client.RequestPcSettingsAsync(new GResponse(), null, GetDeadline);
        }

        public async Task<PrintingStatus> SendPrintOrderAsync(string server, PrintOrder printOrder, double widthIn,
            string sender, CancellationToken token)
        {
            // Resets any earlier status for a resent order id to NotPrinted.
            _ = PrintingStatuses.AddOrUpdate(printOrder.Id, PrintingStatus.NotPrinted, (key, oldValue) => PrintingStatus.NotPrinted);
            PrintingStatus printingStatus = PrintingStatus.NotPrinted;
            GPrintOrder gRemoteOrder;

            try
            {
                // Reading the image files can throw, e.g. for a missing file; catching it here
                // keeps the stream from being opened at all.
                gRemoteOrder = GetGRemoteOrder(printOrder, widthIn, sender);
            }
            catch (Exception ex)
            {
                // Shows a WPF dialog, so this path needs a UI-capable thread.
                MessageBox.Show(ex.Message);
                // This early return raises no status event, so PrintingStatuses keeps the
                // NotPrinted set above.
                return PrintingStatus.Error;
            }

            var client = GetClient(server);
        
            try
            {
                // No deadline is set; cancelling token makes MoveNext throw an RpcException with
                // StatusCode.Cancelled, caught below.
                using var call = client.SendSldPrintOrder(gRemoteOrder, null, null, token);
                // If the stream ends without a finished message, the result is the last status
                // received, or NotPrinted when none arrived.
                while (await call.ResponseStream.MoveNext())
                {
                    var response = call.ResponseStream.Current;
                    // Assigned before the finished check so the finished message's status becomes
                    // the return value.
                    printingStatus = (PrintingStatus)response.PrintingStatus;

                    // The finished message sets the return status but is not sent to listeners.
                    if (response.Isfinished)
                        break;

                    OnReportOrderStatusEvent(new OrderStatus(printOrder, (PrintingStatus)response.PrintingStatus, response.Progress, response.Printed));
                    printingStatus = (PrintingStatus)response.PrintingStatus;
                }
            }
            catch (RpcException e) when (e.StatusCode == StatusCode.Cancelled)
            {
                OnReportOrderStatusEvent(new OrderStatus(printOrder, PrintingStatus.Cancelled, "Cancelled", 0){exception = e});
                printingStatus = PrintingStatus.Cancelled;
            }
            catch (RpcException e)
            {
                // Any other gRPC status, such as Unavailable when the server cannot be reached,
                // gets a fixed connection message.
                OnReportOrderStatusEvent(new OrderStatus(printOrder, PrintingStatus.Error, "Failed to connect to remote remote pc", 0)
                { exception = e });
                printingStatus = PrintingStatus.Error;
            }

            catch (Exception e)
            {
                OnReportOrderStatusEvent(new OrderStatus(printOrder, PrintingStatus.Error, "Error", 0){ exception = e });
                printingStatus = PrintingStatus.Error;
            }

            // Only the final status is stored; intermediate events do not update the dictionary.
            PrintingStatuses[printOrder.Id] = printingStatus;

            return printingStatus;
        }

        /// <summary>
        /// Returns the server's Success flag for the order id sent as text.
        /// </summary>
        public async Task<bool> CancelOrderAsync(string server, Guid id)
        {
            var strId = id.ToString();
            var client = GetClient(server);
            try
            {
                var response = await client.CancelSldOrderAsync(new GCancel() { Id = strId }, null, GetCancelDeadline);
                return response.Success;
            }
            catch (Exception)
            {
                // Any failure, including a deadline timeout, is reported as false.
                return false;
            }
        }

        /// <summary>
        /// Unlike Sld3000ControllerClient, raising an event here does not touch PrintingStatuses.
        /// </summary>
        private void OnReportOrderStatusEvent(OrderStatus orderstatus)
        {
            ReportOrderStatusEvent?.Invoke(this, orderstatus);
        }

        /// <summary>
        /// Builds the whole request in memory: every image file is read fully and copied into a
        /// ByteString.
        /// </summary>
        private GPrintOrder GetGRemoteOrder(PrintOrder printOrder, double widthIn, string sender)
        {
            // Surface codes "1" to "3" map to specific types; anything else, including null,
            // becomes matte.
            var paperSurface = printOrder.Surface switch
            {
                "1" => GPaperSurfaceType.PhotoPaperGloss,
                "2" => GPaperSurfaceType.PhotoPaperSemiGloss,
                "3" => GPaperSurfaceType.Canvas,
                _ => GPaperSurfaceType.PhotoPaperMatte
            };

            // "---" is the placeholder for no printer and is sent as an empty name; this changes
            // the caller's PrintOrder.
            if (printOrder.PrinterName == "---")
                printOrder.PrinterName = string.Empty;

            var gRemoteOrder =
                new GPrintOrder
                {
                    Id = printOrder.Id.ToString(),
                    OrderNumber = printOrder.OrderNumber,
                    WidthIn = widthIn,
                    Sender = sender,
                    SurfaceType = paperSurface,
                    PrinterName = printOrder.PrinterName
                };


            // An order with no print jobs yields a request with no remote prints.
            foreach (var printJob in printOrder.PrintJobs)
            {
                var imageFilename = System.IO.Path.GetFileName(printJob.ImageFilename);
                var imageFileBytes = System.IO.File.ReadAllBytes(printJob.ImageFilename);

                // Each job becomes one remote print whose height comes from LengthIn, while the
                // width is the order-wide widthIn.
                gRemoteOrder.Remoteprints.Add(
                    new GRemotePrint
                    {
                        HeightIn = (double)printJob.LengthIn,
                        Quantity = printJob.Quantity,
                        ImageFileBytes = Google.Protobuf.ByteString.CopyFrom(imageFileBytes),
                        ImageFileName = imageFilename
                    });
            }

            return gRemoteOrder;
        }
    }
}
