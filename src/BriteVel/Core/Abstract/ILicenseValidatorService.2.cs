namespace BriteVel.Core.Abstract
{
    /// <summary>
    /// Provides a license validator service.
    /// </summary>
    public interface ILicenseValidatorService
    {
        /// <summary>
        /// Creates a new instance of the license validator.
        /// </summary>
        /// <returns>New instance of the license validator.</returns>
        ILicenseValidator CreateInstance();
    }
}
