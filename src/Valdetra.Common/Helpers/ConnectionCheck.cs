// Tells quickly whether the computer has a network connection.
namespace Valdetra.Common.Helpers
{
    using System.Net.NetworkInformation;

    public static class ConnectionCheck
    {
        public static bool CheckForInternetConnection()
        {
            try
            {
                return NetworkInterface.GetIsNetworkAvailable();
            }
            catch
            {
                return false;
            }
        }
    }
}
