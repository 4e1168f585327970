/*
 * Holds static state shared by App, CameraViewmodel and KeyboardHandler, plus the Instance object
 * whose two bool properties go through the base class's settings helpers. The static flags are
 * plain fields that callers set and clear themselves. The default action lives in the settings as
 * an int and is read anew on each access.
 */
using System;
using System.IO;
using AbSettings;
using CaptureAndTray.Controls.Forms.Camera;
using Schirmfoto.Utils;

namespace CaptureAndTray.Utils
{
    /// <summary>
    /// The program's shared state; holds no field of a WPF type, so that Mono can load it.
    /// </summary>
    public class C : ViewModelSettingsKeeperBase
    {
        private static object _cameraInstance;

        /// <summary>
        /// Read once when the class is first used, so later changes to the stored setting do not
        /// reach this field by themselves.
        /// </summary>
        public static bool ShowCameraIcon = G.Sk.GetValue("ShowCameraIconEnabled", true);
        public static bool IsFromContextMenu;
        public static bool IsHiddenToDraw;
        public static bool IsPrintKeyRegistered;
        public static KeyboardHandler HookInstance;

        public static readonly string ProgramDefaultDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Schirmfoto");

        public static C Instance { get; } = new C();

        public static CameraWindow CameraInstance
        {
            get { return (CameraWindow)_cameraInstance; }
            set { _cameraInstance = value; }
        }

        public static DefaultCaptureAction DefaultAction
        {
            // With nothing stored the default is CurrentWindow; the enum is kept as its int value.
            get { return (DefaultCaptureAction)G.Sk.GetValue("DefaultAction", (int)DefaultCaptureAction.CurrentWindow); }
            set { G.Sk.SetEntry("DefaultAction", (int)value); }
        }

        public static Language L
        {
            // L serves code, while the instance property Language returns the same object for
            // bindings.
            get { return Language.Instance; }
        }

        /// <summary>
        /// The captions for the bindings of the settings window, which has this instance as DataContext.
        /// </summary>
        public Language Language
        {
            get { return L; }
        }

        public bool PlayCameraSoundEnabled
        {
            get { return GetSkValue(true); }
            set { InvokeSkPropertyChanged(value); }
        }

        public bool UsePrintKey
        {
            get { return GetSkValue(true); }
            set { InvokeSkPropertyChanged(value); }
        }

        /// <summary>
        /// Only writes the exception to the log with a prefix; callers such as HandOff carry on
        /// afterwards.
        /// </summary>
        public static void ReportBug(Exception e)
        {
            G.log("Bug: " + e);
        }
    }
}
