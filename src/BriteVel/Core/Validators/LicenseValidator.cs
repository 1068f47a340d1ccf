/*
 * Wraps a QlmLicense engine to check the stored activation and computer keys at startup, first on
 * this computer and then with the licensing server. It reactivates a key when the server does not
 * know the computer key, when the server reports a new expiry, features or seats, or when the
 * local check finds a wrong version or an expired evaluation. The ValidateLicense overloads turn
 * the engine's status bits into the isEvaluation, wrongProductVersion, evaluationExpired and
 * evaluationRemainingDays fields, which the startup path reads next. Server replies are kept in
 * serverLicenseInfo, serverErrorCode and serverMessage for callers. It also deletes stored keys,
 * reads and writes the product properties file, and adds, updates or removes this install's
 * analytics record.
 */
using Valdetra.Common;
using Valdetra.Common.Data;
using BriteVel.Core.Abstract;
using BriteVel.Core.Methods;
using BriteVel.Events;
using System;
using System.IO;
using System.Linq;
using QlmLicenseLib;

namespace BriteVel.Core.Validators
{
    /// <summary>
    /// The license, evaluationExpired, mlicenseType and dongle fields are not declared here and are
    /// inherited from BaseValdetraLicenseValidator; every method below works through that single
    /// license object.
    /// </summary>
    public class LicenseValidator : BaseValdetraLicenseValidator, ILicenseValidator
    {
        /// <summary>
        /// Holds the keys last found in the store, or the evaluation key. A later read that returns
        /// empty strings never clears them.
        /// </summary>
        protected string activationKey;
        protected string computerKey;
        protected EServerErrorCode serverErrorCode;
        protected string customData1 = String.Empty;
        protected string customData2 = String.Empty;
        protected string customData3 = String.Empty;
        protected string serverMessage = String.Empty;
        /// <summary>
        /// Starts as an empty LicenseInfo so ServerLicenseInfo is not null before the first server
        /// call.
        /// </summary>
        protected ILicenseInfo serverLicenseInfo = new LicenseInfo();
        /// <summary>
        /// Combined with the user's Personal (Documents) folder by both properties-file methods.
        /// </summary>
        protected string productPropertiesFileName = "QlmProductProperties.xml";

        /// <summary>
        /// Configures the product and the engine in code. Keys are stored hidden in the
        /// local-machine registry for all users, and server validation and analytics publishing are
        /// switched on.
        /// </summary>
        public LicenseValidator(int instance = 0, bool isServerLicense = false)
        {
            license = new QlmLicense();
            license.DefineProduct(1, "RoadEng", 11, 0, "", "<PRODUCT_GUID>");
            license.LicenseEngineLibrary = ELicenseEngineLibrary.QLM60_LICENSE_ENGINE;
            license.PublicKey = "<PUBLIC_KEY>";
            license.RsaPublicKey = @"<RSA_PUBLIC_KEY>";
            license.CommunicationEncryptionKey = "<COMMUNICATION_ENCRYPTION_KEY>";
            license.DefaultWebServiceUrl = "https://licensing.example/QlmWebService/QlmService.asmx";
            license.StoreKeysLocation = EStoreKeysTo.STORE_KEYS_IN_REG_LOCAL_MACHINE_ALLUSERS;
            license.StoreKeysOptions = EStoreKeysOptions.STORE_KEYS_HIDDEN;
            license.ValidateOnServer = true;
            license.PublishAnalytics = true;
            license.EvaluationPerUser = true;
            license.EnableMultibyte = true;
            license.ExpiryDateRoundHoursUp = true;
            license.EnableSoapExtension = true;
            license.EnableClientLanguageDetection = true;
            license.LimitTerminalServerInstances = false;
            license.AllowGenericKeys = false;
            license.DownloadLicenseFile = false;
            license.DownloadProductProperties = false;
            // Allows up to 90 days offline. When that period is exceeded, the engine is told to
            // apply MAINTAIN_LICENSE.
            license.MaxDaysOffline = 90;
            license.MaxDaysOfflineDuringTrial = -1;
            license.OfflinePeriodExceededAction = EOfflinePeriodExceededAction.MAINTAIN_LICENSE;
            license.Version = "5.0.00";

            // Runs only after every setting above is applied, passing instance and isServerLicense
            // through to the inherited CreateInstance.
            CreateInstance(instance, isServerLicense);
        }

        /// <summary>
        /// Builds the engine from a settings file. The RSA key is set after LoadSettings, so the
        /// file cannot replace it. Unlike the other constructor, CreateInstance is never called
        /// here. If the file fails ValidateSettingsFile, a plain Exception carrying the engine's
        /// message is thrown.
        /// </summary>
        public LicenseValidator(string settingsFile)
        {
            license = new QlmLicense();
            license.Version = "5.0.00";
            license.LoadSettings(settingsFile);
            license.RsaPublicKey = @"<RSA_PUBLIC_KEY>";
            string returnMsg;
            if (!license.ValidateSettingsFile(settingsFile, out returnMsg))
                throw new Exception(returnMsg);
        }

        /// <summary>
        /// Overrides the inherited property; nothing in this class assigns or reads it.
        /// </summary>
        internal override ILicenseActivationMethods ActivationMethods { get; set; }

        /// <summary>
        /// Validates against the given computer ID with no hardware binding.
        /// </summary>
        public virtual bool ValidateLicenseAtStartup(string computerID, ref bool needsActivation, ref string returnMsg)
        {
            return ValidateLicenseAtStartup(computerID, ELicenseBinding.BIND_TO_NOTHING, ref needsActivation, ref returnMsg);
        }

        /// <summary>
        /// Passes an empty computer ID; for any binding other than BIND_TO_NOTHING, ValidateLicense
        /// replaces it with the ID the engine derives.
        /// </summary>
        public virtual bool ValidateLicenseAtStartup(ELicenseBinding licenseBinding, ref bool needsActivation, ref string returnMsg)
        {
            return ValidateLicenseAtStartup(String.Empty, licenseBinding, ref needsActivation, ref returnMsg);
        }

        /// <summary>
        /// Order: read the stored keys, fall back to the evaluation key, validate locally, validate
        /// on the server, reactivate if needed, then optionally verify the license file. Returns
        /// false with a message when no key exists at all.
        /// </summary>
        public virtual bool ValidateLicenseAtStartup(string computerID, ELicenseBinding licenseBinding, ref bool needsActivation, ref string returnMsg)
        {
            // Outputs are cleared first so a caller never sees a message or flag left from an
            // earlier call.
            returnMsg = String.Empty;
            needsActivation = false;
            //
            //  Get the keys from the Licensing store, if available.
            //
            string strActivationKey = String.Empty;
            string strComputerKey = String.Empty;
            bool bLicenseNeedsUpdate = false;

            // Reads from the place set in StoreKeysLocation.
            license.ReadKeys(ref strActivationKey, ref strComputerKey);
            // Only non-empty results replace the fields, so keys held from an earlier call survive
            // an empty read.
            if (false == String.IsNullOrEmpty(strActivationKey))
                activationKey = strActivationKey;
            if (false == String.IsNullOrEmpty(strComputerKey))
                computerKey = strComputerKey;
            //
            //  If no Activation Key has been found, see if we are running as an evaluation.
            //
            if (String.IsNullOrEmpty(activationKey) && String.IsNullOrEmpty(computerKey))
            {
                // With no stored keys, the evaluation key becomes the activation key. computerKey
                // stays empty, so ValidateLicense validates the activation key itself.
                if (String.IsNullOrEmpty(license.EvaluationLicenseKey))
                {
                    returnMsg = "No license key was found.";
                    return false;
                }
                activationKey = license.EvaluationLicenseKey;
            }
            //
            //  Validate the keys on the client.
            //
            bool bLicenseIsValid = ValidateLicense(activationKey, computerKey, ref computerID, licenseBinding, ref needsActivation, ref returnMsg);
            // The server is asked only when the local check passed.
            if (bLicenseIsValid && license.ValidateOnServer)
            {
                //
                //  Validate the license with the licensing server.
                //
                serverLicenseInfo = new LicenseInfo();
                // On return, serverLicenseInfo, serverErrorCode and serverMessage hold the
                // server's answer.
                if (!license.ValidateLicenseOnServerEx2(String.Empty, activationKey, computerKey, computerID, Environment.MachineName, false, ref serverLicenseInfo, ref serverErrorCode, ref serverMessage))
                {
                    //
                    //  If the server does not know the computer key, try to reactivate the license.
                    //
                    if (serverErrorCode == EServerErrorCode.UNKNOWN_COMPUTER_KEY)
                    {
                        // A successful reactivation returns true at once, which also skips the
                        // license-file check below.
                        if (ReactivateKey(computerID))
                            return true;
                    }
                    // Any other server failure hands the server's text back to the caller.
                    returnMsg = serverMessage;
                    return false;
                }
                else
                {
                    // An update is needed when any of these is set: a new expiry date other than
                    // MinValue, non-empty new features, or new floating seats other than -1. For
                    // example, NewFloatingSeats of 5 sets the flag and leads to reactivation
                    // below.
                    if (serverErrorCode == QlmLicenseLib.EServerErrorCode.NO_ERROR)
                    {
                        bLicenseNeedsUpdate = ((serverLicenseInfo.NewExpiryDate != DateTime.MinValue)
                            || !String.IsNullOrEmpty(serverLicenseInfo.NewFeatures)
                            || (serverLicenseInfo.NewFloatingSeats != -1));
                    }
                }
            }
            // The result of reactivation replaces the earlier verdict, so a license that passed
            // locally ends as false if reactivation fails, for instance when the ping fails.
            if ((wrongProductVersion || EvaluationExpired || bLicenseNeedsUpdate) && license.ValidateOnServer)
            {
                bLicenseIsValid = ReactivateKey(computerID);
            }
            // Runs only while the license is still valid.
            if (bLicenseIsValid && QlmLicenseObject.DownloadLicenseFile)
            {
                // returnMsg is overwritten: it becomes empty on success or carries the file's
                // error text.
                bLicenseIsValid = VerifyLicenseFile(computerID, out returnMsg);
            }
            return bLicenseIsValid;
        }

        /// <summary>
        /// Validates one key locally and maps the engine's status flags to a single verdict. The
        /// checks run in order and the first match wins: hard failures, then wrong version, then
        /// evaluation, then valid. If no flag matches, the result stays false.
        /// </summary>
        public virtual bool ValidateLicense(string activationKey, string computerKey, ref string computerID,
            ELicenseBinding licenseBinding, ref bool needsActivation, ref string returnMsg)
        {
            // All status fields are reset first, so results from a previous key never leak into
            // this one.
            bool bIsValid = false;
            needsActivation = false;
            isEvaluation = false;
            evaluationExpired = false;
            evaluationRemainingDays = -1;
            wrongProductVersion = false;
            //
            //  Do some sanity checks on the keys.
            //
            string key = computerKey;
            // The computer key is preferred and the activation key is the fallback. If both are
            // empty, the method returns false without setting returnMsg.
            if (String.IsNullOrEmpty(key))
            {
                key = activationKey;                //  try with the activation key
                if (String.IsNullOrEmpty(key))
                    return false;
            }
            // BIND_TO_NOTHING validates against the caller's ID. Any other binding validates
            // against the hardware binding and then writes the engine's computed ID back through
            // the ref parameter.
            if (licenseBinding == ELicenseBinding.BIND_TO_NOTHING)
            {
                returnMsg = license.ValidateLicenseEx(key, computerID);
            }
            else
            {
                returnMsg = license.ValidateLicenseEx3(key, licenseBinding, false, false);
                computerID = license.GetComputerID(licenseBinding);
            }
            // The status is a set of bit flags, tested with IsTrue.
            int nStatus = (int)license.GetStatus();
            //
            //  Key is definitely not valid.
            //
            if (IsTrue(nStatus, (int)EStatus.UNKNOWN_LICENSE_KEY) ||
                IsTrue(nStatus, (int)EStatus.UNKNOWN_ACTIVATION_KEY) ||
                IsTrue(nStatus, (int)EStatus.INVALID_LICENSE_FILE) ||
                IsTrue(nStatus, (int)EStatus.VALIDATION_ERROR) ||
                IsTrue(nStatus, (int)EStatus.UNKNOWN_COMPUTER_KEY) )
                bIsValid = false;
            else if (IsTrue(nStatus, (int)EStatus.WRONG_PRODUCT_VERSION))
            {
                //
                //  License is valid, but is for the wrong version of the application.
                //
                wrongProductVersion = true;
                // Read by ValidateLicenseAtStartup to trigger reactivation.
                bIsValid = false;
            }
            else if (IsTrue(nStatus, (int)EStatus.EVALUATING_PROD_KEY))
            {
                isEvaluation = true;
                //
                //  License is for an evaluation key.
                //
                if (IsTrue(nStatus, (int)EStatus.EVALUATION_EXPIRED))
                {
                    // An expired evaluation is invalid and flags evaluationExpired; remaining days
                    // stay -1.
                    bIsValid = false;
                    evaluationExpired = true;
                }
                else
                {
                    bIsValid = true;
                    // The engine's DaysLeft is captured only for a running evaluation.
                    evaluationRemainingDays = license.DaysLeft;
                }
            }
            else if (IsTrue(nStatus, (int)EStatus.VALID_LICENSE_KEY))
                bIsValid = true;
            //
            //  If license is not for this client computer and this client needs activation, return error.
            //
            if (bIsValid && license.IsActivationLicense(license.LicenseType))
            {
                // A key that passed but whose license type still needs activation is reported as
                // needing activation and is returned as not valid.
                needsActivation = true;
                bIsValid = false;
            }
            return bIsValid;
        }

        /// <summary>
        /// Only network licenses ask the floating license. All other types compare the current UTC
        /// time with the maintenance date, and the plan is active only while now is strictly
        /// earlier; a date equal to now counts as ended.
        /// </summary>
        public virtual bool IsMaintenancePlanActive()
        {
            // Network licenses check seats.maintenance expiration date on license object
            if (mlicenseType == LicenseTypes.Network)
                return base.FloatingLicense.IsMaintenancePlanActive();

            // All other license types get the maintenance plan end date from the web service.
            DateTime maintPlanEnd = this.GetMaintenanceDate();
            // Ensure we compare UTC dates
            return (DateTime.UtcNow < maintPlanEnd);
        }

        public void SetDongleMaintenanceDate(short Year, short Month, short Day)
        {
            // Stores the parts in inherited fields as given; no date check is made here.
            dongleMaintenanceEndYear = Year;
            dongleMaintenanceEndMonth = Month;
            dongleMaintenanceEndDay = Day;
        }

        public void SetIsDongleInitialized(bool bIsInitialized)
        {
            // Stores the flag in an inherited field.
            dongleIsInitialized = bIsInitialized;
        }
        //
        //  This is the internal call that actually performs the validation of the keys.
        //
        public virtual bool ValidateLicense(string activationKey, string computerKey, string computerID,
            ref bool needsActivation, ref string returnMsg)
        {
            // Same status handling as the binding overload, but it always calls ValidateLicenseEx
            // and receives computerID by value, so the caller's ID is never replaced.
            bool bIsValid = false;
            needsActivation = false;
            isEvaluation = false;
            evaluationExpired = false;
            evaluationRemainingDays = -1;
            // Resetting first means a failed early return still clears the flags from the previous
            // key.
            wrongProductVersion = false;
            //
            //  Do some sanity checks on the keys.
            //
            string key = computerKey;
            if (String.IsNullOrEmpty(key))
            {
                key = activationKey;                //  try with the activation key
                if (String.IsNullOrEmpty(key))
                    return false;
            }
            // Validates the chosen key against the given computer ID.
            returnMsg = license.ValidateLicenseEx(key, computerID);
            int nStatus = (int)license.GetStatus();
            //
            //  Key is definitely not valid.
            //
            if (IsTrue(nStatus, (int)EStatus.UNKNOWN_LICENSE_KEY) ||
                IsTrue(nStatus, (int)EStatus.UNKNOWN_ACTIVATION_KEY) ||
                IsTrue(nStatus, (int)EStatus.INVALID_LICENSE_FILE) ||
                IsTrue(nStatus, (int)EStatus.VALIDATION_ERROR) ||
                IsTrue(nStatus, (int)EStatus.UNKNOWN_COMPUTER_KEY))
                bIsValid = false;
            else if (IsTrue(nStatus, (int)EStatus.WRONG_PRODUCT_VERSION))
            {
                //
                //  License is valid, but is for the wrong version of the application.
                //
                wrongProductVersion = true;
                bIsValid = false;
            }
            else if (IsTrue(nStatus, (int)EStatus.EVALUATING_PROD_KEY))
            {
                isEvaluation = true;
                //
                //  License is for an evaluation key.
                //
                if (IsTrue(nStatus, (int)EStatus.EVALUATION_EXPIRED))
                {
                    bIsValid = false;
                    evaluationExpired = true;
                }
                else
                {
                    bIsValid = true;
                    evaluationRemainingDays = license.DaysLeft;
                }
            }
            else if (IsTrue(nStatus, (int)EStatus.VALID_LICENSE_KEY))
                bIsValid = true;
            //
            //  If license is not for this client computer and this client needs activation, return error.
            //
            if (bIsValid && license.IsActivationLicense(license.LicenseType))
            {
                needsActivation = true;
                bIsValid = false;
            }
            return bIsValid;
        }

        /// <summary>
        /// Clears keys from the file store, the current-user registry and the local-machine
        /// registry in turn by switching StoreKeysLocation. An exception from one store skips the
        /// stores after it and is ignored.
        /// </summary>
        public virtual void DeleteAllKeys()
        {
            EStoreKeysTo locationKeysStored = license.StoreKeysLocation;
            try
            {
                license.StoreKeysLocation = EStoreKeysTo.STORE_KEYS_IN_FILE;
                license.DeleteKeys();
                license.StoreKeysLocation = EStoreKeysTo.STORE_KEYS_IN_REG_CURRENT_USER;
                license.DeleteKeys();
                license.StoreKeysLocation = EStoreKeysTo.STORE_KEYS_IN_REG_LOCAL_MACHINE_ALLUSERS;
                license.DeleteKeys();
            }
            catch
            { }
            finally
            {
                // Restoring the configured location lets later ReadKeys and StoreKeys calls use
                // the usual store. Only computerKey is cleared; activationKey keeps its value.
                computerKey = String.Empty;
                license.StoreKeysLocation = locationKeysStored;
            }
        }

        /// <summary>
        /// Asks the server for a new computer key for activationKey, validates that key locally,
        /// and stores both keys only if they pass. Returns false if the server cannot be pinged or
        /// its reply cannot be parsed.
        /// </summary>
        protected virtual bool ReactivateKey(string computerID)
        {
            bool bIsValid = false;
            string newComputerKey = String.Empty;
            DateTime errorDateTime = new DateTime();
            string errorSignature = String.Empty;
            string returnMessage = String.Empty;
            //
            //  Make sure the licensing server can be reached.
            //
            if (!license.PingEx(String.Empty, ref errorSignature, ref errorDateTime))
                return false;
            // The same variable is reused to receive the reply from ReactivateLicense.
            errorSignature = String.Empty;
            license.ReactivateLicense(license.DefaultWebServiceUrl, activationKey, computerID, out errorSignature);
            //
            //  Parse the license info from the soap reply.
            //
            serverLicenseInfo = new LicenseInfo();
            string errorMsg = String.Empty;
            // serverErrorCode and serverMessage change only when the reply parses. The message
            // prefers ErrorMessage and falls back to InfoMessage.
            if (license.ParseResults(errorSignature, ref serverLicenseInfo, ref errorMsg))
            {
                newComputerKey = serverLicenseInfo.ComputerKey;
                serverErrorCode = serverLicenseInfo.ServerErrorCode;
                serverMessage = String.IsNullOrEmpty(serverLicenseInfo.ErrorMessage) ? serverLicenseInfo.InfoMessage : serverLicenseInfo.ErrorMessage;
                bool needsActivation = false;
                // This call resets and refills the status fields, so after reactivation they
                // describe the new key.
                bIsValid = ValidateLicense(activationKey, newComputerKey, ref computerID, ELicenseBinding.BIND_TO_NOTHING,
                    ref needsActivation, ref returnMessage);
                //
                //  Update the keys on the client.
                //
                if (bIsValid)
                    license.StoreKeys(activationKey, newComputerKey);
            }
            return bIsValid;
        }

        public virtual void DeleteKeys()
        {
            // Removes keys only from the configured StoreKeysLocation, unlike DeleteAllKeys.
            license.DeleteKeys();
            computerKey = String.Empty;
        }

        protected virtual bool VerifyLicenseFile(string computerID, out string errorMessage)
        {
            errorMessage = string.Empty;

            bool bIsValid = false;

            // A null result leaves the method returning false with whatever message the engine
            // wrote.
            ILicenseInfo verifyLicense = license.VerifyActivatedLicenseFile(activationKey, computerKey, computerID, ref errorMessage);
            //
            //  The license was validated by the server.
            //
            if (verifyLicense != null)
            {
                // A non-null result counts as valid unless its status is STATUS_FAIL.
                if (verifyLicense.Status == ReturnStatus.STATUS_FAIL)
                    errorMessage = verifyLicense.ErrorMessage;
                else
                    bIsValid = true;

            }
            return bIsValid;
        }

        public DateTime GetMaintenancePlanEndDate()
        {
            // Queries the server on every call.
            return license.GetMaintenancePlanRenewalDate(license.DefaultWebServiceUrl, ActivationKey);
        }

        public string CustomData1
        {
            get { return customData1; }
            set { customData1 = value; }
        }

        public string CustomData2
        {
            get { return customData2; }
            set { customData2 = value; }
        }

        public string CustomData3
        {
            get { return customData3; }
            set { customData3 = value; }
        }

        /// <summary>
        /// These three properties hold the outcome of the last server validation or parsed
        /// reactivation.
        /// </summary>
        public EServerErrorCode ServerErrorCode
        {
            get { return serverErrorCode; }
        }

        public ILicenseInfo ServerLicenseInfo
        {
            get { return serverLicenseInfo; }
        }

        public string ServerMessage
        {
            get { return serverMessage; }
        }

        public virtual bool WriteProductPropertiesFile(out string errorMessage)
        {
            bool bSuccessful = false;
            errorMessage = string.Empty;
            try
            {
                // Writes the product properties for ActivationKey; any exception is reported only
                // through errorMessage.
                var filename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), productPropertiesFileName);
                license.WriteProductPropertiesFile(ActivationKey, filename, ref errorMessage);
                bSuccessful = String.IsNullOrEmpty(errorMessage);
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
            }
            return bSuccessful;
        }

        ///<summary>
        ///Read QlmProductPropertiesFile.
        ///</summary>
        public virtual IQlmProductProperties ReadProductPropertiesFile(out string errorMessage)
        {
            errorMessage = string.Empty;
            IQlmProductProperties productProperties = null;
            try
            {
                var filename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), productPropertiesFileName);
                // Returns null and sets errorMessage when an exception is thrown.
                productProperties = license.ReadProductPropertiesFile(filename, ref errorMessage);
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
            }
            return productProperties;
        }

        /// <summary>
        /// Does nothing unless PublishAnalytics is on. With no locally saved install ID, it adds a
        /// new install and saves the returned ID only if the add succeeds, so later calls update
        /// that record instead of adding another. Exceptions are written only to the console.
        /// </summary>
        public virtual void PublishAnalyticsToServer(string computerID, string customData1, string customData2, string customData3)
        {
            if (license.PublishAnalytics)
            {
                try
                {
                    var qlmAnalytics = new QlmAnalytics(license);
                    string errorMsg;
                    var installID = qlmAnalytics.ReadInstallID(out errorMsg);
                    if (String.IsNullOrEmpty(installID))
                    {
                        //  Add a new Install to the database.
                        if(qlmAnalytics.AddInstallEx(license.ApplicationVersion, qlmAnalytics.GetOperatingSystem(), Environment.MachineName, computerID, activationKey, computerKey,
                            license.IsEvaluation(), license.ProductName, license.MajorVersion, license.MinorVersion, customData1, customData2, customData3, ref installID))
                            qlmAnalytics.WriteInstallID(installID, ref errorMsg);
                    }
                    else
                        qlmAnalytics.UpdateInstallEx(installID, license.ApplicationVersion, qlmAnalytics.GetOperatingSystem(), Environment.MachineName, computerID, activationKey, computerKey,
                            license.IsEvaluation(), license.ProductName, license.MajorVersion, license.MinorVersion, customData1, customData2, customData3);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
        }

        public virtual void UnpublishAnalyticsFromServer()
        {
            // Removes the server record only when a local install ID exists; all errors are
            // ignored.
            if (license.PublishAnalytics)
            {
                try
                {
                    var qlmAnalytics = new QlmAnalytics(license);
                    string errorMsg;
                    var installId = qlmAnalytics.ReadInstallID(out errorMsg);
                    if (!String.IsNullOrEmpty(installId))
                    {
                        qlmAnalytics.RemoveInstall(installId, ref errorMsg);
                    }
                }
                catch
                { }
            }
        }

        /// <summary>
        /// Returns true when either value's bits are all contained in the other's. For example, 6
        /// and 2 give 6 &amp; 2 = 2, which equals the second value, so the result is true; 5 and 2
        /// give 0, which matches neither, so the result is false. A zero on either side always
        /// counts as a match.
        /// </summary>
        private bool IsTrue(int nVal1, int nVal2)
        {
            if (((nVal1 & nVal2) == nVal1) || ((nVal1 & nVal2) == nVal2))
                return true;
            return false;
        }

        /// <summary>
        /// Has the signature of a .NET certificate validation callback and accepts a server
        /// certificate only when there are no SSL policy errors.
        /// </summary>
        public static bool ServerCertificateValidator(object sender,
        System.Security.Cryptography.X509Certificates.X509Certificate certificate,
        System.Security.Cryptography.X509Certificates.X509Chain chain,
        System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }
    }
}
