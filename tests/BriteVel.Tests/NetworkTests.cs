namespace BriteVel.Tests
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using BriteVel.Helper;
    using Xunit;

    [Collection("LicenceFolder")]
    public class NetworkTests : LicenceFolderTest
    {
        [Fact]
        public void VerifyConnectionTellsAnOpenPortFromAClosedOne()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            try
            {
                Assert.True(NetworkHelper.VerifyConnection("127.0.0.1", port, TimeSpan.FromSeconds(5)));
            }
            finally
            {
                listener.Stop();
            }

            Assert.False(NetworkHelper.VerifyConnection("127.0.0.1", port, TimeSpan.FromSeconds(5)));
        }

        [Fact]
        public void AvailablePortSkipsATakenPort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            try
            {
                Assert.NotEqual(port, NetworkHelper.GetAvailablePort(port));
            }
            finally
            {
                listener.Stop();
            }

            Assert.Equal(port, NetworkHelper.GetAvailablePort(port));
        }
    }
}
