// Stand-in for the licensing engine, written from its callers; it refuses every key and every web-service call.
using System;

namespace QlmLicenseLib
{
    /// <summary>
    /// What ParseResults read from a reply. NewFloatingSeats starts at -1 ("no change"), Status at STATUS_FAIL.
    /// </summary>
    public class LicenseInfo : ILicenseInfo
    {
        public LicenseInfo()
        {
        }

        public string ActivationKey { get; internal set; } = "";
        public string ComputerKey { get; internal set; } = "";
        public string ErrorMessage { get; internal set; } = "";
        public string InfoMessage { get; internal set; } = "";
        public ELicenseModel LicenseModel { get; internal set; }
        public DateTime NewExpiryDate { get; internal set; } = DateTime.MinValue;
        public string NewFeatures { get; internal set; } = "";
        public int NewFloatingSeats { get; internal set; } = -1;
        public EServerErrorCode ServerErrorCode { get; internal set; }
        public ReturnStatus Status { get; internal set; } = ReturnStatus.STATUS_FAIL;
    }
}
