/*
 * Checks licenses as the cloud license type. It passes the instance and true to the base validator
 * and uses server activation methods. Both verification entry points delegate to the base
 * overloads with LicenseTypes.Cloud.
 */
using BriteVel.Core;
using BriteVel.Core.Abstract;
using BriteVel.Core.Methods;

namespace BriteVel.Core.Validators
{
    public class NetworkLicenseValidator : LicenseValidator
    {
        private readonly ILicenseActivationMethods activationMethods;

        public NetworkLicenseValidator(int instance) : base(instance, true)
        {
            activationMethods = new ServerActivationMethods();

            // If the stored license type is not Cloud, it is rewritten to Cloud and saved, so the
            // settings match the type every verify call uses. A setting that is already Cloud
            // skips the save.
            if (Settings.LicenseType != LicenseTypes.Cloud)
            {
                Settings.LicenseType = LicenseTypes.Cloud;
                Settings.Save(false);
            }
        }

        internal override ILicenseActivationMethods ActivationMethods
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
