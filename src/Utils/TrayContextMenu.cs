/*
 * Builds the tray icon's context menu and carries out its commands: toggling the camera icon,
 * opening settings, five capture modes, and closing the application. The constructor sets the
 * captions, adds the items, wires their click handlers, looks up shell window handles once, and
 * then starts a 200 ms timer. On each tick the timer records the last two foreground windows that
 * belong neither to this process nor to the shell, and GetWindowToCapture uses those to pick the
 * window to capture. Each capture item runs the matching command on the camera window's
 * CameraViewmodel.
 */
using System;
using System.Windows;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using AbSettings;
using CaptureAndTray.Controls.Forms;
using Schirmfoto.Utils;
using CaptureAndTray.Controls.Forms.Camera;
using CaptureAndTray.Viewmodel;

namespace CaptureAndTray.Utils
{
    public class TrayContextMenu : ContextMenuStrip
    {
        /// <summary>
        /// The items are static, so every instance shares them; RefreshCaptions rewrites their
        /// texts in place.
        /// </summary>
        private static System.Windows.Forms.ToolStripMenuItem _settingsItem = new ToolStripMenuItem();
        private static System.Windows.Forms.ToolStripMenuItem _showCameraIconItem = new ToolStripMenuItem();
        private static System.Windows.Forms.ToolStripMenuItem _closeItem = new ToolStripMenuItem();
        private static System.Windows.Forms.ToolStripMenuItem _captureCurrentWindowItem = new ToolStripMenuItem();
        private static System.Windows.Forms.ToolStripMenuItem _captureAllDisplaysItem = new ToolStripMenuItem();
        private static System.Windows.Forms.ToolStripMenuItem _captureSpecificDisplayItem = new ToolStripMenuItem();
        private static System.Windows.Forms.ToolStripMenuItem _captureCustomAreaItem = new ToolStripMenuItem();
        private static System.Windows.Forms.ToolStripMenuItem _captureFreehandAreaItem = new ToolStripMenuItem();

        /// <summary>
        /// Created in the constructor and stopped on the first tracking error; nothing shown here
        /// restarts it.
        /// </summary>
        private static System.Threading.Timer _timer;

        /// <summary>
        /// Points at the most recently constructed menu.
        /// </summary>
        public static TrayContextMenu MenuInstance = null;

        /// <summary>
        /// The camera icon window.
        /// </summary>
        private static CameraWindow CameraWindowHandler
        {
            // Read on every access, so each handler uses whatever camera instance C holds at that
            // moment.
            get { return C.CameraInstance; }
        }

        /// <summary>
        /// Assigned only when GetWindowToCapture is called with previousWindow true.
        /// </summary>
        public IntPtr windowToCapture;
        /// <summary>
        /// The timer's thread-pool callback writes these two handles, and GetWindowToCapture reads
        /// them on the caller's thread.
        /// </summary>
        private static IntPtr _previousHandle = IntPtr.Zero;
        private static IntPtr _previousToLastHandle = IntPtr.Zero;
        /// <summary>
        /// Windows owned by this process, such as the menu and the camera icon, are never tracked,
        /// so opening the menu does not displace the window the user was working in.
        /// </summary>
        private static readonly int CurrentProcessId = System.Diagnostics.Process.GetCurrentProcess().Id;

        private IntPtr minimizeHook;
        private IntPtr maximizeHook;

        /// <summary>
        /// Filled once by FindSystemWindowsHandles; any class that is not found leaves its handle
        /// at IntPtr.Zero.
        /// </summary>
        private IntPtr taskBarWnd = IntPtr.Zero;
        private IntPtr sysTrayWnd = IntPtr.Zero;
        private IntPtr trayNotifyWnd = IntPtr.Zero;
        private IntPtr sysPagerWnd = IntPtr.Zero;
        private IntPtr taskBarExWnd = IntPtr.Zero;
        private IntPtr systemWnd = IntPtr.Zero;
        private IntPtr desktopWnd = IntPtr.Zero;
        private IntPtr startWnd = IntPtr.Zero;
        private IntPtr dialogWnd = IntPtr.Zero;
        private IntPtr toolbarWnd = IntPtr.Zero;

        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        public static extern IntPtr SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// A dwFlags value of 0 presses the key and 2 (KEYEVENTF_KEYUP) releases it.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "keybd_event")]
        private static extern bool keybd_event(byte bVk, byte bScan, uint dwFlags, UIntPtr dwExtraInfo);

        [DllImport("user32.dll", EntryPoint = "GetForegroundWindow")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr FindWindowEx(IntPtr parentHandle, IntPtr childAfter, string className, string windowTitle);

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

        [DllImport("user32.dll")]
        private static extern bool IsWindow(IntPtr hWnd);

        public TrayContextMenu()
        {
            MenuInstance = this;
            _settingsItem.Text = Language.Instance.Settings;
            _settingsItem.Image = CaptureAndTray.Properties.Resources.settings;
            _showCameraIconItem.Text = Language.Instance.ShowCameraIcon;
            _showCameraIconItem.Checked = C.ShowCameraIcon;
            _closeItem.Text = Language.Instance.Close;
            _captureCurrentWindowItem.Text = Language.Instance.CaptureCurrentWindow;
            _captureAllDisplaysItem.Text = Language.Instance.CaptureAllDisplays;
            _captureSpecificDisplayItem.Text = Language.Instance.CaptureSpecificMonitor;
            _captureCustomAreaItem.Text = Language.Instance.CaptureCustomArea;
            _captureFreehandAreaItem.Text = Language.Instance.CaptureFreehandArea;

            MenuInstance.Items.Add(_showCameraIconItem);
            MenuInstance.Items.Add(_settingsItem);
            MenuInstance.Items.Add(_captureCurrentWindowItem);
            MenuInstance.Items.Add(_captureAllDisplaysItem);
            MenuInstance.Items.Add(_captureSpecificDisplayItem);
            MenuInstance.Items.Add(_captureCustomAreaItem);
            MenuInstance.Items.Add(_captureFreehandAreaItem);
            MenuInstance.Items.Add(_closeItem);

            _settingsItem.Click += new System.EventHandler(_settingsItem_Click);
            _showCameraIconItem.Click += new System.EventHandler(_showCameraIconItem_Click);
            _closeItem.Click += new System.EventHandler(_closeItem_Click);
            _captureCurrentWindowItem.Click += new System.EventHandler(_captureCurrentWindowItem_Click);
            _captureAllDisplaysItem.Click += new System.EventHandler(_captureAllDisplaysItem_Click);
            _captureSpecificDisplayItem.Click += new System.EventHandler(_captureSpecificDisplayItem_Click);
            _captureCustomAreaItem.Click += new System.EventHandler(_captureCustomAreaItem_Click);
            _captureFreehandAreaItem.Click += new System.EventHandler(_captureFreehandAreaItem_Click);

            FindSystemWindowsHandles();
            // The first tick comes 200 ms after construction, then one every 200 ms on a
            // thread-pool thread.
            _timer = new System.Threading.Timer(TrackForegroundWindow, null, 200, 200);
        }

        /// <summary>
        /// Keeps the last two foreground windows that are neither the system's nor this program's.
        /// </summary>
        private void TrackForegroundWindow(object state)
        {
            // For example, if the foreground goes from window A to the taskbar and then to B, A is
            // stored, the taskbar is skipped, and B arrives: previous becomes B and
            // previous-to-last becomes A.
            try
            {
                IntPtr handle = GetForegroundWindow();
                uint processId;
                GetWindowThreadProcessId(handle, out processId);
                // A handle equal to the current one, IntPtr.Zero (no foreground window) or a shell
                // handle returns early, so the two slots always hold the two most recent distinct,
                // accepted windows.
                if (handle == _previousHandle || processId == CurrentProcessId ||
                    Array.IndexOf(new[] { IntPtr.Zero, taskBarWnd, taskBarExWnd, trayNotifyWnd, sysPagerWnd, toolbarWnd, systemWnd, desktopWnd, startWnd, dialogWnd }, handle) >= 0)
                {
                    return;
                }
                _previousToLastHandle = _previousHandle;
                _previousHandle = handle;
            }
            catch (Exception ex)
            {
                // Any exception disables the timer for good, so tracking stops and the stored
                // handles stay frozen at their last values.
                _timer.Change(Timeout.Infinite, Timeout.Infinite);
                G.log(@"Foreground window cannot be tracked! " + ex);
            }
        }

        /// <summary>
        /// The window to capture: the tracked one, brought to the front, or else the foreground window.
        /// </summary>
        public IntPtr GetWindowToCapture(bool previousWindow)
        {
            // Without previousWindow the current foreground is returned and windowToCapture is
            // left unchanged.
            if (!previousWindow)
            {
                return GetForegroundWindow();
            }
            // If the last tracked window has been closed, the one before it is used instead.
            windowToCapture = IsWindow(_previousHandle) ? _previousHandle : _previousToLastHandle;
            // SetForegroundWindow succeeds only under foreground rules, and this input event helps
            // this process satisfy them.
            keybd_event((byte)Keys.Menu, 0, 0, UIntPtr.Zero); // a press of Alt lets SetForegroundWindow bring the window to the front
            keybd_event((byte)Keys.Menu, 0, 2, UIntPtr.Zero);
            SetForegroundWindow(windowToCapture);
            // The pause gives the window time to come to the front before the caller captures it.
            Thread.Sleep(200);
            return windowToCapture;
        }

        /// <summary>
        /// Re-reads the same Language.Instance strings as the constructor; images, check state and
        /// handlers are left as they are.
        /// </summary>
        public void RefreshCaptions()
        {
            _settingsItem.Text = Language.Instance.Settings;
            _showCameraIconItem.Text = Language.Instance.ShowCameraIcon;
            _closeItem.Text = Language.Instance.Close;
            _captureCurrentWindowItem.Text = Language.Instance.CaptureCurrentWindow;
            _captureAllDisplaysItem.Text = Language.Instance.CaptureAllDisplays;
            _captureSpecificDisplayItem.Text = Language.Instance.CaptureSpecificMonitor;
            _captureCustomAreaItem.Text = Language.Instance.CaptureCustomArea;
            _captureFreehandAreaItem.Text = Language.Instance.CaptureFreehandArea;
        }

        /// <summary>
        /// FindWindow returns only the first top-level window of a given class, so each handle
        /// stands for one window, not all windows of that class.
        /// </summary>
        private void FindSystemWindowsHandles()
        {
            try
            {
                taskBarWnd = FindWindow("Shell_TrayWnd", null);
                taskBarExWnd = FindWindow("Shell_SecondaryTrayWnd", null);
                systemWnd = FindWindow("CabinetWClass", null);
                desktopWnd = FindWindow("SysListView32", null);
                startWnd = FindWindow("WorkerW", null);
                dialogWnd = FindWindow("Dialog", null);
                // The tray handles are looked up as a chain, taskbar, then TrayNotifyWnd, then
                // SysPager, then ToolbarWindow32, and each step runs only if its parent was found.
                if (taskBarWnd != IntPtr.Zero)
                {
                    trayNotifyWnd = FindWindowEx(taskBarWnd, IntPtr.Zero, "TrayNotifyWnd", null);
                    if (trayNotifyWnd != IntPtr.Zero)
                    {
                        sysPagerWnd = FindWindowEx(trayNotifyWnd, IntPtr.Zero, "SysPager", null);
                        if (sysPagerWnd != IntPtr.Zero)
                        {
                            toolbarWnd = FindWindowEx(sysPagerWnd, IntPtr.Zero, "ToolbarWindow32", null);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                G.log(@"Error when looking for system handles! " + ex);
            }
        }

        private void _captureFreehandAreaItem_Click(object sender, EventArgs e)
        {
            // If the camera window's DataContext is not a CameraViewmodel, the click does nothing.
            CameraViewmodel cam = CameraWindowHandler.DataContext as CameraViewmodel;
            if (cam != null)
            {
                // The sleep blocks the UI thread that raised the click.
                Thread.Sleep(1000); //needed to make window disappear
                // Each area and display command receives the camera window as its parameter.
                cam.CaptureFreehandAreaCommand.Execute(CameraWindowHandler);
            }
        }

        private void _captureCustomAreaItem_Click(object sender, EventArgs e)
        {
            CameraViewmodel cam = CameraWindowHandler.DataContext as CameraViewmodel;
            if (cam != null)
            {
                Thread.Sleep(1000); //needed to make window disappear
                cam.CaptureCustomizedAreaCommand.Execute(CameraWindowHandler);
            }
        }

        private void _captureSpecificDisplayItem_Click(object sender, EventArgs e)
        {
            CameraViewmodel cam = CameraWindowHandler.DataContext as CameraViewmodel;
            if (cam != null)
            {
                Thread.Sleep(1000); //needed to make window disappear
                cam.CaptureSpecificMonitorCommand.Execute(CameraWindowHandler);
            }
        }

        private void _captureAllDisplaysItem_Click(object sender, EventArgs e)
        {
            CameraViewmodel cam = CameraWindowHandler.DataContext as CameraViewmodel;
            if (cam != null)
            {
                Thread.Sleep(1000); //needed to make window disappear
                cam.CaptureWholeScreenCommand.Execute(CameraWindowHandler);
            }
        }

        private void _captureCurrentWindowItem_Click(object sender, EventArgs e)
        {
            CameraViewmodel cam = CameraWindowHandler.DataContext as CameraViewmodel;
            if (cam != null)
            {
                // Unlike the other capture items, this one waits 500 ms and passes no parameter.
                Thread.Sleep(500);
                // The flag is set before the command runs, so the command can see that the request
                // came from this menu.
                C.IsFromContextMenu = true;
                cam.CaptureCurrentWindowCommand.Execute(null);
            }
        }

        private void _closeItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Shuts down the WPF application; any exception is logged and the application
                // keeps running.
                System.Windows.Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                G.log("Error on closing camera window! " + ex);
            }
        }

        private void _settingsItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Errors when opening settings are logged, not rethrown.
                TraySettings.ShowSettingsWindow();
            }
            catch (Exception ex)
            {
                G.log("Error on showing settings window for camera! " + ex);
            }
        }

        private void _showCameraIconItem_Click(object sender, EventArgs e)
        {
            try
            {
                // The setting is flipped, saved under "ShowCameraIconEnabled", and then shown in
                // the check mark before the window is hidden or shown.
                C.ShowCameraIcon = !C.ShowCameraIcon;
                G.Sk.SetEntry("ShowCameraIconEnabled", C.ShowCameraIcon);
                _showCameraIconItem.Checked = C.ShowCameraIcon;
                // Because of that order, if changing the visibility throws, the saved setting and
                // the check mark have already changed but the window has not.
                if (!C.ShowCameraIcon)
                {
                    CameraWindowHandler.Visibility = System.Windows.Visibility.Hidden;
                }
                else
                {
                    CameraWindowHandler.Visibility = System.Windows.Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                G.log("Error on setting visibility of camera window! " + ex);
            }
        }
    }
}
