/*
 * Service facade for network licenses. It creates a new NetworkLicenseValidator for the given
 * instance number on every call and forwards server-index, license-name and network queries to
 * LicenseSettings and NetworkHelper.
 */
namespace BriteVel.Services
{
    using Core.Abstract;
    using Core.Validators;
    using Data;
    using Helper;
    using System.Linq;

    public class NetworkLicenseValidatorService : ILicenseValidatorService
    {
        /// <summary>
        /// LicenseSettings.Init runs on every construction, before any other member here reads
        /// LicenseSettings.
        /// </summary>
        public NetworkLicenseValidatorService()
        {
            LicenseSettings.Init();
        }

        public ILicenseValidator CreateInstance()
        {
            return new NetworkLicenseValidator(0);
        }

        public ILicenseValidator CreateInstance(int instance)
        {
            return new NetworkLicenseValidator(instance);
        }

        public int[] GetServerLicenseIndexes()
        {
            return LicenseSettings.GetServerLicenseIndexes();
        }

        /// <summary>
        /// Returns one more than the highest existing index, or 0 when there are none; indexes {0,
        /// 2} give 3, so gaps are never reused.
        /// </summary>
        public int GetNextServerLicenseIndex()
        {
            var indexes = GetServerLicenseIndexes();

            if (indexes.Length == 0)
                return 0;

            return indexes.Max() + 1;
        }

        public void DeleteLicenseServer(int index)
        {
            LicenseSettings.DeleteLicenseServer(index);
        }

        public bool GetLocalIpAddress(out string ipAddress)
        {
            return NetworkHelper.GetLocalIpAddress(out ipAddress);
        }

        /// <summary>
        /// Starts at 8080 and steps up past every port that already has an active TCP listener.
        /// </summary>
        public int GetAvailablePort()
        {
            return NetworkHelper.GetAvailablePort(8080);
        }

        public bool LicenseNameExist(string licenseName)
        {
            return LicenseSettings.LicenseNameExist(licenseName);
        }
    }
}
