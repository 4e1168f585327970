/*
 * Starts CapturingServer and posts raw bodies to it on localhost:2911. A body that is not a data
 * URL saves nothing, and a PNG data URL from a web page origin gets 403 and saves nothing. The
 * same data URL from a chrome-extension origin gets 200. It becomes one new .png in the
 * Webscreenshots folder, with its path stored under WebscreenshotPath and its pixels intact.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using AbSettings;
using CaptureAndTray.Server;
using CaptureAndTray.Utils;
using Xunit;

namespace CaptureAndTray.Tests
{
    public class WebCaptureTests
    {
        private static readonly string WebscreenshotDirectory = Path.Combine(C.ProgramDefaultDirectory, "Webscreenshots");

        /// <summary>
        /// HttpWebRequest reports error statuses by throwing WebException, so the catch recovers
        /// that status. The result is null only when no response arrived at all, as on a timeout or
        /// a refused connection.
        /// </summary>
        private static HttpStatusCode? Post(string body, string origin = null)
        {
            var request = (HttpWebRequest)WebRequest.Create("http://localhost:2911/");
            request.Method = "POST";
            if (origin != null)
            {
                request.Headers["Origin"] = origin;
            }
            request.Timeout = 2000;
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(bytes, 0, bytes.Length);
            }
            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    return response.StatusCode;
                }
            }
            catch (WebException e)
            {
                return (e.Response as HttpWebResponse)?.StatusCode;
            }
        }

        private static string[] Webscreenshots()
        {
            // A missing folder counts as empty, so the before and after comparisons also work
            // before the first save.
            return Directory.Exists(WebscreenshotDirectory) ? Directory.GetFiles(WebscreenshotDirectory) : new string[0];
        }

        [Fact]
        public void PostedDataUrlIsSavedAsPngAndItsPathKept()
        {
            new CapturingServer().StartServer();
            string[] before = Webscreenshots();

            // Only the absence of a new file is checked here, not the status.
            Post("no image here");
            Assert.Equal(before, Webscreenshots());

            string base64;
            // The 7 by 5 image with one red pixel at (3, 2) lets the later check tell correctly
            // decoded content from a blank or resized image.
            using (var image = new Bitmap(7, 5))
            using (var stream = new MemoryStream())
            {
                image.SetPixel(3, 2, Color.Red);
                image.Save(stream, ImageFormat.Png);
                base64 = Convert.ToBase64String(stream.ToArray());
            }
            // Only the Origin header differs between this post and the next, so it alone decides
            // between 403 and 200.
            Assert.Equal(HttpStatusCode.Forbidden, Post("data:image/png;base64," + base64, "https://example.com"));
            Assert.Equal(before, Webscreenshots());
            Assert.Equal(HttpStatusCode.OK, Post("data:image/png;base64," + base64, "chrome-extension://abcdefghijklmnop"));

            // Single requires exactly one new file, which also proves the rejected posts left none
            // behind.
            string saved = Webscreenshots().Except(before).Single();
            Assert.EndsWith(".png", saved);
            Assert.Equal(saved, G.Sk.GetValue("WebscreenshotPath", string.Empty));
            using (var image = new Bitmap(saved))
            {
                Assert.Equal(new Size(7, 5), image.Size);
                // ToArgb is compared because Color equality also weighs whether a color is named,
                // and GetPixel never returns the named Color.Red.
                Assert.Equal(Color.Red.ToArgb(), image.GetPixel(3, 2).ToArgb());
            }
        }
    }
}
