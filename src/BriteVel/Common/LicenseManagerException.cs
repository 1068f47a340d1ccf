namespace BriteVel.Common
{
    using System;

    public class LicenseManagerException : ApplicationException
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
