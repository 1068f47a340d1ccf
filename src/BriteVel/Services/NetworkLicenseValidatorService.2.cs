/*
 * Carries out the license validator service for numbered license-server slots. It creates
 * NetworkLicenseValidator objects for a slot, reads and deletes slots through that class's static
 * key methods, and hands the address, port and name checks to NetworkHelper.
 */
namespace BriteVel.Services
{
    using BriteVel.Core.Abstract;
    using BriteVel.ServiceContracts;

    public class NetworkLicenseValidatorService : ILicenseValidatorService
    {
        public ILicenseValidator CreateInstance()
        {
            // The parameterless overload always uses slot 0.
            return new NetworkLicenseValidator(0);
        }

        public ILicenseValidator CreateInstance(int instance)
        {
            return new NetworkLicenseValidator(instance);
        }

        public int[] GetServerLicenseIndexes()
        {
            return NetworkLicenseValidator.GetItemKeys();
        }

        public int GetNextServerLicenseIndex()
        {
            var intArray = this.GetServerLicenseIndexes();
            // The next index is one past the last array element rather than the largest one, so
            // keys {0, 1, 4} give 5 and an empty array gives 0.
            return intArray.Length != 0 ? intArray[intArray.Length - 1] + 1 : 0;
        }

        public void DeleteLicenseServer(int index)
        {
            NetworkLicenseValidator.DeleteKey(index);
        }

        public bool GetLocalIpAddress(out string ipAddress)
        {
            // Yields the first IPv4 address of an Ethernet or Wi-Fi adapter that has a gateway,
            // not the gateway's own address.
            return NetworkHelper.TryGetGatewayAddress(out ipAddress);
        }

        public int GetAvailablePort()
        {
            // The search for a port with no TCP listener starts at 9090 and counts upward.
            return NetworkHelper.FindFreePort(9090);
        }

        public bool LicenseNameExist(string licenseName)
        {
            // A name counts as existing only when a ping to it succeeds, so a host that ignores
            // pings reads as absent.
            return NetworkHelper.PingHost(licenseName);
        }
    }
}
