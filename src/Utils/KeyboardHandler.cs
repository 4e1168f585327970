/*
 * Makes the Print key, without modifiers, a hot key of one window and watches that window's
 * messages for it, running the viewmodel's default action on each press. The constructor adds the
 * message hook before registering the key. The static UnregisterHotKey and the instance Dispose
 * undo these two halves separately, and App calls them in that order on exit. The handle and
 * registration flag are static, so they describe only the latest handler.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using CaptureAndTray.Viewmodel;

namespace CaptureAndTray.Utils
{
    /// <summary>
    /// The Print key as a system-wide hot key of a window: it runs the default capture action.
    /// </summary>
    public class KeyboardHandler : IDisposable
    {
        private const int HotKeyId = 2911;
        private const uint VK_SNAPSHOT = 0x2C;
        private const int WM_HOTKEY = 0x0312;

        public static bool _isRegistered;
        private static IntPtr _handle;
        private readonly CameraViewmodel _viewmodel;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll")]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        public KeyboardHandler(Window window, CameraViewmodel viewmodel)
        {
            _viewmodel = viewmodel;
            _handle = new WindowInteropHelper(window).EnsureHandle();
            HwndSource.FromHwnd(_handle).AddHook(HwndHook);
            // Registration fails when another program already holds the Print key; the flag then
            // stays false and only the log records the error code.
            _isRegistered = RegisterHotKey(_handle, HotKeyId, 0, VK_SNAPSHOT);
            if (!_isRegistered)
            {
                AbSettings.G.log("Print key could not be registered! Error " + Marshal.GetLastWin32Error());
            }
        }

        public static void UnregisterHotKey()
        {
            UnregisterHotKey(_handle, HotKeyId);
            _isRegistered = false;
        }

        private IntPtr HwndHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_HOTKEY && wParam.ToInt32() == HotKeyId)
            {
                // A null parameter marks the press as coming from the key, which
                // CaptureCurrentWindow uses to pick the foreground window unless the menu flag is
                // set.
                _viewmodel.DefaultActionCommand.Execute(null);
                handled = true;
            }
            // Setting handled stops further processing of the hot key message; all other messages
            // pass on untouched.
            return IntPtr.Zero;
        }

        public void Dispose()
        {
            HwndSource source = HwndSource.FromHwnd(_handle);
            // FromHwnd gives null once the window is gone, so the hook is only removed while the
            // window exists.
            if (source != null)
            {
                source.RemoveHook(HwndHook);
            }
        }
    }
}
