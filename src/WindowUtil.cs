/*
 * Holds the screen DPI in two static fields, which stay at 96 until GetDpiByWin32 reads the real
 * values from the screen device context. The overlay uses them to turn WPF units into pixels.
 */
using System;
using System.Runtime.InteropServices;

namespace dorveren
{
    /// <summary>
    /// 窗口辅助:屏幕 DPI
    /// </summary>
    public static class WindowUtil
    {
        /// <summary>
        /// GetDeviceCaps indices for logical pixels per inch, horizontal and vertical.
        /// </summary>
        private const int LOGPIXELSX = 88;
        private const int LOGPIXELSY = 90;

        public static int DpiX = 96;
        public static int DpiY = 96;

        [DllImport("user32.dll")]
        private static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("gdi32.dll")]
        private static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        [DllImport("user32.dll")]
        private static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        /// <summary>
        /// 读取屏幕 DPI 存入 DpiX、DpiY
        /// </summary>
        public static void GetDpiByWin32()
        {
            // A zero window handle gives the device context of the whole screen. It is released
            // after both reads.
            IntPtr hdc = GetDC(IntPtr.Zero);
            DpiX = GetDeviceCaps(hdc, LOGPIXELSX);
            DpiY = GetDeviceCaps(hdc, LOGPIXELSY);
            ReleaseDC(IntPtr.Zero, hdc);
        }
    }
}
