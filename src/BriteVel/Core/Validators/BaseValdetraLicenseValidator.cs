/*
 * Validates, activates and deactivates software licenses through a QLM license object. It keeps
 * the keys and license type in a persisted LicenseSettings record and the last activated product
 * version in a LicenseVersion record. CreateInstance loads those records and sets options on the
 * license object; Init then builds a connection string, defines the product and keys, and resets
 * settings when the computer or instance no longer matches. Startup verification dispatches on the
 * stored type: network licenses go to a FloatingLicenseValidator, trial, offline and cloud
 * licenses go through ValidateLicense and optional server checks, and dongles pass at once.
 * Activation paths contact the web service, parse the reply, validate the returned key locally and
 * only then store keys, overwriting the shared flags and errorMessage.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Collections.Generic;
using QlmLicenseLib;
using System.Windows;

using Valdetra.Common.Data;
using Valdetra.Common.Helpers;
using Valdetra.Common.Views;
using BriteVel.Views;
using BriteVel.Data;
using BriteVel.Common;
using BriteVel.Core.Abstract;
using BriteVel.Core.Methods;
using BriteVel.Helper;

namespace BriteVel.Core.Validators
{
	/// <summary>
	/// Holds one license instance identified by Id, with state split between this object and the
	/// persisted Settings and StoredVersion records. The protected license property is read by
	/// almost every member and is not assigned in this class, so it has to hold a QlmLicense before
	/// CreateInstance sets options on it.
	/// </summary>
	public class BaseValdetraLicenseValidator
	{
		/// <summary>
		///     Product version to use in case there's no active license.
		/// </summary>
		public int DefaultProductVersion;
        public int NumOfBorrowLicenseDays { get; set; } = 14; // Number of days requested when borrowing a license for offline use

		public static bool FIPSCompatibilityError;
		/// <summary>
		/// Taken from the first field of the product definition, and only when
		/// DefaultProductVersion was still zero or negative at that moment.
		/// </summary>
		private int iQlmProductId;
		protected bool isEvaluation;
		protected bool evaluationExpired;
		protected bool wrongProductVersion;
		/// <summary>
		/// Shared outcome flags: validation, activation, startup and key-deletion paths overwrite
		/// them, so they reflect whichever of those calls ran last.
		/// </summary>
		private bool mNeedsActivation;
		private bool mIsLicenseValid;
		/// <summary>
		/// Filled by GetRemainingActivations after an online activation or an online startup check;
		/// set to 0 when that server call throws.
		/// </summary>
		private int remainingActivations;
		/// <summary>
		/// Compared with the current UTC time in VerifyDate: only a value less than one day old
		/// counts as current, so the unset DateTime.MinValue does not.
		/// </summary>
		private DateTime serverDate;
		/// <summary>
		/// Reset to DateTime.MinValue at the end of every Init(string) and written out by
		/// LogLicenseProperties.
		/// </summary>
		internal DateTime dtRenewalExpiry;
		/// <summary>
		/// The three dongle date parts are combined by GetDongleMaintenanceDate, which builds a
		/// date only when all of them are positive.
		/// </summary>
		protected short dongleMaintenanceEndYear;
		protected short dongleMaintenanceEndMonth;
		protected short dongleMaintenanceEndDay;
		/// <summary>
		/// Returned as-is by GetIsDongleInitialized.
		/// </summary>
		protected bool dongleIsInitialized;
		/// <summary>
		/// Reused by GetFeatureNames and GetFeatures; each call replaces its contents with
		/// SetFeatures before reading EnabledFeatures.
		/// </summary>
		private readonly ProductFeatures productFeatures = new ProductFeatures();

        /// <summary>
        /// Holds the latest message from validation, server checks or activation; ValidateLicense
        /// overwrites it with the library's reply text even when the key is valid.
        /// </summary>
        private string errorMessage = string.Empty;
		/// <summary>
		/// Set to the sixth field of the product definition by ParseAndDefineProduct and exposed as
		/// ProductCode.
		/// </summary>
		private string productId = string.Empty;

        /// <summary>
        ///   The current QLM product version (each RoadEng version has a corresponding product in the QLM).
        /// </summary>
        /// <value>
        /// The version.
        /// </value>
        public int ProductVersion => license?.MajorVersion ?? -1;

        /// <summary>
        /// The associated QLM license object
        /// </summary>
        protected QlmLicense license { get; set; }

        /// <summary>
        /// Passed as the version argument when creating temporary keys and when asking the server
        /// whether this computer is illegal.
        /// </summary>
        private readonly string QlmVersion = "17.1.23270.1";

        /// <summary>
        /// Instance number chosen in CreateInstance; it keys the Settings and StoredVersion
        /// records, and a mismatch with Settings.Id makes Init reset the settings.
        /// </summary>
        public int Id { get; private set; }

		private string computerId = string.Empty;
		/// <summary>
		/// A value of -1 means no remaining evaluation days are known. Each ValidateLicense call
		/// resets it, and only an unexpired evaluation sets it.
		/// </summary>
		protected int evaluationRemainingDays = -1;
        /// <summary>
        /// Fixed email argument for every key generated by CreateTempLicenseKey.
        /// </summary>
        private readonly string TempPassEmailAddress = "temp@vendor.example";
        /// <summary>
        /// CreateTempLicenseKey throws for any larger request, so 180 is accepted and 181 is
        /// rejected.
        /// </summary>
        private readonly int MaxTempNumOfDays = 180; // Maximum number of days allowed for a generated temporary key
        
        /// <summary>
        /// Gets the evaluation remaining days.
        /// </summary>
        /// <value>
        /// The evaluation remaining days.
        /// </value>
        public int EvaluationRemainingDays => evaluationRemainingDays;

        /// <summary>
        /// Gets the number of licenses.
        /// </summary>
        /// <value>
        /// The number of licenses.
        /// </value>
        public int NumberOfLicenses => Settings?.NumOfSeats ?? 0;

		/// <summary>
		/// Gets the remaining activations.
		/// </summary>
		/// <value>
		/// The remaining activations.
		/// </value>
		public int RemainingActivations => remainingActivations;

		/// <summary>
		///     Gets the server port.
		/// </summary>
		public int ServerPort {
			// Settings must already be loaded by CreateInstance; before that both accessors
			// dereference null.
			get {
				return Settings.ServerPort;
			}
			// Each assignment is persisted at once through Save(false).
			set {
				Settings.ServerPort = value;
				Settings.Save(false);
			}
		}

        /// <summary>
        /// CreateInstance adds one false entry per LicenseTypes value, so IsLicenseValidated throws
        /// KeyNotFoundException if called earlier. Startup verification sets an entry to true when
        /// that type was attempted, whatever the result.
        /// </summary>
        private readonly Dictionary<LicenseTypes, bool> licenseValidationMap = new Dictionary<LicenseTypes, bool>();

        /// <summary>
        ///     Gets the max supported product version.
        /// </summary>
        /// <value>
        ///     The max supported product version.
        /// </value>
        public int MaxSupportedProductVersion => DefaultProductVersion + Constants.VersionSupportRange;

		/// <summary>
		///     Gets the license activation status.
		/// </summary>
		/// <value>
		///     The license activation status.
		/// </value>
		public int LicenseActivationStatus => (int)license.GetStatus();

		/// <summary>
		///     Gets and sets the user defined borrow-for-offline number of days from (1-365).
		/// </summary>
		public int BorrowNumOfDays {
			// Like ServerPort, each set is saved immediately; StoreOfflineComputer reads this
			// value to date borrowed nodes.
			get { return Settings.BorrowNumOfDays; }
			set { Settings.BorrowNumOfDays = value; Settings.Save(false); }
		}

		/// <summary>
		///     Gets a value indicating whether this is server license.
		/// </summary>
		public bool IsServerLicense { get; private set; }

		/// <summary>
		///     Gets a value indicating whether this instance is evaluation.
		/// </summary>
		/// <value>
		///     <c>true</c> if this instance is evaluation; otherwise, <c>false</c>.
		/// </value>
		public bool IsEvaluation => isEvaluation;

		/// <summary>
		/// Gets a value indicating whether this instance is subscription.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is subscription; otherwise, <c>false</c>.
		/// </value>
		public bool IsSubscription { get; private set; }

		/// <summary>
		/// Gets a value indicating whether the evaluation has expired.
		/// </summary>
		/// <value>
		///   <c>true</c> if the evaluation has expired; otherwise, <c>false</c>.
		/// </value>
		public bool EvaluationExpired => evaluationExpired;

        /// <summary>
        ///     Gets a value indicating whether this validator needs activation.
        /// </summary>
        public bool NeedsActivation => mNeedsActivation;

        /// <summary>
        /// Gets a value indicating whether the license is valid.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is license valid; otherwise, <c>false</c>.
        /// </value>
        public bool IsLicenseValid => mIsLicenseValid;

		/// <summary>
		/// Gets a value indicating whether product versions mismatch.
		/// </summary>
		public bool WrongProductVersion { get => wrongProductVersion; set => wrongProductVersion = value; }

		/// <summary>
		/// Gets a value indicating whether license should verify online at startup.
		/// </summary>
		public bool VerifyLicenseOnline { get; set; }
        
		/// <summary>
		/// Gets the activation key.
		/// </summary>
		/// <value>
		/// The activation key.
		/// </value>
		public string ActivationKey => Settings?.ActivationKey;

		/// <summary>
		/// Gets the computer key.
		/// </summary>
		/// <value>
		/// The computer key.
		/// </value>
		public string ComputerKey => Settings?.ComputerKey;

		/// <summary>
		/// Gets or sets the last error message.
		/// </summary>
		/// <value>
		/// The error message.
		/// </value>
		public string ErrorMessage { get => errorMessage; set => errorMessage = value; }

		/// <summary>
		/// Gets the machine computer identifier.
		/// </summary>
		public string ComputerId => computerId;

		/// <summary>
		/// Gets the computer name.
		/// </summary>
		public string ComputerName { get; private set; }

		/// <summary>
		/// Gets the name of the product.
		/// </summary>
		/// <value>
		/// The name of the product.
		/// </value>
		public string ProductName => license?.ProductName;

		/// <summary>
		/// The sixth comma-separated field of the product definition, readable within the assembly.
		/// </summary>
		internal string ProductCode => productId;

        
        /// <summary>
        ///     Gets and sets the name of the server license as showing in title bar.
        ///     Defualt is "License {N}", where N is the instance number
        /// </summary>
        public string ServerLicenseName {
			// When no name is stored, the default counts up from Id + 1 until LicenseSettings
			// reports the name free; for Id 0 with "License 1" already taken the result is
			// "License 2". The generated name is computed on each read and not saved.
			get {
				string sLicenseName = Settings.ServerLicenseName;
				if (string.IsNullOrEmpty(sLicenseName)) {
					int idx = Id + 1;
					sLicenseName = "License " + idx.ToString();
					while (Data.LicenseSettings.LicenseNameExist(sLicenseName)) {
						idx++;
						sLicenseName = "License " + idx.ToString();
					}
				}
				return sLicenseName;
			}
			// Saved immediately; an empty value makes the getter fall back to a generated name
			// again.
			set {
				Settings.ServerLicenseName = value;
				Settings.Save(false);
			}
		}

		/// <summary>
		/// Gets or sets the type of the license.
		/// </summary>
		public LicenseTypes QlmLicenseType { get => mlicenseType; internal set => mlicenseType = value; }

        /// <summary>Gets the QLM license object.</summary>
        /// <value>The QLM license object.</value>
        public QlmLicense QlmLicenseObject => license;

        /// <summary>
        /// Gets the floating license.
        /// </summary>
        /// <value>
        /// The floating license.
        /// </value>
		internal FloatingLicenseValidator FloatingLicense => networkValidator;

        /// <summary>
        /// Starts as NotDefined and is replaced from Settings by GetLicenseType, and directly by
        /// the activation paths, Connect and Deactivate.
        /// </summary>
        protected LicenseTypes mlicenseType = LicenseTypes.NotDefined;
		/// <summary>
		/// Created anew by each Init(string), including those triggered by ReInit, so code reached
		/// before the first Init sees null here.
		/// </summary>
		private FloatingLicenseValidator networkValidator = null;

		/// <summary>
		/// Set to client activation methods by CreateInstance; VerifyLicenseAtStartup returns false
		/// for any license type not offered by its Methods list.
		/// </summary>
		internal virtual ILicenseActivationMethods ActivationMethods { get; set; }

		/// <summary>
		/// Replaced rather than modified by ReloadSettings, which disposes the previous object.
		/// </summary>
		internal LicenseSettings Settings { get; private set; }

		/// <summary>
		/// Records the product version and maintenance state of the last activation; Init(int)
		/// prefers this version over the requested one.
		/// </summary>
		internal LicenseVersion StoredVersion { get; private set; }

		/// <summary>
		/// Deduplicated messages collected by AppendToErrorMessage and drained by
		/// GetErrorMessageBuffer.
		/// </summary>
		protected List<string> listMessages = new List<string>();

        /// <summary>
        /// Init writes 3 when the status had reached at least 2 and -2 otherwise, so calling Init
        /// before CreateInstance records -2.
        /// </summary>
        public int iInitStatus = -1; // -1 = not created or destroyed, 0 = creating, 1 = created, 2 = loaded settings, 3 = init complete called, > 0 => initialised
		
		/// <summary>
		/// Gets the license renewal expiry date.
		/// </summary>
		/// <returns></returns>
		private DateTime LicenseRenewalExpiry()
		{
			return dtRenewalExpiry;
		}

		/// <summary>
		/// Setter overload of the renewal expiry; every change is logged at verbose level.
		/// </summary>
		private void LicenseRenewalExpiry(DateTime newExpiry)
		{
			dtRenewalExpiry = newExpiry;
			Log(string.Format("renewal date reset to: {0}", newExpiry), LicenseSettings.LoggingLevel.eLogVerbose);
		}

		public void CreateInstance(int instance = 0, bool isServerLicense = false)
		{
			iInitStatus = 0;									// initially set status to 0
			Id = instance;
			IsServerLicense = isServerLicense;
			// The machine name is sent along with activation and illegality requests.
			ComputerName = Environment.MachineName;

			/// client / server strategy for activation methods in QLM derived from here
			ActivationMethods = new ClientActivationMethods();

			// Key storage and terminal server limits are set before anything else uses the license
			// object; this line dereferences license, so it must already be assigned.
			license.StoreKeysLocation = EStoreKeysTo.eStoreKeys_ToRegistry;
			license.LimitTerminalServerInstances = true;
			iInitStatus = 1;									// set status to 1
			// Dictionary.Add throws on duplicate keys, so calling CreateInstance twice on the same
			// object fails here with ArgumentException.
			foreach (LicenseTypes lic in Enum.GetValues(typeof(LicenseTypes))) {
				licenseValidationMap.Add(lic, false);
			}

			/// only used for logging
			string sFIPSEnabledValue = string.Empty;
			// A failure to read the FIPS key is only logged, and the empty value is logged in its
			// place; initialisation continues.
			try {
				sFIPSEnabledValue = FIPSRegistry.GetFIPSEnabledKey("Enabled");
			} catch (Exception excpFips) {
				Log("Unable to retrieve FIPS registry setting, msg(" + excpFips.Message + ")", LicenseSettings.LoggingLevel.eLogError);
			}
			Log("FIPS setting (" + sFIPSEnabledValue + ")", LicenseSettings.LoggingLevel.eLogInformation);

			StringCipher.eEncryptionMethod eMethod = StringCipher.eEncryptionMethod.eUninitialized;
			try {
				// The encryption setting is looked up under a different product name for server
				// and client instances, and this lookup is asked to initialise encryption, unlike
				// the one in IsEncryptionCompatible.
				string productName = isServerLicense == true ? "NetworkLicenseManager" : "RoadEng";
				bool bPerformEncryptionInit = true;
				eMethod = StringCipher.GetIniEncryptionSetting(productName, Constants.CurrentRoadEngVersion, bPerformEncryptionInit);
				Log(string.Format("encryption setting ({0}) handled", (int)eMethod), LicenseSettings.LoggingLevel.eLogInformation);
			} catch (Exception excp) {
				Log("excp encryption setting: " + excp.Message, LicenseSettings.LoggingLevel.eLogError);
			}

			// Changed is wired to ReloadSettings, so any change notification replaces Settings and
			// StoredVersion with freshly loaded copies.
			Settings = LicenseSettings.Load(instance, isServerLicense);
			Settings.Changed += LicenseSettingsChanged;

			StoredVersion = LicenseVersion.Load(instance);      // version that was activated just before activating again
			iInitStatus = 2;                                    // settings are loaded

			Log(string.Format("validator({0}) initialized", instance), LicenseSettings.LoggingLevel.eLogVerbose);
		}

		private void Init(string strConnection)
		{
			// Status becomes 3 only when CreateInstance had reached 2.
			iInitStatus = iInitStatus >= 2 ? 3 : -2;

			// Expects exactly six pipe-separated fields: product definition, public key, private
			// key, communication key, admin key and web service URL, each trimmed. "a|b|c|d|e|f"
			// splits into six parts and is accepted; five or seven parts throw FormatException.
			string[] parameters = strConnection.Split('|');
			if (parameters.Length == 6) {
				// The product is defined before the keys are assigned to the license object.
				ParseAndDefineProduct(parameters[0].Trim());
				license.PublicKey = parameters[1].Trim();
				license.PrivateKey = parameters[2].Trim();
				license.CommunicationEncryptionKey = parameters[3].Trim();
				license.AdminEncryptionKey = parameters[4].Trim();
				license.DefaultWebServiceUrl = parameters[5].Trim();
			}
			else {
				throw new FormatException(Valdetra.Common.Properties.Resources.InvalidStringFormat);
			}

			// The computer id has to be known before the settings comparisons below.
			GetComputerId();

			// Non-network settings saved for another computer id are discarded; network settings
			// are kept even when the ids differ.
			if (Settings.LicenseType != LicenseTypes.Network && !string.Equals(ComputerId, Settings.ComputerId)) {
				Settings.Reset();
			}

			// Settings loaded for a different instance number or server flag are relabelled and
			// reset, so keys do not carry over between instances.
			if (Settings.Id != Id || Settings.IsServerLicense != IsServerLicense) {
				Settings.Id = Id;
				Settings.IsServerLicense = IsServerLicense;
				Settings.Reset();
			}

			// Has to exist before GetLicenseType, which writes the stored IP address and port into
			// it.
			networkValidator = new FloatingLicenseValidator(this);

			GetLicenseType();

			LoadProxySettings();

			// check if config file exists in nlm dir and connect
			string filepath = LicenseSettings.GetServerLicenseDir() + "\\" + LicenseSettings.configFileName;
			Log("attempting to open " + filepath, LicenseSettings.LoggingLevel.eLogVerbose);
			try {
				// Reads the IP and port attributes of the first server element in the config file
				// of the server license directory and connects. A missing file, missing attribute
				// or unparsable port ends in the catch below with only a verbose log entry.
				FileStream fs = new FileStream(filepath, FileMode.Open, FileAccess.Read);
				XmlReader reader = XmlReader.Create(fs);
				reader.MoveToContent();
				reader.ReadToDescendant("server");
				Connect(reader["IP"], int.Parse(reader["port"]));
				fs.Close();
			}
			catch (Exception e) {
				Log("failed opening: " + filepath + " - excp: " + e.Message, LicenseSettings.LoggingLevel.eLogVerbose);
			}

			// Clears the renewal expiry so no value survives a reinitialisation.
			LicenseRenewalExpiry(DateTime.MinValue);
		}

		public void Init(int nRequestedMajorVersionNumber)
		{
			iInitStatus = iInitStatus >= 2 ? 3 : -2;

			// DefaultProductVersion is adopted from the request only while it is at or below the
			// minimum version constant, so the first Init fixes it and later calls keep it.
			if (DefaultProductVersion <= Constants.MinRoadEngVersion) {
				DefaultProductVersion = nRequestedMajorVersionNumber;
                /// set logging level based on the major version number
                LicenseSettings.SetLoggingLevel(DefaultProductVersion);
			}

			/// storedversion - version that was activated just before activating again
			string sConnectionString = string.Empty;
			// A previously activated version wins over the requested one and brings its stored
			// maintenance flag; a stored version of 10 selects the connection string for 10
			// whatever was requested. A stored value of zero or less falls back to the request
			// without maintenance.
			int nActivatedProductVersion = StoredVersion.GetProductVersion();
			if (nActivatedProductVersion > 0) {
				bool isMaint = StoredVersion.GetMaintenance();
				sConnectionString = LicenseValidatorInitializationInfo.GetConnectionString(nActivatedProductVersion, isMaint);
			}
			else {
				sConnectionString = LicenseValidatorInitializationInfo.GetConnectionString(nRequestedMajorVersionNumber, false);
			}

			// An empty connection string skips Init(string) entirely, leaving the product
			// undefined and networkValidator null.
			if (!string.IsNullOrEmpty(sConnectionString)) {
				Init(sConnectionString);
			}
		}

		/// <summary>
		/// Offsets the license object's clock from now by nDays; a negative value moves it back.
		/// Nothing happens while license is null.
		/// </summary>
		public void SetSimulatedDateTime(int nDays)
		{
			if (license is object)
			{
				license.SimulatedDateTime = DateTime.Now + TimeSpan.FromDays(nDays);
			}
		}

		/// <summary>
		/// Credentials and host are applied independently: unset credentials are cleared to empty
		/// strings and an unset host resets the port to 80, so values from an earlier call do not
		/// linger on the license object.
		/// </summary>
		internal void LoadProxySettings()
		{
			ProxySettings proxySettings = Settings.ProxySettings;

			if (proxySettings.IsUserCredentialsSet) {
				license.ProxyDomain = proxySettings.Domain;
				license.ProxyUser = proxySettings.User;
				license.ProxyPassword = proxySettings.Password;
			}
			else {
				license.ProxyDomain = "";
				license.ProxyUser = "";
				license.ProxyPassword = "";
			}

			if (proxySettings.IsHostSet) {
				license.ProxyPort = proxySettings.Port;
				license.ProxyHost = proxySettings.Host;
			}
			else {
				license.ProxyPort = 80;
				license.ProxyHost = "";
			}

			license.UseProxyServer = proxySettings.UseProxyServer;
		}

		/// <summary>
		/// Requires six comma-separated fields; fields 0, 2 and 3 are parsed as integers and fields
		/// 1 and 4 passed as trimmed strings. Field 2 also becomes DefaultProductVersion when that
		/// is not yet positive, which Init(int) normally prevents by setting it first.
		/// </summary>
		private void ParseAndDefineProduct(string strProduct)
		{
			string[] arr = strProduct.Split(',');
			if (arr.Length != 6) {
				throw new FormatException(Valdetra.Common.Properties.Resources.InvalidProductDefinition);
			}
            productId = arr[5].Trim();
            license.DefineProduct(
				arr[0].ParseInt(),
				arr[1].Trim(),
				arr[2].ParseInt(),
				arr[3].ParseInt(),
				arr[4].Trim(),
				productId);
            if (DefaultProductVersion <= 0) {
                DefaultProductVersion = arr[2].ParseInt();
                iQlmProductId = arr[0].ParseInt();
            }
		}

		/// <summary>
		/// Any exception from the unique id lookup falls back to the machine name.
		/// </summary>
		private void GetComputerId()
		{
			try {
				computerId = SystemHelper.GetUniqueComputerId();
			}
			catch {
				computerId = Environment.MachineName;
			}
		}

		/// <summary>
		/// The handler is detached before disposing so the old object stops calling back, and
		/// reattached only after the type has been reread. GetLicenseType writes into
		/// FloatingLicense, so this needs a prior Init.
		/// </summary>
		public void ReloadSettings()
		{
			Settings.Changed -= LicenseSettingsChanged;
			Settings.Dispose();
			Settings = LicenseSettings.Load(Id, IsServerLicense);
			StoredVersion = LicenseVersion.Load(Id);
			GetLicenseType();
			Settings.Changed += LicenseSettingsChanged;
		}

		/// <summary>
		/// Each Changed event reloads both records from storage.
		/// </summary>
		private void LicenseSettingsChanged(object sender, EventArgs e)
		{
			ReloadSettings();
		}

		/// <summary>
		/// Copies the stored type and network endpoint into memory; networkValidator must exist, so
		/// this runs only after Init(string) created it.
		/// </summary>
		private void GetLicenseType()
		{
			mlicenseType = Settings.LicenseType;

			FloatingLicense.ServerIpAddress = Settings.NetworkIpAdress;
			FloatingLicense.ServerPort = Settings.NetworkPort;
		}

		/// <summary>
		/// Persists the in-memory type, a computer id when none is stored and, for network
		/// licenses, the floating server endpoint, then saves both records.
		/// </summary>
		internal void StoreLicenseType()
		{
			Settings.LicenseType = mlicenseType; // might store the same value as it was

			// might store the same value as it was
			if (string.IsNullOrEmpty(Settings.ComputerId))
			{
				Settings.ComputerId = ComputerId;
			}

			if (mlicenseType == LicenseTypes.Network)
			{
				Settings.NetworkIpAdress = FloatingLicense.ServerIpAddress;
				Settings.NetworkPort = FloatingLicense.ServerPort;
			}

			Settings.Save(false);
			StoredVersion.Save();

			// Any non-trial type clears the evaluation flags.
			if (mlicenseType != LicenseTypes.Trial) {
				isEvaluation = false;
				evaluationExpired = false;
			}
		}

        /// <summary>
        /// Validates the license using given online keys.
        /// If client activation key is empty then activation key will be used, 
        /// that means using offline validation.
        /// </summary>
        /// <param name="strActivationKey">The activation key.</param>
        /// <param name="strComputerKey">The computer key.</param>
        /// <returns>True if license is valid, false otherwise</returns>
        private bool ValidateLicense(string strActivationKey, string strComputerKey)
		{
			// Every outcome flag except mNeedsActivation is cleared first, so a failure cannot
			// leave values from an earlier call; CheckLicenseStatus sets them again.
			bool bValid = false;
			isEvaluation = false;
			IsSubscription = false;
			evaluationExpired = false;
			evaluationRemainingDays = -1;
			wrongProductVersion = false;

			// The computer key wins when present; only when it is empty is the activation key
			// validated, which is the offline case. Both empty sets the empty-key message and
			// returns false.
			string strLicenseKey = strComputerKey;

			if (string.IsNullOrEmpty(strLicenseKey))
			{
				strLicenseKey = strActivationKey;
				if (string.IsNullOrEmpty(strLicenseKey))
				{
					errorMessage = Valdetra.Common.Properties.Resources.ActivationKeyIsEmpty;
					Log("activation key is empty", LicenseSettings.LoggingLevel.eLogError);
					return false;
				}
			}

			Log("calling license.ValidateLicenseEx()", LicenseSettings.LoggingLevel.eLogVerbose);
			// The library's reply replaces errorMessage even on success, which is why the log
			// below skips replies containing the thank-you text.
			errorMessage = license.ValidateLicenseEx(strLicenseKey, computerId);

            // Log the error message just in case
            if (!string.IsNullOrEmpty(errorMessage) && !string.IsNullOrWhiteSpace(errorMessage) && !errorMessage.Contains("Thank you")) {
                Log("ValidateLicenseEx errorMessage = " + errorMessage, LicenseSettings.LoggingLevel.eLogError);
            };

			bValid = CheckLicenseStatus();

			// A key whose license type is Activation passes the status check but still needs
			// online activation, so the result turns false and mNeedsActivation is set. Nothing in
			// this method sets mNeedsActivation back to false.
			if (bValid && license.LicenseType == ELicenseType.Activation)
			{
				mNeedsActivation = true;
				Log("license status - needs activation", LicenseSettings.LoggingLevel.eLogInformation);
				bValid = false;
			}

			return bValid;
		}

		/// <summary>
		/// Checks run in order: configuration, internet, activation on the server, revocation and,
		/// for cloud licenses, the illegal-computer check. Each failure sets mNeedsActivation true,
		/// mIsLicenseValid false and a message; only passing all of them flips both flags.
		/// </summary>
		private bool ValidateOnServer()
		{
			if (string.IsNullOrEmpty(license.DefaultWebServiceUrl) || string.IsNullOrEmpty(ActivationKey))
			{
				errorMessage = Valdetra.Common.Properties.Resources.ActivationKeyIsEmpty;
				mNeedsActivation = true;
				mIsLicenseValid = false;
				return false;
			}

			try
			{
				if (!ConnectionCheck.CheckForInternetConnection()) {
					errorMessage = Valdetra.Common.Properties.Resources.NoInternetConnection;
					mNeedsActivation = true;
					mIsLicenseValid = false;
					return false;
				}

				// errorMessage is passed by reference but replaced on failure by the generic
				// server message.
				if (!license.IsLicenseKeyActivated(string.Empty, ActivationKey, computerId, ref errorMessage))
				{
					errorMessage = Valdetra.Common.Properties.Resources.ValidationOnServerFailed;
					mIsLicenseValid = false;
					mNeedsActivation = true;
					return false;
				}

				// A revoked key also wipes the stored activation and computer keys, so the next
				// start needs a fresh activation.
				if (license.IsLicenseKeyRevoked(string.Empty, ActivationKey))
				{
					errorMessage = Valdetra.Common.Properties.Resources.LicenseKeyRevoked;
					mIsLicenseValid = false;
					mNeedsActivation = true;
					DeleteAllKeys();
					return false;
				}

				// Only cloud licenses get the illegal-computer check; trial and offline types skip
				// it.
				if (mlicenseType == LicenseTypes.Cloud)
				{
					string strResult = string.Empty;
					if (!IsLicenseLegal(out strResult)) {
						ILicenseInfo licenseInfo = new LicenseInfo();
						license.ParseResults(strResult, ref licenseInfo, ref errorMessage);
						DeleteAllKeys();
						errorMessage = Valdetra.Common.Properties.Resources.IllegalLicenseKey;
						mIsLicenseValid = false;
						mNeedsActivation = true;

						return false;
					}
				}
			}
			catch (Exception exc)
			{
				// Any exception from the server calls counts as failure and its message becomes
				// errorMessage.
				errorMessage = exc.Message;
				mIsLicenseValid = false;
				mNeedsActivation = true;
				return false;
			}

			mNeedsActivation = false;
			mIsLicenseValid = true;
			return true;
		}

		/// <summary>
		/// The computer key is always cleared, the activation key only when asked. The stored
		/// version record is reset and saved too; mIsLicenseValid drops to false while
		/// mNeedsActivation keeps its value.
		/// </summary>
		public void DeleteAllKeys(bool deleteActivationKey = true)
		{
			if (deleteActivationKey) {
				Settings.ActivationKey = "";
			}

			Settings.ComputerKey = "";
			Settings.Save(false);
			StoredVersion.Reset();
			StoredVersion.Save();
			mIsLicenseValid = false;
		}

		/// <summary>
		/// Activates a key for the given computer id and name and returns the computer key without
		/// storing anything. An exception from the activation call is only logged, leaving sResult
		/// empty so parsing fails below.
		/// </summary>
		public string ActivateKey(string strActivationKey, string strComputerId, string strComputerName)
		{
			if (!ConnectionCheck.CheckForInternetConnection()) {
				throw new LicenseManagerException(Valdetra.Common.Properties.Resources.NoInternetConnection);
			}

			Log(string.Format("network- about to activate license key, productversion({0})", license.MajorVersion), LicenseSettings.LoggingLevel.eLogVerbose);
	
			string sResult = string.Empty;
			try {
				license.ActivateLicenseEx(license.DefaultWebServiceUrl, strActivationKey, strComputerId, strComputerName, license.Version, "", "", ref sResult);
			} catch (Exception exc) {
				string msg = exc.Message;
				Log("exception cloud activating, message: " + msg, LicenseSettings.LoggingLevel.eLogError);
			}

			ILicenseInfo licenseInfo = new LicenseInfo();
			string errorMessage = string.Empty;
			// If parsing fails or yields no computer key, a product-not-found message is queued in
			// the message buffer and whatever ComputerKey holds is returned, possibly empty; any
			// other message is thrown.
			if (license.ParseResults(sResult, ref licenseInfo, ref errorMessage)) {
				if (string.IsNullOrEmpty(licenseInfo.ComputerKey)) {
					if (CheckForProductActivationFailureMessage(errorMessage))
						AppendToErrorMessage(errorMessage);
					else
						throw new LicenseManagerException(errorMessage);
				}
			}
			else {
				if (CheckForProductActivationFailureMessage(errorMessage))
					AppendToErrorMessage(errorMessage);
				else
					throw new LicenseManagerException(errorMessage);
			}
		
			Log(string.Format("1.created license validator, Version={0}", license.MajorVersion), LicenseSettings.LoggingLevel.eLogVerbose);

			return licenseInfo.ComputerKey;
		}


		/// <summary>
		///     Activates the specified activation key provided by user.
		/// </summary>
		/// <param name="strActivationKey">The activation key.</param>
		/// <exception cref="NullReferenceException">license is not created</exception>
		/// <exception cref="LicenseManagerException">Invalid activation key.</exception>
		public void ActivateKey(string strActivationKey)
		{
			// Steps run in order: clear message, null and empty checks, server duplicate check,
			// internet check, online activation, local validation, server-key check, key storage,
			// type detection and save. A throw before key storage leaves the previously stored
			// keys intact.
			ErrorMessage = string.Empty;

			Log("enter ActivateKey", LicenseSettings.LoggingLevel.eLogVerbose);

			if (license == null) {
				throw new NullReferenceException("licensevalidator.activatekey() - license is null, name=" + nameof(license) + ", initstatus=" + iInitStatus);
			
			}

			// first check if activation key empty
			if (string.IsNullOrEmpty(strActivationKey))
			{
				throw new LicenseManagerException(Valdetra.Common.Properties.Resources.ActivationKeyIsEmpty);
			}

			strActivationKey = strActivationKey.Trim();

			// if running on server check for duplication
			if (IsServerLicense)
			{
				// On a server, the same key stored under another instance number is refused; the
				// same instance may reactivate its own key.
				int nOldNetworkId = 0;
				bool bNetKeyExist = false;
				try {
					bNetKeyExist = LicenseSettings.ActivationKeyExist(strActivationKey, out nOldNetworkId);
				}
				catch (Exception exc) {
					throw new LicenseManagerException(exc.Message, exc);
				}

				// if exist and new key id is different raise exception
				if (bNetKeyExist && (Id != nOldNetworkId)) {
					throw new LicenseManagerException(Valdetra.Common.Properties.Resources.NetworkLicenseIsRunning);
				}
			}

			if (!ConnectionCheck.CheckForInternetConnection()) {
				throw new LicenseManagerException(Valdetra.Common.Properties.Resources.NoInternetConnection);
			}

            /// define cloud
            Log("cloud - attempting to activate license", LicenseSettings.LoggingLevel.eLogVerbose);
            string sResult = string.Empty;
            // Activates with this computer's id and machine name.
            license.ActivateLicenseEx("", strActivationKey, computerId, ComputerName, license.Version, "", "", ref sResult);
            Log("attempted to activate license, server response:" + sResult + "\nAttempting to parse.", LicenseSettings.LoggingLevel.eLogVerbose);
            ILicenseInfo licenseInfo = new LicenseInfo();
            string errorMessage = string.Empty;
            // Same rule as the other overload: a product-not-found message is queued and
            // processing continues, any other failure throws.
            if (license.ParseResults(sResult, ref licenseInfo, ref errorMessage)) {
                if (string.IsNullOrEmpty(licenseInfo.ComputerKey)) {
                    Log("Parse success, but licenseInfo.ComputerKey empty" + "\nmessage: " + errorMessage, LicenseSettings.LoggingLevel.eLogVerbose);
                    if (CheckForProductActivationFailureMessage(errorMessage))
                        AppendToErrorMessage(errorMessage);
                    else
                        throw new LicenseManagerException(errorMessage);
                }
                else {
                    Log("Parse success, message: " + errorMessage, LicenseSettings.LoggingLevel.eLogVerbose);
                }
            }
            else {
                Log("Parse failed message: " + errorMessage, LicenseSettings.LoggingLevel.eLogError);
                if (CheckForProductActivationFailureMessage(errorMessage))
                    AppendToErrorMessage(errorMessage);
                else
                    throw new LicenseManagerException(errorMessage);
            }

            Log(string.Format("licensevalidator.activatekey(skey) - license parsed, ver({0})", license.MajorVersion), LicenseSettings.LoggingLevel.eLogVerbose);

            // The new computer key is checked locally. The thrown text is the field set by
            // ValidateLicense, not the local errorMessage from parsing, which shadows it.
            if (!ValidateLicense(strActivationKey, licenseInfo.ComputerKey)) {
                Log("license was invalid, errorMessage: " + this.errorMessage, LicenseSettings.LoggingLevel.eLogError);
                throw new LicenseManagerException(this.errorMessage);
            }

            // verify if serve activation key being used on client machine
            if (GetNumberOfLicenses(strActivationKey) > 0 && !IsServerLicense) {
                try {
                    license.ReleaseLicense(string.Empty, strActivationKey, computerId, ref sResult);
                    ParseResponse(sResult);
                }
                catch { }
                throw new LicenseManagerException(Valdetra.Common.Properties.Resources.ServerLicenseCanBeActivatedOnlyFromTheServerLicenseManager);
            }

            // Old keys are cleared and saved before the new ones are assigned, which also resets
            // the stored version record.
            DeleteAllKeys(true);

            // activation is OK store the license key and its corresponding computer key
            Settings.ActivationKey = strActivationKey;
            Settings.ComputerKey = licenseInfo.ComputerKey;
            Settings.ComputerId = ComputerId;

            // verify license type
            if (QlmLicenseType != LicenseTypes.Offline) {

                licenseInfo = GetLicenseInfo();
                // if activation succeded but failed to retrive license info return trial as default
                if (licenseInfo == null) {
                    mlicenseType = IsEvaluation == true ? LicenseTypes.Trial : LicenseTypes.Cloud;
                }
                else {
                    mlicenseType = licenseInfo.LicenseModel == ELicenseModel.trial ? LicenseTypes.Trial : LicenseTypes.Cloud;
                    isEvaluation = licenseInfo.LicenseModel == ELicenseModel.trial ? true : false;
                }

                // Server instances refuse trial licenses; the in-memory keys are blanked before
                // throwing.
                if (IsServerLicense && IsEvaluation) {
                    Settings.ActivationKey = string.Empty;
                    Settings.ComputerKey = string.Empty;
                    Settings.ComputerId = string.Empty;
                    throw new LicenseManagerException(Valdetra.Common.Properties.Resources.InvalidLicenseTypeTrialLicenseIsNotCompatible);
                }
            }
			Settings.LicenseType = mlicenseType;


			// Runs after the new key is in Settings, because GetRemainingActivations and the
			// customer lookup read ActivationKey from there.
			GetRemainingActivations();
			IQlmCustomerInfo customerInfo = license.GetCustomerInfo(string.Empty, ActivationKey);
			// A missing company or name becomes the Unknown resource text, and the two are joined
			// by a newline with the company first.
			string sCompany = string.IsNullOrEmpty(customerInfo?.Company) ? Valdetra.Common.Properties.Resources.Unknown : customerInfo.Company;
			string sName = string.IsNullOrEmpty(customerInfo?.FullName) ? Valdetra.Common.Properties.Resources.Unknown : customerInfo.FullName;
            string sCustomerInfo = sCompany + "\n" + sName;
            Settings.CustomerInfo = sCustomerInfo;

            // A save result of -1 stops only server instances, which keep their previous flags and
            // queue a message; client instances continue and are marked valid.
            if (Settings.Save(true) == -1) {
				if (IsServerLicense) {
					Log("licensevalidator.activatekey(skey) - license data save failed", LicenseSettings.LoggingLevel.eLogError);
					ErrorMessage = "Failed Save Encryption";
					AppendToErrorMessage(ErrorMessage);
					return;
				}
			}

			mNeedsActivation = false;   // reset needs activation
			mIsLicenseValid = true;
			Log(string.Format("2.created license validator, Version={0}", license.MajorVersion), LicenseSettings.LoggingLevel.eLogVerbose);
		}

		/// <summary>
		/// Validates the offline key at the current version, then reinitialises one major version
		/// higher after each failure until it validates or the maximum is reached; the loop only
		/// moves upward. With ProductVersion 10 and a maximum of 12, versions 10, 11 and 12 are
		/// tried, and failing at 12 restores the default version and throws.
		/// </summary>
		public void ActivateKeyOffline(string strActivationKey, string strComputerKey)
		{
			int nReturn = 0;
			int nMajorVersion = ProductVersion;

			// scroll through the versions up and down until one validates
			// a "versionless" key will validate against any version of roadeng (kludgy, but works)
			do {
				Log(string.Format("activating license for offline use, version ({0})", nMajorVersion), LicenseSettings.LoggingLevel.eLogVerbose);
				// A success stores the keys with an encrypted save and ends the loop.
				if (ValidateLicense(strActivationKey, strComputerKey)) {

					Settings.ActivationKey = strActivationKey;
					Settings.ComputerKey = strComputerKey;
					Settings.ComputerId = ComputerId;
					Settings.Save(true);
					mNeedsActivation = false;
					mIsLicenseValid = true;
					nReturn = 1;
					Log("successfully activated for offline use", LicenseSettings.LoggingLevel.eLogVerbose);
				}
				else if (nMajorVersion < Constants.MaxRoadEngVersion) {
					Log(string.Format("failed to activate offline license at version ({0}), promoting to ({1})", nMajorVersion, nMajorVersion + 1), LicenseSettings.LoggingLevel.eLogVerbose);
					// ReInit fails for a version outside the allowed range or without a connection
					// string; that ends the loop with failure and, unlike the last branch, without
					// calling Restore.
					if (!ReInit(++nMajorVersion)) {
						nReturn = -1;
					}
					else {
						// Short pause between reinitialisation and the next validation attempt.
						System.Threading.Thread.Sleep(100);
					}
				}
				else {
					Restore();
					nReturn = -1;
				}
			}
			while (nReturn == 0);

			if (nReturn < 0) {
				Log("Failed to activate for offline use", LicenseSettings.LoggingLevel.eLogError);
				throw new LicenseManagerException(Valdetra.Common.Properties.Resources.UnableToActivateOffline);
			}

			Log(string.Format("3.created license validator, Version={0}", license.MajorVersion), LicenseSettings.LoggingLevel.eLogVerbose);
		}

		/// <summary>
		/// Validates the key pair once at the current version, refuses server keys on clients and
		/// stores the keys. The type becomes Cloud in memory only; Settings.LicenseType is not
		/// written here.
		/// </summary>
		public void ActivateOfflinePermanentLicense(string strActivationKey, string strComputerKey)
		{
			if (ValidateLicense(strActivationKey, strComputerKey)) {
				// verify if serve activation key being used on client machine
				if (GetNumberOfLicenses(strActivationKey) > 0 && !IsServerLicense) {
					throw new LicenseManagerException(Valdetra.Common.Properties.Resources.ServerLicenseCannotBeActivatedOffline);
				}

				Settings.ActivationKey = strActivationKey;
				Settings.ComputerKey = strComputerKey;
				Settings.ComputerId = ComputerId;
				Settings.Save(true);
				mNeedsActivation = false;
				mIsLicenseValid = true;
				mlicenseType = LicenseTypes.Cloud;
			}
			else {
				throw new LicenseManagerException(Valdetra.Common.Properties.Resources.UnableToActivateOffline);
			}

			Log(string.Format("4.created license validator, Version={0}", license.MajorVersion), LicenseSettings.LoggingLevel.eLogVerbose);
		}


		/// <summary>
		/// Deactivates this instance.
		/// </summary>
		public void Deactivate()
		{
			// The release call sits outside the try, so its exceptions reach the caller; only
			// parsing and key deletion are guarded. Clients keep their activation key and drop
			// only the computer key, while servers clear both.
			string strResult;
			license.ReleaseLicense(string.Empty, ActivationKey, computerId, ComputerKey, out strResult);
			try {
				ParseResponse(strResult);
				DeleteAllKeys(IsServerLicense);
				QlmLicenseType = LicenseTypes.NotDefined;
			}
			catch (Exception exc) {
				Log("parse excp:" + exc.Message, LicenseSettings.LoggingLevel.eLogError);
				// we don't need to alert user with QLM exception because it will happen for network client in the case
				// that the server is shutdown uncleanly
			}
		}

		/// <summary>
		/// Returns the library's reply text, or the exception message when validation throws,
		/// including a null key failing on Trim.
		/// </summary>
		public string IsKeyValid(string strActivationKey)
		{
			try
			{
				return license.ValidateLicense(strActivationKey.Trim());
			}
			catch (Exception ex)
			{
				return ex.Message;
			}
		}

		/// <summary>
		/// The expiry is now plus numOfDays; the generated result is parsed and its activation key
		/// returned, and a parse failure throws with the parser's message. Zero and negative day
		/// counts pass the limit check.
		/// </summary>
		public string CreateTempLicenseKey(int numOfDays)
		{
			if (numOfDays > MaxTempNumOfDays) {
				throw new LicenseManagerException(string.Format(Valdetra.Common.Properties.Resources.CannotGenerateTempKeyErrorMsg, MaxTempNumOfDays));
			}

			string computerKey;
			license.CreateActivationKeyWithExpiryDateEx5(string.Empty, TempPassEmailAddress, license.GetFeatures(), 1, 1, 0, false, QlmVersion, "", "", ""
				,DateTime.Now + TimeSpan.FromDays(numOfDays), numOfDays, false, false, ELicenseModel.permanent, "", out computerKey);

			ILicenseInfo licenseInfo = new LicenseInfo();
			string err = string.Empty;
			if(license.ParseResults(computerKey, ref licenseInfo, ref err)) return licenseInfo.ActivationKey;

			throw new LicenseManagerException(err);
		}

		/// <summary>
		///     Verifies the license.
		/// </summary>
		/// <returns><c>true</c> if license in valid; <c>false</c> otherwise.</returns>
		public virtual bool VerifyLicense()
		{
			// Dispatches on the current in-memory type.
			return VerifyLicense(mlicenseType);
		}

		/// <summary>
		/// Network licenses need networkValidator, which exists only after Init(string). Dongles
		/// pass without any check; NotDefined and any other remaining type set the not-initialised
		/// message and return false.
		/// </summary>
		internal bool VerifyLicense(LicenseTypes licenseType)
		{
			if (licenseType == LicenseTypes.Network)
			{
				return networkValidator != null && networkValidator.VerifyNetworkLicense();
			}
			if (licenseType is LicenseTypes.Trial or LicenseTypes.Offline or LicenseTypes.Cloud)
			{
				return VerifyCloudLicense();
			}
			if (licenseType == LicenseTypes.Dongle)
			{
				return true;
			}

			errorMessage = Valdetra.Common.Properties.Resources.LicenseNotInitialized;
			return false;
		}

		/// <summary>
		/// Verifies the license at startup.
		/// </summary>
		/// <returns></returns>
		public virtual bool VerifyLicenseAtStartup()
		{
            // After a successful startup check the maintenance state is queried only for the log;
            // the result is not kept.
            bool lRetVal = VerifyLicenseAtStartup(mlicenseType);
            if (lRetVal == true)
            {
                bool isCurrentLicenseOnMaint = CheckIsActiveLicenseOnMaintenancePlan();
                Log(string.Format("license maint: {0}", isCurrentLicenseOnMaint), LicenseSettings.LoggingLevel.eLogVerbose);
            }
			return lRetVal;
		}

		/// <summary>
		/// NotDefined clears every flag and asks for activation. A type missing from
		/// ActivationMethods.Methods returns false without touching flags or the message. Otherwise
		/// the type's map entries are marked and the matching check runs; a type outside all
		/// branches throws ArgumentOutOfRangeException.
		/// </summary>
		internal bool VerifyLicenseAtStartup(LicenseTypes licenseType)
		{
			if (licenseType == LicenseTypes.NotDefined)
			{
				isEvaluation = false;
				IsSubscription = false;
				evaluationExpired = false;
				mNeedsActivation = true;
				mIsLicenseValid = false;
				errorMessage = Valdetra.Common.Properties.Resources.LicenseTypeIsNotDefined;

				return false;
			}
			if (ActivationMethods.Methods.All(m => m.LicenseType != licenseType))
			{
				return false;
			}
			if (licenseType == LicenseTypes.Network)
			{
				licenseValidationMap[LicenseTypes.Network] = true;
				return networkValidator != null && networkValidator.VerifyNetworkLicenseAtStartup();
			}
			// Trial, offline and cloud share one check, so all three are marked as validated
			// together.
			if (licenseType is LicenseTypes.Trial or LicenseTypes.Offline or LicenseTypes.Cloud)
			{
				licenseValidationMap[LicenseTypes.Trial] = true;
				licenseValidationMap[LicenseTypes.Offline] = true;
				licenseValidationMap[LicenseTypes.Cloud] = true;
				return VerifyCloudLicenseAtStartup();
			}
			if (licenseType == LicenseTypes.Dongle)
            {
                isEvaluation = false;
                IsSubscription = false;
                evaluationExpired = false;
				mNeedsActivation = false;
				mIsLicenseValid = true;

				return true;
			}

			throw new ArgumentOutOfRangeException(nameof(licenseType));
		}

		private bool VerifyDate()
		{
			return DateTime.UtcNow - serverDate < TimeSpan.FromDays(1);
		}

        /// <summary>
        /// Verify license async.
        /// </summary>
        /// <returns>True if license in valid; false otherwise</returns>
        public Task<bool> VerifyLicenseAtStartupAsync()
		{
			// Runs the synchronous check on the thread pool; flags and messages are written from
			// that thread, so read them after awaiting the task.
			return Task.Run(() => 
			{
				return VerifyLicenseAtStartup();
			});
		}

		/// <summary>
		/// Determines whether the specified license type has been validated.
		/// </summary>
		/// <param name="licenseType">Type of the license.</param>
		public bool IsLicenseValidated(LicenseTypes licenseType)
		{
			// True means the type was attempted at startup, not that it passed.
			return licenseValidationMap[licenseType];
		}

		private bool VerifyCloudLicenseAtStartup()
		{
			// Starts pessimistic so every early return leaves the license invalid and needing
			// activation.
			mNeedsActivation = true;
			mIsLicenseValid = false;
			if (string.IsNullOrEmpty(ActivationKey)) {
				errorMessage = Valdetra.Common.Properties.Resources.ActivationKeyIsEmpty;
				return false;
			}

			// The local check has to pass before any server contact.
			if (ValidateLicense(ActivationKey, ComputerKey)) {
				ILicenseInfo licenseInfo = new LicenseInfo();
				EServerErrorCode code = EServerErrorCode.eNone;
				string validateErrorMessage = string.Empty;
				license.ValidateLicenseOnServerEx2(license.DefaultWebServiceUrl, ActivationKey, ComputerKey, computerId, Environment.MachineName, false, ref licenseInfo, ref code, ref validateErrorMessage);

				// With online verification on, the result comes from ValidateOnServer; otherwise
				// the locally valid license is accepted at once.
				if (VerifyLicenseOnline) {
					if (!ValidateOnServer()) {
						return false;
					}
					GetRemainingActivations();
				}
				else {
                    mNeedsActivation = false;
                    mIsLicenseValid = true;

                    // check overlay phb is activated and run it if not
                    if (ConnectionCheck.CheckForInternetConnection()) {
                        // When the heartbeat check reports true and the internet is reachable,
                        // IsLicenseLegal runs for its logging and server-side record; its result
                        // does not change the return value.
                        if (LicenseSettings.GetLastHB(ProductVersion, "RoadEng")) {
                            Log("phb check", LicenseSettings.LoggingLevel.eLogVerbose);
                            string sResult = string.Empty;
                            IsLicenseLegal(out sResult);
                        }
                    }
				}
			}
			else {
				return false;
			}
			return true;
		}

		private bool IsLicenseLegal(out string sResponse)
		{
			string sUserData = string.Empty;
			string strComputerId = string.Empty;
			try {
				strComputerId = SystemHelper.GetUniqueComputerId();
			}
			catch {
				strComputerId = Environment.MachineName;
			}

			// When LicenseSettings reports forced illegal use for this version, the computer id is
			// replaced with a fixed placeholder for the check.
			if (LicenseSettings.IsUsingForcedIllegalLicense(ProductVersion, "RoadEng"))
				strComputerId = "crud";

			bool retBool = false;
			try
			{
				retBool = license.IsIllegalComputer(license.DefaultWebServiceUrl, ActivationKey, ComputerKey, strComputerId, Environment.MachineName, QlmVersion, out sResponse);
				if (retBool)
				{
					// first record that this license has illegal use first
					Log(string.Format("LicenseValidator::IsLicenseLegal result of illegality check={0}, response={1}", retBool, sResponse), LicenseSettings.LoggingLevel.eLogInformation);
					// On a flagged result the server's user data is read and appended to the
					// response.
					string sData = QlmLicenseObject.GetUserData(string.Empty, ActivationKey, out sUserData);
					Log(string.Format("LicenseValidator::IsLicenseLegal result of sUserData check, data={0}, response={1}", sData, sUserData), LicenseSettings.LoggingLevel.eLogVerbose);
					sResponse = string.Concat(sResponse, sUserData);

					// check if we've already stored it
					string strCheck4lglKey = "*check for Illegal*";
					// The marker is written once: user data already holding it is left alone;
					// otherwise the date, the marker and the computer name are appended to the
					// existing data, separated by dots.
					if (!sData.Contains(strCheck4lglKey))
					{
						string strUtcDate = DateTime.UtcNow.ToShortDateString();	// compatible with xml display format
						bool bOk = QlmLicenseObject.SetUserData(string.Empty, ActivationKey, sData + "." + strUtcDate + "." + strCheck4lglKey + ".computername=" + ComputerName, ref sUserData);
						Log(string.Format("LicenseValidator::IsLicenseLegal result of SetUserData check result={0}, response={1}", bOk, sUserData), LicenseSettings.LoggingLevel.eLogVerbose);
						sResponse = string.Concat(sResponse, sUserData);
					}
				}
			}
			catch (Exception exc)
			{
				Log("LicenseValidator::IsLicenseLegal exception:" + exc.Message, LicenseSettings.LoggingLevel.eLogError);
				sResponse = string.Empty;
				// if exception happens keep it as legal
			}
			return !retBool;
		}

		private bool VerifyCloudLicense()
		{
			// Local-only check used by VerifyLicense; it also refreshes the evaluation and
			// subscription flags through ValidateLicense.
			mIsLicenseValid = ValidateLicense(ActivationKey, ComputerKey);

			return mIsLicenseValid;
		}

		/// <summary>
		/// Reads the server-side record, stamps nodes lacking a register date with now and nodes
		/// lacking an expiry with now plus BorrowNumOfDays (14 gives an expiry two weeks out), then
		/// writes back only nodes whose status is Offline. The passed nodes are modified in place,
		/// including those not offline.
		/// </summary>
		public void StoreOfflineComputer(SynchronizedCollection<ServerNode> nodes)
		{
			ServerLicense serverLicense;
			string lastError;
			serverLicense = ServerLicense.ParseJson(license.GetUserData(license.DefaultWebServiceUrl, ActivationKey, out lastError));
			foreach (var node in nodes) {
				if (node.RegisterDate == DateTime.MinValue) {
					node.RegisterDate = DateTime.Now;
				}

				if (node.ExpiryDate == DateTime.MinValue) {
					node.ExpiryDate = DateTime.Now + TimeSpan.FromDays(BorrowNumOfDays);
				}
			}

			serverLicense.OfflineNodes = nodes.Where(n => n.Status == ServerNodeStatus.Offline).ToArray();
			license.SetUserData(license.DefaultWebServiceUrl, ActivationKey, serverLicense.ToJson(), ref lastError);
		}

		/// <summary>
		/// Returns the offline node list from the server-side record of the current activation key.
		/// </summary>
		public ServerNode[] GetOfflineComputers()
		{
			ServerLicense serverLicense;
			string lastError;
			serverLicense = ServerLicense.ParseJson(license.GetUserData(license.DefaultWebServiceUrl, ActivationKey, out lastError));
			return serverLicense.OfflineNodes;
		}

		/// <summary>
		/// Takes the key as a parameter so it can be checked before it is stored; the seat count is
		/// copied into Settings without saving.
		/// </summary>
		protected int GetNumberOfLicenses(string activationKey)
		{
			ServerLicense serverLicense;
			string lastError;
			serverLicense = ServerLicense.ParseJson(license.GetUserData(license.DefaultWebServiceUrl, activationKey, out lastError));
			Settings.NumOfSeats = serverLicense.NumOfSeats;
			return serverLicense.NumOfSeats;
		}

		/// <summary>
		///     Gets the license summary.
		/// </summary>
		/// <returns>The license summary</returns>
		public string GetLicenseSummary()
		{
			// Checks run in priority order: expired evaluation, running evaluation, dated license,
			// permanent. An evaluation without an expiry date shows its remaining days, such as 12
			// followed by the days-left text.
			if (EvaluationExpired) {
				return Valdetra.Common.Properties.Resources.YourLicenseExpiredOn + " " + license.ExpiryDate.ToShortDateString();
			}

			if (IsEvaluation) {
				if (license.ExpiryDate == DateTime.MinValue)
					return EvaluationRemainingDays + " " + Valdetra.Common.Properties.Resources.DaysLeft;
				return Valdetra.Common.Properties.Resources.YourLicenseExpiresOn + " " + license.ExpiryDate.ToShortDateString();
			}

			if (license.ExpiryDate != DateTime.MinValue) {
				return Valdetra.Common.Properties.Resources.YourLicenseExpiresOn + " " + license.ExpiryDate.ToShortDateString();
			}

			return Valdetra.Common.Properties.Resources.YourLicenseIsPermanent;
		}

		/// <summary>
		///     Gets the customer information.
		/// </summary>
		/// <returns>The customer info</returns>
		public string GetCustomerInfo()
		{
			// An empty stored value falls back to the Unknown resource text.
			string strCustomerInfo = Settings.CustomerInfo;
			if (!string.IsNullOrEmpty(strCustomerInfo)) {
				return strCustomerInfo;
			}
			return Valdetra.Common.Properties.Resources.Unknown;
		}

		/// <summary>
		///     Gets the feature names.
		/// </summary>
		/// <returns>The list of the license feature names</returns>
		public string GetFeatureNames()
		{
			// Network licenses use the floating validator's features, and dongle and undefined
			// types list nothing. Other types are verified locally first, which reruns
			// ValidateLicense and refreshes the shared flags. Any exception returns the resource
			// text.
			try {
				if (QlmLicenseType == LicenseTypes.Network) {
					return string.Join("\n", ProductFeatures.GetFeatureNames(GetFeatures()));
				}
				else if (QlmLicenseType == LicenseTypes.Dongle || QlmLicenseType == LicenseTypes.NotDefined) {
					return "";
				}

				if (!VerifyLicense())
					return "";

				productFeatures.SetFeatures(license.GetFeatures());
				return string.Join("\n", productFeatures.EnabledFeatures.Select(f => f.Name));
			}
			catch {
				return Valdetra.Common.Properties.Resources.UnableToRetrieveFeatureList;
			}
		}

		/// <summary>
		///     Gets the features.
		/// </summary>
		/// <returns></returns>
		public int[] GetFeatures()
		{
			// Same routing as GetFeatureNames but returns numeric values; the network branch sits
			// outside the try, so its exceptions reach the caller.
			if (QlmLicenseType == LicenseTypes.Network) {
				return FloatingLicense.Features;
			}
			else if (QlmLicenseType == LicenseTypes.Dongle || QlmLicenseType == LicenseTypes.NotDefined) {
				return new int[0];
			}

			try {
				if (!VerifyLicense())
					return new int[0];

				productFeatures.SetFeatures(license.GetFeatures());
				return productFeatures.EnabledFeatures.Select(f => f.Value).ToArray();
			}
			catch {
				return new int[0];
			}
		}

		/// <summary>
		/// Gets the license details.
		/// </summary>
		/// <returns></returns>
		public LicenseDetails GetLicenseDetails()
		{
			// A maintenance date before today, including DateTime.MinValue when none was found,
			// shows the no-support text.
			string supportPeriod;
			DateTime supportPeriodEndDate = GetMaintenanceDate();
			if (supportPeriodEndDate < DateTime.Today) {
				supportPeriod = Valdetra.Common.Properties.Resources.NoSupportPeriod;
			}
            else {
                supportPeriod = supportPeriodEndDate.ToShortDateString();
            }

			return new LicenseDetails()
			{
				Id = Id,
				ActivationKey = ActivationKey,
				ExpiryDate = GetLicenseSummary(),
				NumOfSeats = NumberOfLicenses,
				Product = QlmLicenseObject.ProductName,
				ClientInfo = GetCustomerInfo(),
				SupportPeriod = supportPeriod
			};
		}

		/// <summary>
		///     Gets the proxy settings.
		/// </summary>
		/// <returns>Instance of <see cref="ProxySettings" /></returns>
		public ProxySettings GetProxySettings()
		{
			return Settings?.ProxySettings;
		}

		/// <summary>
		///     Sets the proxy settings.
		/// </summary>
		/// <param name="proxySettings">The proxy settings.</param>
		/// <exception cref="NullReferenceException">license is just created</exception>
		public void SetProxySettings(ProxySettings proxySettings)
		{
			// The settings object is replaced, applied to the license object, then saved.
			Settings.ProxySettings = proxySettings;
			LoadProxySettings();
			Settings.Save(false);
		}

		/// <summary>
		/// Gets the license information.
		/// </summary>
		/// <returns></returns>
		private ILicenseInfo GetLicenseInfo()
		{
			// Returns null on any failure; ActivateKey then falls back on IsEvaluation.
			try {
				string licenseName, xml;
				return license.GetLicenseInfo(string.Empty, ActivationKey, false, out licenseName, out xml);
			}
			catch {
				return null;
			}
		}

		private void GetRemainingActivations()
		{
			try {
				remainingActivations = license.GetRemainingActivations(string.Empty, ActivationKey, ref errorMessage);
			}
			catch {
				remainingActivations = 0;
			}
		}

		/// <summary>
		/// Errors while disposing the floating validator are ignored so Settings is still disposed.
		/// </summary>
		public void Close()
		{
			try {
				networkValidator?.Dispose();
			}
			catch (Exception) { }
			Settings.Dispose();
		}

		/// <summary>
		/// Removes the key for the given computer on the server and throws if the reply does not
		/// report success.
		/// </summary>
		public void DeleteActivationKey(string activationKey, string computerIdstr, string computerKey)
		{
			string strResult;
			license.DeleteLicense(string.Empty, activationKey, computerIdstr, computerKey, false, false, out strResult);
			ParseResponse(strResult);
		}

		/// <summary>
		/// Throws when the reply cannot be parsed or its status is not Success; in the second case
		/// the message is whatever the parser left, which may be empty.
		/// </summary>
		private void ParseResponse(string response)
		{
			ILicenseInfo licenseInfo = new LicenseInfo();
			string error = "";
			if (!license.ParseResults(response, ref licenseInfo, ref error)) {
				throw new LicenseManagerException(error);
			}

			if (licenseInfo.Status != ReturnStatus.Success) {
				throw new LicenseManagerException(error);
			}
		}

		/// <summary>
		/// True when the bits of one value are a subset of the other's. For 6 and 4, 6 &amp; 4 is
		/// 4, which equals the second value, so true; for 2 and 4 the AND is 0, matching neither,
		/// so false. A first value of 0 always matches, since 0 &amp; anything is 0.
		/// </summary>
		private bool IsTrue(int nVal1, int nVal2)
		{
			if ((((nVal1 & nVal2) == nVal1) || ((nVal1 & nVal2) == nVal2)))
				return true;
			else
				return false;
		}

		/// <summary>
		/// Only after VerifyConnection yields a license key and server address does it connect,
		/// activate this node, register the license and store Network as the type. The result is
		/// the connection state right after connecting; exceptions give false.
		/// </summary>
		public bool Connect(string ipAddress, int port)
		{
			bool retVal = false;
			try {
				string licenseKey;
				Uri licenseServerUri;
				if (FloatingLicense.VerifyConnection(ipAddress, port, out licenseKey, out licenseServerUri)) {
					FloatingLicense.Connect(licenseServerUri.Host, licenseServerUri.Port);
					FloatingLicense.ActivateNode();
					retVal = FloatingLicense.IsConnected;
					FloatingLicense.AddLicense(licenseServerUri, licenseKey);
					QlmLicenseType = LicenseTypes.Network;
					StoreLicenseType();        // Store the actual license type
				}
			}
			catch { }
			Log(string.Format("result of connection attempt={0}, version={1}", retVal, ProductVersion), LicenseSettings.LoggingLevel.eLogVerbose);
			return retVal;
		}

		/// <summary>
		/// The dialog is refused when FIPS mode is on without AES encryption; otherwise the
		/// activation view is shown modally over the given window handle.
		/// </summary>
		public bool DisplayLicenseDlg(int hWnd = 0)
		{
			if (!IsEncryptionCompatible()) {
				MessageBox.Show(Valdetra.Common.Properties.Resources.EncryptionIncompatibility, Valdetra.Common.Properties.Resources.EncryptionError, MessageBoxButton.OK);
				return false;
			}

			try
			{
				ActivationView activationView = new ActivationView(this);

				WindowInteropHelperEx.DisplayDialog(hWnd, activationView);

				return true;
			}
			catch (Exception exc)
			{
				Log(exc.Message + "\n" + exc.StackTrace, LicenseSettings.LoggingLevel.eLogError);
				MessageBox.Show(Valdetra.Common.Properties.Resources.LicenseManagerError,
					Valdetra.Common.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand);
				return false;
			}
		}

		/// <summary>
		/// Incompatible only when the FIPS registry value is exactly "1" and the configured method
		/// is not AES. The lookup uses the server product name whatever IsServerLicense is, and
		/// does not initialise encryption.
		/// </summary>
		private bool IsEncryptionCompatible()
		{
			bool bCompat = true;
			// Check fips and encryption encompatibility
			string productName = "NetworkLicenseManager";
			bool bPerformEncryptionInit = false;
			StringCipher.eEncryptionMethod eMethod = StringCipher.GetIniEncryptionSetting(productName, Constants.CurrentRoadEngVersion, bPerformEncryptionInit);
			if (FIPSRegistry.GetFIPSEnabledKey("Enabled").Equals("1") && eMethod != StringCipher.eEncryptionMethod.eAes)
				bCompat = false;

			return bCompat;
		}

		/// <summary>
		/// Returns the dialog's result, or -1 after an error box when the dialog cannot be shown.
		/// </summary>
		public int DisplayInvalidLicenseDlg(int hWnd)
		{
			try
			{
				InvalidLicenseView dlg = new InvalidLicenseView();

				WindowInteropHelperEx.DisplayDialog(hWnd, dlg);

				return dlg.ReturnResult;
			}
			catch
			{
				MessageBox.Show(Valdetra.Common.Properties.Resources.LicenseManagerError,
                    Valdetra.Common.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand);
				return -1;
			}
		}

		/// <summary>
		/// Applies whatever Settings.ProxySettings holds when the dialog closes with a true result;
		/// cancelling leaves the license object's proxy unchanged and saves nothing.
		/// </summary>
		public void DisplayProxySettingsView(Window parent)
		{
            Window proxySettings = new ProxySettingsView(Settings.ProxySettings)
            { Owner = parent };

			bool? dialogResult = proxySettings.ShowDialog();

			if (dialogResult.HasValue && dialogResult.Value) {
				LoadProxySettings();
                Settings.Save(false);
            }
		}

		/// <summary>
		/// Checks go from most to least specific and the first match wins; with no features the
		/// plain product name is used. Contains tests substrings of the newline-joined list, so a
		/// name also matches when it occurs inside a longer feature name.
		/// </summary>
		public string DetermineProductNameFromFeatures()
		{
			string strFeatureList = GetFeatureNames();
			string strProductName = string.Empty;

			if (strFeatureList.Length == 0)
			{
				strProductName = QlmLicenseObject.ProductName;
			}
			else if (CheckForRoadEngForestEngineerWithValdetraOptimal(strFeatureList))
			{
				strProductName = QlmLicenseObject.ProductName + " Forest Engineer with Valdetra Optimal";
			}
			else if (CheckForRoadEngForestEngineer(strFeatureList))
			{
				strProductName = QlmLicenseObject.ProductName + " Forest Engineer";
			}
			else if (CheckForCivilEngineerWithOptimal(strFeatureList))
			{
				strProductName = QlmLicenseObject.ProductName + " Civil Engineer with Optimal";
			}
			else if (CheckForCivilEngineer(strFeatureList))
			{
				strProductName = QlmLicenseObject.ProductName + " Civil Engineer";
			}
			else if (CheckForTerrainToolsForestry(strFeatureList))
			{
				strProductName = "Terrain Tools Forestry";
			}
			else if (CheckForTerrain3D(strFeatureList))
			{
				strProductName = "Terrain Tools 3D";
			}
			else if (CheckForValdetraOptimal(strFeatureList))
			{
				strProductName = "Valdetra Optimal";
			}
			else { 
				strProductName = QlmLicenseObject.ProductName;
			}

			return strProductName;
		}

		/// <summary>
		/// Adds the cables requirement on top of CheckForCivilEngineer.
		/// </summary>
		private bool CheckForRoadEngForestEngineer(string sFeaturesList)
		{
			// Pass requires Cable
			bool isOk = CheckForCivilEngineer(sFeaturesList);
			if (isOk)
			{
				isOk = sFeaturesList.Contains("Cables");
			}
			return isOk;
		}

		/// <summary>
		/// Adds the Optimal requirement on top of the cables-based check above.
		/// </summary>
		private bool CheckForRoadEngForestEngineerWithValdetraOptimal(string sFeaturesList)
		{
			bool retVal = CheckForRoadEngForestEngineer(sFeaturesList);
			if (retVal)
			{
				retVal = CheckForOptimal(sFeaturesList);
			}
			return retVal;
		}

		/// <summary>
		/// Requires the Terrain 3D check plus location, heavy and survey features.
		/// </summary>
		private bool CheckForCivilEngineer(string sFeaturesList)
		{
			// Roadeng pass requires 3D Terrain
			bool isOk = CheckForTerrain3D(sFeaturesList);
			if (isOk)
			{
				// Pass requires Location, Heavy and Survey
				isOk = sFeaturesList.Contains("Location") && sFeaturesList.Contains("Heavy") && sFeaturesList.Contains("Survey");
			}
			return isOk;
		}

		/// <summary>
		/// CheckForCivilEngineer plus the Optimal requirement.
		/// </summary>
		private bool CheckForCivilEngineerWithOptimal(string sFeaturesList)
		{
			bool retVal = CheckForCivilEngineer(sFeaturesList);
			if (retVal)
			{
				retVal = CheckForOptimal(sFeaturesList);
			}
			return retVal;
		}

		private bool CheckForTerrain3D(string sFeaturesList)
		{
			// Pass requires 3D terrain and terrain
			return sFeaturesList.Contains("Terrain 3D") && sFeaturesList.Contains("Terrain");
		}

		/// <summary>
		/// Shares the Terrain 3D requirement with CheckForCivilEngineer but needs survey and cables
		/// instead of location and heavy.
		/// </summary>
		private bool CheckForTerrainToolsForestry(string sFeaturesList)
		{
			// Pass requires 3D terrain
			bool isOk = CheckForTerrain3D(sFeaturesList);
			if (isOk)
			{
				// Pass requires Survey and Cables
				isOk = sFeaturesList.Contains("Survey") && sFeaturesList.Contains("Cables");
			}
			return isOk;
		}

		/// <summary>
		/// Does not require 3D terrain, so a list with location, terrain and optimal features
		/// qualifies.
		/// </summary>
		private bool CheckForValdetraOptimal(string sFeaturesList)
		{
			return sFeaturesList.Contains("Location") && sFeaturesList.Contains("Terrain") && CheckForOptimal(sFeaturesList);
		}

		private bool CheckForOptimal(string sFeaturesList)
		{
			return sFeaturesList.Contains("Optimal");
		}
        
		// Discovers whether the license in use actually has maintenance - we check the maintenance plan renewal date.
		public bool CheckIsActiveLicenseOnMaintenancePlan()
		{
			// Queried only when the local license is valid or the floating validator is connected;
			// the result is true only when the server date lies after the current UTC time.
			// MinValue means no plan, and exceptions are logged and give false.
			bool rc = false;
			if (license != null) {
				bool bNetworkConnected = false;
				if (FloatingLicense != null) { bNetworkConnected = FloatingLicense.IsConnected; };
				if (IsLicenseValid | bNetworkConnected) {
					try {
						string sResult = string.Empty;
						DateTime dtMaint = license.GetMaintenancePlanRenewalDate(license.DefaultWebServiceUrl, ActivationKey);
						DateTime dtCurr = DateTime.UtcNow;
						string sDebug = string.Format("checking maintenance plan.\ncurrent date is - {0}\nenddate by activationkey - {1}", dtCurr.ToUniversalTime(), dtMaint.ToUniversalTime());
						Log(sDebug, LicenseSettings.LoggingLevel.eLogVerbose);
						if (dtMaint != DateTime.MinValue) {
							if (dtCurr < dtMaint)
							{
								rc = true;
								sResult = "retrieved maintenance plan is valid";
							}
							else {
								sResult = "retreived maintenance plan, past date";
							}
						}
						else {
							sResult = "retreived no maintenance plan";
						}
						Log(sResult, LicenseSettings.LoggingLevel.eLogVerbose);
					}
					catch (Exception excp) {
						Log("failed retrieving maintenance plan renewal date - excp: " + excp.Message, LicenseSettings.LoggingLevel.eLogError);
					}
				}
			}
			return rc;
		}

		public void LogLicenseProperties()
		{
			string sError = string.Empty;
			// Gathers the current flags, dates and subscription days into one verbose log entry;
			// license has to be set.
			int nDaysRemainingInSub = GetSubscriptionDaysRemaining(ref sError);
			List<string> lines = new List<string>() { "licenseValidator details:",
				string.Format("licencetype: *{0}*", QlmLicenseType), string.Format("isLicenceValid: {0}", IsLicenseValid),
				string.Format("isEvaluation: {0}", IsEvaluation), string.Format("EvalutionRemainingDays: {0}", EvaluationRemainingDays),
				string.Format("ExpiryDate: {0}", license.ExpiryDate), string.Format("needsActivation: {0}", NeedsActivation),
				string.Format("evaluationExpired: {0}", EvaluationExpired), string.Format("isServerLicense: {0}", IsServerLicense),
				string.Format("isSubscription: {0}", IsSubscription), string.Format("SubscriptionDaysRemaining: {0}", nDaysRemainingInSub),
				string.Format("Renewal Expiry: {0}", dtRenewalExpiry), string.Format("product version: {0}", ProductVersion) };
			Log(lines, LicenseSettings.LoggingLevel.eLogVerbose);
		}

		/// <summary>Log level of information.</summary>
		/// <param name="output">what will be written to log file.</param>
		/// <param name="eLogLevel">minimum log level.</param>
		public virtual void Log(string output, LicenseSettings.LoggingLevel eLogLevel)
		{
			Log(new string[] { output }, eLogLevel);
		}

		/// <summary>Log level of information.</summary>
		/// <param name="output">what will be written to log file.</param>
		/// <param name="eLogLevel">minimum log level.</param> 
		public virtual void Log(string[] output, LicenseSettings.LoggingLevel eLogLevel)
		{
			// An entry is written only when its level is at or below the configured level.
			if (eLogLevel <= LicenseSettings.m_eLoggingLevel)
			{
				LicenseSettings.WriteLog(output);
			}
		}

		/// <summary>Log level of information.</summary>
		/// <param name="output">what will be written to log file.</param>
		/// <param name="eLogLevel">minimum log level.</param>
		public virtual void Log(List<string> output, LicenseSettings.LoggingLevel eLogLevel)
		{
			Log(output.ToArray(), eLogLevel);
		}

		private int GetSubscriptionDaysRemaining(ref string error)
		{
			// Whole days until expiry for subscription licenses; an expiry 10.5 days away gives 10
			// because TimeSpan.Days truncates. Otherwise -1 with a reason in error.
			int nRetVal = -1;
			if (IsSubscription)
			{
				if (license.ExpiryDate != DateTime.MinValue)
					nRetVal = (license.ExpiryDate - DateTime.Now).Days;
				else
					error = "permanent license";
			}
			else
				error = "not a cloud-subscription license";

			return nRetVal;
		}

		/// <summary>
		///     Reinit the specified n major version.
		///     coz old methods still available lets use that
		/// </summary>
		/// <param name="nMajorVersion">The n major version.</param>
		/// <returns>bool</returns>
		public bool ReInit(int nMajorVersion)
		{
			bool bRetVal = false;
			// Allowed only from DefaultProductVersion up to the maximum constant; with a default
			// of 10, ReInit(9) returns false without changing anything. A successful call reruns
			// the settings checks and recreates the floating validator.
			if (nMajorVersion >= DefaultProductVersion && nMajorVersion <= Constants.MaxRoadEngVersion) {
				string sConnectionString = LicenseValidatorInitializationInfo.GetConnectionString(nMajorVersion, false);
				if (string.IsNullOrEmpty(sConnectionString)) {
					Log(string.Format("validator version {0} is out of bounds", nMajorVersion), LicenseSettings.LoggingLevel.eLogError);
				}
				else {
					Log(string.Format("reinitializing licensevaldator to version {0}", nMajorVersion), LicenseSettings.LoggingLevel.eLogInformation);
					Init(sConnectionString);
					bRetVal = true;
				}
			}
			return bRetVal;
		}

		/// <summary>
		/// Restores instance to default product version
		/// </summary>
		public void Restore()
		{
			// Does nothing when the current version already equals the default.
			if (ProductVersion != DefaultProductVersion)
				ReInit(DefaultProductVersion);
		}

		public virtual void UpdateValidatorFile(bool updatedata = true)
		{
			// The record is reset first, so with updatedata false it stays empty. Otherwise it
			// records this instance, the current major version, the maintenance state and, if the
			// server answers, the maintenance date; nothing here saves it.
			StoredVersion.Reset();
			if (updatedata)
                {
                    StoredVersion.Id = Id;
                    StoredVersion.SetProductVersion(license.MajorVersion);
                    StoredVersion.SetMaintenance(CheckIsActiveLicenseOnMaintenancePlan());
                    try {
                        StoredVersion.MaintenanceDate = license.GetMaintenancePlanRenewalDate(license.DefaultWebServiceUrl, ActivationKey);
                    }
                    catch { }
				Log
					(string.Format("LicenseValidator.UpdateValidatorFile - updatedata\nSet product version, licenese.MajorVersion={0}\nMaintenance={1}"
					 , license.MajorVersion, StoredVersion.GetMaintenance()), LicenseSettings.LoggingLevel.eLogVerbose);
			}
		}

		public virtual void UpdateValidatorFile(int productversion)
		{
			// Same as the other overload but with an explicit version and no option to leave the
			// record empty.
			StoredVersion.Reset();
			StoredVersion.Id = Id;
			StoredVersion.SetProductVersion(productversion);
			StoredVersion.SetMaintenance(CheckIsActiveLicenseOnMaintenancePlan());
			try {
				StoredVersion.MaintenanceDate = license.GetMaintenancePlanRenewalDate(license.DefaultWebServiceUrl, ActivationKey);
			}
			catch { }
			Log
				(string.Format("LicenseValidator.UpdateValidatorFile - Set product version, productversion={0}\nMaintenance={1}"
				 , productversion, StoredVersion.GetMaintenance()), LicenseSettings.LoggingLevel.eLogVerbose);
		}

		private bool CheckForProductActivationFailureMessage(string message)
		{
			// Product-not-found replies are queued instead of thrown by the activation methods.
			return message.Contains("Could not find product: ");
		}

	#region Helpers ( private methods )
		/// <summary>
		/// Checks the license status and set license validator members accordingly
		/// </summary>
		private bool CheckLicenseStatus()
		{
			bool bValid = false;
			// Checks run in order and the first match decides. For a status of 6, none of 8, 16,
			// 256, 1024, 128 or 32 matches, 4 does and 64 does not, so the license is valid and
			// its remaining days are stored. The evaluation and subscription flags follow the
			// in-memory type, not the status.
			var lStatus = (int)license.GetStatus();
			if (((((IsTrue(lStatus, 8) || IsTrue(lStatus, 16)) || IsTrue(lStatus, 256)) || IsTrue(lStatus, 1024)) || IsTrue(lStatus, 128))) {
				Log("license status- key is invalid", LicenseSettings.LoggingLevel.eLogError);
			}
			else if (IsTrue(lStatus, 32)) {
				wrongProductVersion = true;
				Log(string.Format("license status- wrong product version, license version is {0}", license.MajorVersion), LicenseSettings.LoggingLevel.eLogError);
			}
			else if (IsTrue(lStatus, 4)) {
				isEvaluation = (mlicenseType == LicenseTypes.Trial) ? true : false;
				IsSubscription = (mlicenseType == LicenseTypes.Cloud) ? true : false;
				if (IsTrue(lStatus, 64)) {
					evaluationExpired = true;
					Log("license status - evaluation expired", LicenseSettings.LoggingLevel.eLogInformation);
				}
				else {
					bValid = true;
					evaluationRemainingDays = license.DaysLeft;
				}
			}
			else if (IsTrue(lStatus, 2)) {
				bValid = true;
			}
			return bValid;
		}
	#endregion

        /// <summary>
        /// Returns true when the message was added and false for an exact duplicate.
        /// </summary>
        public bool AppendToErrorMessage(string sErrMsg)
        {
            bool lMatch = false;
            if (listMessages is object)
            {
                foreach (var strMessage in listMessages)
                {
                    lMatch = (string.Compare(sErrMsg, strMessage) == 0);
                    if (lMatch)
                        break;
                }

                if (!lMatch)
                    listMessages.Add(sErrMsg);
            }

            return !lMatch;
        }

        /// <summary>
        /// Returns the buffered messages joined by newlines and empties the buffer, so a second
        /// call gives an empty string.
        /// </summary>
        public string GetErrorMessageBuffer()
        {
            string sErrMessage = string.Empty;

            if (listMessages is not null && listMessages.Count > 0)
            {
                sErrMessage = string.Join(Environment.NewLine, listMessages);
                listMessages.Clear();
            }
            return sErrMessage;
        }

        public void GetEncryptionMethod(ref string method)
        {
            // Builds a diagnostic line from the init status, server flag and encryption state.
            method = "validator init status=(" + iInitStatus + "), IsServer=(" + IsServerLicense + "), encryption init status=(" + StringCipher.bEncryptionInitialized + "), encryption method=(" + StringCipher.EncryptionMethod + ")";
        }

        /// <summary>
        /// Updates the stored maintenance data
        /// </summary>
        public void UpdateValidatorFileMaintenancePlanEndDate(DateTime newEndDate)
        {
            // Updates the in-memory record only.
            StoredVersion.MaintenanceDate = newEndDate;
        }

        /// <summary>
        ///  Function to retrieve maintenance plan date
        /// </summary>
        /// <returns></returns>
        public DateTime GetMaintenanceDate()
        {
            // Network licenses ask the floating validator. Others ask the server first, then fall
            // back to the stored date, and return MinValue when neither has one.
            if (mlicenseType == LicenseTypes.Network) {
                return FloatingLicense.GetMaintenancePlanRenewalDate();
            }

            DateTime dtMaintSupportDate = DateTime.MinValue;
            try {
                dtMaintSupportDate = license.GetMaintenancePlanRenewalDate(license.DefaultWebServiceUrl, ActivationKey);
            }
            catch { }

            if (dtMaintSupportDate != DateTime.MinValue) {
                return dtMaintSupportDate;
            }

            else if (StoredVersion.MaintenanceDate != DateTime.MinValue) {
                return StoredVersion.MaintenanceDate;
            }

            return DateTime.MinValue;
        }

        /// <summary>
        ///  Function to retrieve maintenance plan date
        /// </summary>
        /// <returns></returns>
        public DateTime GetDongleMaintenanceDate()
        {
            DateTime DongleDate = DateTime.MinValue;
            // Invalid combinations such as month 13 make the DateTime constructor throw
            // ArgumentOutOfRangeException.
            if ((dongleMaintenanceEndYear > 0) && (dongleMaintenanceEndMonth > 0) && (dongleMaintenanceEndDay > 0)) {
                DongleDate = new DateTime((int)dongleMaintenanceEndYear, (int)dongleMaintenanceEndMonth, (int)dongleMaintenanceEndDay);
            }

            return DongleDate;
        }

        public bool GetIsDongleInitialized()
        {
            return dongleIsInitialized;
        }
    }
}
