/*
 * Reads each monitor's effective DPI through the Win32 shcore call and turns it into a scale
 * factor. GetHighestScaling repeats this for every screen and keeps the largest factor.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace CaptureAndTray.Utils
{
    public static class DpiHelper
    {
        private const uint MONITOR_DEFAULTTONEAREST = 2;
        private const int MDT_EFFECTIVE_DPI = 0;

        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromPoint(Point point, uint flags);

        [DllImport("shcore.dll")]
        private static extern int GetDpiForMonitor(IntPtr monitor, int dpiType, out uint dpiX, out uint dpiY);

        /// <summary>
        /// The monitor's scaling: 1.0 at 96 dpi.
        /// </summary>
        public static float GetDpiScalingForMonitor(Screen screen)
        {
            // The screen's top-left corner picks its monitor; the nearest-monitor flag still
            // returns one if that point lies on none.
            IntPtr monitor = MonitorFromPoint(screen.Bounds.Location, MONITOR_DEFAULTTONEAREST);
            uint dpiX, dpiY;
            GetDpiForMonitor(monitor, MDT_EFFECTIVE_DPI, out dpiX, out dpiY);
            // Only the horizontal DPI is used; e.g. 144 dpi gives 144 / 96 = 1.5.
            return dpiX / 96f;
        }

        public static float GetHighestScaling()
        {
            return Screen.AllScreens.Max(screen => GetDpiScalingForMonitor(screen));
        }
    }
}
