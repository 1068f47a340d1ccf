namespace BriteVel.Common
{
    /// <summary>
    /// Messages of the floating (network) license validator.
    /// CouldNotConnect and CouldNotConnectTheServerActively are parts of the WCF and socket
    /// error texts that tell an unreachable license manager.
    /// </summary>
    internal static class FloatingError
    {
        public const string InvalidIpAddress = "The address of the license server is not valid.";
        public const string ServerNotFound = "The license server could not be found.";
        public const string OnPremiseDirectConnect = "Could not store the network license of {0}.";
        public const string CouldNotFindLicenseAvailable = "Could not find an available network license.";
        public const string CouldNotConnect = "Could not connect to";
        public const string CouldNotConnectTheServerActively = "actively refused";
        public const string LicenseManagerNotRunningOrNoLicenses = "The license manager is not running or has no licenses available.";
    }
}
