using BriteVel.Core;

namespace BriteVel.Core.Validators
{
    public class NetworkLicenseValidator : LicenseValidator
    {
        private readonly IMethodSource activationMethods;

        public NetworkLicenseValidator(int instance) : base(instance, true)
        {
            activationMethods = new NetworkMethodSource();

            if (Settings.LicenseType != LicenseTypes.Cloud)
            {
                Settings.LicenseType = LicenseTypes.Cloud;
                Settings.IsModified = true;
            }
        }

        internal override IMethodSource ActivationMethods
        {
            get { return activationMethods; }
        }

        public override bool VerifyLicense()
        {
            return VerifyLicense(LicenseTypes.Cloud);
        }

        public override bool VerifyLicenseAtStartup()
        {
            return VerifyLicenseAtStartup(LicenseTypes.Cloud);
        }
    }
}
