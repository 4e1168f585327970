/*
 * Lets the user drag out a capture rectangle over a window placed from physical screen
 * coordinates, with a round magnifier beside the cursor and a size tip while dragging. Mouse down
 * records the start point twice: in physical screen pixels (customRect) and in this window's
 * coordinates (drawnRect). Mouse move grows both, and OnRender outlines drawnRect. Mouse up closes
 * every DrawingWindow and passes customRect to the view model's CaptureAreaCommand; Escape only
 * raises CancellationRequested, and a double click only closes the window. The magnifier window is
 * created on the first move and released by Dispose, which the closing paths call before Close.
 */
using CaptureAndTray.Utils;
using CaptureAndTray.Viewmodel;
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Point = System.Drawing.Point;
using Size = System.Windows.Size;
using DW = System.Drawing;
using SW = System.Windows;
using Rectangle = System.Drawing.Rectangle;

namespace CaptureAndTray.Controls.Forms
{
    /// <summary>
    /// Interaction logic for DrawingWindow.xaml
    /// </summary>
    /// 

    public partial class DrawingWindow : Window, IDisposable
    {
        /// <summary>
        /// Static, so all DrawingWindow instances share it. A move that finds it held skips the
        /// magnifier refresh instead of waiting.
        /// </summary>
        private static readonly object loupelock = new object();
        /// <summary>
        /// Invoked with this window when Escape is pressed. The default handler does nothing, so
        /// Escape has no effect until a caller assigns one.
        /// </summary>
        public Action<Window> CancellationRequested = _ => { };

        private int screenNum = 0;

        /// <summary>
        /// The selection in physical screen pixels, taken from the Forms cursor position; this is
        /// the rectangle handed to the capture command.
        /// </summary>
        private Rect customRect;
        /// <summary>
        /// The same selection in this window's own coordinates, used only to draw the outline in
        /// OnRender.
        /// </summary>
        private Rect drawnRect;
        private bool mousePressed;

        /// <summary>
        /// Null until the first mouse move; Dispose closes it and sets it back to null, so the next
        /// move creates a fresh one.
        /// </summary>
        private Loupe loupeWindow = null;

        /// <summary>
        /// Divisor from physical pixels to WPF units, e.g. with 1.5 a physical x of 1800 becomes
        /// 1200.
        /// </summary>
        private float highestScaling = 1.0f;

        private Point cursorPosition;
        private System.Drawing.Bitmap desktopAreaImage;
        /// <summary>
        /// Copying this 20x20 source into the 100x100 destination enlarges the area around the
        /// cursor five times.
        /// </summary>
        private Rectangle srcRect = new Rectangle(0, 0, 20, 20);
        private Rectangle dstRect = new Rectangle(0, 0, 100, 100);
        /// <summary>
        /// Reused for every magnifier frame; its 100x100 size matches dstRect and the magnifier
        /// window.
        /// </summary>
        private System.Drawing.Bitmap LoupeImage = new System.Drawing.Bitmap(100, 100);
        /// <summary>
        /// Kept between moves because the edge checks below assign it only when the cursor is
        /// strictly inside the screen; otherwise the previous position stays.
        /// </summary>
        private int loupeLeft = 0;
        private int loupeTop = 0;

        [DllImport("gdi32.dll", CharSet = CharSet.Auto)]
        private static extern bool BitBlt(IntPtr hdcDest, int nXDest, int nYDest,
            int nWidth, int nHeight, IntPtr hdcSrc, int nXSrc, int nYSrc, int dwRop);

        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr GetDC(IntPtr hwnd);

        [DllImport("User32.dll")]
        private static extern int ReleaseDC(IntPtr hwnd, IntPtr dc);

        /// <summary>
        /// xstart to ywidth are physical pixels and are divided by the highest monitor scaling,
        /// e.g. xwidth 2560 at 1.25 gives Width 2048; scn indexes Screen.AllScreens, and an index
        /// out of range throws here.
        /// </summary>
        public DrawingWindow(string text, int xstart, int ystart, int xwidth, int ywidth, int scn)
        {
            this.InitializeComponent();

            // PreviewKeyDown sees Escape before any focused child control can handle it.
            this.PreviewKeyDown += (s, e) =>
            {
                if (e.Key == Key.Escape)
                {
                    this.CancellationRequested(this);
                }
            };

            DpiHelper.GetDpiScalingForMonitor(System.Windows.Forms.Screen.AllScreens[scn]);

            this.highestScaling = DpiHelper.GetHighestScaling();

            this.Left = xstart / highestScaling;
            this.Top = ystart / highestScaling;
            this.Width = xwidth / highestScaling;
            this.Height = ywidth / highestScaling;

            this.screenNum = scn;

            this.DrawingGrid.MouseDown += DrawingGrid_MouseDown;
            this.DrawingGrid.MouseMove += DrawingGrid_MouseMove;
            this.DrawingGrid.MouseUp += DrawingGrid_MouseUp;
        }

        private void DrawingGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A double click abandons the selection: the magnifier closes first, then this
                // window, and nothing is captured.
                if (e.ClickCount > 1)
                {
                    this.Dispose();
                    this.Close();
                    return;
                }
                else
                {
                    // Both rectangles start at zero size at the press point; MouseMove only ever
                    // changes their width and height.
                    this.customRect = new Rect(System.Windows.Forms.Control.MousePosition.X, System.Windows.Forms.Control.MousePosition.Y, 0, 0);
                    this.drawnRect = new Rect(e.GetPosition(this).X, e.GetPosition(this).Y, 0, 0);

                    // Gates rectangle growth and the size tip in MouseMove; MouseUp clears it.
                    this.mousePressed = true;

                    InvalidateVisual();
                }
            }
            catch (Exception)
            {
                this.Dispose();
                this.Close();
            }
        }

        /// <summary>
        /// Called by other DrawingWindow instances; it does nothing while this window has no
        /// magnifier yet.
        /// </summary>
        public void HideLoupe()
        {
            if (this.loupeWindow != null)
            {
                this.loupeWindow.Visibility = Visibility.Hidden;
            }
        }

        public void ShowLoupe()
        {
            if (this.loupeWindow != null)
            {
                this.loupeWindow.Visibility = Visibility.Visible;
            }
        }

        private void DrawingGrid_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                if (this.loupeWindow == null)
                {
                    this.loupeWindow = new Loupe();
                    this.loupeWindow.Visibility = Visibility.Visible;
                    this.loupeWindow.Width = 100;
                    this.loupeWindow.Height = 100;
                }

                ShowLoupe();

                System.Windows.WindowCollection windows = System.Windows.Application.Current.Windows;

                // Hides the magnifiers of the other windows, found by a title containing
                // "DrawingWindow", so only the window under the cursor shows one.
                for (int i = 0; i < windows.Count; i++)
                {
                    if (windows[i] != null)
                    {
                        if (windows[i].Title.Contains("DrawingWindow") && windows[i] != this)
                        {
                            try
                            {
                                ((DrawingWindow)windows[i]).HideLoupe();
                            }
                            catch (System.Exception) { }
                        }
                    }
                }

                // Physical screen pixels, the same space as screen.Bounds in the checks below.
                cursorPosition = ImageTools.GetCursorPosition();
                var screen = System.Windows.Forms.Screen.FromPoint(cursorPosition);
                DpiHelper.GetDpiScalingForMonitor(screen);

                var scaledCursorPosition = cursorPosition;

                // Truncated to whole WPF units, e.g. 1900 / 1.5 = 1266.67 becomes 1266.
                scaledCursorPosition.X = (int)(scaledCursorPosition.X / highestScaling);
                scaledCursorPosition.Y = (int)(scaledCursorPosition.Y / highestScaling);

                // The magnifier normally sits 10 units right of the cursor. Within the last 100
                // physical pixels of the screen it flips to 110 units left, so the 100-wide window
                // ends 10 units before the cursor. Example: screen 0–1920, scaling 1.5, cursor
                // 1900 gives 1276 first, then 1156.
                if (((cursorPosition.X < screen.Bounds.Width + screen.Bounds.X)) && (cursorPosition.X > screen.Bounds.X))
                {
                    loupeLeft = (scaledCursorPosition.X + 10);
                }

                if (((cursorPosition.X < screen.Bounds.Width + screen.Bounds.X)) && (cursorPosition.X > screen.Bounds.Width + screen.Bounds.X - 100))
                {
                    loupeLeft = (scaledCursorPosition.X - 110);
                }

                // The vertical placement follows the same rule: 10 units below the cursor, or 110
                // units above it near the bottom edge.
                if (((cursorPosition.Y < screen.Bounds.Height + screen.Bounds.Y)) && (cursorPosition.Y > screen.Bounds.Y))
                {
                    loupeTop = (scaledCursorPosition.Y + 10);
                }

                if (((cursorPosition.Y < screen.Bounds.Height + screen.Bounds.Y)) && (cursorPosition.Y > screen.Bounds.Height + screen.Bounds.Y - 100))
                {
                    loupeTop = (scaledCursorPosition.Y - 110);
                }

                if (Monitor.TryEnter(loupelock))
                {
                    try
                    {
                        // Any failure while capturing or drawing is swallowed, so the magnifier
                        // keeps its previous image.
                        try
                        {
                            loupeWindow.Left = loupeLeft;
                            loupeWindow.Top = loupeTop;

                            // A 20x20 physical-pixel area centred on the cursor, from 10 left and
                            // above it to 10 right and below it.
                            desktopAreaImage = ImageTools.CaptureRegion(new Rectangle(cursorPosition.X - 10, cursorPosition.Y - 10, 20, 20));

                            DW.Graphics g = DW.Graphics.FromImage(LoupeImage);

                            g.DrawImage(
                                desktopAreaImage,
                                dstRect,
                                srcRect,
                                DW.GraphicsUnit.Pixel);

                            // Four crosshair arms, each a white outline with a black 2-pixel bar
                            // inside, stop 5 pixels short of the centre so the pixel under the
                            // cursor stays visible. With 100 pixels, the left arm spans x 0–45 and
                            // the right arm starts at 55; the vertical arms mirror this.
                            g.DrawRectangle(new System.Drawing.Pen(System.Drawing.Color.White, 1), 0, LoupeImage.Height / 2 - 1, LoupeImage.Width / 2 - 5, 3);
                            g.FillRectangle(System.Drawing.Brushes.Black, 0, LoupeImage.Height / 2, LoupeImage.Width / 2 - 6, 2);

                            g.DrawRectangle(new System.Drawing.Pen(System.Drawing.Color.White, 1), LoupeImage.Width / 2 + 5, LoupeImage.Height / 2 - 1, LoupeImage.Width, 3);
                            g.FillRectangle(System.Drawing.Brushes.Black, LoupeImage.Width / 2 + 6, LoupeImage.Height / 2, LoupeImage.Width, 2);

                            g.DrawRectangle(new System.Drawing.Pen(System.Drawing.Color.White, 1), LoupeImage.Width / 2 - 1, 0, 3, LoupeImage.Height / 2 - 5);
                            g.FillRectangle(System.Drawing.Brushes.Black, LoupeImage.Width / 2, 0, 2, LoupeImage.Height / 2 - 6);

                            g.DrawRectangle(new System.Drawing.Pen(System.Drawing.Color.White, 1), LoupeImage.Width / 2 - 1, LoupeImage.Height / 2 + 5, 3, LoupeImage.Height);
                            g.FillRectangle(System.Drawing.Brushes.Black, LoupeImage.Width / 2, LoupeImage.Height / 2 + 6, 2, LoupeImage.Height);

                            if (LoupeImage != null)
                            { 
                                // The square frame is cut to a circle with a transparent outside
                                // before it is converted to a WPF image source.
                                ImageSource source = CaptureAndTray.Utils.ImageTools.ImageSourceForImage(ImageTools.ClipToCircle(LoupeImage, System.Drawing.Color.Transparent));
                                loupeWindow.loupeImg.Source = source;

                                if (g != null)
                                {
                                    try
                                    {
                                        g.Dispose();
                                    }
                                    catch (System.Exception) { }

                                    g = null;
                                }
                            }
                        }
                        catch (Exception) { }
                    }
                    finally
                    {
                        Monitor.Exit(loupelock);
                    }
                }

                if (this.mousePressed)
                {
                    double width = System.Windows.Forms.Control.MousePosition.X - this.customRect.Left,
                    height = System.Windows.Forms.Control.MousePosition.Y - this.customRect.Top;

                    // The new size is applied only while the cursor is right of and below the
                    // start point. Example: start (100,200) and cursor (350,260) give 250 x 60.
                    // Dragging up or left keeps the last valid rectangle, but the tip still shows
                    // the negative difference.
                    if (width >= 0 && height >= 0)
                    {
                        this.InvalidateVisual();
                        this.customRect = new Rect(this.customRect.Left, this.customRect.Top, width, height);

                        this.drawnRect = new Rect(this.drawnRect.Left,
                            this.drawnRect.Top,
                            e.GetPosition(this).X - this.drawnRect.Left,
                            e.GetPosition(this).Y - this.drawnRect.Top);
                    }

                    if (!this.FloatingTip.IsOpen) this.FloatingTip.IsOpen = true;

                    TipTextBlock.Text = width + " x " + height;

                    // Places the tip under the magnifier: 125 is its 100-unit height plus a gap.
                    this.FloatingTip.HorizontalOffset = loupeLeft + 20;
                    this.FloatingTip.VerticalOffset = loupeTop + 125;
                }
            }
            catch (Exception) 
            {
                // Any error in the move handler ends the selection by closing the magnifier and
                // this window.
                this.Dispose();
                this.Close();
            }
        }

        private void DrawingGrid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The magnifier closes before anything else happens.
                this.Dispose();

                this.mousePressed = false;
                this.FloatingTip.IsOpen = false;

                // Blocks the UI thread for half a second before the windows are closed and the
                // capture command runs.
                Thread.Sleep(500);

                System.Windows.WindowCollection windows = System.Windows.Application.Current.Windows;

                // This closes every DrawingWindow, including this one.
                for (int i = 0; i < windows.Count; i++)
                {
                    if (windows[i] != null)
                    {
                        if (windows[i].Title.Contains("DrawingWindow") && windows[i] != null)
                        {
                            try
                            {
                                ((DrawingWindow)windows[i]).Dispose();
                            }
                            catch (System.Exception) { }
                            windows[i].Close();
                        }
                    }
                }

                // Nothing is captured when DataContext is not a CameraViewmodel or the command
                // declines. Otherwise the command receives customRect in physical screen pixels.
                CameraViewmodel vm = this.DataContext as CameraViewmodel;

                if (vm != null)
                {
                    if (vm.CaptureAreaCommand.CanExecute(null))
                    {
                        // The sound plays only when the setting is on and capture.wav exists in
                        // the application directory; SoundPlayer.Play does not wait for the sound
                        // to finish.
                        if ((Utils.C.Instance.PlayCameraSoundEnabled) && (File.Exists(System.IO.Path.Combine(AbSettings.G.GetAppDirectory(), "capture.wav"))))
                        {
                            System.Media.SoundPlayer cameraSound = new System.Media.SoundPlayer(System.IO.Path.Combine(AbSettings.G.GetAppDirectory(), "capture.wav"));
                            cameraSound.Play();
                        }

                        vm.CaptureAreaCommand.Execute(this.customRect);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure is logged, and the window closes without capturing.
                AbSettings.G.log("Could not execute command to capture drawed area! " + ex);
                this.Dispose();
                this.Close();
                return;
            }
        }

        /// <summary>
        /// Runs on each InvalidateVisual. Before the first press, drawnRect is a zero-size
        /// rectangle at the origin, so no visible outline appears.
        /// </summary>
        protected override void OnRender(System.Windows.Media.DrawingContext drawingContext)
        {
            try
            {
                var pen = new System.Windows.Media.Pen(System.Windows.Media.Brushes.Red, 2);
                pen.DashStyle = System.Windows.Media.DashStyles.DashDot;

                drawingContext.DrawRectangle(System.Windows.Media.Brushes.Transparent, pen, this.drawnRect);
            }
            catch (Exception e)
            {
                AbSettings.G.log("Could not draw the geometry! " + e);
                this.Dispose();
                this.Close();
                return;
            }
        }

        /// <summary>
        /// Closes only the magnifier. The window itself stays open, so callers follow with Close;
        /// once loupeWindow is null, further calls do nothing.
        /// </summary>
        public void Dispose()
        {
            if (this.loupeWindow != null)
            {
                this.loupeWindow.Close();
                this.loupeWindow = null;
            }
        }
    }
}
