/*
 * Factory contract that returns an ILicenseValidator to callers.
 */
using BriteVel.Core.Validators;

namespace BriteVel.Core.Abstract
{
    public interface ILicenseValidatorService
    {
        ILicenseValidator CreateInstance();
    }
}
