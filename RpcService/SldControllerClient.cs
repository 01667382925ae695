/*
 * Fetches printer settings and page-channel specs from a remote status service and converts the
 * gRPC replies into the shared Sld list types. Each public method calls GetClient, which builds a
 * channel and keeps it in _gRpcChannel, and the method's finally block then shuts down the channel
 * held in that field. Failures are not thrown to the caller. They are passed to ReportErrorEvent
 * as text, with a cancelled call getting a fixed message, and the method returns null or an empty
 * list instead.
 */
using Grpc.Core;
using IfCommonData.Sld;
using ProtoLibrary.ImageflowServices;
using static ProtoLibrary.ImageflowServices.ImageflowStatusService;

namespace RpcService
{
    /// <summary>
    /// Queries printer settings and page channels on port 9941, using a fresh insecure channel for
    /// each call.
    /// </summary>
    public class SldControllerClient
    {
        /// <summary>
        /// Internal and not readonly: SldControllerOrderClient builds its address from this value
        /// too, so a change moves both clients to the new port for channels created afterwards.
        /// </summary>
        internal static string port = "9941";
        /// <summary>
        /// Written by every GetClient call and read by the finally blocks to shut the channel down.
        /// </summary>
        private Channel _gRpcChannel;
        /// <summary>
        /// Deadline in seconds, applied only to the channel-spec request.
        /// </summary>
        private double _timeout = 2.0;

        public event ReportError ReportErrorEvent;

        /// <summary>
        /// Returns null on any failure, unlike GetSldPrinterChannelsAsync, which returns an empty
        /// list.
        /// </summary>
        public async Task<SldPrinterSettingsList> GetSldPrinterSettingAsync(string server)
        {
            var client = GetClient(server);
            GPrinterSettings? gPrinterSettings = null;
            try
            {
                // No deadline is set here, so this call waits until the server answers or the
                // connection fails.
                gPrinterSettings = await client.GetAllPrinterSettingsAsync(new GEmpty());
            }
            catch (RpcException e) when (e.StatusCode == StatusCode.Cancelled)
            {
                // A Cancelled status gets a fixed message instead of the exception text; every
                // other failure reports e.Message.
                OnReportErrorEvent("Operation Cancelled.");
            }
            catch (Exception e)
            {
                OnReportErrorEvent(e.Message);
            }
            finally
            {
                // The shutdown task is not awaited, so the conversion below runs while the channel
                // closes.
                _gRpcChannel?.ShutdownAsync();
            }


            // Still null here means the request failed and the error was already reported.
            if (gPrinterSettings == null)
                return null;
            

            var sldPrinterSettingsList = new SldPrinterSettingsList();

            // Each setting gets a new random Id, so the same printer has a different Id on every
            // call.
            foreach (var printerSetting in gPrinterSettings.PrinterSettings)
            {
                sldPrinterSettingsList.Add(new SldPrinterSetting
                {
                    Id = Guid.NewGuid(),
                    PaperSources = printerSetting.PaperSources,
                    PcName = printerSetting.PrinterId.PcName,
                    PrinterName = printerSetting.PrinterName,
                    PrinterModel = printerSetting.PrinterModel,
                });
            }

            return sldPrinterSettingsList;
        }

        /// <summary>
        /// Evaluated on each read, e.g. a call at 12:00:00.0 gets 12:00:02.0 UTC.
        /// </summary>
        private DateTime GetDeadline
        {
            get => DateTime.UtcNow.AddSeconds(_timeout);
        }

        public async Task<SldPrinterChannelList> GetSldPrinterChannelsAsync(string server)
        {
            // Created before the request so a failed call still returns an empty, non-null list.
            var sldPrinterChannelList = new SldPrinterChannelList();
            var client = GetClient(server);
            // A fresh random id is sent as the request payload.
            GCancel gCancel = new GCancel
            {
                Id = Guid.NewGuid().ToString()
            };
            GPrinterList gPrinterList = null;
            try
            {
                // A reply later than the 2-second deadline ends in an RpcException with
                // DeadlineExceeded, which the general catch reports by its message.
                gPrinterList = await client.GetPrinterChannelSpecAsync(gCancel, null, GetDeadline);
            }
            catch (RpcException e) when (e.StatusCode == StatusCode.Cancelled)
            {
                OnReportErrorEvent("Operation Cancelled.");
            }
            catch (Exception e)
            {
                OnReportErrorEvent(e.Message);
            }
            finally
            {
                _gRpcChannel?.ShutdownAsync();
            }


            if (gPrinterList == null)
                return sldPrinterChannelList;
            

            foreach (var channel in gPrinterList.PageChannels)
            {
               // Here the Id comes from the server, unlike the printer settings, which get new
               // Guids.
               sldPrinterChannelList.Add(
                    new SldPrinterChannel
                    {
                        PrinterName = channel.Printer,
                        Description = channel.Description,
                        HeightIn = channel.HeightIn,
                        WidthIn = channel.WidthIn,
                        PageName = channel.PageName,
                        Id = channel.Id,
                        HasBorder = channel.HasBorder,
                        PageNumber = channel.PageNumber
                    });
            }

            return sldPrinterChannelList;
        }

        private ImageflowStatusServiceClient GetClient(string server)
        {
            _gRpcChannel = new Channel(server + ":" + port, ChannelCredentials.Insecure);
            return new ImageflowStatusServiceClient(_gRpcChannel);
        }

        private void OnReportErrorEvent(string error)
        {
            ReportErrorEvent?.Invoke(error);
        }
    }
}
