/*
 * Validates, activates, deactivates and reports product licenses for one instance id by wrapping a
 * QlmLicenseLib.QlmLicense object together with persisted LicenseSettings and a ProductRecord. The
 * constructor configures the license object and loads settings. Init then chooses version info and
 * LoadSettings parses it, defines the product, reconciles stored settings with this computer and
 * creates the floating validator. Checks run through RegisterLicenseType or CanUseLicenseType into
 * VerifyKey, optionally followed by ValidateOnServer. The activation paths write keys into
 * Settings and save them. The flags isEvaluation, needsActivation, isLicenseValid and errorMessage
 * are shared and overwritten by each check, so they reflect the latest call, while non-critical
 * messages collect in listMessages until GetErrorMessageBuffer drains them.
 */
using Valdetra.Common.Data;
using Valdetra.Common.Date;
using Valdetra.Common.Exceptions;
using Valdetra.Common.Helpers;
using Valdetra.Common.Threading;
using BriteVel.Common;
using BriteVel.Core.Abstract;
using BriteVel.Data;
using BriteVel.Interfaces;
using BriteVel.Views;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;

namespace BriteVel.Core.Validators
{
    public partial class LicenseValidator : ILicenseValidator
    {
        /// <summary>
        /// Text read once from the string table; it is passed as the version argument to the server
        /// calls IsIllegalComputer and CreateSignedLicenseKeyMultipleVersions.
        /// </summary>
        private readonly string qlmVersion = StringTable.GetString(40466);
        private readonly string licenseTemplate = StringTable.GetString(40934);
        /// <summary>
        /// Upper limit for the day count accepted by CreateTempLicenseKey; larger requests throw
        /// before the library is called.
        /// </summary>
        private readonly int researchMaxDays = ConstantArrays.GetInt(42);

        /// <summary>
        /// Base version for ReInit's accepted range and for Restore. Init overwrites it only while
        /// it is at or below Constants.MinRoadEngVersion, and DefineProduct only while it is zero
        /// or less.
        /// </summary>
        public int DefaultProductVersion;

        /// <summary>
        /// Created in the constructor and never reassigned, so the null checks on it elsewhere only
        /// matter if construction failed part way.
        /// </summary>
        private readonly QlmLicenseLib.QlmLicense qlmLicense;

        /// <summary>
        /// Stays null until LoadSettings runs; UpdateLicenseType and the Pooled paths dereference
        /// it, so they depend on Init having run first.
        /// </summary>
        private FloatingLicenseValidator floatingLicense;
        /// <summary>
        /// Overwritten by VerifyKey, ValidateOnServer and the availability checks; the ref argument
        /// in ValidateLicenseOnServer and GetActivationCount also lets the library write into it.
        /// </summary>
        private string errorMessage = string.Empty;
        private string productGuid = string.Empty;
        private string computerId = string.Empty;

        private bool isEvaluation;
        private bool evaluationExpired;
        private bool wrongVersion;
        private bool needsActivation;
        private bool isLicenseValid;

        /// <summary>
        /// Filled by UpdateRemainingActivations from the server; it falls back to 0 when that call
        /// throws.
        /// </summary>
        private int remainingActivations;
        /// <summary>
        /// -1 means not known; VerifyKey resets it on every call and sets it from DaysLeft only for
        /// a valid, unexpired time-limited key.
        /// </summary>
        private int evaluationRemainingDays = -1;

        /// <summary>
        /// Written by Dates.TryGetServerDate and compared with today's date by IsServerDateValid.
        /// </summary>
        private DateTime currentDate;
        /// <summary>
        /// Read by GetLicenseStartingDate and printed by LogLicenseProperties; LoadSettings always
        /// ends by setting it to DateTime.MinValue.
        /// </summary>
        internal DateTime simulatedDateTime;
        /// <summary>
        /// The constructor seeds every LicenseTypes value with false so the indexer never misses;
        /// RegisterLicenseType flips entries to true.
        /// </summary>
        private readonly Dictionary<LicenseTypes, bool> dicActiveLicenseTypes = new Dictionary<LicenseTypes, bool>();
        private readonly FeatureManager featureManager = new FeatureManager();

        /// <summary>
        /// In-memory license type. UpdateLicenseType copies it from Settings, and
        /// ApplyLicenseSettings or ActivateKey write it back.
        /// </summary>
        protected LicenseTypes mlicenseType = LicenseTypes.None;
        /// <summary>
        /// Distinct non-critical messages in arrival order, added by AppendToErrorMessage and
        /// emptied by GetErrorMessageBuffer.
        /// </summary>
        protected List<string> listMessages = new List<string>();
        /// <summary>
        /// Construction progress marker: 0 on entry, 1 once the license object exists and 2 at the
        /// end. Init and LoadSettings raise it to 3 only if it already reached 2. ActivateKey puts
        /// it into its error text.
        /// </summary>
        public int iInitStatus = -1;

        private readonly int id;

        /// <summary>
        /// Default loan length in days; StoreOfflineComputer adds it to the current time for
        /// computers that have not returned their license.
        /// </summary>
        private int NumberOfDaysOfBorrowLicense = ConstantArrays.GetInt(23);

        private readonly bool isServerLicense;

        private bool _isSubscription;
        private bool _verifyLicenseOnline;

        private readonly string _computerName;
        private readonly IMethodSource activationMethods;

        private LicenseSettings settings;
        private ProductRecord storedVersion;

        public int Id
        {
            get { return id; }
        }

        public int ProductVersion
        {
            get
            {
                // -1 signals that no license object exists, so callers comparing versions never
                // see a real version number in that case.
                if (qlmLicense == null)
                    return -1;
                return qlmLicense.ProductVersion;
            }
        }

        public int EvaluationRemainingDays
        {
            get { return evaluationRemainingDays; }
        }

        public int NumOfBorrowLicenseDays
        {
            get { return NumberOfDaysOfBorrowLicense; }
            set { NumberOfDaysOfBorrowLicense = value; }
        }

        public int NumberOfLicenses
        {
            // 0 when no settings are loaded.
            get { return (Settings == null) ? 0 : Settings.NumberOfLicenses; }
        }

        public int RemainingActivations
        {
            get { return remainingActivations; }
        }

        public int ServerPort
        {
            get { return Settings.ServerPort; }
            // The setter persists at once through Save(false), so each assignment is a write to
            // storage.
            set { Settings.ServerPort = value; Settings.Save(false); }
        }

        public int MaxSupportedProductVersion
        {
            // If DefaultProductVersion were 10 and VersionSupportRange 2, this returns 12, and
            // ReInit accepts major versions 10 through 12.
            get { return DefaultProductVersion + Constants.VersionSupportRange; }
        }

        public int LicenseActivationStatus
        {
            // Exposes the library status as an int so callers can test it with the same flag
            // values VerifyKey passes to HaveType.
            get { return (int)qlmLicense.LicenseActivationStatus; }
        }

        public int BorrowNumOfDays
        {
            get { return Settings.BorrowNumOfDays; }
            set { Settings.BorrowNumOfDays = value; Settings.Save(false); }
        }

        public bool IsServerLicense
        {
            get { return isServerLicense; }
        }

        public bool IsEvaluation
        {
            get { return isEvaluation; }
        }

        public bool IsSubscription
        {
            get { return _isSubscription; }
            private set { _isSubscription = value; }
        }

        public bool EvaluationExpired
        {
            get { return evaluationExpired; }
        }

        public bool NeedsActivation
        {
            get { return needsActivation; }
        }

        public bool IsLicenseValid
        {
            get { return isLicenseValid; }
        }

        public bool WrongProductVersion
        {
            get { return wrongVersion; }
            // VerifyKey sets this when the key matches another major version, and
            // UpdateValidatorFile stores it through StoredVersion.SetMode.
            set { wrongVersion = value; }
        }

        public bool VerifyLicenseOnline
        {
            get { return _verifyLicenseOnline; }
            set { _verifyLicenseOnline = value; }
        }

        public string ActivationKey
        {
            // Null when no settings exist; VerifyLicenseAtStartupCore treats null or empty as no
            // license.
            get { return (Settings == null) ? null : Settings.ActivationKey; }
        }

        public string ComputerKey
        {
            get
            {
                if (Settings == null)
                    return null;

                return Settings.ComputerKey;
            }
        }

        public string ErrorMessage
        {
            get { return errorMessage; }
            set { errorMessage = value; }
        }

        public string ComputerId
        {
            get { return computerId; }
        }

        public string ComputerName
        {
            get { return _computerName; }
        }

        public string ProductName
        {
            get
            {
                if (qlmLicense == null)
                    return null;

                return qlmLicense.ProductName;
            }
        }

        /// <summary>
        /// When no name is stored, a numbered name is generated that is not used yet by another client
        /// </summary>
        public string ServerLicenseName
        {
            get
            {
                // The stored name wins; a name is generated only when nothing is stored.
                var name = Settings.ServerLicenseName;
                if (string.IsNullOrEmpty(name))
                {
                    // With Id 0 the first candidate uses 1. If a connected client already uses
                    // that name, 2 is tried, then 3, and so on. The generated name is not saved,
                    // so later reads can produce another name if the client list changes.
                    var numToAdd = Id + 1;
                    name = string.Format(StringTable.GetString(40491), numToAdd);

                    while (ActiveClients.IsServerLicenseNameUsed(name))
                    {
                        numToAdd = numToAdd + 1;
                        name = string.Format(StringTable.GetString(40491), numToAdd);
                    }
                }
                return name;
            }
            // Assigning persists immediately, and after that the getter returns the stored value
            // without generating one.
            set { Settings.ServerLicenseName = value; Settings.Save(false); }
        }

        public LicenseTypes QlmLicenseType
        {
            get { return mlicenseType; }
            // Changes only the in-memory type; ApplyLicenseSettings is what copies it into
            // Settings and saves it.
            internal set { mlicenseType = value; }
        }

        public QlmLicenseLib.QlmLicense QlmLicenseObject
        {
            get { return qlmLicense; }
        }

        /// <summary>
        /// Return the status of currently running floating license
        /// </summary>
        internal FloatingLicenseValidator FloatingLicense
        {
            get { return floatingLicense; }
        }

        internal virtual IMethodSource ActivationMethods
        {
            get { return activationMethods; }
        }

        internal LicenseSettings Settings
        {
            get { return settings; }
            // Replaced as a whole by ReloadSettings, which also moves the Changed subscription to
            // the new object.
            private set { settings = value; }
        }

        internal ProductRecord StoredVersion
        {
            get { return storedVersion; }
            private set { storedVersion = value; }
        }

        private DateTime GetLicenseStartingDate()
        {
            return simulatedDateTime;
        }

        private void SetLicenseStartingDate(DateTime value)
        {
            // Every change is logged, but Log only writes priority messages, so this entry is
            // dropped.
            simulatedDateTime = value;
            Log(string.Format(StringTable.GetString(40511), value), false);
        }

        public LicenseValidator(int instance = 0, bool isServerLicense = false)
        {
            // Marks construction in progress; the later steps raise the value so a failure can be
            // traced to the stage it reached.
            iInitStatus = 0;

            id = instance;
            this.isServerLicense = isServerLicense;
            _computerName = Environment.MachineName;

            qlmLicense = new QlmLicenseLib.QlmLicense();
            // Key storage and both activation methods are configured before any key is read or
            // activated through this object.
            qlmLicense.StoreKeysLocation = (QlmLicenseLib.EStoreKeysTo)1;
            qlmLicense.SetHardwareActivationMethod(true);
            qlmLicense.SetOfflineActivationMethod(true);

            // Supplies the license types that RegisterLicenseType accepts; a type not offered here
            // is refused there.
            activationMethods = MethodSourceFactory.Create();

            iInitStatus = 1;

            // Seeding each enum value means later reads of dicActiveLicenseTypes never hit a
            // missing key.
            foreach (LicenseTypes type in Enum.GetValues(typeof(LicenseTypes)))
                dicActiveLicenseTypes[type] = false;

            string otherAssemblies = string.Empty;
            try
            {
                // A failure to read this setting is logged and construction continues with an
                // empty value, which is then only logged.
                otherAssemblies = ConfigHelper.GetSetting(StringTable.GetString(40951));
            }
            catch (Exception e)
            {
                Log(string.Concat(StringTable.GetString(40959), e.Message, StringTable.GetString(40522)), true);
            }
            Log(string.Concat(StringTable.GetString(40878), otherAssemblies, StringTable.GetString(40522)), true);

            StringCipher.eEncryptionMethod encMethod = StringCipher.eEncryptionMethod.eNotKnown;
            try
            {
                // The key string depends on the server or client role; the encryption method found
                // is only logged here, and any exception is logged without stopping construction.
                var key = IsServerLicense ? StringTable.GetString(38945) : StringTable.GetString(38978);
                bool bDefaultAllowUseOfVolumeEncryptionForCommonFileEncryptionPasswordWhenRegIsCorrupted = true;
                encMethod = StringCipher.GetEncryptionMethod(key, Constants.CurrentRoadEngVersion, bDefaultAllowUseOfVolumeEncryptionForCommonFileEncryptionPasswordWhenRegIsCorrupted);
                Log(string.Format(StringTable.GetString(40893), (int)encMethod), true);
            }
            catch (Exception e)
            {
                Log(string.Concat(StringTable.GetString(40862), e.Message), true);
            }

            // Settings are loaded for this instance and role, and any Changed event triggers
            // ReloadSettings so the in-memory copy follows storage.
            Settings = new LicenseSettings(instance, isServerLicense);
            Settings.Changed += Settings_PropertyChanged;
            StoredVersion = new ProductRecord(instance);

            iInitStatus = 2;
            Log(StringTable.GetString(40816), true);
        }

        private void LoadSettings(string versionInfo)
        {
            // A fallback code replaces 3 when construction never reached stage 2.
            iInitStatus = iInitStatus >= 2 ? 3 : ConstantArrays.GetInt(6);

            // The version info must split into exactly six fields: product definition, public key,
            // communication encryption key, web service URL, admin encryption key and license
            // server URL. Any other count throws before the license object is changed.
            string[] verInfo = versionInfo.Split(new char[] { (char)ConstantArrays.GetInt(43) });
            if (verInfo.Length != 6)
                throw new ArgumentException(LicenseMessages.InvalidLicenseSettings);

            // The product is defined first, and DefineProduct checks its own six-part layout.
            DefineProduct(verInfo[0].Trim());
            qlmLicense.PublicKey = verInfo[1].Trim();
            qlmLicense.CommunicationEncryptionKey = verInfo[2].Trim();
            qlmLicense.DefaultWebServiceUrl = verInfo[3].Trim();
            qlmLicense.AdminEncryptionKey = verInfo[4].Trim();
            qlmLicense.LicenseServerUrl = verInfo[5].Trim();

            // The computer id is refreshed before it is compared. For every type except Pooled,
            // settings whose HostId differs from this computer's id are reset, so keys stored for
            // another machine are not used.
            UpdateComputerId();
            if (Settings.LicenseType != LicenseTypes.Pooled)
            {
                if (!string.Equals(ComputerId, Settings.HostId))
                    Settings.Reset();
            }
            // Settings written for another instance id or role are stamped with this instance's
            // values and reset.
            if (Settings.Id != Id || Settings.IsServerLicense != IsServerLicense)
            {
                Settings.Id = Id;
                Settings.IsServerLicense = IsServerLicense;
                Settings.Reset();
            }
            // A new floating validator is built on every LoadSettings call, including each ReInit,
            // and it must exist before UpdateLicenseType uses it.
            floatingLicense = new FloatingLicenseValidator(this);

            UpdateLicenseType();
            ApplyProxySettings();

            // An optional config file next to the executable supplies the date simulation values;
            // a missing file or bad XML is only logged.
            string path = string.Concat(FileHelper.GetExecutingAssemblyDirectory(), StringTable.GetString(40742), LicenseSettings.configFileName);
            Log(string.Concat(StringTable.GetString(40778), path), false);
            try
            {
                using (FileStream file = File.Open(path, FileMode.Open, FileAccess.Read))
                using (XmlReader reader = XmlReader.Create(file))
                {
                    reader.MoveToContent();
                    // The attribute and the parsed date are read from the first element with the
                    // name from the string table.
                    reader.ReadToFollowing(StringTable.GetString(40736));

                    UpdateFloatingLicenseStartDateSimulationSettings(reader.GetAttribute(StringTable.GetString(40751)), Dates.ParseDate(reader.GetAttribute(StringTable.GetString(40746))));
                }
            }
            catch (Exception e)
            {
                Log(string.Concat(StringTable.GetString(40759), path, StringTable.GetString(40704), e.Message), false);
            }

            // The starting date is set to DateTime.MinValue whatever the config file held.
            SetLicenseStartingDate(DateTime.MinValue);
        }

        public void Init(int nRequestedMajorVersionNumber)
        {
            iInitStatus = iInitStatus >= 2 ? 3 : ConstantArrays.GetInt(6);
            // The requested version seeds DefaultProductVersion only while it still holds a value
            // at or below the minimum, so a value set earlier survives repeated Init calls.
            if (DefaultProductVersion <= Constants.MinRoadEngVersion)
                DefaultProductVersion = nRequestedMajorVersionNumber;

            string versionInfo = string.Empty;
            // A status code above 0 means a major version was stored earlier; that version and its
            // active flag are then used instead of the requested one. With no record the code is 0
            // and the requested version is used with false.
            int iMajor = StoredVersion.GetStatusCode();
            if (iMajor <= 0)
            {
                versionInfo = QlmProductVersion.GetInfoWithMajorVersion(nRequestedMajorVersionNumber, false);
            }
            else
            {
                bool IsOk = StoredVersion.IsActive();
                versionInfo = QlmProductVersion.GetInfoWithMajorVersion(iMajor, IsOk);
            }

            LoadSettings(versionInfo);
        }

        /// <summary>
        /// Call after Init - QlmLicenseObject isnt set until then
        /// </summary>
        /// <param name="nDays"></param>
        public void SetSimulatedDateTime(int nDays)
        {
            // With nDays 30 the license library treats the current date as 30 days from now.
            if (qlmLicense != null)
                qlmLicense.SetSimulatedDateTime(DateTime.Now + TimeSpan.FromDays(nDays));
        }

        internal void ApplyProxySettings()
        {
            // Copies the stored proxy settings into the license object. This must run after every
            // change to Settings.ProxySettings, as SetProxySettings and DisplayProxySettingsView
            // do.
            ProxySettings proxySetting = Settings.ProxySettings;
            if (proxySetting.UseProxy)
            {
                qlmLicense.ProxyServer = proxySetting.Server;
                qlmLicense.ProxyUser = proxySetting.UserName;
                qlmLicense.ProxyPassword = proxySetting.Password;
            }
            else
            {
                // Clears the server and credentials with empty strings when no proxy is used, so
                // values from an earlier configuration do not linger.
                qlmLicense.ProxyServer = "";
                qlmLicense.ProxyUser = "";
                qlmLicense.ProxyPassword = "";
            }

            if (proxySetting.UseCustomPort)
            {
                qlmLicense.ProxyPort = proxySetting.Port;
                qlmLicense.ProxyDomain = proxySetting.Domain;
            }
            else
            {
                // A fixed port from ConstantArrays replaces the custom port, and the domain is
                // cleared.
                qlmLicense.ProxyPort = ConstantArrays.GetInt(44);
                qlmLicense.ProxyDomain = "";
            }

            qlmLicense.UseDefaultProxyCredentials = proxySetting.UseDefaultCredentials;
        }

        private void DefineProduct(string productDefinition)
        {
            // Expects six fields. Fields 1, 3 and 4 are parsed with int.Parse, so a non-numeric
            // value throws FormatException after the count check has passed.
            string[] parts = productDefinition.Split(new char[] { (char)ConstantArrays.GetInt(41) });
            if (parts.Length != 6)
                throw new ArgumentException(LicenseMessages.InvalidProductDefinition);

            // The sixth field is kept as productGuid and also passed to the library.
            productGuid = parts[5].Trim();
            qlmLicense.DefineProduct(int.Parse(parts[0]), parts[1].Trim(), int.Parse(parts[2]), int.Parse(parts[3]), parts[4].Trim(), productGuid);

            // The third field seeds DefaultProductVersion only when no version was set yet.
            if (DefaultProductVersion <= 0)
                DefaultProductVersion = int.Parse(parts[2]);
        }

        private void UpdateComputerId()
        {
            try
            {
                // Any exception from the hardware identification falls back to the machine name,
                // so computerId is never left from an earlier failure.
                computerId = ClientSideLicenseHelper.GetComputerIdentification();
            }
            catch
            {
                computerId = Environment.MachineName;
            }
        }

        /// <summary>
        /// This just reloads the settings and doesnt reactivate any, since then nobody could
        /// disable a license
        /// </summary>
        public void ReloadSettings()
        {
            // The handler is detached before Dispose so the old object cannot trigger another
            // reload; the new settings are subscribed again. Unlike LoadSettings, this path does
            // not compare HostId or Id.
            Settings.Changed -= Settings_PropertyChanged;
            Settings.Dispose();
            Settings = new LicenseSettings(Id, IsServerLicense);
            Settings.Changed += Settings_PropertyChanged;
            StoredVersion = new ProductRecord(Id);
            UpdateLicenseType();
        }

        private void Settings_PropertyChanged(object sender, EventArgs e)
        {
            // Any settings change leads to a full reload from storage.
            ReloadSettings();
        }

        private void UpdateLicenseType()
        {
            // Requires floatingLicense, which LoadSettings creates; the floating validator gets
            // the stored server address and client id.
            mlicenseType = Settings.LicenseType;
            FloatingLicense.ServerAddress = Settings.ServerAddress;
            FloatingLicense.ClientId = Settings.ClientId;
        }

        internal void ApplyLicenseSettings()
        {
            // Copies the in-memory type into Settings. HostId is filled only when empty, so an
            // existing host binding is kept.
            Settings.LicenseType = mlicenseType;

            if (string.IsNullOrEmpty(Settings.HostId))
                Settings.HostId = ComputerId;

            // Only Pooled licenses store the floating server address and client id.
            if (mlicenseType == LicenseTypes.Pooled)
            {
                Settings.ServerAddress = FloatingLicense.ServerAddress;
                Settings.ClientId = FloatingLicense.ClientId;
            }

            // Both the settings and the product record are written; the Save result is not checked
            // here.
            Settings.Save(false);
            StoredVersion.Save();

            // Leaving the evaluation type clears both evaluation flags so status queries and
            // GetLicenseSummary stop reporting an evaluation.
            if (mlicenseType != LicenseTypes.Evaluation)
            {
                isEvaluation = false;
                evaluationExpired = false;
            }
        }

        internal bool VerifyKey(string strActivationKey, string computerKey)
        {
            bool returnValue = false;

            // Every result flag is reset first so values from an earlier key cannot leak into this
            // check.
            isEvaluation = false;
            evaluationExpired = false;
            wrongVersion = false;
            IsSubscription = false;
            evaluationRemainingDays = -1;

            // The computer key is preferred and the activation key is the fallback. When both are
            // empty the check fails with NoLicenseFound without calling the library.
            string key = computerKey;
            if (string.IsNullOrEmpty(key))
            {
                key = strActivationKey;
                if (string.IsNullOrEmpty(key))
                {
                    errorMessage = LicenseMessages.NoLicenseFound;
                    Log(StringTable.GetString(40714), false);
                    return false;
                }
            }

            Log(StringTable.GetString(40162), false);
            errorMessage = qlmLicense.ValidateLicenseEx(key, computerId);
            // Errors are logged with the local machine details unless they contain the marker text
            // from the string table.
            if (!string.IsNullOrEmpty(errorMessage) && !string.IsNullOrWhiteSpace(errorMessage) && !errorMessage.Contains(StringTable.GetString(40142)))
            {
                Log(string.Concat(StringTable.GetString(40144), errorMessage), true);
                LogLocalProperties();
            }

            // The status is a set of bit flags. The order of the branches matters: the first match
            // decides, so a status that satisfies an earlier test never reaches the later ones.
            int status = (int)qlmLicense.LicenseActivationStatus;
            // Statuses that match any of these flags end the check with false after logging.
            // Because HaveType returns true for a status of 0 with any flag, a zero status also
            // lands here.
            if (HaveType(status, ConstantArrays.GetInt(26)) || HaveType(status, ConstantArrays.GetInt(22)) || HaveType(status, ConstantArrays.GetInt(39))
                || HaveType(status, ConstantArrays.GetInt(45)) || HaveType(status, ConstantArrays.GetInt(46)))
            {
                Log(StringTable.GetString(40114), true);
            }
            else if (HaveType(status, ConstantArrays.GetInt(28)))
            {
                // Marks a key for another major version; ActivateKeyOffline reacts to the false
                // result by trying the next version.
                wrongVersion = true;
                Log(string.Format(StringTable.GetString(40081), qlmLicense.MajorVersion), true);
            }
            else if (HaveType(status, 4))
            {
                // With flag 4 the evaluation and subscription flags follow the current license
                // type. An extra flag marks the key as expired; otherwise the key is valid and
                // DaysLeft is recorded.
                isEvaluation = mlicenseType == LicenseTypes.Evaluation;
                IsSubscription = mlicenseType == LicenseTypes.Subscription;
                if (HaveType(status, ConstantArrays.GetInt(30)))
                {
                    evaluationExpired = true;
                    Log(StringTable.GetString(40023), true);
                }
                else
                {
                    returnValue = true;
                    evaluationRemainingDays = qlmLicense.DaysLeft;
                }
            }
            else if (HaveType(status, 2))
            {
                returnValue = true;
            }

            // A key that passed but has this library status still needs activation, so it is
            // turned into a failure. needsActivation is only ever set to true here, never cleared.
            if (returnValue && (int)qlmLicense.LicenseStatus == ConstantArrays.GetInt(18))
            {
                needsActivation = true;
                returnValue = false;
                Log(StringTable.GetString(39987), false);
            }

            return returnValue;
        }

        private bool ValidateOnServer()
        {
            // The server check needs both a web service URL and a stored activation key; each
            // failure below sets needsActivation true and isLicenseValid false.
            if (string.IsNullOrEmpty(qlmLicense.DefaultWebServiceUrl) || string.IsNullOrEmpty(ActivationKey))
            {
                errorMessage = LicenseMessages.NoLicenseFound;
                needsActivation = true;
                isLicenseValid = false;
                return false;
            }

            try
            {
                // Also refreshes currentDate, which IsServerDateValid compares with today's date
                // after this method returns.
                if (!Dates.TryGetServerDate(ref currentDate))
                {
                    errorMessage = LicenseMessages.CannotReachLicenseServer;
                    needsActivation = true;
                    isLicenseValid = false;
                    return false;
                }

                // The library may write its own message through the ref argument, but on failure a
                // fixed message replaces it.
                if (!qlmLicense.ValidateLicenseOnServer(string.Empty, ActivationKey, computerId, ref errorMessage))
                {
                    errorMessage = LicenseMessages.LicenseFailedVerification;
                    isLicenseValid = false;
                    needsActivation = true;
                    return false;
                }

                // A revoked key also sets VerifyLicenseOnline, so later startup checks keep going
                // to the server.
                if (qlmLicense.IsLicenseRevoked(string.Empty, ActivationKey))
                {
                    errorMessage = LicenseMessages.LicenseRevoked;
                    needsActivation = true;
                    isLicenseValid = false;
                    VerifyLicenseOnline = true;
                    return false;
                }

                string response;
                if (qlmLicense.IsIllegalComputer(string.Empty, ActivationKey, ComputerKey, computerId, Environment.MachineName, qlmVersion, out response))
                {
                    QlmLicenseLib.ILicenseInfo licenseInfo = new QlmLicenseLib.LicenseInfo();
                    VerifyLicenseOnline = true;
                    errorMessage = LicenseMessages.IllegalComputer;
                    needsActivation = true;
                    // ParseResults may replace the IllegalComputer message with the server's own
                    // text from the response.
                    qlmLicense.ParseResults(response, ref licenseInfo, ref errorMessage);
                    isLicenseValid = false;
                    return false;
                }
            }
            catch (Exception e)
            {
                errorMessage = e.Message;
                needsActivation = true;
                isLicenseValid = false;
                return false;
            }

            needsActivation = false;
            isLicenseValid = true;
            return true;
        }

        public void DeleteAllKeys(bool deleteActivationKey = true)
        {
            // The computer key is always cleared, while the activation key is kept when
            // deleteActivationKey is false.
            if (deleteActivationKey)
                Settings.ActivationKey = "";
            Settings.ComputerKey = "";

            // A negative Save result throws before the product record is reset, so isLicenseValid
            // and the record stay unchanged on that path.
            if (Settings.Save(false) < 0)
                throw new MethodAccessException(StringTable.GetString(39965));

            StoredVersion.Reset();
            isLicenseValid = false;
            StoredVersion.Save();
        }

        /// <summary>
        /// Activates the key for the given computer and returns the computer key
        /// </summary>
        public string ActivateKey(string strActivationKey, string strComputerId, string strComputerName)
        {
            // Activates for another computer and leaves this instance's Settings alone. The server
            // date is required first, so an unreachable server stops the call before activation.
            if (!Dates.TryGetServerDate(ref currentDate))
                throw new LicenseValidationException(LicenseMessages.CannotReachLicenseServer);

            Log(string.Format(StringTable.GetString(40430), ProductVersion), false);

            string response;
            qlmLicense.ActivateLicense(qlmLicense.DefaultWebServiceUrl, strActivationKey, strComputerId, strComputerName, qlmLicense.QlmVersion, "", "", out response);

            string errMesg = string.Empty;
            QlmLicenseLib.ILicenseInfo licenseInfo = new QlmLicenseLib.LicenseInfo();
            // Whether the parse fails or succeeds without a computer key, non-critical messages
            // are queued and the method returns an empty or null key; other messages throw.
            if (qlmLicense.ParseResults(response, ref licenseInfo, ref errMesg))
            {
                if (string.IsNullOrEmpty(licenseInfo.ComputerKey))
                {
                    if (IsNonCriticalMessage(errMesg))
                        AppendToErrorMessage(errMesg);
                    else
                        throw new LicenseValidationException(errMesg);
                }
            }
            else
            {
                if (IsNonCriticalMessage(errMesg))
                    AppendToErrorMessage(errMesg);
                else
                    throw new LicenseValidationException(errMesg);
            }

            return licenseInfo.ComputerKey;
        }

        public void ActivateKey(string strActivationKey)
        {
            // Clears the last error so only this activation's messages remain.
            ErrorMessage = string.Empty;

            if (qlmLicense == null)
                throw new InvalidOperationException(string.Format(StringTable.GetString(40354), StringTable.GetString(40309), iInitStatus));

            if (string.IsNullOrEmpty(strActivationKey))
                throw new LicenseValidationException(LicenseMessages.NoLicenseFound);

            strActivationKey = strActivationKey.Trim();

            // On a server instance, a key recognised as a server key must carry this instance's
            // Id. A key that is not a server key passes this test, and an exception from the
            // helper becomes a LicenseValidationException.
            if (IsServerLicense)
            {
                int incomingversion = 0;
                bool isServerKey = false;
                try
                {
                    isServerKey = ServerKeyHelper.IsServerKey(strActivationKey, ref incomingversion);
                }
                catch (Exception exp)
                {
                    throw new LicenseValidationException(exp.Message, exp);
                }

                if (isServerKey && Id != incomingversion)
                    throw new LicenseValidationException(LicenseMessages.WrongServerKey);
            }

            if (!Dates.TryGetServerDate(ref currentDate))
                throw new LicenseValidationException(LicenseMessages.CannotReachLicenseServer);

            string strStoredStatus = string.Format(StringTable.GetString(40317), ProductVersion);
            Log(strStoredStatus, true);

            string response = string.Empty;
            try
            {
                // An exception here is only logged; the response then stays empty and ParseResults
                // decides the outcome.
                qlmLicense.ActivateLicense("", strActivationKey, computerId, ComputerName, qlmLicense.QlmVersion, "", "", out response);
            }
            catch (Exception exp)
            {
                Log(string.Concat(StringTable.GetString(40233), exp.Message), true);
            }
            Log(string.Concat(StringTable.GetString(40201), response, StringTable.GetString(33529)), true);

            string errMesg = string.Empty;
            QlmLicenseLib.ILicenseInfo licenseInfo = new QlmLicenseLib.LicenseInfo();
            if (qlmLicense.ParseResults(response, ref licenseInfo, ref errMesg))
            {
                if (string.IsNullOrEmpty(licenseInfo.ComputerKey))
                {
                    Log(string.Concat(StringTable.GetString(33495), errMesg), false);
                    if (IsNonCriticalMessage(errMesg))
                        AppendToErrorMessage(errMesg);
                    else
                        throw new LicenseValidationException(errMesg);
                }
                else
                {
                    Log(string.Concat(StringTable.GetString(33418), errMesg), false);
                }
            }
            else
            {
                Log(string.Concat(StringTable.GetString(33379), errMesg), false);
                if (!IsNonCriticalMessage(errMesg))
                    throw new LicenseValidationException(errMesg);
                AppendToErrorMessage(errMesg);
            }

            Log(string.Format(StringTable.GetString(33402), qlmLicense.MajorVersion), false);
            // Checks the returned computer key locally. An empty computer key, possible after a
            // non-critical message, makes VerifyKey fall back to the activation key.
            if (!VerifyKey(strActivationKey, licenseInfo.ComputerKey))
            {
                errorMessage = StringTable.GetString(33336);
                throw new LicenseValidationException(errorMessage);
            }
            Log(StringTable.GetString(33298), false);

            // A key reporting more than zero users is refused on a client. The activation is
            // released on a best-effort basis, with any failure ignored, before the refusal is
            // thrown.
            if (GetNumberOfLicenses(strActivationKey) > 0 && !IsServerLicense)
            {
                try
                {
                    qlmLicense.ReleaseLicense("", strActivationKey, computerId, out response);
                    CheckServerResponse(response);
                }
                catch
                {
                }
                throw new LicenseValidationException(LicenseMessages.ServerKeyOnClient);
            }

            // Activated licenses are from now on also checked against the server at startup.
            VerifyLicenseOnline = true;

            // The keys must be in Settings before GetLicenseInformation, GetCustomerInfo and
            // UpdateRemainingActivations, because those read ActivationKey from Settings.
            Settings.ActivationKey = strActivationKey;
            Settings.ComputerKey = licenseInfo.ComputerKey;
            Settings.HostId = ComputerId;
            licenseInfo = GetLicenseInformation();

            // Every type except Single is reclassified. License model 2 becomes Evaluation and
            // anything else Subscription; without license info, the flag from VerifyKey decides.
            if (QlmLicenseType != LicenseTypes.Single)
            {
                if (licenseInfo == null)
                {
                    mlicenseType = IsEvaluation ? LicenseTypes.Evaluation : LicenseTypes.Subscription;
                }
                else
                {
                    mlicenseType = (int)licenseInfo.LicenseModel == 2 ? LicenseTypes.Evaluation : LicenseTypes.Subscription;
                    isEvaluation = (int)licenseInfo.LicenseModel == 2;
                }

                // A server instance refuses evaluation keys. The three settings are cleared in
                // memory only and the method throws without saving.
                if (IsServerLicense && IsEvaluation)
                {
                    Settings.ActivationKey = string.Empty;
                    Settings.ComputerKey = string.Empty;
                    Settings.HostId = string.Empty;
                    throw new LicenseValidationException(LicenseMessages.EvaluationNotAllowedOnServer);
                }
            }

            Settings.LicenseType = mlicenseType;

            QlmLicenseLib.IQlmCustomerInfo customerInfo = qlmLicense.GetCustomerInfo("", ActivationKey);
            UpdateRemainingActivations();

            // Missing customer or company names are shown as the not-available text and joined
            // with the same separator used elsewhere.
            string customerName = string.IsNullOrEmpty(customerInfo != null ? customerInfo.FullName : null) ? AppResources.ValueNotAvailable : customerInfo.FullName;
            string companyName = string.IsNullOrEmpty(customerInfo != null ? customerInfo.Company : null) ? AppResources.ValueNotAvailable : customerInfo.Company;
            Settings.CustomerInfo = string.Concat(customerName, StringTable.GetString(33737), companyName);

            // On a server instance, a failed save queues a message and returns with
            // needsActivation and isLicenseValid unchanged. On a client the save result is
            // ignored.
            if (Settings.Save(true) == -1 && IsServerLicense)
            {
                Log(StringTable.GetString(33739), true);
                ErrorMessage = StringTable.GetString(33673);
                AppendToErrorMessage(ErrorMessage);
                return;
            }

            needsActivation = false;
            isLicenseValid = true;
            Log(StringTable.GetString(33632), false);
        }

        /// <summary>
        /// Used when activating with an activation file - offline activation.
        /// Tries the newer supported product versions when the key does not match the current one.
        /// </summary>
        /// <param name="strActivationKey"></param>
        /// <param name="strComputerKey"></param>
        public void ActivateKeyOffline(string strActivationKey, string strComputerKey)
        {
            int result = 0;
            // result 0 keeps the loop running, 1 means success and -1 failure. With ProductVersion
            // 10 and a maximum of 12, a failing key is tried under 10, 11 and 12; the attempt to
            // load 13 fails and ends the loop.
            int version = ProductVersion;

            while (result == 0)
            {
                Log(string.Format(StringTable.GetString(33590), version), false);
                if (VerifyKey(strActivationKey, strComputerKey))
                {
                    Settings.ActivationKey = strActivationKey;
                    Settings.ComputerKey = strComputerKey;
                    Settings.HostId = ComputerId;
                    needsActivation = false;
                    isLicenseValid = true;
                    Settings.Save(true);
                    Log(StringTable.GetString(32992), false);
                    result = 1;
                }
                else if (version <= MaxSupportedProductVersion)
                {
                    Log(string.Format(StringTable.GetString(32975), version, version + 1), false);
                    version = version + 1;
                    // ReInit reloads the product definition for the next version, and the pause
                    // comes before that version is checked. A failed ReInit ends the loop without
                    // Restore, so the license object stays on the last version that loaded.
                    if (!ReInit(version))
                        result = -1;
                    else
                        Thread.Sleep(ConstantArrays.GetInt(12));
                }
                else
                {
                    // Reached only when the starting version is already above the maximum; the
                    // default version is restored before failing.
                    Restore();
                    result = -1;
                }
            }

            if (result < 0)
                throw new LicenseValidationException(LicenseMessages.CantActivateOfflineLicense);
        }

        public void ActivateOfflinePermanentLicense(string strActivationKey, string strComputerKey)
        {
            // No version retry happens here, unlike ActivateKeyOffline. Multi-user keys are
            // refused on clients, and the type is set to Subscription only in memory.
            if (VerifyKey(strActivationKey, strComputerKey))
            {
                if (GetNumberOfLicenses(strActivationKey) > 0 && !IsServerLicense)
                    throw new LicenseValidationException(LicenseMessages.ServerKeyNotAllowed);

                Settings.ActivationKey = strActivationKey;
                Settings.ComputerKey = strComputerKey;
                Settings.HostId = ComputerId;
                mlicenseType = LicenseTypes.Subscription;
                needsActivation = false;
                isLicenseValid = true;
                Settings.Save(true);
                return;
            }
            throw new LicenseValidationException(LicenseMessages.CantActivateOfflineLicense);
        }

        /// <summary>
        /// Deactivate the license key on the license server
        /// </summary>
        public void Deactivate()
        {
            string response;

            // Exceptions from DeactivateLicense itself reach the caller, while a rejected server
            // response is only logged and leaves the license type unchanged.
            Log(string.Format(StringTable.GetString(32919), qlmLicense.MajorVersion), false);
            qlmLicense.DeactivateLicense("", ActivationKey, computerId, ComputerKey, out response);
            try
            {
                CheckServerResponse(response);
                // On success the type becomes None, and only server instances keep checking online
                // afterwards.
                QlmLicenseType = LicenseTypes.None;
                VerifyLicenseOnline = IsServerLicense;
            }
            catch (Exception e)
            {
                Log(string.Concat(StringTable.GetString(32888), e.Message), false);
            }
        }

        public string IsKeyValid(string strActivationKey)
        {
            // Returns the library's message text; any exception, including one from trimming a
            // null key, is returned as its message instead of being thrown.
            try
            {
                return qlmLicense.ValidateLicense(strActivationKey.Trim());
            }
            catch (Exception excp)
            {
                return excp.Message;
            }
        }

        public string CreateTempLicenseKey(int numOfDays)
        {
            string response;
            QlmLicenseLib.ILicenseInfo licenseInfo;
            string errMesg;

            // Requests above researchMaxDays throw; the key created expires numOfDays after the
            // current time.
            if (numOfDays > researchMaxDays)
                throw new LicenseValidationException(string.Format(LicenseMessages.TooManyTemporaryDays, researchMaxDays));

            qlmLicense.CreateSignedLicenseKeyMultipleVersions("", licenseTemplate, qlmLicense.Features, 1, 1, 0, false, qlmVersion,
                "", "", "", DateTime.Now + TimeSpan.FromDays(numOfDays), numOfDays, false, false,
                (QlmLicenseLib.ELicenseModel)1, "", out response);

            licenseInfo = new QlmLicenseLib.LicenseInfo();
            errMesg = string.Empty;
            // A response that does not parse throws with the library's message; otherwise the new
            // key is returned.
            if (!qlmLicense.ParseResults(response, ref licenseInfo, ref errMesg))
                throw new LicenseValidationException(errMesg);

            return licenseInfo.LicenseKey;
        }

        public virtual bool VerifyLicense()
        {
            // Always true here; the method is virtual so derived validators can supply a real
            // check.
            return true;
        }

        internal bool CanUseLicenseType(LicenseTypes licenseTypes)
        {
            // Pooled use depends on the floating validator's expiration check and is false before
            // LoadSettings. Keyed types re-verify the stored key, NetworkFloating is always
            // allowed, and any other type sets UnsupportedLicenseType.
            if (licenseTypes == LicenseTypes.Pooled)
            {
                if (floatingLicense == null)
                    return false;
                return floatingLicense.VerifyExpiration();
            }

            if (licenseTypes == LicenseTypes.Evaluation || licenseTypes == LicenseTypes.Single || licenseTypes == LicenseTypes.Subscription)
                return VerifyStoredKey();

            if (licenseTypes == LicenseTypes.NetworkFloating)
                return true;

            errorMessage = LicenseMessages.UnsupportedLicenseType;
            return false;
        }

        public virtual bool VerifyLicenseAtStartup()
        {
            // Always true here; VerifyLicenseAtStartupAsync runs this on a pool thread, so an
            // override runs off the calling thread.
            return true;
        }

        internal bool RegisterLicenseType(LicenseTypes licenseTypes)
        {
            // Types not offered by the activation methods are refused before any state changes.
            if (ActivationMethods.AvailableMethods.All(method => method.LicenseType != licenseTypes))
                return false;

            if (licenseTypes == LicenseTypes.Pooled)
            {
                // Pooled is marked active even when the floating validator does not exist yet, in
                // which case the method returns false.
                dicActiveLicenseTypes[LicenseTypes.Pooled] = true;

                if (floatingLicense == null)
                    return false;
                return floatingLicense.VerifyExpirationAtStartup();
            }

            if (licenseTypes != LicenseTypes.Evaluation && licenseTypes != LicenseTypes.Single && licenseTypes != LicenseTypes.Subscription)
            {
                // None resets every status flag to the not-activated state; NetworkFloating is
                // accepted without checks; any other type throws NotSupportedException.
                if (licenseTypes == LicenseTypes.None)
                {
                    isEvaluation = false;
                    needsActivation = true;
                    errorMessage = LicenseMessages.LicenseNotActivated;
                    evaluationExpired = false;
                    IsSubscription = false;
                    isLicenseValid = false;
                    return false;
                }

                if (licenseTypes == LicenseTypes.NetworkFloating)
                {
                    isEvaluation = false;
                    evaluationExpired = false;
                    IsSubscription = false;
                    needsActivation = false;
                    isLicenseValid = true;
                    return true;
                }

                throw new NotSupportedException();
            }

            // The three key-based types share one stored key, so all three are marked active
            // together before the startup check.
            dicActiveLicenseTypes[LicenseTypes.Evaluation] = true;
            dicActiveLicenseTypes[LicenseTypes.Single] = true;
            dicActiveLicenseTypes[LicenseTypes.Subscription] = true;
            return VerifyLicenseAtStartupCore();
        }

        private bool IsServerDateValid()
        {
            // Passes while the server date is less than a configured number of days before today.
            // A server date in the future gives a negative span and also passes.
            return DateTime.Today - currentDate < TimeSpan.FromDays(ConstantArrays.GetDouble(1));
        }

        public Task<bool> VerifyLicenseAtStartupAsync()
        {
            return Task.Run(() => VerifyLicenseAtStartup());
        }

        public bool IsLicenseValidated(LicenseTypes licenseType)
        {
            // Always true, whatever type is passed.
            return true;
        }

        private bool VerifyLicenseAtStartupCore()
        {
            // Starts from the failed state so every early return leaves needsActivation true and
            // isLicenseValid false.
            needsActivation = true;
            isLicenseValid = false;

            if (string.IsNullOrEmpty(ActivationKey))
            {
                errorMessage = LicenseMessages.NoLicenseFound;
                return false;
            }

            if (VerifyKey(ActivationKey, ComputerKey))
            {
                // With online verification, ValidateOnServer sets both flags itself. A stale
                // server date then returns false while isLicenseValid keeps the value
                // ValidateOnServer set.
                if (VerifyLicenseOnline)
                {
                    if (!ValidateOnServer())
                        return false;

                    if (!IsServerDateValid())
                    {
                        errorMessage = LicenseMessages.SystemDateInvalid;
                        return false;
                    }

                    UpdateRemainingActivations();
                }
                else
                {
                    // Without online verification a passing local check is enough.
                    needsActivation = false;
                    isLicenseValid = true;
                }
                return true;
            }

            return false;
        }

        private bool VerifyStoredKey()
        {
            // Stores the result in isLicenseValid as well as returning it, so IsLicenseValid
            // follows the latest check.
            isLicenseValid = VerifyKey(ActivationKey, ComputerKey);
            return isLicenseValid;
        }

        public void StoreOfflineComputer(SynchronizedCollection<ServerNode> nodes)
        {
            string statusMessage = null;
            // Reads the stored user data for the activation key, normalises the node dates, then
            // writes back only the nodes that are offline.
            OfflineLicense offlineLicense = OfflineLicense.FromJson(qlmLicense.GetUserData(qlmLicense.DefaultWebServiceUrl, ActivationKey, ref statusMessage));
            foreach (var node in nodes)
            {
                // A node without an expiration date gets the current time. Nodes that were
                // returned keep their dates; the others get now plus the borrow days, for example
                // seven days ahead when NumOfBorrowLicenseDays is 7.
                if (node.ExpirationDate == DateTime.MinValue)
                    node.ExpirationDate = DateTime.Now;
                if (node.ReturnDate != DateTime.MinValue)
                    continue;
                node.ExpirationDate = DateTime.Now + TimeSpan.FromDays(NumOfBorrowLicenseDays);
            }
            // The offline list replaces the one stored before, so nodes that are no longer offline
            // drop out.
            offlineLicense.Computers = nodes.Where(node => node.State == ServerNodeState.Offline).ToArray();
            qlmLicense.SetUserData(qlmLicense.DefaultWebServiceUrl, ActivationKey, offlineLicense.ToJson(), ref statusMessage);
        }

        public ServerNode[] GetOfflineComputers()
        {
            string statusMessage = null;
            // Parses the same user data that StoreOfflineComputer writes.
            return OfflineLicense.FromJson(qlmLicense.GetUserData(qlmLicense.DefaultWebServiceUrl, ActivationKey, ref statusMessage)).Computers;
        }

        /// <summary>
        /// Gets number of licenses for the given activation key.
        /// </summary>
        /// <param name="activationKey">Any activation key</param>
        /// <returns>Number of licenses</returns>
        protected int GetNumberOfLicenses(string activationKey)
        {
            string statusMessage = null;
            OfflineLicense offlineLicense = OfflineLicense.FromJson(qlmLicense.GetUserData(qlmLicense.DefaultWebServiceUrl, activationKey, ref statusMessage));
            // Also copies MaxUsers into Settings without saving. Callers treat a value above 0 as
            // a multi-user key.
            Settings.MaxUsers = offlineLicense.MaxUsers;
            return offlineLicense.MaxUsers;
        }

        public string GetLicenseSummary()
        {
            DateTime expiryDate;
            // Expired evaluations come first, then evaluations with or without an expiry date,
            // then any other key with a date. A license without an expiry date is reported as
            // permanent.
            if (EvaluationExpired)
            {
                expiryDate = qlmLicense.ExpiryDate;
                return string.Concat(LicenseMessages.EvaluationExpiredSummary, StringTable.GetString(32844), expiryDate.ToShortDateString());
            }

            if (IsEvaluation)
            {
                // An evaluation without an expiry date shows the remaining days instead of a date.
                if (qlmLicense.ExpiryDate == DateTime.MinValue)
                    return string.Format(StringTable.GetString(32846), EvaluationRemainingDays, LicenseMessages.NoExpirationDate);

                expiryDate = qlmLicense.ExpiryDate;
                return string.Concat(LicenseMessages.ExpirationDate, StringTable.GetString(32844), expiryDate.ToShortDateString());
            }

            if (qlmLicense.ExpiryDate != DateTime.MinValue)
            {
                expiryDate = qlmLicense.ExpiryDate;
                return string.Concat(LicenseMessages.ExpirationDate, StringTable.GetString(32844), expiryDate.ToShortDateString());
            }

            return LicenseMessages.PermanentLicense;
        }

        public string GetCustomerInfo()
        {
            string str = Settings.CustomerInfo;
            // An empty stored value is shown as the not-available text.
            return (string.IsNullOrEmpty(str)) ? AppResources.ValueNotAvailable : str;
        }

        public string GetFeatureNames()
        {
            string result = null;
            try
            {
                // Pooled names come from the floating server's feature ids, while NetworkFloating
                // and None have no local features. Any exception yields the FeaturesNotAvailable
                // text, so the result is never null.
                if (QlmLicenseType == LicenseTypes.Pooled)
                {
                    IEnumerable<string> names = FeatureManager.GetFeatureNames(GetFeatures());
                    result = string.Join(StringTable.GetString(33737), names);
                }
                else if (QlmLicenseType == LicenseTypes.NetworkFloating || QlmLicenseType == LicenseTypes.None)
                {
                    result = "";
                }
                else if (!HasValidEncryptionSettings())
                {
                    result = "";
                }
                else
                {
                    // Enables the features encoded in the license, then lists the names of those
                    // enabled.
                    featureManager.EnableFeatures(qlmLicense.Features);
                    List<LicenseFeature> features = featureManager.EnabledFeatures;
                    result = string.Join(StringTable.GetString(33737), features.Select(feature => feature.Name));
                }
            }
            catch
            {
                result = LicenseMessages.FeaturesNotAvailable;
            }
            return result;
        }

        public int[] GetFeatures()
        {
            // The Pooled call sits outside the try block, so its exceptions reach the caller.
            // Every failure on the other paths gives an empty array.
            if (QlmLicenseType == LicenseTypes.Pooled)
                return FloatingLicense.GetFeatures();
            if (QlmLicenseType == LicenseTypes.NetworkFloating || QlmLicenseType == LicenseTypes.None)
                return new int[0];
            try
            {
                if (!HasValidEncryptionSettings())
                    return new int[0];

                featureManager.EnableFeatures(qlmLicense.Features);
                List<LicenseFeature> features = featureManager.EnabledFeatures;
                return features.Select(feature => feature.Id).ToArray();
            }
            catch
            {
                return new int[0];
            }
        }

        public LicenseDetails GetLicenseDetails()
        {
            // Builds a snapshot of the current identity and key values; later changes to Settings
            // are not reflected in it.
            return new LicenseDetails()
            {
                Id = Id,
                ActivationKey = ActivationKey,
                ComputerKey = ComputerKey,
                ComputerName = ComputerName,
                ProductName = QlmLicenseObject.ProductName,
                ComputerId = ComputerId
            };
        }

        public ProxySettings GetProxySettings()
        {
            var licenseSettings = Settings;
            // Null when no settings are loaded.
            return (licenseSettings == null) ? null : licenseSettings.ProxySettings;
        }

        public void SetProxySettings(ProxySettings proxySettings)
        {
            // The order matters: the new settings must be stored before ApplyProxySettings reads
            // them, and they are saved last.
            Settings.ProxySettings = proxySettings;
            ApplyProxySettings();
            Settings.Save(false);
        }

        private QlmLicenseLib.ILicenseInfo GetLicenseInformation()
        {
            string response = null;
            string statusMessage = null;
            try
            {
                // Any failure returns null, which ActivateKey handles by using the evaluation flag
                // from VerifyKey.
                return qlmLicense.GetLicenseInfo("", ActivationKey, false, ref response, ref statusMessage);
            }
            catch
            {
                return null;
            }
        }

        private void UpdateRemainingActivations()
        {
            try
            {
                // Any failure sets the count to 0, and the library can write a message into
                // errorMessage.
                remainingActivations = qlmLicense.GetActivationCount("", ActivationKey, ref errorMessage);
            }
            catch
            {
                remainingActivations = 0;
            }
        }

        public void Close()
        {
            // The floating validator is disposed on a best-effort basis with errors ignored;
            // disposing the settings is not guarded.
            try
            {
                if (floatingLicense != null)
                    floatingLicense.Dispose();
            }
            catch (Exception)
            {
            }
            Settings.Dispose();
        }

        public void DeleteActivationKey(string activationKey, string computerIdstr, string computerKey)
        {
            string response;
            // Removes the activation on the server for the given computer; a rejected response
            // throws through CheckServerResponse.
            qlmLicense.DeactivateKey("", activationKey, computerIdstr, computerKey, false, false, out response);
            CheckServerResponse(response);
        }

        private void CheckServerResponse(string response)
        {
            QlmLicenseLib.ILicenseInfo linfo = new QlmLicenseLib.LicenseInfo();
            string errMessage = "";
            // Fails both when the response does not parse and when the parsed return status
            // differs from the default value.
            if (!qlmLicense.ParseResults(response, ref linfo, ref errMessage))
                throw new LicenseValidationException(errMessage);
            if (linfo.ReturnStatus != default(QlmLicenseLib.ReturnStatus))
                throw new LicenseValidationException(errMessage);
        }

        /// <summary>
        /// Check flags and return boolean
        /// </summary>
        /// <param name="var"></param>
        /// <param name="flag"></param>
        /// <returns></returns>
        private bool HaveType(int var, int flag)
        {
            // True when one value's bits contain the other's. With var 6 and flag 2, 6 & 2 is 2,
            // which equals flag, so it is true. With var 2 and flag 6 the result equals var, so it
            // is also true. With var 8 and flag 4 the result is 0, so it is false. Var 0 matches
            // every flag.
            if ((var & flag) != var && (var & flag) != flag)
                return false;
            return true;
        }

        public bool Connect(string ipAddress, int port)
        {
            bool isConnected = false;
            try
            {
                string serverName = null;
                Uri serverUri = null;
                // Only a resolved server is registered and started. Any exception leaves
                // isConnected false, and the attempt is logged either way.
                if (FloatingLicense.TryResolveServer(ipAddress, port, ref serverName, ref serverUri))
                {
                    FloatingLicense.SetServer(serverUri.Host, serverUri.Port);
                    FloatingLicense.Register(serverUri, serverName);
                    FloatingLicense.Start();
                    isConnected = FloatingLicense.IsConnected;
                    // The type switches to Pooled and is persisted after a resolved server, even
                    // when IsConnected is false after Start.
                    QlmLicenseType = LicenseTypes.Pooled;
                    ApplyLicenseSettings();
                }
            }
            catch
            {
            }
            Log(string.Format(StringTable.GetString(32854), isConnected, ProductVersion), false);
            return isConnected;
        }

        public bool DisplayLicenseDlg(int hWnd = 0)
        {
            // When no activation is needed, a message box reports the valid license and the method
            // returns false without showing the dialog.
            if (!NeedsActivation)
            {
                MessageBox.Show(LicenseMessages.LicenseValid, LicenseMessages.LicenseValidation, MessageBoxButton.OK);
                return false;
            }

            bool result = false;
            try
            {
                // True means the activation dialog was shown without error; it says nothing about
                // whether activation succeeded.
                ActivationView lv = new ActivationView(this);
                WindowHelper.ShowDialog(hWnd, lv);
                result = true;
            }
            catch (Exception exception)
            {
                Log(string.Concat(exception.Message, StringTable.GetString(33737), exception.StackTrace), true);
                MessageBox.Show(LicenseMessages.LicenseErrorSeeErrorsLog, LicenseMessages.LicenseErrorOccurred, MessageBoxButton.OK, (MessageBoxImage)ConstantArrays.GetInt(22));
                result = false;
            }
            return result;
        }

        private bool HasValidEncryptionSettings()
        {
            bool isValid = true;
            // Uses the same key string the constructor picks for server licenses, whatever this
            // instance's role.
            string key = StringTable.GetString(38945);
            bool allowVolumeEncryption = false;
            StringCipher.eEncryptionMethod encMethod = StringCipher.GetEncryptionMethod(key, Constants.CurrentRoadEngVersion, allowVolumeEncryption);
            // The encryption method must equal 1 only when the config setting matches the
            // reference text; otherwise the settings count as valid.
            if (string.Equals(ConfigHelper.GetSetting(StringTable.GetString(40951)), StringTable.GetString(38384)))
            {
                if ((int)encMethod != 1)
                    isValid = false;
            }
            return isValid;
        }

        public int DisplayInvalidLicenseDlg(int hWnd)
        {
            int result;
            try
            {
                InvalidLicenseView view = new InvalidLicenseView();
                WindowHelper.ShowDialog(hWnd, view);
                // The dialog's own result is returned, or -1 when showing it failed.
                result = view.Result;
            }
            catch
            {
                MessageBox.Show(LicenseMessages.LicenseErrorSeeErrorsLog, LicenseMessages.LicenseErrorOccurred, MessageBoxButton.OK, (MessageBoxImage)ConstantArrays.GetInt(22));
                result = -1;
            }

            return result;
        }

        public void DisplayProxySettingsView(Window parent)
        {
            var view = new Valdetra.Common.Views.ProxySettingsView(Settings.ProxySettings);
            view.Owner = parent;
            var result = view.ShowDialog();
            // The proxy settings are applied and saved only when the dialog returns true.
            if (result.HasValue && result.Value)
            {
                ApplyProxySettings();
                Settings.Save(false);
            }
        }

        /// <summary>
        /// Return product name from the license features
        /// Used by Help About dialog
        /// </summary>
        /// <returns></returns>
        public string DetermineProductNameFromFeatures()
        {
            // Combined feature checks come before the single ones. For example, a string that
            // matches both the concealed and the pro markers must be caught by
            // IsConcealedProFeature before IsConcealedFeature. An empty string falls back to the
            // license product name.
            string featureName = GetFeatureNames();
            string strProductname = string.Empty;

            if (featureName.Length == 0)
            {
                strProductname = QlmLicenseObject.ProductName;
            }
            else if (IsConcealedProFeature(featureName))
            {
                strProductname = QlmLicenseObject.ProductName + StringTable.GetString(32772);
            }
            else if (IsScanProFeature(featureName))
            {
                strProductname = QlmLicenseObject.ProductName + StringTable.GetString(33250);
            }
            else if (IsConcealedUtilitiesFeature(featureName))
            {
                strProductname = QlmLicenseObject.ProductName + StringTable.GetString(33267);
            }
            else if (IsConcealedFeature(featureName))
            {
                strProductname = QlmLicenseObject.ProductName + StringTable.GetString(33232);
            }
            else if (IsScanProUtilitiesFeature(featureName))
            {
                strProductname = StringTable.GetString(33184);
            }
            else if (IsUtilitiesOnlyFeature(featureName))
            {
                strProductname = StringTable.GetString(33215);
            }
            else if (IsHsmFeature(featureName))
            {
                strProductname = StringTable.GetString(33160);
            }
            else
            {
                strProductname = QlmLicenseObject.ProductName;
            }

            return strProductname;
        }

        private bool IsConcealedProFeature(string strFeature)
        {
            // Needs both the concealed marker and a further marker.
            return IsConcealedFeature(strFeature) && strFeature.Contains(StringTable.GetString(39824));
        }

        private bool IsScanProUtilitiesFeature(string strFeature)
        {
            return IsScanProFeature(strFeature) && IsUtilitiesFeature(strFeature);
        }

        private bool IsConcealedUtilitiesFeature(string strFeature)
        {
            return IsConcealedFeature(strFeature) && IsUtilitiesFeature(strFeature);
        }

        private bool IsScanProFeature(string strFeature)
        {
            // True only when both markers occur in the feature string.
            if (strFeature.Contains(StringTable.GetString(39871)))
                return strFeature.Contains(StringTable.GetString(39863));
            return false;
        }

        private bool IsUtilitiesOnlyFeature(string strFeature)
        {
            // Needs three markers: its own, the one shared with the scan check, and the utilities
            // marker.
            if (strFeature.Contains(StringTable.GetString(39929)))
            {
                if (strFeature.Contains(StringTable.GetString(39863)))
                    return IsUtilitiesFeature(strFeature);
            }
            return false;
        }

        private bool IsUtilitiesFeature(string strFeature)
        {
            // Plain substring test, shared by the combined checks above.
            return strFeature.Contains(StringTable.GetString(39840));
        }

        public bool CheckIsActiveLicenseOnMaintenancePlan()
        {
            // Treated as active unless a subscription or connected floating license has a
            // maintenance date before today. No date or a failed query also counts as active.
            bool bRetIsActive = true;

            if (qlmLicense != null)
            {
                bool isConnected = false;
                if (FloatingLicense != null)
                    isConnected = FloatingLicense.IsConnected;

                if (IsSubscription | isConnected)
                {
                    try
                    {
                        string errorReport = string.Empty;
                        DateTime expirationDate = qlmLicense.GetMaintenanceExpiryDate(qlmLicense.DefaultWebServiceUrl, ActivationKey);
                        if (expirationDate != DateTime.MinValue)
                        {
                            DateTime today = DateTime.Today;
                            string dateReport = string.Format(StringTable.GetString(33176), today.ToShortDateString(), expirationDate.ToShortDateString());
                            Log(dateReport, false);

                            // Expiry is compared by date, so a plan that ends today is still
                            // active.
                            if (today > expirationDate)
                            {
                                bRetIsActive = false;
                                errorReport = StringTable.GetString(33064);
                            }
                            else
                            {
                                errorReport = StringTable.GetString(33044);
                            }
                        }
                        else
                        {
                            errorReport = StringTable.GetString(34546);
                        }
                        Log(errorReport, false);
                    }
                    catch (Exception e)
                    {
                        Log(string.Concat(StringTable.GetString(34512), e.Message), false);
                    }
                }
            }

            return bRetIsActive;
        }

        public void LogLicenseProperties()
        {
            string strTimeSimulationConfigMessage = string.Empty;
            string strStoredStatus = string.Empty;
            strStoredStatus = StringTable.GetString(34776);

            strStoredStatus = strStoredStatus + string.Format(StringTable.GetString(34669), IsSubscription);
            strStoredStatus = strStoredStatus + string.Format(StringTable.GetString(34711), RemainingActivations);
            strStoredStatus = strStoredStatus + string.Format(StringTable.GetString(34747), QlmLicenseType);
            strStoredStatus = strStoredStatus + string.Format(StringTable.GetString(34754), WrongProductVersion);
            strStoredStatus = strStoredStatus + string.Format(StringTable.GetString(34804), IsServerLicense);
            strStoredStatus = strStoredStatus + string.Format(StringTable.GetString(34332), EvaluationExpired);

            // Also yields a reason text when no day count exists, but that text is not included in
            // the logged summary.
            int daysToExpiration = GetDaysUntilExpiration(ref strTimeSimulationConfigMessage);

            strStoredStatus = strStoredStatus + string.Format(StringTable.GetString(34305), IsEvaluation);
            strStoredStatus = strStoredStatus + string.Format(StringTable.GetString(34352), qlmLicense.ExpiryDate);
            strStoredStatus = strStoredStatus + string.Format(StringTable.GetString(34384), daysToExpiration);
            strStoredStatus = strStoredStatus + string.Format(StringTable.GetString(34427), IsLicenseValid);
            strStoredStatus = strStoredStatus + string.Format(StringTable.GetString(34414), simulatedDateTime);
            strStoredStatus = strStoredStatus + string.Format(StringTable.GetString(34441), EvaluationRemainingDays);

            Log(strStoredStatus, true);
        }

        public void LogLocalProperties()
        {
            string strStoredStatus = string.Empty;
            strStoredStatus = StringTable.GetString(34623);

            strStoredStatus = string.Concat(strStoredStatus, StringTable.GetString(34601), Environment.MachineName, StringTable.GetString(33737));
            strStoredStatus = string.Concat(strStoredStatus, StringTable.GetString(34650), ComputerName, StringTable.GetString(33737));
            strStoredStatus = string.Concat(strStoredStatus, StringTable.GetString(34639), Environment.UserName, StringTable.GetString(33737));
            strStoredStatus = string.Concat(strStoredStatus, StringTable.GetString(34682), computerId, StringTable.GetString(33737));

            Log(strStoredStatus, true);
        }

        public void Log(string output, bool bPriority = false)
        {
            // Only priority messages are written; calls with bPriority false produce no output.
            if (bPriority)
                Logger.Log(new string[] { output });
        }

        /// <summary>
        /// Number of days until the license expires
        /// </summary>
        /// <param name="strCfgMessage">Reason when the number of days is not available</param>
        /// <returns>-1 if the number of days is not available</returns>
        private int GetDaysUntilExpiration(ref string strCfgMessage)
        {
            // Expiry 10.5 days ahead gives 10, because TimeSpan.Days truncates. A date 1.5 days in
            // the past gives -1, the same value used for not available, and strCfgMessage is not
            // set in that case.
            int iRetNumDays = -1;
            if (IsLicenseValid)
            {
                if (qlmLicense.ExpiryDate != DateTime.MinValue)
                {
                    TimeSpan remaining = qlmLicense.ExpiryDate - DateTime.Now;
                    iRetNumDays = remaining.Days;
                    return iRetNumDays;
                }
                // A valid license without an expiry date and an invalid license each get their own
                // reason text.
                strCfgMessage = StringTable.GetString(34587);
            }
            else
            {
                strCfgMessage = StringTable.GetString(34037);
            }
            return iRetNumDays;
        }

        public bool ReInit(int nMajorVersion)
        {
            bool retStat = false;

            // Only versions from DefaultProductVersion through MaxSupportedProductVersion are
            // loaded. LoadSettings can still throw on malformed version info.
            if (nMajorVersion >= DefaultProductVersion && nMajorVersion <= MaxSupportedProductVersion)
            {
                Log(string.Format(StringTable.GetString(34006), nMajorVersion), true);
                string versionInfo = QlmProductVersion.GetInfoWithMajorVersion(nMajorVersion, false);
                LoadSettings(versionInfo);
                retStat = true;
            }

            return retStat;
        }

        public void Restore()
        {
            // Reloads the default version only when another version is currently loaded.
            if (ProductVersion != DefaultProductVersion)
                ReInit(DefaultProductVersion);
        }

        public virtual void UpdateValidatorFile(bool updatedata = true)
        {
            // The record is always reset. With updatedata false it stays empty, and nothing is
            // saved in this method.
            StoredVersion.Reset();

            if (updatedata)
            {
                StoredVersion.Id = Id;
                StoredVersion.SetValue(qlmLicense.MajorVersion);
                StoredVersion.SetMode(WrongProductVersion);
                Log(string.Format(StringTable.GetString(33982), qlmLicense.MajorVersion, StoredVersion.IsActive()), false);
            }
        }

        public virtual void UpdateValidatorFile(int productversion)
        {
            // Stores an explicit version instead of the library's major version, together with the
            // wrong-version flag.
            StoredVersion.Reset();
            StoredVersion.Id = Id;
            StoredVersion.SetValue(productversion);
            StoredVersion.SetMode(WrongProductVersion);
            Log(string.Format(StringTable.GetString(33839), productversion, StoredVersion.IsActive()), false);
        }

        private bool IsConcealedFeature(string strFeature)
        {
            return strFeature.Contains(StringTable.GetString(34254));
        }

        public bool AppendToErrorMessage(string sErrMsg)
        {
            bool retStat = false;

            // Returns true when the message was added and false when it was already queued.
            // CompareTo uses a culture-sensitive comparison.
            if (listMessages != null)
            {
                foreach (string message in listMessages)
                {
                    retStat = (sErrMsg.CompareTo(message) == 0);
                    if (retStat)
                        break;
                }

                if (!retStat)
                    listMessages.Add(sErrMsg);
            }

            return !retStat;
        }

        public string GetErrorMessageBuffer()
        {
            string msgRet = string.Empty;
            if (listMessages != null)
            {
                if (listMessages.Count <= 0)
                    return msgRet;

                // Reading drains the buffer: the messages are joined with line breaks and the list
                // is cleared.
                msgRet = string.Join(Environment.NewLine, listMessages);
                listMessages.Clear();
            }
            return msgRet;
        }
    }
}
