/*
 * Covers a given screen region with a window that shows a camera cursor and, while the mouse is
 * over CaptureReactionButton, a floating tip that follows the pointer; Escape raises
 * CancellationRequested for the owner to handle.
 */
namespace CaptureAndTray.Controls.Forms
{
    using AbSettings;
    using System;
    using System.Windows;
    using System.Windows.Input;

    public partial class TransparentWindow : Window
    {
        /// <summary>
        /// Stored from the scn argument; public so other code can read which screen number the
        /// window was created for.
        /// </summary>
        public int screenNumber;

        public Action<Window> CancellationRequested = (e) => { };

        public TransparentWindow(string text, int xstart, int ystart, int xwidth, int ywidth, int scn)
        {
            this.InitializeComponent();
            this.PreviewKeyDown += (s, e) =>
            {
                if (e.Key == Key.Escape)
                {
                    this.CancellationRequested(this);
                }
            };
           
            this.Left = xstart;
            this.Top = ystart;
            this.Width = xwidth;
            this.Height = ywidth;
            screenNumber = scn;
            CaptureReactionButton.MouseMove += TransparentWindow_MouseMove;
            CaptureReactionButton.MouseLeave += TransparentWindow_MouseLeave;
            // The camera cursor is loaded from camera.cur beside the executable and kept on a
            // StackPanel resource; if loading fails, the error is only logged and the default
            // cursor stays.
            try
            {
                ((System.Windows.Controls.StackPanel)this.Resources["CursorCam"]).Cursor = new System.Windows.Input.Cursor(System.Windows.Forms.Application.StartupPath + "\\camera.cur");
                this.Cursor = ((System.Windows.Controls.StackPanel)this.Resources["CursorCam"]).Cursor;
            }
            catch(Exception ex)
            {
                AbSettings.G.log("Error when initializing cursor element! " + ex);
            }
        }
 
        private void TransparentWindow_MouseLeave(object sender, MouseEventArgs e)
        {
            FloatingTip.IsOpen = false;
        }

        private void TransparentWindow_MouseMove(object sender, MouseEventArgs e)
        {           
            // The tip opens on the first move and then stays 30 units right of and 10 below the
            // pointer until MouseLeave closes it.
            if(!FloatingTip.IsOpen)
            {
                FloatingTip.IsOpen = true;
            }
            Point point = Mouse.GetPosition(this);
            FloatingTip.HorizontalOffset = point.X + 30;
            FloatingTip.VerticalOffset = point.Y + 10;
        }
     }
}
