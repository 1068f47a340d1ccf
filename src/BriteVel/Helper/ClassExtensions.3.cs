namespace BriteVel.Helper
{
    using System;
    using System.Windows;
    using System.Windows.Interop;

    public static class ClassExtensions
    {
        public static int ParseInt(this string strValue)
        {
            return string.IsNullOrEmpty(strValue) ? 0 : Convert.ToInt32(strValue.Trim());
        }

        public static int GethWnd(this Window window)
        {
            var intPtr = new WindowInteropHelper(window).Handle;
            return intPtr.ToInt32();
        }
    }
}
