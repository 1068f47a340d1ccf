// Shows a WPF window modally, owned by a native window handle when one is given.
namespace Valdetra.Common.Helpers
{
    using System;
    using System.Windows;
    using System.Windows.Interop;

    public static class WindowInteropHelperEx
    {
        public static void DisplayDialog(int hWnd, Window window)
        {
            if (hWnd != 0)
            {
                new WindowInteropHelper(window).Owner = new IntPtr(hWnd);
            }

            window.ShowDialog();
        }
    }
}
