/*
 * Connects screen capture, GDI+ bitmaps and WPF images. CaptureRegion copies screen pixels into a
 * new bitmap, ClipToPath and ClipToCircle mask a bitmap to a shape, and ImageSourceForImage
 * converts a bitmap for WPF display. The bitmap methods return new bitmaps that the caller must
 * dispose.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using ImageSource = System.Windows.Media.ImageSource;
using System.Windows.Media.Imaging;

namespace CaptureAndTray.Utils
{
    public static class ImageTools
    {
        /// <summary>
        /// The cursor's position in screen pixels.
        /// </summary>
        public static Point GetCursorPosition()
        {
            return System.Windows.Forms.Cursor.Position;
        }

        public static Bitmap CaptureRegion(Rectangle region)
        {
            var image = new Bitmap(region.Width, region.Height, PixelFormat.Format32bppArgb);
            using (Graphics graphics = Graphics.FromImage(image))
            {
                // Pixels from the region's top-left screen corner go to the bitmap's origin; a
                // zero width or height already fails in the Bitmap constructor above.
                graphics.CopyFromScreen(region.Location, Point.Empty, region.Size);
            }
            return image;
        }

        public static ImageSource ImageSourceForImage(Bitmap image)
        {
            using (var stream = new MemoryStream())
            {
                image.Save(stream, ImageFormat.Png);
                stream.Position = 0;
                // OnLoad reads all the data at once, so the frame stays usable after the stream is
                // disposed at the end of the using.
                return BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            }
        }

        public static Bitmap ClipToCircle(Bitmap image, Color outside)
        {
            using (var circle = new GraphicsPath())
            {
                // The ellipse fills the image's bounds, so a non-square image gives an oval.
                circle.AddEllipse(0, 0, image.Width, image.Height);
                return ClipToPath(image, circle, outside);
            }
        }

        /// <summary>
        /// The image inside the path, the colour outside.
        /// </summary>
        public static Bitmap ClipToPath(Bitmap image, GraphicsPath path, Color outside)
        {
            var clipped = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
            using (Graphics graphics = Graphics.FromImage(clipped))
            {
                // Clearing first paints the outside colour, and the clip then limits DrawImage to
                // the path, whose points must be in the image's pixel coordinates.
                graphics.Clear(outside);
                graphics.SetClip(path);
                graphics.DrawImage(image, 0, 0, image.Width, image.Height);
            }
            return clipped;
        }
    }
}
