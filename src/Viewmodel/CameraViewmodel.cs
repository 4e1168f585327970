/*
 * Turns each way of choosing an area into a bitmap, which HandOff saves and passes on through
 * CapturingServer. Whole-screen and current-window captures run at once. The single-display,
 * custom and freehand modes first open a masque window on every screen, and these either call back
 * through CaptureAreaCommand, RenderShapedAreaCommand or their own button, or cancel through
 * CancelMasques. The camera icon is hidden before each capture and shown again by HandOff or on
 * cancel, using the shared state in C.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Media;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using AbSettings;
using CaptureAndTray.Controls.Forms;
using CaptureAndTray.Server;
using CaptureAndTray.Utils;

namespace CaptureAndTray.Viewmodel
{
    /// <summary>
    /// The captures that the tray menu, the camera icon and the print key offer; each capture is handed to Schirmfoto.
    /// The capture commands take the camera window as parameter.
    /// </summary>
    public class CameraViewmodel : ViewModelBase
    {
        /// <summary>
        /// Matches the Win32 RECT layout so GetWindowRect can fill it directly, in screen pixels.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left, Top, Right, Bottom;
        }

        [DllImport("user32.dll")]
        private static extern bool GetWindowRect(IntPtr hWnd, out RECT rect);

        public CameraViewmodel()
        {
            CaptureCurrentWindowCommand = new RelayCommand(CaptureCurrentWindow);
            // The virtual screen spans all monitors, so its rectangle may start at negative
            // coordinates when a monitor lies left of or above the main one.
            CaptureWholeScreenCommand = new RelayCommand(camera => CaptureAndHandOff(SystemInformation.VirtualScreen));
            CaptureSpecificMonitorCommand = new RelayCommand(camera => ShowOnEachScreen((bounds, screen) =>
            {
                // Each masque keeps the bounds of its own screen in the closure, so its button
                // captures exactly that screen.
                var window = new TransparentWindow(string.Empty, bounds.X, bounds.Y, bounds.Width, bounds.Height, screen) { CancellationRequested = CancelMasques };
                window.CaptureReactionButton.Click += (s, e) =>
                {
                    // All masques close before the capture so none of them shows in the image.
                    CloseMasques(window);
                    CaptureAndHandOff(bounds);
                };
                return window;
            }));
            // Custom and freehand masques report back through CaptureAreaCommand and
            // RenderShapedAreaCommand, reached through the DataContext that ShowOnEachScreen sets.
            CaptureCustomizedAreaCommand = new RelayCommand(camera => ShowOnEachScreen((bounds, screen) =>
                new DrawingWindow(string.Empty, bounds.X, bounds.Y, bounds.Width, bounds.Height, screen) { CancellationRequested = CancelMasques }));
            CaptureFreehandAreaCommand = new RelayCommand(camera => ShowOnEachScreen((bounds, screen) =>
                new FreehandDrawingWindow(string.Empty, bounds.X, bounds.Y, bounds.Width, bounds.Height, screen) { CancellationRequested = CancelMasques }));
            CaptureAreaCommand = new RelayCommand(CaptureArea);
            RenderShapedAreaCommand = new RelayCommand(RenderShapedArea);
            DefaultActionCommand = new RelayCommand(RunDefaultAction);
        }

        public ICommand CaptureCurrentWindowCommand { get; private set; }

        public ICommand CaptureWholeScreenCommand { get; private set; }

        public ICommand CaptureSpecificMonitorCommand { get; private set; }

        public ICommand CaptureCustomizedAreaCommand { get; private set; }

        public ICommand CaptureFreehandAreaCommand { get; private set; }

        /// <summary>
        /// Takes the rectangle (screen pixels) that DrawingWindow hands it.
        /// </summary>
        public ICommand CaptureAreaCommand { get; private set; }

        /// <summary>
        /// Takes the list that FreehandDrawingWindow hands it: geometry, absolute start point, dpi x, dpi y.
        /// </summary>
        public ICommand RenderShapedAreaCommand { get; private set; }

        /// <summary>
        /// Runs the capture chosen as C.DefaultAction, on the UI thread.
        /// </summary>
        public ICommand DefaultActionCommand { get; private set; }

        private void RunDefaultAction(object camera)
        {
            // BeginInvoke queues the action on the UI thread, so callers such as the hot key hook
            // return at once, and C.DefaultAction is read only when the action runs.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                switch (C.DefaultAction)
                {
                    case DefaultCaptureAction.CurrentWindow:
                        CaptureCurrentWindowCommand.Execute(camera);
                        break;
                    case DefaultCaptureAction.AllDisplays:
                        CaptureWholeScreenCommand.Execute(camera);
                        break;
                    case DefaultCaptureAction.SpecificDisplay:
                        CaptureSpecificMonitorCommand.Execute(camera);
                        break;
                    case DefaultCaptureAction.CustomArea:
                        CaptureCustomizedAreaCommand.Execute(camera);
                        break;
                    case DefaultCaptureAction.FreehandArea:
                        CaptureFreehandAreaCommand.Execute(camera);
                        break;
                }
            }));
        }

        /// <summary>
        /// From the menu or the camera icon, the window the user worked in before; else the foreground window.
        /// </summary>
        private void CaptureCurrentWindow(object camera)
        {
            // The menu flag or a camera parameter means the menu or the icon was clicked, so the
            // window used before them is wanted; the hot key passes null.
            bool previousWindow = C.IsFromContextMenu || camera != null;
            // Cleared at once, so the next key press is not treated as coming from the menu.
            C.IsFromContextMenu = false;
            RECT rect;
            GetWindowRect(TrayContextMenu.MenuInstance.GetWindowToCapture(previousWindow), out rect);
            // The edges become a rectangle; e.g. left 100, top 50, right 900, bottom 650 gives 800
            // by 600 at (100, 50).
            CaptureAndHandOff(Rectangle.FromLTRB(rect.Left, rect.Top, rect.Right, rect.Bottom));
        }

        private void CaptureAndHandOff(Rectangle region)
        {
            // Hidden before the screen is copied, so the camera icon is left out of the image.
            HideCameraIcon();
            // The sound plays only when enabled and the wave file exists next to the program; Play
            // does not wait for it to finish.
            if (C.Instance.PlayCameraSoundEnabled && File.Exists(Path.Combine(G.GetAppDirectory(), "capture.wav")))
            {
                new SoundPlayer(Path.Combine(G.GetAppDirectory(), "capture.wav")).Play();
            }
            HandOff(() => ImageTools.CaptureRegion(region));
        }

        private void CaptureArea(object area)
        {
            var rect = (Rect)area;
            // The camera icon was already hidden when ShowOnEachScreen opened the drawing windows;
            // the int casts drop fractions, e.g. 10.7 becomes 10.
            HandOff(() => ImageTools.CaptureRegion(new Rectangle((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height)));
        }

        private void RenderShapedArea(object parameter)
        {
            HandOff(() =>
            {
                // The casts run inside the lambda, so a wrong parameter throws within HandOff's
                // try and is reported instead of escaping.
                var parameters = (List<object>)parameter;
                // Flattening replaces curves with line segments; only the first figure is used
                // below.
                PathGeometry shape = ((Geometry)parameters[0]).GetFlattenedPathGeometry();
                var start = (System.Windows.Point)parameters[1];
                double dpiX = (double)parameters[2], dpiY = (double)parameters[3];

                // the shape's points in the window, from its start point on, then in screen pixels
                PathFigure figure = shape.Figures[0];
                var points = new List<System.Windows.Point> { figure.StartPoint };
                foreach (PathSegment segment in figure.Segments)
                {
                    var polyLine = segment as PolyLineSegment;
                    // Any segment that is neither a polyline nor a line fails this cast, which
                    // HandOff then reports.
                    points.AddRange(polyLine != null ? polyLine.Points : new PointCollection { ((LineSegment)segment).Point });
                }
                using (var outline = new GraphicsPath())
                {
                    // Each point is taken relative to the figure's start, scaled by the dpi
                    // factors and added to the absolute start; e.g. start (500, 300), figure start
                    // (20, 10), point (60, 30) and factor 1.5 give (560, 330).
                    outline.AddPolygon(points.Select(p => new PointF((float)(start.X + (p.X - figure.StartPoint.X) * dpiX), (float)(start.Y + (p.Y - figure.StartPoint.Y) * dpiY))).ToArray());
                    // The rounded bounds of the outline are exactly the screen area to copy.
                    Rectangle region = Rectangle.Round(outline.GetBounds());
                    // Shifting by the region's corner puts the outline in the captured bitmap's
                    // coordinates, as ClipToPath requires.
                    outline.Transform(new System.Drawing.Drawing2D.Matrix(1, 0, 0, 1, -region.X, -region.Y));
                    // The unclipped copy is disposed once ClipToPath has drawn it into its own new
                    // bitmap.
                    using (Bitmap area = ImageTools.CaptureRegion(region))
                    {
                        return ImageTools.ClipToPath(area, outline, System.Drawing.Color.Transparent);
                    }
                }
            });
        }

        /// <summary>
        /// Saves the capture and starts Schirmfoto as the web capture does; shows the camera icon again.
        /// </summary>
        private static void HandOff(Func<Bitmap> capture)
        {
            try
            {
                // The image is disposed after saving and starting, whether these succeed or throw.
                using (Bitmap image = capture())
                {
                    CapturingServer.SaveScreenshotToDisc(image);
                    CapturingServer.StartSchirmfotoApplication();
                }
            }
            catch (Exception e)
            {
                // Any failure in capturing, saving or starting is logged and not rethrown.
                C.ReportBug(e);
            }
            finally
            {
                // Runs on success and failure alike, so the icon never stays hidden after a
                // capture.
                ShowCameraIcon();
            }
        }

        /// <summary>
        /// Opens a masque window on each screen, with this viewmodel as DataContext.
        /// </summary>
        private void ShowOnEachScreen(Func<Rectangle, int, Window> create)
        {
            HideCameraIcon();
            Screen[] screens = Screen.AllScreens;
            for (int i = 0; i < screens.Length; i++)
            {
                // The screen's index goes to the masque as its screen number, in the order of
                // Screen.AllScreens.
                Window window = create(screens[i].Bounds, i);
                // The masques bind to this viewmodel's commands through this DataContext.
                window.DataContext = this;
                window.Show();
            }
        }

        private static void CloseMasques(Window masque)
        {
            // Closes every open window of the masque's exact type, one per screen; ToList takes a
            // copy because closing changes the application's window list during the loop.
            foreach (Window window in System.Windows.Application.Current.Windows.OfType<Window>().Where(w => w.GetType() == masque.GetType()).ToList())
            {
                var disposable = window as IDisposable;
                if (disposable != null)
                {
                    // Disposable masques release their resources before the window closes.
                    disposable.Dispose();
                }
                window.Close();
            }
        }

        /// <summary>
        /// Cancelling closes the masques without capturing and brings the icon back, as HandOff
        /// would have done.
        /// </summary>
        private static void CancelMasques(Window masque)
        {
            CloseMasques(masque);
            ShowCameraIcon();
        }

        private static void HideCameraIcon()
        {
            // The flag is set even when no camera window exists.
            C.IsHiddenToDraw = true;
            if (C.CameraInstance != null)
            {
                C.CameraInstance.Visibility = Visibility.Hidden;
            }
        }

        private static void ShowCameraIcon()
        {
            // The icon returns only when the user keeps it turned on; the flag is cleared in both
            // cases.
            if (C.ShowCameraIcon && C.CameraInstance != null)
            {
                C.CameraInstance.Visibility = Visibility.Visible;
            }
            C.IsHiddenToDraw = false;
        }
    }
}
