/*
 * Hosts a gRPC status service over HTTP/2 and gRPC-Web on port 9948. Each incoming RPC converts
 * its protobuf message into a domain object and raises a matching .NET event on the
 * GrpcServiceStatus instance. The host builder in Server wires in Startup, which registers that
 * service through the static Startup.StatusService property. That property must be assigned, and
 * handlers subscribed on it, before calls arrive, because every call is served by that one
 * instance.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using ProtoLibrary.ImageflowServices;
using ServiceReferences;
using System.Threading.Tasks;
using Grpc.Core;

namespace GrpcServerLibrary
{
    /// <summary>
    /// Event signatures for consumers of GrpcServiceStatus; each one except RequestPcSettingEvent
    /// carries the converted domain object.
    /// </summary>
    public delegate void PrinterStatusEvent(object sender, PrinterStatus status);
    public delegate void InkStatusEvent(object sender, InkStatus inkStatus);
    public delegate void MaintStatusEvent(object sender, MaintStatus maintStatus);
    public delegate void PrinterSettingEvent(object sender, PrinterSetting setting);
    public delegate void PaperStatusEvent(object sender, PaperStatus paperStatus);
    public delegate void PcSettingEvent(object sender, PcSettings settings);
    public delegate void RequestPcSettingEvent(object sender);


    public static class Server
    {
        private const int Port = 9948; // Define the port here

        public static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
                .ConfigureWebHostDefaults(webBuilder =>
                {
                    // Hides the hosting startup status messages from the console.
                    webBuilder.SuppressStatusMessages(true);
                    webBuilder.ConfigureKestrel(options =>
                    {
                        // Listens on every IPv4 and IPv6 interface, not only loopback.
                        options.ListenAnyIP(Port); // Bind to port 9948
                    });
                    // Startup supplies both service registration and the request pipeline.
                    webBuilder.UseStartup<Startup>();
                });
    }

    /// <summary>
    /// Receives status pushes from remote PCs and republishes them as events.
    /// </summary>
    public sealed class GrpcServiceStatus : ImageflowStatusService.ImageflowStatusServiceBase
    {

        public event PrinterStatusEvent PrinterStatusReceived;
        public event PrinterSettingEvent PrinterSettingsReceived;
        public event PaperStatusEvent PaperStatusReceived;
        public event InkStatusEvent InkStatusReceived;
        public event MaintStatusEvent MaintStatusReceived;
        public event PcSettingEvent PcSettingReceived;
        public event RequestPcSettingEvent RequestPcSettingReceived;

        public GrpcServiceStatus() { }

        /// <summary>
        /// Each Set* RPC follows the same pattern: it converts and raises its event on a
        /// thread-pool thread and awaits it. The reply is sent only after every subscribed handler
        /// has returned. An exception thrown by a handler fails the call instead of returning
        /// Success.
        /// </summary>
        public override async Task<GResponse> SetPrinterStatus(GPrinterStatus request, ServerCallContext context)
        {
            return await Task.Run(() =>
            {
                this.OnPrinterStatusReceived(request);
                return new GResponse { Success = true };
            });
        }

        public override async Task<GResponse> SetPrinterSetting(GPrinterSetting request, ServerCallContext context)
        {
            return await Task.Run(() =>
            {
                this.OnPrinterSettingReceived(request);
                return new GResponse { Success = true };
            });
        }

        public override async Task<GResponse> SetPcSetting(GPcSettings request, ServerCallContext context)
        {
            return await Task.Run(() =>
            {
                this.OnPcSettingReceived(request);
                return new GResponse { Success = true };
            });
        }
        public override async Task<GResponse> SetPaperStatus(GPaperStatus request, ServerCallContext context)
        {
            return await Task.Run(() =>
            {
                this.OnPaperStatusReceived(request);
                return new GResponse { Success = true };
            });
        }

        public override async Task<GResponse> SetInkStatus(GInkStatus request, ServerCallContext context)
        {
            return await Task.Run(() =>
            {
                this.OnInkStatusReceived(request);
                return new GResponse { Success = true };
            });
        }

        /// <summary>
        /// The request message is only a trigger; its contents are ignored.
        /// </summary>
        public override async Task<GResponse> RequestPcSettings(GResponse request, ServerCallContext context)
        {
            return await Task.Run(() =>
            {
                this.OnRequestPcSettingReceived();
                return new GResponse { Success = true };
            });
        }

        public override async Task<GResponse> SetMaintStatus(GMaintStatus request, ServerCallContext context)
        {
            return await Task.Run(() =>
            {
                this.OnMaintStatusReceived(request);
                return new GResponse { Success = true };
            });
        }



        /// <summary>
        /// The integer PcType from the wire is cast to the PcType enum by numeric value, so both
        /// enum definitions must keep the same numbers.
        /// </summary>
        private PrinterId GetPrinterId(GPrinterId printerId)
        {
            return new PrinterId(printerId.PcName, (PcType)printerId.PcType, printerId.PcIp);
        }
        private void OnPrinterStatusReceived(GPrinterStatus status)
        {
            var printerId = GetPrinterId(status.PrinterId);
            var printerStatus = new PrinterStatus(printerId, status.PrinterName, (PrinterState)status.PrinterState,
                                                  status.OrderControllerSize, status.PrintCount, status.Message);
            // Handlers receive a null sender for this event and the other data events; only
            // RequestPcSettingReceived passes this.
            PrinterStatusReceived?.Invoke(null, printerStatus);
        }


        private void OnPrinterSettingReceived(GPrinterSetting settings)
        {
            var printerId = GetPrinterId(settings.PrinterId);
            var printerSetting = new PrinterSetting(printerId, settings.PrinterName, settings.PrinterModel, settings.PaperSources, settings.IsEnabled);

            PrinterSettingsReceived?.Invoke(null, printerSetting);
        }
        private void OnPcSettingReceived(GPcSettings settings)
        {
            var printerId = GetPrinterId(settings.PrinterId);
            IList<PrinterSetting> list = new List<PrinterSetting>();
            // Every converted setting gets the PC-level printerId, not the PrinterId carried
            // inside each GPrinterSetting. An empty list from the client produces an empty list
            // rather than null.
            foreach (GPrinterSetting setting in settings.PrinterSettings)
            {
                list.Add(new PrinterSetting(printerId, setting.PrinterName, setting.PrinterModel, setting.PaperSources, setting.IsEnabled));
            }
            var pcSettings = new PcSettings { PrinterId = printerId, PrinterSettings = list };
            PcSettingReceived?.Invoke(null, pcSettings);
        }
        private void OnPaperStatusReceived(GPaperStatus paperstatus)
        {
            var printerId = GetPrinterId(paperstatus.PrinterId);
            // Reads PaperSurface without a null check.
            var paperSurface = new MediaPaperSurface(paperstatus.PaperSurface.MediaNumber, paperstatus.PaperSurface.MediaSurface);
            // PaperSource and PaperState are cast by numeric value, like the other enum
            // conversions.
            var paperStatus = new PaperStatus(printerId, paperstatus.PrinterName, paperstatus.SourceName, (PaperSource)paperstatus.PaperSource, paperSurface, paperstatus.PaperWidth, (PaperState)paperstatus.PaperState, paperstatus.Remaining);

            this.PaperStatusReceived?.Invoke(null, paperStatus);
        }

        private void OnInkStatusReceived(GInkStatus inkstatus)
        {
            var printerId = GetPrinterId(inkstatus.PrinterId);
            var inkStatus = new InkStatus(printerId, inkstatus.PrinterName, (InkState)inkstatus.InkState, (InkColor)inkstatus.Color, inkstatus.Percent);
            this.InkStatusReceived?.Invoke(null, inkStatus);
        }

        private void OnMaintStatusReceived(GMaintStatus maintstatus)
        {
            var printerId = GetPrinterId(maintstatus.PrinterId);
            // InkState is cast to InkState here too, so maintenance status reuses the ink state
            // enum.
            var maintStatus = new MaintStatus(printerId, maintstatus.PrinterName, (InkState)maintstatus.InkState, maintstatus.Usage);
            this.MaintStatusReceived?.Invoke(null, maintStatus);
        }

        private void OnRequestPcSettingReceived()
        {
            RequestPcSettingReceived?.Invoke(this);
        }

    }

    public class Startup
    {
        /// <summary>
        /// Shared slot through which DI hands out the single service instance. Whoever owns the
        /// events sets it before starting the host.
        /// </summary>
        public static GrpcServiceStatus StatusService { get; set; }

        public void ConfigureServices(IServiceCollection services)
        {
            services.Configure<KestrelServerOptions>(options =>
            {
                // Lifts Kestrel's body limit to int.MaxValue bytes, which is about 2 GB. This lets
                // it accept the larger gRPC limit set below.
                options.Limits.MaxRequestBodySize = int.MaxValue;
            });

            services.AddGrpc().AddServiceOptions<GrpcServiceStatus>(options =>
            {
                // 1000 * 1024 * 1024 = 1,048,576,000 bytes inbound per message.
                options.MaxReceiveMessageSize = 1000 * 1024 * 1024; // 1000 MB limit
                options.MaxSendMessageSize = 200 * 1024 * 1024; // 200 MB limit
                // Sends exception details to clients in error responses.
                options.EnableDetailedErrors = true;
            });

            // Although registered as scoped, the factory returns the same static object for every
            // call, so event subscriptions persist across requests.
            services.AddScoped<GrpcServiceStatus>(_ => Startup.StatusService);
        }

        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }

            app.UseRouting();
            // Must come after UseRouting and before UseEndpoints so gRPC-Web requests are
            // translated before endpoint dispatch.
            app.UseGrpcWeb();

            app.UseEndpoints(endpoints =>
            {
                // EnableGrpcWeb lets browser gRPC-Web clients reach this service alongside native
                // HTTP/2 gRPC clients.
                endpoints.MapGrpcService<GrpcServiceStatus>().EnableGrpcWeb();
                // Plain HTTP GET on the root path only returns this notice.
                endpoints.MapGet("/", async context =>
                {
                    await context.Response.WriteAsync("Communication with gRPC endpoints must be made through a gRPC client.");
                });
            });
        }
    }
}
