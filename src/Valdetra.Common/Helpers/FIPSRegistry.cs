// Reads the Windows FIPS algorithm policy from the registry.
namespace Valdetra.Common.Helpers
{
    using Microsoft.Win32;

    public static class FIPSRegistry
    {
        private const string PolicyKey = @"SYSTEM\CurrentControlSet\Control\Lsa\FipsAlgorithmPolicy";

        /// <summary>
        /// Returns the value's text ("1" when FIPS mode is on), or "0" when it cannot be read.
        /// </summary>
        public static string GetFIPSEnabledKey(string valueName)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(PolicyKey))
                {
                    return key?.GetValue(valueName)?.ToString() ?? "0";
                }
            }
            catch
            {
                return "0";
            }
        }
    }
}
