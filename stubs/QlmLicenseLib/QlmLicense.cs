// Stand-in for the licensing engine, written from its callers; it refuses every key and every web-service call.
using System;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Linq;

namespace QlmLicenseLib
{
    /// <summary>
    /// The local work is real: the product definition, the key store (a small file per product),
    /// the status of the last validation, the settings file, the computer ID and ParseResults.
    /// No key validates, no key is created, there is no evaluation key, and every web-service
    /// call refuses with false, "", 0, DateTime.MinValue, null (where the caller checks for null)
    /// or a failure reply.
    /// </summary>
    /// <remarks>
    /// Reply format, produced by the refusing calls and read by ParseResults:
    /// <c>&lt;reply status="STATUS_FAIL" message="..." /&gt;</c>, where status is a ReturnStatus
    /// name (Success or STATUS_FAIL) and message is the error text (or, on success, the info text).
    /// </remarks>
    public class QlmLicense
    {
        internal const string ServiceRefusal = "The licensing service is not available.";
        private const string InvalidKeyMessage = "The license key is not valid.";
        private const string UnreadableReply = "The reply from the licensing service could not be read.";

        private EStatus status;

        public QlmLicense()
        {
        }

        public EStoreKeysTo StoreKeysLocation { get; set; }
        public EStoreKeysOptions StoreKeysOptions { get; set; }
        public ELicenseEngineLibrary LicenseEngineLibrary { get; set; }
        public EOfflinePeriodExceededAction OfflinePeriodExceededAction { get; set; }
        public bool LimitTerminalServerInstances { get; set; }
        public string PublicKey { get; set; }
        public string PrivateKey { get; set; }
        public string RsaPublicKey { get; set; }
        public string CommunicationEncryptionKey { get; set; }
        public string AdminEncryptionKey { get; set; }
        public string DefaultWebServiceUrl { get; set; }
        public DateTime SimulatedDateTime { get; set; }
        public string ProxyDomain { get; set; }
        public string ProxyUser { get; set; }
        public string ProxyPassword { get; set; }
        public string ProxyHost { get; set; }
        public int ProxyPort { get; set; }
        public bool UseProxyServer { get; set; }
        public string Version { get; set; }
        public string ApplicationVersion { get; set; }
        public bool ValidateOnServer { get; set; }
        public bool PublishAnalytics { get; set; }
        public bool DownloadLicenseFile { get; set; }
        public bool EvaluationPerUser { get; set; }
        public bool EnableMultibyte { get; set; }
        public bool ExpiryDateRoundHoursUp { get; set; }
        public bool EnableSoapExtension { get; set; }
        public bool EnableClientLanguageDetection { get; set; }
        public bool AllowGenericKeys { get; set; }
        public bool DownloadProductProperties { get; set; }
        public int MaxDaysOffline { get; set; }
        public int MaxDaysOfflineDuringTrial { get; set; }

        /// <summary>
        /// Set by DefineProduct (or the settings file).
        /// </summary>
        public string ProductName { get; private set; }
        public int MajorVersion { get; private set; }
        public int MinorVersion { get; private set; }

        /// <summary>
        /// No key ever validates, so there is no expiry date, no days left, no licence type and no
        /// evaluation key.
        /// </summary>
        public DateTime ExpiryDate => DateTime.MinValue;
        public int DaysLeft => 0;
        public ELicenseType LicenseType => default(ELicenseType);
        public string EvaluationLicenseKey => "";

        /// <summary>
        /// Each call replaces the previous definition. The product id, the fifth argument and the
        /// product GUID are not used by anything here.
        /// </summary>
        public void DefineProduct(int productId, string productName, int majorVersion, int minorVersion, string unused, string productGuid)
        {
            ProductName = productName;
            MajorVersion = majorVersion;
            MinorVersion = minorVersion;
        }

        public string ValidateLicenseEx(string key, string computerId)
        {
            return RejectKey();
        }

        public string ValidateLicenseEx3(string key, ELicenseBinding binding, bool unused1, bool unused2)
        {
            return RejectKey();
        }

        public string ValidateLicense(string key)
        {
            return RejectKey();
        }

        /// <summary>
        /// The status of the last validation; 0 before any.
        /// </summary>
        public EStatus GetStatus()
        {
            return status;
        }

        public bool IsActivationLicense(ELicenseType licenseType)
        {
            return licenseType == ELicenseType.Activation;
        }

        public bool IsEvaluation()
        {
            return false;
        }

        public string GetComputerID(ELicenseBinding binding)
        {
            return Environment.MachineName;
        }

        /// <summary>
        /// No licence, no features.
        /// </summary>
        public int[] GetFeatures()
        {
            return new int[0];
        }

        /// <summary>
        /// Leaves both strings unchanged when no keys are stored.
        /// </summary>
        public void ReadKeys(ref string activationKey, ref string computerKey)
        {
            string file = KeyFile();
            if (!File.Exists(file))
                return;
            string[] lines = File.ReadAllLines(file);
            activationKey = lines.Length > 0 ? lines[0] : "";
            computerKey = lines.Length > 1 ? lines[1] : "";
        }

        /// <summary>
        /// Writes the activation key and the computer key, one per line.
        /// </summary>
        public void StoreKeys(string activationKey, string computerKey)
        {
            string file = KeyFile();
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllLines(file, new[] { activationKey ?? "", computerKey ?? "" });
        }

        public void DeleteKeys()
        {
            string file = KeyFile();
            if (File.Exists(file))
                File.Delete(file);
        }

        /// <summary>
        /// Reads a settings file of "Name=Value" lines, one per property of this class (ProductName,
        /// MajorVersion, MinorVersion included; enums by name). Blank lines and lines starting with
        /// '#' are skipped. A missing or unreadable file, or a bad line, changes nothing; use
        /// ValidateSettingsFile to learn why.
        /// </summary>
        public void LoadSettings(string file)
        {
            ReadSettings(file, true);
        }

        /// <summary>
        /// False, with the reason, when the file is missing or unreadable or a line is not a known
        /// property with a valid value.
        /// </summary>
        public bool ValidateSettingsFile(string file, out string message)
        {
            message = ReadSettings(file, false);
            return message.Length == 0;
        }

        /// <summary>
        /// Reads a reply in this engine's format (see the class remarks). Never throws: on null,
        /// empty or unreadable input it returns false. info is always replaced by a new LicenseInfo
        /// and error always ends non-null.
        /// </summary>
        public bool ParseResults(string reply, ref ILicenseInfo info, ref string error)
        {
            var result = new LicenseInfo { Status = ReturnStatus.STATUS_FAIL, ErrorMessage = UnreadableReply };
            info = result;
            error = UnreadableReply;
            if (string.IsNullOrEmpty(reply))
                return false;

            XElement root;
            try
            {
                root = XElement.Parse(reply);
            }
            catch (XmlException)
            {
                return false;
            }

            if (root.Name != "reply")
                return false;
            string replyStatus = (string)root.Attribute("status");
            string message = (string)root.Attribute("message") ?? "";
            if (replyStatus == ReturnStatus.Success.ToString())
            {
                result.Status = ReturnStatus.Success;
                result.ErrorMessage = "";
                result.InfoMessage = message;
                error = "";
                return true;
            }
            if (replyStatus == ReturnStatus.STATUS_FAIL.ToString())
            {
                result.ErrorMessage = message;
                error = message;
            }
            return false;
        }

        // Web-service calls: each one refuses.

        public void ActivateLicenseEx(string url, string activationKey, string computerId, string computerName, string version, string unused1, string unused2, ref string reply)
        {
            reply = RefusalReply();
        }

        public void ReleaseLicense(string url, string activationKey, string computerId, ref string reply)
        {
            reply = RefusalReply();
        }

        public void ReleaseLicense(string url, string activationKey, string computerId, string computerKey, out string reply)
        {
            reply = RefusalReply();
        }

        public bool IsLicenseKeyActivated(string url, string activationKey, string computerId, ref string error)
        {
            error = ServiceRefusal;
            return false;
        }

        public bool IsLicenseKeyRevoked(string url, string activationKey)
        {
            return false;
        }

        public bool IsIllegalComputer(string url, string activationKey, string computerKey, string computerId, string computerName, string version, out string response)
        {
            response = RefusalReply();
            return false;
        }

        public string GetUserData(string url, string activationKey, out string error)
        {
            error = ServiceRefusal;
            return "";
        }

        public bool SetUserData(string url, string activationKey, string data, ref string error)
        {
            error = ServiceRefusal;
            return false;
        }

        /// <summary>
        /// Null: the caller checks for it.
        /// </summary>
        public IQlmCustomerInfo GetCustomerInfo(string url, string activationKey)
        {
            return null;
        }

        public int GetRemainingActivations(string url, string activationKey, ref string error)
        {
            error = ServiceRefusal;
            return 0;
        }

        /// <summary>
        /// Null: the caller checks for it.
        /// </summary>
        public ILicenseInfo GetLicenseInfo(string url, string activationKey, bool unused, out string licenseName, out string xml)
        {
            licenseName = "";
            xml = "";
            return null;
        }

        public DateTime GetMaintenancePlanRenewalDate(string url, string activationKey)
        {
            return DateTime.MinValue;
        }

        public void CreateActivationKeyWithExpiryDateEx5(string url, string email, int[] features, int productId, int majorVersion, int minorVersion,
            bool unused1, string version, string unused2, string unused3, string unused4, DateTime expiryDate, int days,
            bool unused5, bool unused6, ELicenseModel licenseModel, string unused7, out string reply)
        {
            reply = RefusalReply();
        }

        public void DeleteLicense(string url, string activationKey, string computerId, string computerKey, bool unused1, bool unused2, out string reply)
        {
            reply = RefusalReply();
        }

        public bool ValidateLicenseOnServerEx2(string url, string activationKey, string computerKey, string computerId, string computerName, bool unused,
            ref ILicenseInfo info, ref EServerErrorCode code, ref string message)
        {
            info = new LicenseInfo { Status = ReturnStatus.STATUS_FAIL, ErrorMessage = ServiceRefusal };
            code = EServerErrorCode.eNone;
            message = ServiceRefusal;
            return false;
        }

        public bool PingEx(string url, ref string signature, ref DateTime time)
        {
            return false;
        }

        public void ReactivateLicense(string url, string activationKey, string computerId, out string reply)
        {
            reply = RefusalReply();
        }

        /// <summary>
        /// Null: the caller checks for it.
        /// </summary>
        public ILicenseInfo VerifyActivatedLicenseFile(string activationKey, string computerKey, string computerId, ref string error)
        {
            error = ServiceRefusal;
            return null;
        }

        public void WriteProductPropertiesFile(string activationKey, string filePath, ref string error)
        {
            error = ServiceRefusal;
        }

        /// <summary>
        /// No product properties are ever downloaded, so there are none to read: null, with the
        /// reason in error.
        /// </summary>
        public IQlmProductProperties ReadProductPropertiesFile(string filePath, ref string error)
        {
            error = ServiceRefusal;
            return null;
        }

        internal static string RefusalReply()
        {
            return new XElement("reply",
                new XAttribute("status", ReturnStatus.STATUS_FAIL.ToString()),
                new XAttribute("message", ServiceRefusal)).ToString();
        }

        /// <summary>
        /// Keys are kept per product: for the current user under LocalApplicationData, otherwise
        /// under CommonApplicationData.
        /// </summary>
        private string KeyFile()
        {
            var folder = StoreKeysLocation == EStoreKeysTo.STORE_KEYS_IN_REG_CURRENT_USER
                ? Environment.SpecialFolder.LocalApplicationData
                : Environment.SpecialFolder.CommonApplicationData;
            return Path.Combine(Environment.GetFolderPath(folder), "LicenseKeys", (ProductName ?? "Product") + ".keys");
        }

        private string RejectKey()
        {
            status = EStatus.UNKNOWN_LICENSE_KEY;
            return InvalidKeyMessage;
        }

        /// <summary>
        /// Returns "" when the whole file is good, otherwise the first problem. With apply set, the
        /// good lines are applied.
        /// </summary>
        private string ReadSettings(string file, bool apply)
        {
            string[] lines;
            try
            {
                if (!File.Exists(file))
                    return "Settings file not found: " + file;
                lines = File.ReadAllLines(file);
            }
            catch (Exception ex)
            {
                return "Settings file could not be read: " + ex.Message;
            }

            string problem = "";
            foreach (string rawLine in lines)
            {
                string line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                int equals = line.IndexOf('=');
                var property = equals > 0 ? typeof(QlmLicense).GetProperty(line.Substring(0, equals).Trim()) : null;
                if (property == null || !property.CanWrite)
                {
                    if (problem.Length == 0)
                        problem = "Settings file line not understood: " + line;
                    continue;
                }
                string text = line.Substring(equals + 1).Trim();
                object value;
                try
                {
                    value = property.PropertyType.IsEnum
                        ? Enum.Parse(property.PropertyType, text)
                        : Convert.ChangeType(text, property.PropertyType, CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    if (problem.Length == 0)
                        problem = "Settings file value not valid: " + line;
                    continue;
                }
                if (apply)
                    property.SetValue(this, value);
            }
            return problem;
        }
    }
}
