/*
 * Lets the user trace a freehand outline with the mouse over a window placed at a given screen
 * region, then hands the traced shape to the camera view model for rendering. A press records the
 * start point both relative to this window and in screen pixels. Each move while the button is
 * held appends a point and rebuilds one shared StreamGeometry, which OnRender strokes in red.
 * Release closes the drawing windows and passes the geometry on. A double click or an exception
 * caught in a handler closes the window, and Escape raises CancellationRequested.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Threading;
using CaptureAndTray.Utils;
using AbSettings;
using System.Media;
using CaptureAndTray.Viewmodel;

namespace CaptureAndTray.Controls.Forms
{
    public partial class FreehandDrawingWindow : Window
    {
        private int screenNum;
        private Rect customRect;
        private Rect drawnRect;
        private bool mousePressed = false;
        private Point startPoint;
        /// <summary>
        /// Screen position of the press in device pixels, read through WinForms, unlike startPoint,
        /// which is relative to this window in device-independent units.
        /// </summary>
        private Point absoluteStartPoint;
        private System.Windows.Point endPoint;
        /// <summary>
        /// Every point recorded while moving; nothing in this class clears it, so the figure keeps
        /// growing with each move.
        /// </summary>
        private List<Point> points = new List<Point>();
        private StreamGeometry geometry = new StreamGeometry();
        private Pen myPen = new Pen(Brushes.Red, 4);
        private bool geometryClosed = false;
        /// <summary>
        /// Start at 96, but MouseDown overwrites both with the device transform's scale factors
        /// (1.0 at 96 dpi, 1.25 at 125% scaling) whenever the window has a presentation source.
        /// </summary>
        private double dpiX = 96;
        private double dpiY = 96;

        /// <summary>
        /// Starts as a no-op delegate so the Escape handler can invoke it without a null check; the
        /// owner assigns its own reaction.
        /// </summary>
        public Action<Window> CancellationRequested = (e) => { };

        public FreehandDrawingWindow(string text, int xstart, int ystart, int xwidth, int ywidth, int scn)
        {
            InitializeComponent();
            this.PreviewKeyDown += (s, e) =>
            {
                if (e.Key == Key.Escape)
                {
                    this.CancellationRequested(this);
                }
            };
            myPen.DashStyle = DashStyles.Solid;
            // Where the traced outline crosses itself, overlapping regions alternate between
            // inside and outside.
            geometry.FillRule = FillRule.EvenOdd;
            this.Left = xstart;
            this.Top = ystart;
            this.Width = xwidth;
            this.Height = ywidth;
            screenNum = scn;
            this.DrawingGrid.MouseDown += this.DrawingGrid_MouseDown;
            this.DrawingGrid.MouseMove += this.DrawingGrid_MouseMove;
            this.DrawingGrid.MouseUp += this.DrawingGrid_MouseUp;
        }

        private void DrawingGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                PresentationSource s = PresentationSource.FromVisual(this);
                if (s != null && s.CompositionTarget != null)
                {
                    // M11 and M22 are the horizontal and vertical device scale of the transform,
                    // so these fields hold scale factors rather than dots per inch.
                    dpiX = s.CompositionTarget.TransformToDevice.M11;
                    dpiY = s.CompositionTarget.TransformToDevice.M22;
                }
                // A double click ends the session by closing the window without rendering
                // anything.
                if (e.ClickCount > 1)
                {
                    this.Close();
                }
                else
                {
                    this.mousePressed = true;
                    startPoint = e.GetPosition(this);
                    absoluteStartPoint.X = System.Windows.Forms.Control.MousePosition.X;
                    absoluteStartPoint.Y = System.Windows.Forms.Control.MousePosition.Y;
                    // Zero-sized rectangle anchored at the press; MouseMove widens it as the drag
                    // proceeds.
                    this.customRect = new Rect(startPoint.X, startPoint.Y, 0, 0);
                    this.InvalidateVisual();
                }
            }
            catch (Exception ex)
            {
                AbSettings.G.log("Could not initiate freehand geometry! "+ ex);
                this.Close();
            }
        }
        
        private void DrawingGrid_MouseMove(object sender, MouseEventArgs e)
        {
            try {
                if (mousePressed)
                {
                    this.endPoint = e.GetPosition(this);
                    this.InvalidateVisual();
                    points.Add(endPoint);
                    // Open discards the previous content, so on every move the whole figure is
                    // rebuilt from startPoint through all stored points, and the work grows with
                    // the length of the stroke.
                    using (StreamGeometryContext ctx = geometry.Open())
                    {
                        // The figure is filled but left open; for filling, WPF treats an open
                        // figure as if it were closed.
                        ctx.BeginFigure(startPoint, true, false);
                        if (points.Count > 0)
                            ctx.PolyBezierTo(points, true, true);
                    }
                    this.InvalidateVisual();

                    double w = endPoint.X - startPoint.X;
                    double h = endPoint.Y - startPoint.Y;
                    // The rectangle only follows drags to the right of and below the start:
                    // pressing at (100, 50) and moving to (80, 70) gives w = -20, so customRect
                    // keeps its last value while the tip still shows the negative width.
                    if (w >= 0 && h >= 0)
                    {
                        this.InvalidateVisual();
                        customRect = new Rect(startPoint.X, startPoint.Y, w, h);
                    }
                    if (!FloatingTip.IsOpen)
                    {
                        FloatingTip.IsOpen = true;
                    }
                    TipTextBlock.Text = "startX: " + startPoint.X + " startY: " + startPoint.Y + " Width: " + w + " Height: " + h; 

                    Point point = Mouse.GetPosition(this);
                    // The offsets place the tip 30 units right of and 10 below the pointer.
                    FloatingTip.HorizontalOffset = point.X + 30;
                    FloatingTip.VerticalOffset = point.Y + 10;
                }
            }
            catch(Exception ex)
            {
                AbSettings.G.log("Could not draw freehand geometry! " + ex);
                this.Close();
            }
        }

        private void DrawingGrid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                mousePressed = false;
                geometryClosed = true;
                FloatingTip.IsOpen = false;
                // Blocks the UI thread for 300 ms before the drawing windows are closed; no input
                // or rendering is processed in that time.
                System.Threading.Thread.Sleep(300);
                this.CloseAllWindowInstances();
                if (!geometryClosed)
                {
                    var questionResult = MessageBox.Show(Schirmfoto.Utils.Language.Instance.GeometryNotClosed, Schirmfoto.Utils.Language.Instance.GeometryNotClosedHint);
                    if (questionResult == MessageBoxResult.OK)
                    {
                        CloseAllWindowInstances();
                        if (CaptureAndTray.Utils.C.ShowCameraIcon && CaptureAndTray.Utils.C.CameraInstance != null)
                        {
                            CaptureAndTray.Utils.C.CameraInstance.Visibility = System.Windows.Visibility.Visible;
                        }
                        CaptureAndTray.Utils.C.IsHiddenToDraw = false;
                    }
                }
                else
                {
                    mousePressed = false;
                    geometryClosed = true;
                    // customRect becomes the bounding box of the traced path instead of the drag
                    // rectangle built in MouseMove.
                    customRect = geometry.Bounds;
                    CloseAllWindowInstances();
                    RenderGeometryOnImage();
                    
                }
            }
            catch (Exception ex)
            {
                AbSettings.G.log("Could not finish drawing freehand geometry! " + ex);
                this.Close();
            }
        }

        private void RenderGeometryOnImage()
        {
            CameraViewmodel cameraViewmodel = this.DataContext as CameraViewmodel;
            if (cameraViewmodel != null)
            {
                if (cameraViewmodel.RenderShapedAreaCommand.CanExecute(null))
                {
                    // The sound plays only when enabled in settings and capture.wav exists in the
                    // application directory; SoundPlayer.Play returns at once and plays
                    // asynchronously.
                    if (CaptureAndTray.Utils.C.Instance.PlayCameraSoundEnabled && File.Exists(System.IO.Path.Combine(AbSettings.G.GetAppDirectory(), "capture.wav")))
                    {
                        SoundPlayer sound = new SoundPlayer(System.IO.Path.Combine(AbSettings.G.GetAppDirectory(), "capture.wav"));
                        sound.Play();
                    }
                    // Freezing makes the geometry read-only and shareable across threads; any
                    // later attempt to modify it throws.
                    geometry.Freeze();
                    // The command receives an untyped list, so only the order identifies each
                    // value: geometry, screen start point, horizontal scale, vertical scale.
                    var parameters = new List<object>();
                    parameters.Add(geometry);
                    parameters.Add(absoluteStartPoint);
                    parameters.Add(dpiX);
                    parameters.Add(dpiY);
                    cameraViewmodel.RenderShapedAreaCommand.Execute(parameters);
                }
            }
        }

        /// <summary>
        /// Closes every open window of the application whose title contains FreehandDrawingWindow,
        /// which includes this window if its title matches.
        /// </summary>
        private void CloseAllWindowInstances()
        {
            WindowCollection wc = System.Windows.Application.Current.Windows;
            for (int i = 0; i < wc.Count; i++)
            {
                if(wc[i] != null)
                {
                    if(wc[i].Title.Contains("FreehandDrawingWindow"))
                    {
                        wc[i].Close(); 
                    }
                }
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            try
            {
                // Strokes the shared geometry with the 4-unit red pen and a transparent fill; any
                // failure while drawing closes the window.
                drawingContext.DrawGeometry(Brushes.Transparent, myPen, geometry);
            }
            catch (Exception)
            {
                this.Close();
            }
        }
    }
}
