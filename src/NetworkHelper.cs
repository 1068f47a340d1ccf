/*
 * Network utilities used by the license code. They find the local IPv4 address of an adapter that
 * has a gateway, test whether a host answers a ping or accepts a TCP connection, pick a port with
 * no TCP listener, and fetch the current date from a web endpoint. The checks catch exceptions and
 * report failure through a false result, and TryGetNetworkTime blocks on the async fetch.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;

internal class NetworkHelper
{
    /// <summary>
    /// The time endpoint must reply with exactly eight digits, in year, month and day order.
    /// </summary>
    private static readonly string dateTimeFormat = "yyyyMMdd";

    public static bool TryGetGatewayAddress(out string ipAddress)
    {
        var result = false;
        var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();

        foreach (var t in networkInterfaces)
        {
            var gatewayIpAddressInformation = t.GetIPProperties().GatewayAddresses.FirstOrDefault();
            if (gatewayIpAddressInformation != null
                && gatewayIpAddressInformation.Address.ToString() != "0.0.0.0")
            {
                if (t.NetworkInterfaceType == NetworkInterfaceType.Ethernet ||
                    t.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                {
                    // Adapters are tried in enumeration order, IPv6 addresses are skipped, and the
                    // first IPv4 address found wins.
                    foreach (var unicastAddress in t.GetIPProperties().UnicastAddresses)
                    {
                        if (unicastAddress.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            ipAddress = unicastAddress.Address.ToString();
                            result = true;
                            return result;
                    }   }
            }   }
        }
    
        // When no adapter qualifies, the out value is null and the result is false.
        ipAddress = null;
        return result;
    }

    public static bool PingHost(string serverName)
    {
        try
        {
            using var pinger = new Ping();
            // Any exception, including an unresolvable name, is caught below and counts as
            // unreachable.
            var reply = pinger.Send(serverName);
            if (reply == null || reply.Status.Equals(IPStatus.Success) == false)
                return false;
        }
        catch
        {
            return false;
        }

        return true;
    }

    public static bool CanConnectTcp(string serverName, int portNumber, TimeSpan timeout)
    {
        try
        {
            using var client = new TcpClient();
            // Waits at most the given timeout for the connect to finish; if the client is not
            // connected by then, the result is false and the using statement disposes the client.
            client.BeginConnect(serverName, portNumber, null, null).AsyncWaitHandle.WaitOne(timeout);
            if (client.Connected == false) 
                return false;

            client.Close();
        }
        catch
        {
            return false;
        }

        return true;
    }

    public static int FindFreePort(int minPortNumber)
    {
        var activeTcpListeners = IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners();
        // The listener list is read once, so a port that starts listening afterwards is not seen.
        // For example, if 9090 and 9091 are busy, the result is 9092.
        while (activeTcpListeners.Any(listener => listener.Port == minPortNumber))
            minPortNumber = minPortNumber + 1;

        return minPortNumber;
    }

    public static bool TryGetNetworkTime(out DateTime dateTime)
    {
        // The value stays DateTime.MinValue whenever the method returns false.
        dateTime = DateTime.MinValue;
        try
        {
            // Result blocks the calling thread until the fetch finishes, and a failure arrives
            // wrapped in an AggregateException, whose inner exceptions are written to the console.
            dateTime = GetNetTimeAsync().Result;
            return true;
        }
        catch (AggregateException ex)
        {
            ex.InnerExceptions.ToList().ForEach(Console.WriteLine);
            return false;
        }
        catch
        {
            return false;
        }
    }

    private static async Task<DateTime> GetNetTimeAsync()
    {
        using (var httpClientHandler = new HttpClientHandler { UseDefaultCredentials = true })
        {
            using (var httpClient = new HttpClient(httpClientHandler))
            {
                httpClient.BaseAddress = new Uri(Valdetra.Common.Helpers.Constants.ValdetraLicenseManagerWebLink);
                // The 15-second timeout limits how long the blocking caller can wait.
                httpClient.Timeout = TimeSpan.FromSeconds(15);

                try
                {
                    var result = await httpClient.GetStringAsync(Valdetra.Common.Helpers.Constants.ValdetraLicenseManagerTimeApiUri);
                    return DateTime.ParseExact(result, dateTimeFormat, null, DateTimeStyles.None);
                }
                catch (FormatException)
                {
                    // A reply in the wrong format falls back to the local clock, so
                    // TryGetNetworkTime still returns true, but with the machine's own time.
                    return DateTime.Now;
                }
            }
        }
    }
}
