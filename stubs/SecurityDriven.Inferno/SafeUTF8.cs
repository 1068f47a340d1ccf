// Replacement for the crypto library, written from its callers; it does real authenticated encryption.
using System.Text;

namespace SecurityDriven.Inferno.Utils
{
    /// <summary>
    /// Strict UTF-8: invalid input throws instead of being replaced; no byte-order mark.
    /// </summary>
    public static class SafeUTF8
    {
        private static readonly UTF8Encoding Strict = new UTF8Encoding(false, true);

        public static byte[] GetBytes(string text)
        {
            return Strict.GetBytes(text);
        }

        public static string GetString(byte[] bytes)
        {
            return Strict.GetString(bytes);
        }
    }
}
