/*
 * Adds a Window extension that removes the minimize and maximize buttons by clearing their bits in
 * the native window style through user32.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows.Interop;

namespace fennevia.AFM.ServerAdmin
{
    static class WindowExtensions
    {
        private const Int32 GWL_STYLE = -16;
        private const Int32 WS_MAXIMIZEBOX = 0x10000;
        private const Int32 WS_MINIMIZEBOX = 0x20000;

        [DllImport("user32.dll")]
        internal static extern Int32 SetWindowLong(IntPtr hwnd, Int32 index, Int32 value);

        [DllImport("user32.dll")]
        internal static extern Int32 GetWindowLong(IntPtr hwnd, Int32 index);

        /// <summary>
        /// The handle is zero until the native window exists, so call this after the window's
        /// source is initialised. The mask clears only the two button bits and keeps every other
        /// style bit.
        /// </summary>
        internal static void HideMinimizeAndMaximizeButtons(this System.Windows.Window window)
        {
            IntPtr hwnd = new WindowInteropHelper(window).Handle;
            var currentStyle = GetWindowLong(hwnd, GWL_STYLE);

            SetWindowLong(hwnd, GWL_STYLE, currentStyle & ~WS_MAXIMIZEBOX & ~WS_MINIMIZEBOX);
        }
    }
}
