/*
 * Two lazily created singletons manage a gRPC server's lifetime. QueueManager forwards start and
 * stop calls to ServiceManage and turns any thrown exception into a false result. ServiceManage
 * builds a new status object and server on each start, and on stop awaits shutdown, disposes the
 * server and clears it.
 */
using System;
using System.Threading.Tasks;
using GrpcServerLibrary;

namespace QueueMonitor
{
    public class QueueManager
    {    
        private readonly ServiceManage _serviceManage;

        private static QueueManager? _queueManagerInstance;
        public static QueueManager QueueManagerInstance => _queueManagerInstance ??= new QueueManager();

        private QueueManager() 
        {
            _serviceManage = ServiceManage.ServiceManageInstance;
        }
        /// <summary>
        /// Main Entry Point for starting QueueMonitor microservice
        /// </summary>
        /// <returns>tuple with success flag and GrpcServiceStatus object</returns>
        public async Task<(bool, GrpcServiceStatus?)> StartService()
        {
            try
            {
                // Any exception from StartServer is caught below and reported as (false, null).
                return await _serviceManage.StartMyService();
                
            }
            catch (Exception)
            {
                return (false, null);
            }
        }

        public async Task<bool> StopService()
        {
            try
            {
                await _serviceManage.StopMyService();
                // StopMyService catches its own exceptions, so true is returned even when no
                // server exists or stopping threw.
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public sealed class ServiceManage
    {
        GrpcServer? server;

        private static ServiceManage? _serviceManageInstance;
        private GrpcServiceStatus? _statusService;
        public static ServiceManage ServiceManageInstance => _serviceManageInstance ??= new ServiceManage();

        private ServiceManage() { }

        public async Task<(bool, GrpcServiceStatus)> StartMyService()
        {
            // The same status object is handed to the server and returned to the caller, so both
            // see one instance.
            _statusService = new GrpcServiceStatus();
            server = new GrpcServer();
            await server.StartServer(_statusService);
            return (true, _statusService);
        }

        public async Task StopMyService()
        {
            // Stopping with no running server does nothing.
            if (server == null) return;

            try
            {
                await server.StopServer();
                server.Dispose();
                // Clearing the field makes a repeated stop return early at the null check.
                server = null;
            }
            catch (Exception) { }
        }
    }
}
