/*
 * Returns the current Windows account name, or the machine name if reading the identity throws.
 */
namespace BriteVel.Helper
{
    using System;
    using System.Security.AccessControl;
    using System.Security.Principal;
    using WinReg = Microsoft.Win32.Registry;

    internal static class SecurityHelper
    {
        public static string GetCurrentUserName()
        {
            try
            {
                var userAccount = WindowsIdentity.GetCurrent();
                return userAccount.Name;
            }
            catch
            {
                return Environment.MachineName;
            }
        }
    }
}
