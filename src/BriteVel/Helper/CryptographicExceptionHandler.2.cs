/*
 * Copies the parts of a CryptographicException into a dictionary the caller supplies, with one
 * string per eParams key, so that callers can show or log each part on its own.
 */
namespace BriteVel.Helper
{
    using System.Collections.Generic;
    using System.Security.Cryptography;

    public static class CryptographicExceptionHandler
    {
        public enum eParams : int
        {
            eHelp = 0,
            eMessage = 1,
            eInnerMessage = 2,
            eSource = 3,
            eStack = 4
        }

        public static void ExtractInfo (CryptographicException exception, ref Dictionary<eParams, string> dict)
        {
            // Clearing first means no entry from an earlier call can linger, and all five keys are
            // then written again.
            dict.Clear();
            dict[eParams.eHelp] = exception.HelpLink;

            var e = exception.InnerException;
            // A missing inner exception is stored as an empty string, but the other values can
            // still be null when the exception has none.
            var str = "";
            if (e != null) 
                str = e.ToString();

            dict[eParams.eInnerMessage] = str;
            dict[eParams.eMessage] = exception.Message;
            dict[eParams.eSource] = exception.Source;
            dict[eParams.eStack] = exception.StackTrace;
        }
    }
}
