/*
 * Extends the base validator contract with the engine-specific operations of LicenseValidator: key
 * validation, key deletion, server results, analytics and the product properties file.
 */
using QlmLicenseLib;

namespace BriteVel.Core.Abstract
{
    public interface ILicenseValidator : IBaseValdetraLicenseValidator
    {
        string CustomData1 { get; set; }
        string CustomData2 { get; set; }
        string CustomData3 { get; set; }
        /// <summary>
        /// These three properties reflect only the most recent server call.
        /// </summary>
        EServerErrorCode ServerErrorCode { get; }
        ILicenseInfo ServerLicenseInfo { get; }
        string ServerMessage { get; }

        void DeleteAllKeys();
        void DeleteKeys();
        void PublishAnalyticsToServer(string computerID, string customData1, string customData2, string customData3);
        QlmLicenseLib.IQlmProductProperties ReadProductPropertiesFile(out string errorMessage);
        void UnpublishAnalyticsFromServer();
        /// <summary>
        /// For any binding other than BIND_TO_NOTHING, this overload replaces computerID with the
        /// ID the engine computes; the next overload never does.
        /// </summary>
        bool ValidateLicense(string activationKey, string computerKey, ref string computerID, ELicenseBinding licenseBinding, ref bool needsActivation, ref string returnMsg);
        bool ValidateLicense(string activationKey, string computerKey, string computerID, ref bool needsActivation, ref string returnMsg);
        /// <summary>
        /// Uses an empty computer ID and relies on the binding to supply one.
        /// </summary>
        bool ValidateLicenseAtStartup(ELicenseBinding licenseBinding, ref bool needsActivation, ref string returnMsg);
        bool ValidateLicenseAtStartup(string computerID, ELicenseBinding licenseBinding, ref bool needsActivation, ref string returnMsg);
        bool ValidateLicenseAtStartup(string computerID, ref bool needsActivation, ref string returnMsg);
        bool WriteProductPropertiesFile(out string errorMessage);
    }
}
