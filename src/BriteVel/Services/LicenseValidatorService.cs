/*
 * Hands out one shared LicenseValidator, created for instance 0 on the first CreateInstance call.
 * The static field guarded by the lock means every service object and every thread receives the
 * same validator.
 */
namespace BriteVel.Services
{
    using Core.Abstract;
    using Core.Validators;
    using Helper;
    using System.Security.AccessControl;
    using System.Security.Principal;

    public class LicenseValidatorService : ILicenseValidatorService
    {
        private static LicenseValidator oInstance = null;
        private static readonly object mutex = new object();

        public ILicenseValidator CreateInstance()
        {
            lock (mutex)
            {
                if (oInstance == null)
                {
                    oInstance = new LicenseValidator(0, false);
                }

                return oInstance;
            }
        }

    }
}
