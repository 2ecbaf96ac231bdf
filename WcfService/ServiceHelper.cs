using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace WcfService
{
    /// <summary>
    /// Starts and stops the data service on http://localhost:{Port}.
    /// </summary>
    public sealed class ServiceHelper
    {
        private static readonly ServiceHelper _instance = new ServiceHelper();

        private readonly object _lock = new object();

        private WebServiceHost _host;

        private ServiceHelper()
        {
            Port = 8080;
        }

        public static ServiceHelper Instance
        {
            get { return _instance; }
        }

        public int Port { get; set; }

        public string ServiceEndpoint
        {
            get { return "http://localhost:" + Port; }
        }

        /// <summary>
        /// Opens the service on ServiceEndpoint. A service already started is closed first, so a
        /// new Port takes effect.
        /// </summary>
        public void StartService()
        {
            lock (_lock)
            {
                StopService();
                var host = new WebServiceHost(typeof(DataService), new Uri(ServiceEndpoint));
                host.Open();
                _host = host;
            }
        }

        public void StopService()
        {
            lock (_lock)
            {
                if (_host == null)
                {
                    return;
                }
                if (_host.State == CommunicationState.Opened)
                {
                    _host.Close();
                }
                else
                {
                    _host.Abort();
                }
                _host = null;
            }
        }

        public static void ShutdownService()
        {
            Instance.StopService();
        }

        /// <summary>
        /// Returns port when nothing listens on it here, else a free port the system hands out,
        /// or -1 when none can be had.
        /// </summary>
        public static int GetAvailablePorts(int port)
        {
            bool isListening = IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().Any(ep => ep.Port == port);
            if (port > IPEndPoint.MinPort && port <= IPEndPoint.MaxPort && !isListening && TryBind(port) == port)
            {
                return port;
            }
            return TryBind(0);
        }

        /// <summary>
        /// Binds a listener on the loopback for a moment and returns its port, -1 when it fails.
        /// </summary>
        private static int TryBind(int port)
        {
            try
            {
                var listener = new TcpListener(IPAddress.Loopback, port);
                listener.Start();
                int boundPort = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                return boundPort;
            }
            catch (SocketException)
            {
                return -1;
            }
        }
    }
}
