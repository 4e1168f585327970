/*
 * Backs the tray application's settings window, where the user picks the interface language and
 * the default capture action, toggles the print-key hotkey and a scheduled task, opens the log
 * folder, checks for updates and launches the language editor. The static Instance tracks the open
 * window: the constructor sets it, CloseForm clears it, and ShowSettingsWindow refuses to open a
 * second window while it is set. Construction loads hand cursors from the startup folder, checks
 * the radio button that matches the stored default action, and fills the language list. Dragging
 * the header moves the window and swaps between the open-hand and grab-hand cursors.
 */
#region Using Directives

using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using AbFlexTrans;
using AbGui;
using AbSettings;
using CaptureAndTray.Properties;
using CaptureAndTray.Utils;
using CaptureAndTray.Viewmodel;
using Microsoft.Win32.TaskScheduler;

using Cursor = System.Windows.Input.Cursor;
using Cursors = System.Windows.Input.Cursors;
using File = System.IO.File;

#endregion

namespace CaptureAndTray.Controls.Forms
{
    /// <summary>
    ///   Interaction logic for TraySettings.xaml
    /// </summary>
    public partial class TraySettings
    {
        #region Fields

        /// <summary>
        /// Holds the thread created by ShowSettingsWindow; being static, it is shared by every
        /// window instance.
        /// </summary>
        public static Thread mThread;

        #endregion

        #region GetClassName

        /// <summary>
        /// Win32 import that copies the class name of window hWnd into lpClassName, writing at most
        /// nMaxCount characters, and returns the copied length or zero on failure.
        /// </summary>
        [DllImport("USER32.DLL")]
        public static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        #endregion

        #region Properties

        /// <summary>
        /// Set by the constructor and cleared by CloseForm; ShowSettingsWindow reads it as an
        /// already-open guard, and OnMoveWindow and CloseForm act on the window it points to.
        /// </summary>
        public static TraySettings Instance { get; private set; }

        #endregion

        #region Constructors and Destructors

        public TraySettings()
        {
            InitializeComponent();
            // Assigning here means any construction, not only ShowForm, makes this the window that
            // the static members act on.
            Instance = this;
            // A press on the header starts a drag, and leaving the header restores the arrow
            // cursor that the drag may have switched to a hand.
            Header.MouseLeftButtonDown += OnMoveWindow;
            Header.MouseLeave += Header_MouseLeave;
            AdjustLogo(); //just to be sure it works

            ((UserControl) Resources["CursorOpenHand"]).Cursor =
                new Cursor(System.Windows.Forms.Application.StartupPath + "\\openhand.cur");
            ((UserControl) Resources["CursorGrabHand"]).Cursor =
                new Cursor(System.Windows.Forms.Application.StartupPath + "\\grabhand.cur");

            // The two cursors above come from .cur files beside the executable and are stored on
            // UserControl resources so OnMoveWindow can swap them; if a file is missing, the
            // Cursor constructor throws and construction fails.
            CheckAppropriateRadioButton();

            // Clearing first leaves only the entries from GetLanguages; the current language is
            // selected only if it equals one of those items.
            LanguageList.Items.Clear();
            foreach (LanguageInfo info in AbSettings.G.GetLanguages())
            {
                LanguageList.Items.Add(info);
            }
            LanguageList.SelectedItem = AbSettings.G.Language;

            //necessary to bind language to labels via binding / ressource

            DataContext = FindResource("static_C");

            // For a year Y and an application version V, the label reads "Y (V)".
            VersionNr.Text = string.Format("{0} ({1})", AbSettings.G.S.Year, AbSettings.G.S.AppVersion);
        }

        private void Header_MouseLeave(object sender, MouseEventArgs e)
        {
            Cursor = Cursors.Arrow;
        }

        private void AdjustLogo()
        {
            // German gets the splash image and other languages the English logo; if the language
            // check throws, the splash image is used instead.
            try
            {
                if (C.L.IsGerman())
                {
                    SFLogo.Source = new BitmapImage(new Uri("/Images/splash_schirmfoto.png", UriKind.Relative));
                }
                else
                {
                    SFLogo.Source = new BitmapImage(new Uri("/Images/logo_schirmfoto_en.png", UriKind.Relative));
                }
            }
            catch (Exception)
            {
                SFLogo.Source = new BitmapImage(new Uri("/Images/splash_schirmfoto.png", UriKind.Relative));
            }
        }

        private void CheckAppropriateRadioButton()
        {
            // ScrollablePage has no case that checks a button, so with that value or an unlisted
            // one, no button in the group is checked.
            switch (C.DefaultAction)
            {
                case DefaultCaptureAction.CurrentWindow:
                    CaptureCurrentWindowButton.IsChecked = true;
                    break;
                case DefaultCaptureAction.AllDisplays:
                    CaptureAllDisplaysButton.IsChecked = true;
                    break;
                case DefaultCaptureAction.SpecificDisplay:
                    CaptureSpecificDisplayButton.IsChecked = true;
                    break;
                case DefaultCaptureAction.CustomArea:
                    CaptureCustomAreaButton.IsChecked = true;
                    break;
                case DefaultCaptureAction.FreehandArea:
                    CaptureFreehandAreaButton.IsChecked = true;
                    break;
                case DefaultCaptureAction.ScrollablePage:
                    break;
            }
        }

        private void OnMoveWindow(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Drags only when the window is in Normal state, active and the left button is
                // down; otherwise only the cursor changes to the open hand.
                if (Instance != null)
                {
                    if (Instance.WindowState == WindowState.Normal && Instance.IsActive &&
                        e.LeftButton == MouseButtonState.Pressed)
                    {
                        Cursor = ((UserControl) Resources["CursorGrabHand"]).Cursor;
                        // DragMove blocks until the mouse button is released; e.Handled stops the
                        // press from reaching other handlers.
                        Instance.DragMove();
                        e.Handled = true;
                    }
                    else
                    {
                        Cursor = ((UserControl) Resources["CursorOpenHand"]).Cursor;
                    }
                }
            }
            catch (Exception ef)
            {
                // The failure is logged and then rethrown wrapped, so it still propagates to the
                // caller.
                AbSettings.G.log(ef + " DragMove failed!");
                throw new InvalidOperationException("DragMoveFail" + ef);
            }
        }

        #endregion

        #region Event Handlers

        private void languageList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            Cursor = Cursors.Wait;

            // Applying the language happens before the refresh and AdjustLogo, so both read the
            // new value; the tray menu is refreshed only if it exists.
            AbSettings.G.Language = (LanguageInfo) LanguageList.SelectedItem;

            // Refresh Context menu text with new language 
            if (TrayContextMenu.MenuInstance != null)
            {
                TrayContextMenu.MenuInstance.RefreshCaptions();
            }

            AdjustLogo();

            Cursor = Cursors.Arrow;
        }

        private void Update_Click(object sender, MouseButtonEventArgs e)
        {
            Cursor = Cursors.Wait;
            // The wait cursor is shown for the whole call, because the check runs synchronously on
            // this thread.
            App.CheckForUpdates(false);
            Cursor = Cursors.Arrow;
        }

        private void Logs_Click(object sender, MouseButtonEventArgs e)
        {
            // Builds a folder path under the roaming application data directory, ending in a
            // separator.
            string pathToApplicationDirectory = string.Format("{0}\\Obrotia\\{1}\\",
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "schirmfoto");

            // Creating the folder when it is missing lets Process.Start open it in the shell
            // instead of failing on an absent path.
            if (!Directory.Exists(pathToApplicationDirectory))
            {
                Directory.CreateDirectory(pathToApplicationDirectory);
            }

            Process.Start(pathToApplicationDirectory);
        }

        private void Click_Language_Missing(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Cursor = Cursors.Wait;

                string pathToEditor = Path.Combine(AbSettings.G.GetAppDirectory(), "AbFlexTransEditor.exe");
                // The language path is joined to the file name with no separator, so
                // GetLocalAppDataLangPath must return a path ending in one.
                if (!File.Exists(AbSettings.G.GetLocalAppDataLangPath() + "default.lang"))
                {
                    // Without an existing default.lang, the editor gets only the argument
                    // "default"; otherwise it gets the file path, the application name and a flag
                    // to show instructions.
                    Process.Start(pathToEditor, "default");
                }
                else
                {
                    Process.Start(pathToEditor,
                        "filepath=\"" + AbSettings.G.GetLocalAppDataLangPath() + "default.lang\" appName=\"" +
                        AbSettings.G.S.AppName + "\" showinstructions=true");
                }
            }
            catch (Exception er)
            {
                AbSettings.G.log("Abflextranseditor does not start! " + er);
            }
            // Resetting the cursor outside the try makes it revert even when starting the editor
            // fails.
            Cursor = Cursors.Arrow;
        }

        #region Form opening and closing

        private static void ShowForm()
        {
            // Creates and shows the window on the calling thread; the constructor has already set
            // Instance, so this assignment repeats it.
            Instance = new TraySettings();
            Instance.Show();
        }

        public static void CloseForm()
        {
            // A call with no open window does nothing.
            if (Instance == null)
            {
                return;
            }

            Instance.Close();
            // Clearing after Close lets ShowSettingsWindow open a new window later.
            Instance = null;
        }

        //called from outside only (TrayContextMenu -> TraySettings)
        public static void ShowSettingsWindow()
        {
            // An existing window makes this return, so this path opens at most one window at a
            // time.
            if (Instance != null)
            {
                return;
            }

            // The lambda gives its thread a dispatcher-based synchronization context, creates a
            // window there, shuts that dispatcher down when the window closes, and blocks in
            // Dispatcher.Run until then.
            mThread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(
                    new DispatcherSynchronizationContext(Dispatcher.CurrentDispatcher));
                Instance = new TraySettings();
                Instance.Closed += (s, e) =>
                    Dispatcher.CurrentDispatcher.BeginInvokeShutdown(DispatcherPriority.Background);
                Instance.Show();
                Dispatcher.Run();
            });
            // ShowForm creates and shows the window on the calling thread.
            ShowForm();
        }

        #endregion

        private void OnCloseWindow(object sender, EventArgs e)
        {
            try
            {
                // Closing goes through CloseForm so Instance is cleared too; any exception from
                // closing is swallowed.
                if (Instance != null)
                {
                    CloseForm();
                }
            }
            catch (Exception)
            {
            }
        }

        private void OnChooseDefaultAction(object sender, RoutedEventArgs e)
        {
            // A sender that is not a RadioButton leaves the name null, which matches no case and
            // keeps the current default action.
            var radioButton = sender as RadioButton;
            string senderAsString = null;
            if (radioButton != null)
            {
                senderAsString = radioButton.Name;
            }

            try
            {
                // The cases match button names as strings, so renaming a button in the markup
                // leaves its choice unsaved without an error.
                switch (senderAsString)
                {
                    case "CaptureCurrentWindowButton":
                        C.DefaultAction = DefaultCaptureAction.CurrentWindow;
                        break;
                    case "CaptureAllDisplaysButton":
                        C.DefaultAction = DefaultCaptureAction.AllDisplays;
                        break;
                    case "CaptureSpecificDisplayButton":
                        C.DefaultAction = DefaultCaptureAction.SpecificDisplay;
                        break;
                    case "CaptureCustomAreaButton":
                        C.DefaultAction = DefaultCaptureAction.CustomArea;
                        break;
                    case "CaptureFreehandAreaButton":
                        C.DefaultAction = DefaultCaptureAction.FreehandArea;
                        break;
                    case "CaptureScrollablePageButton":
                        C.DefaultAction = DefaultCaptureAction.ScrollablePage;
                        break;
                }
            }
            catch (Exception ex)
            {
                AbSettings.G.log("Could not set default action of camera icon! " + ex);
            }
        }

        private void RegisterPrintKey_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                AbSettings.G.Sk.GetValue("UsePrintKey", true);
                // Both flags must be clear, so repeated Checked events do not create a second
                // keyboard handler; the flags are set before the handler is built.
                if (!KeyboardHandler._isRegistered && !C.IsPrintKeyRegistered)
                {
                    KeyboardHandler._isRegistered = true;
                    C.IsPrintKeyRegistered = true;
                    var viewmodel = C.CameraInstance.DataContext as CameraViewmodel;
                    if (viewmodel != null)
                    {
                        // The handler is created only when the camera's DataContext is a
                        // CameraViewmodel, yet the setting is saved either way.
                        C.HookInstance = new KeyboardHandler(C.CameraInstance, viewmodel);
                    }
                    AbSettings.G.Sk.SetEntry("UsePrintKey", true);
                }
            }
            catch (Exception ex)
            {
                AbSettings.G.log("Failed to register print key! " + ex);
            }
        }

        private void UnregisterPrintKey_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                // The flag is cleared first; if no handler exists, the Dispose call throws and the
                // catch only logs it.
                C.IsPrintKeyRegistered = false;
                KeyboardHandler.UnregisterHotKey();
                C.HookInstance.Dispose();
                C.HookInstance = null;
            }
            catch (Exception ex)
            {
                AbSettings.G.log("Failed to unregister print key! " + ex);
            }
        }

        private void SetScheduledTask_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any failure while setting the task is logged rather than shown to the user.
                App.SetApplicationTask();
            }
            catch (Exception ex)
            {
                AbSettings.G.log("Could not set/remove scheduled task! " + ex);
            }
        }

        private static void RemoveScheduledTask()
        {
            // Get the service on the local machine
            try
            {
                using (var ts = new TaskService())
                {
                    // The task is deleted only if it exists and its registered author matches the
                    // expected value, so a same-named task with another author is kept.
                    if (ts.GetTask("Schirmfoto") != null &&
                        ts.GetTask("Schirmfoto").Definition.RegistrationInfo.Author == "Obrotia")
                    {
                        ts.RootFolder.DeleteTask("Schirmfoto", true);
                    }
                }
            }
            catch (Exception ex)
            {
                AbSettings.G.log("Error when trying do delete scheduled task! " + ex);
            }
        }

        private void RemoveScheduledTask_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unchecking the option removes the task through the static helper, which logs any
            // failure itself.
            RemoveScheduledTask();
        }

        #endregion
    }
}
