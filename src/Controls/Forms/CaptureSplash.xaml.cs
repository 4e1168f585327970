/*
 * Shows and closes one splash window, held in a static property so that every caller shares it.
 * ShowPreloader creates and shows the window on the calling thread only when none is held.
 * CloseForm closes it and clears the reference, so a later ShowPreloader can show a new one. The
 * constructor picks the logo image from C.L.IsGerman().
 */
using CaptureAndTray.Utils;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;

namespace CaptureAndTray.Controls.Forms
{
    /// <summary>
    /// Interaction logic for CaptureSplash.xaml
    /// </summary>
    public partial class CaptureSplash : Window
    {
        /// <summary>
        /// Holds the splash while it is shown; null means none is shown, which ShowPreloader and
        /// CloseForm both check.
        /// </summary>
        public static CaptureSplash SplashInstance { get; private set; }
        public static Thread mThread;

        public CaptureSplash()
        {
            this.InitializeComponent();
            AdjustLogo();
        }

        private void AdjustLogo()
        {
            try
            {
                // If the C.L.IsGerman() check throws, the catch block sets the same image as the
                // true branch.
                if (C.L.IsGerman())
                {
                    this.SFLogo.Source = new BitmapImage(new Uri(@"/Images/splash_schirmfoto.png", UriKind.Relative));
                }
                else
                {
                    this.SFLogo.Source = new BitmapImage(new Uri(@"/Images/logo_schirmfoto_en.png", UriKind.Relative));
                }
            }
            catch (Exception)
            {
                this.SFLogo.Source = new BitmapImage(new Uri(@"/Images/splash_schirmfoto.png", UriKind.Relative));
            }
        }

        private static void ShowForm()
        {
            SplashInstance = new CaptureSplash();
            SplashInstance.Show();
        }

        public static void CloseForm()
        {
            // Returns early when no splash is shown, so a second call does nothing.
            if (SplashInstance == null)
            {
                return;
            }

            SplashInstance.Close();
            // Clearing the reference lets a later ShowPreloader create a new window.
            SplashInstance = null;
        }

        public static void ShowPreloader()
        {
            // Keeps one splash at a time: returns if one exists, otherwise ShowForm below creates
            // and shows it on this thread.
            if (SplashInstance != null)
            {
                return;
            }

            mThread = new Thread(() =>
            {
                System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Threading.Dispatcher.CurrentDispatcher));
                SplashInstance = new CaptureSplash();
                SplashInstance.Closed += (s, e) => System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvokeShutdown(System.Windows.Threading.DispatcherPriority.Background);
                SplashInstance.Show();
                System.Windows.Threading.Dispatcher.Run();
            });

            ShowForm();
        }
    }
}
