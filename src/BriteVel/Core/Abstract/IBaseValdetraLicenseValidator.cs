/*
 * Declares the shared licensing surface of a validator: status queries, startup verification (sync
 * and async), activation and deactivation, server connection and offline computers, proxy
 * settings, features, customer details and temporary keys. The last group carries dongle
 * maintenance data.
 */
using Valdetra.Common;
using Valdetra.Common.Data;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BriteVel.Core.Abstract
{
    public interface IBaseValdetraLicenseValidator
    {
        bool VerifyLicenseOnline { get; set; }
        bool IsLicenseValid { get; }
        bool IsEvaluation { get; }
        bool IsSubscription { get; }
        bool EvaluationExpired { get; }
        int Id { get; }
        int ProductVersion { get; }
        int NumberOfLicenses { get; }
        int ServerPort { get; set; }
        int BorrowNumOfDays { get; set; }
        string ProductName { get; }
        string ServerLicenseName { get; set; }
        string ErrorMessage { get; }
        /// <summary>
        /// Reports the kind of license as a LicenseTypes value.
        /// </summary>
        LicenseTypes QlmLicenseType { get; }

        void Close();
        void Deactivate();
        /// <summary>
        /// Takes a number of days, not a date.
        /// </summary>
        void SetSimulatedDateTime(int nDays);
        void ReloadSettings();
        void Init(int nMajorVersion);
        bool VerifyLicense();
        /// <summary>
        /// Has an awaitable counterpart in VerifyLicenseAtStartupAsync.
        /// </summary>
        bool VerifyLicenseAtStartup();
        bool DisplayLicenseDlg(int hWnd);
        bool Connect(string ipAddress, int port);
        int DisplayInvalidLicenseDlg(int hWnd);
        int[] GetFeatures();
        string GetFeatureNames();
        string GetCustomerInfo();
        Task<bool> VerifyLicenseAtStartupAsync();
        void ActivateKey(string strActivationKey);
        /// <summary>
        /// This overload returns a string and takes the computer ID and name; the other returns
        /// nothing.
        /// </summary>
        string ActivateKey(string strActivationKey, string strComputerId, string strComputerName);
        void StoreOfflineComputer(SynchronizedCollection<ServerNode> nodes);
        void DeleteActivationKey(string activationKey, string computerId, string computerKey);
        string CreateTempLicenseKey(int numOfDays);
        ServerNode[] GetOfflineComputers();
        LicenseDetails GetLicenseDetails();
        ProxySettings GetProxySettings();
        void SetProxySettings(ProxySettings proxySettings);
        bool CheckIsActiveLicenseOnMaintenancePlan();
        bool ReInit(int version);

        void GetEncryptionMethod(ref string method);

        //  For Dongles

        bool IsMaintenancePlanActive();
        /// <summary>
        /// The end date is passed as separate year, month and day parts; LicenseValidator stores
        /// them without checking.
        /// </summary>
        void SetDongleMaintenanceDate(short Year, short Month, short Day);
        void SetIsDongleInitialized(bool bIsInitialized);
        DateTime GetMaintenancePlanEndDate();
    }
}
