using System.Collections.Generic;
using System.Threading.Tasks;
using Valdetra.Common.Data;
using Valdetra.Common.Date;

namespace BriteVel.Core.Abstract
{
    /// <summary>
    /// Constains methods that assist in creating a license validator and verifying a license
    /// </summary>
    public interface ILicenseValidator
    {
        /// <summary>
        /// True if the license is verified online.
        /// </summary>
        bool VerifyLicenseOnline { get; set; }
        /// <summary>
        /// True if license is valid.
        /// </summary>
        bool IsLicenseValid { get; }
        /// <summary>
        /// True if this is an evaluation license.
        /// </summary>
        bool IsEvaluation { get; }
        bool IsSubscription { get; }
        /// <summary>
        /// True if the evaluation period has expired.
        /// </summary>
        bool EvaluationExpired { get; }
        /// <summary>
        /// License Id.
        /// </summary>
        int Id { get; }
        /// <summary>
        /// Product version.
        /// </summary>
        int ProductVersion { get; }
        /// <summary>
        /// The number of valid licenses for a network license.
        /// </summary>
        int NumberOfLicenses { get; }
        /// <summary>
        /// The server port. Set this before calling verify license.
        /// </summary>
        int ServerPort { get; set; }
        /// <summary>
        /// Number of days to borrow a network key (range: 1-365). Set this before calling verify license.
        /// </summary>
        int BorrowNumOfDays { get; set; }
        /// <summary>
        /// Name of the application.
        /// </summary>
        string ProductName { get; }
        /// <summary>
        /// The name of the server license name (database key name) on the license server. Set this before
        /// calling verify license.
        /// </summary>
        string ServerLicenseName { get; set; }
        /// <summary>
        /// Error message.
        /// </summary>
        string ErrorMessage { get; }

        /// <summary>
        /// Valid license types: trial, cloud, network, dongle, and offline
        /// </summary>
        LicenseTypes QlmLicenseType { get; }

        /// <summary>
        /// Close.
        /// </summary>
        void Close();
        /// <summary>
        /// Deactivate license.
        /// </summary>
        void Deactivate();
        void SetSimulatedDateTime(int nDays);
        /// <summary>
        /// Reload the settings file.
        /// </summary>
        void ReloadSettings();
        /// <summary>
        /// Initialise the current license.
        /// </summary>
        /// <param name="nMajorVersion">The major version.</param>
        void Init(int nMajorVersion);
        /// <summary>
        /// Verify the license once all parameters are set.
        /// </summary>
        /// <returns>True if the license is valid, false otherwise.</returns>
        bool VerifyLicense();

        /// <summary>
        /// Verify the license at app startup once all parameters are set.
        /// </summary>
        /// <returns>True if the license is valid, false otherwise.</returns>
        bool VerifyLicenseAtStartup();

        /// <summary>
        /// Display a dialog asking for an activation key.
        /// </summary>
        /// <param name="hWnd">The handle to the owner window.</param>
        /// <returns>True on success, false otherwise.</returns>
        bool DisplayLicenseDlg(int hWnd);

        /// <summary>
        /// Connect to a floating license server.
        /// </summary>
        /// <param name="ipAddress">The IP address of the server.</param>
        /// <param name="port">The server port.</param>
        /// <returns>True on success, false otherwise.</returns>
        bool Connect(string ipAddress, int port);

        /// <summary>
        /// Display a dialog if a license is invalid.
        /// </summary>
        /// <param name="hWnd">The handle to the owner window.</param>
        /// <returns>
        /// 0 (VERIFY_SUCCESS) to continue to run the app 
        /// 1 (VERIFY_FAILED) to close the app
        /// 2 (VERIFY_LICENSE_MANAGER) to refresh the license manager 
        /// 3 (VERIFY_LICENSE_DETAILS) to refresh the license details
        /// 4 (VERIFY_ACTIVATE_ONLINE_KEY) to refresh for activate online license key 
        /// 5 (VERIFY_ACTIVATE_OFFLINE_KEY) to refresh for activate offline license key 
        /// 6 (VERIFY_BORROW_NETWORK_KEY) to refresh for borrow network license key 
        /// 
        /// </returns>
        int DisplayInvalidLicenseDlg(int hWnd);

        /// <summary>
        /// Get a list of licensed features.
        /// </summary>
        /// <returns>The features messages array.</returns>
        int[] GetFeatures();
        /// <summary>
        /// Get a comma separated string containing all licensed features.
        /// </summary>
        /// <returns>The features.</returns>
        string GetFeatureNames();
        /// <summary>
        /// Get customer information.
        /// </summary>
        /// <returns>Customer information.</returns>
        string GetCustomerInfo();

        /// <summary>
        /// Verifies the license at startup asynchronously. This method must be called via ConfigureWait(false)
        /// so that it runs on a non-UI thread (to avoid deadlock).
        /// </summary>
        /// <returns></returns>
        Task<bool> VerifyLicenseAtStartupAsync();

        /// <summary>
        /// Activates the key.
        /// </summary>
        /// <param name="strActivationKey">The string activation key.</param>
        void ActivateKey(string strActivationKey);
        /// <summary>
        /// Activates the key.
        /// </summary>
        /// <param name="strActivationKey">The string activation key.</param>
        /// <param name="strComputerId">Computer Identifier</param>
        /// <param name="strComputerName">Computer Name</param>
        /// <returns>A string Extended Data by the license validation server</returns>
        string ActivateKey(string strActivationKey, string strComputerId, string strComputerName);

        /// <summary>
        /// Stores the offline computer.
        /// </summary>
        /// <param name="nodes">List of node computers which uses the offline license</param>
        void StoreOfflineComputer(SynchronizedCollection<ServerNode> nodes);
        /// <summary>
        /// Deletes the activation key.
        /// </summary>
        /// <param name="activationKey">The activation key.</param>
        /// <param name="computerId">The computer identifier.</param>
        /// <param name="computerKey">The computer key.</param>
        void DeleteActivationKey(string activationKey, string computerId, string computerKey);
        /// <summary>
        /// Creates the temporary license key.
        /// </summary>
        /// <param name="numOfDays">The number of days.</param>
        /// <returns></returns>
        string CreateTempLicenseKey(int numOfDays);
        /// <summary>
        /// Gets the offline computers.
        /// </summary>
        /// <returns></returns>
        ServerNode[] GetOfflineComputers();
        /// <summary>
        /// Gets the license details.
        /// </summary>
        /// <returns></returns>
        LicenseDetails GetLicenseDetails();
        /// <summary>
        /// Gets the proxy settings.
        /// </summary>
        /// <returns></returns>
        ProxySettings GetProxySettings();
        /// <summary>
        /// Sets the proxy settings.
        /// </summary>
        /// <param name="proxySettings">The proxy settings.</param>
        void SetProxySettings(ProxySettings proxySettings);

        /// <summary>
        /// Checks if online license is on maintenance
        /// </summary>
        /// <returns></returns>
        bool CheckIsActiveLicenseOnMaintenancePlan();
    }
}
