/*
 * Hands out one process-wide LicenseValidator, built lazily on the first request with arguments 0
 * and false. The static lock makes concurrent first calls share one instance instead of each
 * creating their own, and every later call returns that same object.
 */
using BriteVel.Core.Abstract;
using BriteVel.Core.Validators;

namespace BriteVel.Services
{
    public class LicenseValidatorService : ILicenseValidatorService
    {
        #region Members

        private static readonly object ThreadLock = new object();

        private static LicenseValidator _licenseValidator = null;

        #endregion

        #region Methods

        public ILicenseValidator CreateInstance()
        {
            lock (ThreadLock)
            {
                if (_licenseValidator == null)
                    _licenseValidator = new LicenseValidator(0, false);

                return _licenseValidator;
            }
        }

        #endregion
    }
}
