/*
 * Extension method that uses user32 to read a window's style value at index -16, clear two bits
 * and write the result back.
 */
namespace fennevia.AFM.Client
{
    using System;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interop;

    internal static class WindowBehavior
    {
        [DllImport("user32.dll")]
        internal static extern int SetWindowLong(IntPtr hwnd, int index, int value);

        [DllImport("user32.dll")]
        internal static extern int GetWindowLong(IntPtr hwnd, int index);

        internal static void HideMinimizeAndMaximizeButtons(this Window window)
        {
            // The handle is zero until the native window exists, so callers must run this after
            // the window has been created.
            var hwnd = new WindowInteropHelper(window).Handle;

            var currentStyle = GetWindowLong(hwnd, -16);

            SetWindowLong(hwnd, -16, (int)(currentStyle & ~0x20000L & ~0x10000L));
        }
    }
}
