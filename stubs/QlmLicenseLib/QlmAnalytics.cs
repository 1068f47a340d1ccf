// Stand-in for the licensing engine, written from its callers; it refuses every key and every web-service call.
using System;
using System.IO;

namespace QlmLicenseLib
{
    /// <summary>
    /// The install ID is kept in a small file per product; the analytics web service refuses every
    /// call, so no install is ever added and no ID is ever written.
    /// </summary>
    public class QlmAnalytics
    {
        private readonly QlmLicense license;

        public QlmAnalytics(QlmLicense license)
        {
            this.license = license;
        }

        /// <summary>
        /// "" when no install ID is stored.
        /// </summary>
        public string ReadInstallID(out string error)
        {
            error = "";
            string file = InstallIdFile();
            return File.Exists(file) ? File.ReadAllText(file).Trim() : "";
        }

        public void WriteInstallID(string installId, ref string error)
        {
            string file = InstallIdFile();
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, installId ?? "");
        }

        public string GetOperatingSystem()
        {
            return Environment.OSVersion.ToString();
        }

        public bool AddInstallEx(string applicationVersion, string operatingSystem, string machineName, string computerId, string activationKey,
            string computerKey, bool isEvaluation, string productName, int majorVersion, int minorVersion,
            string customData1, string customData2, string customData3, ref string installId)
        {
            return false;
        }

        public void UpdateInstallEx(string installId, string applicationVersion, string operatingSystem, string machineName, string computerId,
            string activationKey, string computerKey, bool isEvaluation, string productName, int majorVersion, int minorVersion,
            string customData1, string customData2, string customData3)
        {
        }

        public void RemoveInstall(string installId, ref string error)
        {
            error = QlmLicense.ServiceRefusal;
        }

        private string InstallIdFile()
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            return Path.Combine(folder, "LicenseKeys", (license.ProductName ?? "Product") + ".install");
        }
    }
}
