namespace BriteVel.Helper
{
    using System;
    using System.Windows;
    using System.Windows.Interop;

    public static class ClassExtensions
    {
        public static int ParseInt(this string strValue)
        {
            // This adds the ability to parse string to integer while handling
            // the null values. If a null is passed in it returns 0. This is
            // useful when dealing with non-nullable integers

            if (string.IsNullOrEmpty(strValue))
                return 0;

            return int.Parse(strValue.Trim());
        }

        /// <summary>
        /// True for an IP address or a host name.
        /// </summary>
        public static bool IsValidIpAddress(this string address)
        {
            return Uri.CheckHostName(address) != UriHostNameType.Unknown;
        }

        public static int GethWnd(this Window window)
        {
            var interop = new WindowInteropHelper(window);
            var intPtr = interop.Handle;

            return intPtr.ToInt32();
        }
    }
}
