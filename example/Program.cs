// A host program as a product uses the library: create the validator, check the licence at
// startup and open the activation dialog when it is not valid.
using System;
using BriteVel.Services;

namespace Example
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            var validator = new LicenseValidatorService().CreateInstance();
            validator.Init(11);
            bool isValid = validator.VerifyLicenseAtStartup();

            Console.WriteLine("VerifyLicenseAtStartup: " + isValid);
            Console.WriteLine("ErrorMessage: " + validator.ErrorMessage);

            if (!isValid)
            {
                validator.DisplayLicenseDlg(0);
            }

            validator.Close();
        }
    }
}
