/*
 * Shows the introductory window: it picks a German or English logo and print-key image, lets the
 * user drag the window by its header with hand cursors loaded from .cur files beside the
 * executable, and stores whether the intro should be skipped when it is closed. The constructor
 * publishes the newest instance through the static Instance property, which OnMoveWindow uses for
 * the drag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using AbSettings;
using CaptureAndTray.Utils;
using Microsoft.Win32;

namespace CaptureAndTray.Controls.Forms
{
    public partial class Intro : Window
    {
        /// <summary>
        /// Set by each constructor call, so it refers to the most recently created Intro.
        /// </summary>
        public static Intro Instance { get; private set; }

        public Intro()
        {
            InitializeComponent();
            Instance = this;

            Header.MouseLeftButtonDown += this.OnMoveWindow;
            Header.MouseLeave += Header_MouseLeave;
            AdjustLogo();
            AdjustPrintkeyImage();
            ((UserControl)this.Resources["CursorOpenHand"]).Cursor = new Cursor(System.Windows.Forms.Application.StartupPath + "\\openhand.cur");
            ((UserControl)this.Resources["CursorGrabHand"]).Cursor = new Cursor(System.Windows.Forms.Application.StartupPath + "\\grabhand.cur");
        }

        private void CloseThisWindow_Click(object sender, RoutedEventArgs e)
        {
            // Checked stores DoNotShowIntro as true; unchecked and the indeterminate null state
            // both store false, so only a ticked box records true.
            if(this.ShowIntroCheckbox.IsChecked.HasValue)
            {
                if(this.ShowIntroCheckbox.IsChecked.Value)
                {
                    AbSettings.G.Sk.SetEntry("DoNotShowIntro", true);
                }
                else
                {
                    AbSettings.G.Sk.SetEntry("DoNotShowIntro", false);
                }
            }
            else
            {
                AbSettings.G.Sk.SetEntry("DoNotShowIntro", false);
            }
            this.Close();
        }

        private void AdjustLogo()
        {
            try
            {
                // German picks the splash image and any other language the English logo; if the
                // language check throws, the splash image is used.
                if (CaptureAndTray.Utils.C.L.IsGerman())
                {
                    this.SFLogo.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Images/splash_schirmfoto.png", UriKind.Relative));
                }
                else
                {
                    this.SFLogo.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Images/logo_schirmfoto_en.png", UriKind.Relative));
                }
            }
            catch (Exception)
            {
                this.SFLogo.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Images/splash_schirmfoto.png", UriKind.Relative));
            }
        }

        private void AdjustPrintkeyImage()
        {
            try
            {
                // Same language choice as AdjustLogo, but a failure falls back to the non-German
                // image.
                if (CaptureAndTray.Utils.C.L.IsGerman())
                {
                    this.PrintkeyImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Images/printkeyimage_de.png", UriKind.Relative));
                }
                else
                {
                    this.PrintkeyImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Images/printkeyimage.png", UriKind.Relative));
                }
            }
            catch (Exception)
            {
                this.PrintkeyImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Images/printkeyimage.png", UriKind.Relative));
            }
        }

        private void Header_MouseLeave(object sender, MouseEventArgs e)
        {
            // Resets whichever hand cursor OnMoveWindow set while the pointer was over the header.
            this.Cursor = Cursors.Arrow;
        }

        private void OnMoveWindow(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (Intro.Instance != null)
                {
                    // Dragging starts only for a window in normal state that is active and whose
                    // left button is still down; DragMove blocks until the button is released. In
                    // every other case the open-hand cursor is shown.
                    if (Intro.Instance.WindowState == WindowState.Normal && Intro.Instance.IsActive == true && e.LeftButton == MouseButtonState.Pressed)
                    {
                        this.Cursor = ((UserControl)this.Resources["CursorGrabHand"]).Cursor;
                        Intro.Instance.DragMove();
                        e.Handled = true;
                    }
                    else
                    {
                        this.Cursor = ((UserControl)this.Resources["CursorOpenHand"]).Cursor;
                    }
                }
            }
            catch (Exception ex)
            {
                AbSettings.G.log(ex + " DragMove failed!");
                // Logs, then rethrows as an InvalidOperationException whose message embeds the
                // original exception's text; the original is not kept as InnerException.
                throw new InvalidOperationException("DragMoveFail" + ex);
            }
        }
    }
}
