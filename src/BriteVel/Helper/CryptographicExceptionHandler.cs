/*
 * Flattens a CryptographicException into a dictionary keyed by eParams, holding the help link,
 * message, inner exception text, source and stack trace.
 */
namespace BriteVel.Helper
{
    using System.Collections.Generic;
    using System.Security.Cryptography;

    public static class CryptographicExceptionHandler
    {
        public enum eParams
        {
            eHelp,
            eMessage,
            eInnerMessage,
            eSource,
            eStack
        }

        /// <summary>
        /// Clears the caller's dictionary first, so any existing entries are lost, then adds each
        /// key exactly once. Inner exception text is empty rather than null when there is no inner
        /// exception, but the other values may be null.
        /// </summary>
        public static void ExtractInfo(CryptographicException exception, ref Dictionary<eParams, string> dict)
        {
            dict.Clear();

            dict.Add(eParams.eHelp, exception.HelpLink);
            var ex = exception.InnerException;

            string strInnerMessage = "";
            if (ex != null)
            {
                strInnerMessage = ex.ToString();
            }

            dict.Add(eParams.eInnerMessage, strInnerMessage);
            dict.Add(eParams.eMessage, exception.Message);
            dict.Add(eParams.eSource, exception.Source);
            dict.Add(eParams.eStack, exception.StackTrace);
        }
    }
}
