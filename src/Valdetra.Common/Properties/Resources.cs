// The user-facing texts of the licensing code, in English.
namespace Valdetra.Common.Properties
{
    public static class Resources
    {
        public static string ActivationKeyIsEmpty => "The activation key is empty.";

        public static string AppVersion => "Version {0}";

        public static string CannotGenerateTempKeyErrorMsg => "A temporary key cannot be generated for more than {0} days.";

        public static string CloseAllRoadEng => "Close all RoadEng programs before you return the license.";

        public static string CloudBasedName => "Cloud-based License";

        public static string CouldBasedDescription => "Activate a license key over the Internet.";

        public static string DaysLeft => "days left";

        public static string DialogTitle => "License Manager";

        public static string EncryptionError => "Encryption Error";

        public static string EncryptionIncompatibility => "FIPS mode is on for this computer, but the license manager's encryption setting is not compatible with it.";

        public static string Error => "Error";

        public static string FoundNetworkLicense => "Found {0} network license(s)...";

        public static string IllegalLicenseKey => "The license key is not valid.";

        public static string InvalidLicenseTypeTrialLicenseIsNotCompatible => "Invalid license type: a trial license is not compatible.";

        public static string InvalidProductDefinition => "The product definition is not valid.";

        public static string InvalidStringFormat => "The string is not in a valid format.";

        public static string LicenseKeyRevoked => "The license key has been revoked.";

        public static string LicenseManagerError => "The license manager could not complete the operation.";

        public static string LicenseNotInitialized => "The license is not initialized.";

        public static string LicenseTypeIsNotDefined => "The license type is not defined.";

        public static string NetworkLicenseIsRunning => "This license key is already in use by a network license.";

        public static string NetworkSiteLicenseDescription => "Get a license from a network license server on your site.";

        public static string NetworkSiteLicenseName => "Network / Site License";

        public static string NoInternetConnection => "No Internet connection.";

        public static string NoSupportPeriod => "No support period";

        public static string Offline => "Offline";

        public static string PleaseWaitProgress => "Please wait...";

        public static string ReturnLicense => "Return License";

        public static string ServerLicenseCanBeActivatedOnlyFromTheServerLicenseManager => "A server license can be activated only from the server license manager.";

        public static string ServerLicenseCannotBeActivatedOffline => "A server license cannot be activated offline.";

        public static string SupportPeriod => "Support period:";

        public static string TrialLicenseDescription => "Try the product for a limited time.";

        public static string TrialLicenseName => "Trial License";

        public static string UnableToActivateOffline => "Unable to activate offline.";

        public static string UnableToRetrieveFeatureList => "Unable to retrieve the feature list.";

        public static string UnableToSaveEncryption => "Unable to save the encrypted file {0}.";

        public static string Unknown => "Unknown";

        public static string USBKeyDescription => "Use a license stored on a USB key.";

        public static string UsbKeyName => "USB Key";

        public static string ValidationOnServerFailed => "Validation on the server failed.";

        public static string YouAreConnected => "You are connected.";

        public static string YouAreOffline => "You are offline.";

        public static string YourLicenseExpiredOn => "Your license expired on";

        public static string YourLicenseExpiresOn => "Your license expires on";

        public static string YourLicenseIsActive => "Your license is active.";

        public static string YourLicenseIsPermanent => "Your license is permanent.";
    }
}
