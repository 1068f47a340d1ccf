namespace BriteVel.Helper
{
    using Valdetra.Common.Helpers;
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Net.Http;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using System.Threading.Tasks;

    internal class NetworkHelper
    {
        private static readonly string ServerDateFormat = "M/d/yyyy";

        public static bool GetLocalIpAddress(out string ipAddress)
        {
            //When using a cluster, the function must return the node IP address and not the master IP address.

            // When having more than one Network Adapters, returns ethernet or WiFi IP address. 
            // Doesn't return the Virtual Adapter's IP address (VMWare, VirtualBox, NordVPN etc).

            foreach (NetworkInterface item in NetworkInterface.GetAllNetworkInterfaces())
            {
                GatewayIPAddressInformation address = item.GetIPProperties().GatewayAddresses.FirstOrDefault();

                if (address != null && !address.Address.ToString().Equals("0.0.0.0"))
                {
                    if (item.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 || item.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                    {
                        foreach (UnicastIPAddressInformation ipInf in item.GetIPProperties().UnicastAddresses)
                        {
                            if (ipInf.Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                ipAddress = ipInf.Address.ToString();
                                return true;
                            }
                        }
                    }
                }

            }

            ipAddress = null;
            return false;
        }

        public static bool Ping(string ipAddress)
        {
            // you need having the Ping port enabled on firewall
            // otherwise it will return CheckInternetConnection = false and apply maintenance state

            try
            {
                using Ping ping = new Ping();
                PingReply pingStatus = ping.Send(ipAddress);

                if (pingStatus == null || pingStatus.Status != IPStatus.Success)
                    return false;
            }
            catch
            {
                return false;
            }

            return true;
        }


        public static bool VerifyConnection(string ipAddress, int port, TimeSpan timeout)
        {
            try
            {
                using var tcpClient = new TcpClient();
                tcpClient.ConnectAsync(ipAddress, port).Wait(timeout);
                if (!tcpClient.Connected)
                    return false;
                tcpClient.Close();
            }
            catch
            {
                return false;
            }

            return true;
        }



        public static int GetAvailablePort(int defaultPort) // 8080
        {
            //Evaluate current system TCP connections. This is the same information provided by the netstat command line application, just in .Net strongly-typed object form.  We will look through the list, and if our port we would like to use in our TcpListener is occupied, we will set this port the next available port for us to use.
            var currentTCPConnections = IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners();

            //someone using port?
            while (currentTCPConnections.Any(connection => connection.Port == defaultPort))
                defaultPort = defaultPort + 1;

            return defaultPort;
        }


        public static bool CheckInternetConnection(out DateTime serverTime)
        {
            serverTime = DateTime.MinValue;

            try
            {
                serverTime = GetUtcTime().Result;

                return true;
            }
            catch (AggregateException ex)
            {
                foreach (var inner in ex.Flatten().InnerExceptions)
                {
                    Debug.WriteLine(inner);
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        private static async Task<DateTime> GetUtcTime()
        {
            var proxyHandler = new HttpClientHandler {UseDefaultCredentials = true};

            using (var client = new HttpClient(proxyHandler)
            {
                BaseAddress = new Uri(Constants.ValdetraLicenseManagerWebLink),
                Timeout = TimeSpan.FromSeconds(5)
            })
            {
                string value = await client.GetStringAsync(Constants.ValdetraLicenseManagerTimeApiUri);

                try
                {
                    return DateTime.ParseExact(value, ServerDateFormat, new CultureInfo("en-US"),
                        DateTimeStyles.None);
                }
                catch (FormatException)
                {
                    return DateTime.UtcNow;
                }
            }
        }

    }
}
