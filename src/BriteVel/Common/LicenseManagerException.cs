/*
 * Exception type for license manager failures, built either from a message alone or from a message
 * wrapping the exception that caused it.
 */
namespace BriteVel.Common
{
    using System;

    public partial class LicenseManagerException : ApplicationException
    {
        public LicenseManagerException(string message) : base(message)
        {
        }

        public LicenseManagerException(string message, Exception exc)
            : base(message, exc)
        {
        }
    }
}
