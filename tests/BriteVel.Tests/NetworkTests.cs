namespace BriteVel.Tests
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using BriteVel.Helper;
    using BriteVel.Services;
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
            var service = new NetworkLicenseValidatorService();
            var listener = new TcpListener(IPAddress.Loopback, 8080);
            listener.Start();
            try
            {
                Assert.Equal(8081, service.GetAvailablePort());
            }
            finally
            {
                listener.Stop();
            }

            Assert.Equal(8080, service.GetAvailablePort());
        }
    }
}
