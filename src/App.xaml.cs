/*
 * Starts the tray program. OnStartup builds the camera viewmodel and window and stores the window
 * in C. If another instance already runs, it quits; otherwise it shows the splash, the optional
 * camera icon and the tray icon, binds the Print key and starts CapturingServer before closing the
 * splash. OnExit removes the tray icon and then the hot key. The static update check and logon
 * task share only the settings read through G with startup.
 */
using System;
using System.Net;
using System.Windows;
using AbSettings;
using CaptureAndTray.Controls.Forms;
using CaptureAndTray.Controls.Forms.Camera;
using CaptureAndTray.Model;
using CaptureAndTray.Server;
using CaptureAndTray.Utils;
using CaptureAndTray.Viewmodel;
using Microsoft.Win32.TaskScheduler;

namespace CaptureAndTray
{
    /// <summary>
    /// The tray program: camera icon, tray menu, print key and the capture server for the browser extension.
    /// </summary>
    public partial class App : Application
    {
        private System.Windows.Forms.NotifyIcon _trayIcon;

        private void OnStartup(object sender, StartupEventArgs e)
        {
            // The viewmodel comes first because both the camera window and SingleInstance.Register
            // need it, and the capture commands hide and show the window through C.CameraInstance.
            var viewmodel = new CameraViewmodel();
            C.CameraInstance = new CameraWindow { DataContext = viewmodel };

            // a second start hands over to the running program, which runs its default action
            if (!SingleInstance.Register("Schirmfoto.CaptureAndTray", viewmodel.DefaultActionCommand, C.CameraInstance))
            {
                // The return keeps this second process from creating a tray icon, hot key or
                // server before it exits.
                Shutdown();
                return;
            }

            CaptureSplash.ShowPreloader();
            if (C.ShowCameraIcon)
            {
                C.CameraInstance.Show();
            }

            // The icon is read from a WPF resource stream into a Windows Forms icon; Visible is
            // set last, after text and menu are in place.
            _trayIcon = new System.Windows.Forms.NotifyIcon
            {
                Icon = new System.Drawing.Icon(GetResourceStream(new Uri("/Images/camera.ico", UriKind.Relative)).Stream),
                Text = "Schirmfoto",
                ContextMenuStrip = new TrayContextMenu(),
                Visible = true
            };

            if (C.Instance.UsePrintKey)
            {
                // Both flags are set before the handler is built, and its constructor then
                // overwrites _isRegistered with whether registration really succeeded.
                KeyboardHandler._isRegistered = true;
                C.IsPrintKeyRegistered = true;
                // The hot key is tied to the camera window's handle, which the handler creates
                // even while that window is hidden.
                C.HookInstance = new KeyboardHandler(C.CameraInstance, viewmodel);
            }

            new CapturingServer().StartServer();
            CaptureSplash.CloseForm();

            // A missing DoNotShowIntro setting counts as false, so the intro shows until it is
            // stored as true.
            if (!G.Sk.GetValue("DoNotShowIntro", false))
            {
                new Intro().Show();
            }
        }

        private void OnExit(object sender, ExitEventArgs e)
        {
            // The null checks cover a second instance that shut down before these existed, and a
            // run with the Print key turned off.
            if (_trayIcon != null)
            {
                _trayIcon.Visible = false;
                _trayIcon.Dispose();
            }
            if (C.HookInstance != null)
            {
                // The hot key is released first, and Dispose then detaches the message hook from
                // the same window.
                KeyboardHandler.UnregisterHotKey();
                C.HookInstance.Dispose();
            }
        }

        /// <summary>
        /// Compares the newest version, read from the update address kept in the settings, with this one.
        /// </summary>
        public static void CheckForUpdates(bool silent)
        {
            // An empty or unreachable address, a download error or text that is not a version all
            // end in the catch; silent callers then get only the log entry.
            try
            {
                using (var client = new WebClient())
                {
                    // Trimming drops surrounding white space such as a trailing line break, which
                    // Version would not parse.
                    var newest = new Version(client.DownloadString(G.Sk.GetValue("UpdateAddress", string.Empty)).Trim());
                    // Versions compare part by part: 1.4.0 against 1.3.2 reports the update, while
                    // an equal or lower one shows the up-to-date message only when not silent.
                    if (newest > new Version(G.S.AppVersion))
                    {
                        MessageBox.Show(string.Format(C.L.UpdateAvailable, newest), G.S.AppName);
                    }
                    else if (!silent)
                    {
                        MessageBox.Show(C.L.UpToDate, G.S.AppName);
                    }
                }
            }
            catch (Exception ex)
            {
                G.log("Update check failed! " + ex);
                if (!silent)
                {
                    MessageBox.Show(C.L.UpdateCheckFailed, G.S.AppName);
                }
            }
        }

        /// <summary>
        /// Starts this program when the user logs on, replacing an older task.
        /// </summary>
        public static void SetApplicationTask()
        {
            using (var ts = new TaskService())
            {
                TaskDefinition definition = ts.NewTask();
                definition.RegistrationInfo.Author = "Obrotia";
                // The trigger is limited to the current user's logon.
                definition.Triggers.Add(new LogonTrigger { UserId = System.Security.Principal.WindowsIdentity.GetCurrent().Name });
                // The action runs the executable this process started from.
                definition.Actions.Add(new ExecAction(System.Windows.Forms.Application.ExecutablePath));
                ts.RootFolder.RegisterTaskDefinition("Schirmfoto", definition);
            }
        }
    }
}
