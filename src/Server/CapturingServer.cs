/*
 * Runs a local HTTP endpoint on port 2911 that receives screenshots posted by a browser extension,
 * saves each one to disk and launches a companion executable. StartServer starts the listener and
 * a background thread that accepts one request at a time. ListenerCallback rejects foreign
 * origins, decodes the posted base64 image, then calls SaveScreenshotToDisc and
 * StartSchirmfotoApplication. The saved file's path is passed on through the settings entry
 * WebscreenshotPath.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Web;

namespace CaptureAndTray.Server
{
    internal class CapturingServer
    {
        /// <summary>
        /// Static, so constructing a second server replaces the listener used by every instance.
        /// </summary>
        private static HttpListener _listener;
        private Thread _listenerThread;

        public CapturingServer()
        {
            _listener = new HttpListener();
            // Bound to localhost only, so requests from other machines are not received.
            _listener.Prefixes.Add("http://localhost:2911/");
            _listener.AuthenticationSchemes = AuthenticationSchemes.Anonymous;
        }

        public void StartServer()
        {
            try
            {
                _listener.Start();

                _listenerThread = new Thread(StartListening);
                // A background thread does not keep the process running on exit.
                _listenerThread.IsBackground = true;

                _listenerThread.Start();
            }
            catch (Exception e)
            {
                AbSettings.G.log("Could not start http server! " + e);
            }
        }

        private void StartListening(object s)
        {
            while (true)
            {
                try
                {
                    ProcessRequest();
                }
                catch (Exception)
                {
                    // The first exception ends the loop for good, e.g. once the listener has been
                    // stopped; the loop is never restarted.
                    break;
                }
            }
        }

        private void ProcessRequest()
        {
            // Blocks until a connection is accepted, so contexts are requested one after another
            // rather than in parallel.
            IAsyncResult result = _listener.BeginGetContext(new AsyncCallback(ListenerCallback), _listener);
            result.AsyncWaitHandle.WaitOne();
        }

        private void ListenerCallback(IAsyncResult result)
        {
            try
            {
                HttpListenerContext context = _listener.EndGetContext(result);
                Thread.Sleep(300);
                
                HttpListenerRequest request = context.Request;

                // only the browser extension, not a web page that the browser shows, may post a capture
                string origin = request.Headers["Origin"];
                // A request with no Origin header passes. One whose Origin is not an extension
                // origin gets 403 and is closed without reading the body.
                if (origin != null && !origin.StartsWith("chrome-extension://", StringComparison.OrdinalIgnoreCase))
                {
                    context.Response.StatusCode = (int)HttpStatusCode.Forbidden;
                    context.Response.Close();
                    return;
                }

                var body = new StreamReader(request.InputStream, request.ContentEncoding).ReadToEnd();

                if (body != null)
                {
                    var decodedString = HttpUtility.UrlDecode(body);
                    // Takes the text after the first comma and before the first '-', and restores
                    // '+' that URL decoding turned into spaces. Example: "x,AB+C-y" decodes to
                    // "x,AB C-y", which becomes "AB+C". A body without a comma throws here and
                    // ends in the logging catch.
                    string base64Data = decodedString.Split(',')[1].Split('-')[0].Replace(" ", "+");

                    byte[] bytes = Convert.FromBase64String(base64Data);

                    // Invalid image bytes throw here and are logged by the catch below.
                    System.Drawing.Image img = (System.Drawing.Bitmap)new System.Drawing.ImageConverter().ConvertFrom(bytes);

                    SaveScreenshotToDisc(img);
                    StartSchirmfotoApplication();
                    
                    HttpListenerResponse response = context.Response;
                    response.StatusCode = (int)HttpStatusCode.OK;
                    response.StatusDescription = "OK";
                    response.ContentType = "text/html";
                    // The wildcard CORS header lets the posting page read the response.
                    response.AppendHeader("Access-Control-Allow-Origin", "*");

                    response.Close();
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show(Schirmfoto.Utils.Language.Instance.EmptyDataUrl, Schirmfoto.Utils.Language.Instance.EmptyDataUrlHint);
                }
            }
            catch (Exception e)
            {
                AbSettings.G.log("Unable to render captured screenshot on Schirmfoto UI! " + e);
            }
        }

        internal static void SaveScreenshotToDisc(System.Drawing.Image img)
        {
            Random rnd = new Random();

            try
            {
                if (!Directory.Exists(Utils.C.ProgramDefaultDirectory))
                {
                    Directory.CreateDirectory(Utils.C.ProgramDefaultDirectory);
                }

                string temporaryCaptureDir = System.IO.Path.Combine(Utils.C.ProgramDefaultDirectory, "Webscreenshots");

                if (!Directory.Exists(temporaryCaptureDir))
                {
                    Directory.CreateDirectory(temporaryCaptureDir);
                }

                // The name combines a random number below 100000 with the current second, e.g.
                // Webscreenshot_4271_37.png.
                string webscreenshotPath = System.IO.Path.Combine(temporaryCaptureDir, "Webscreenshot_" + rnd.Next(100000) + "_" + DateTime.Now.Second + ".png");

                img.Save(webscreenshotPath, System.Drawing.Imaging.ImageFormat.Png);

                // The path is recorded only if the file was actually written.
                if (File.Exists(webscreenshotPath))
                {
                    AbSettings.G.Sk.SetEntry("WebscreenshotPath", webscreenshotPath);
                }
            }
            catch (Exception e)
            {
                AbSettings.G.log("Error when saving screenshot from chrome extension to disk! " + e);
            }
        }

        internal static void StartSchirmfotoApplication()
        {
            try
            {
                // The executable is looked up next to this assembly's file.
                string assemblyDirectory = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                if (!string.IsNullOrEmpty(assemblyDirectory))
                {
                    if (Directory.Exists(assemblyDirectory))
                    {
                        string schirmfotoPath = System.IO.Path.Combine(assemblyDirectory, "Schirmfoto.exe");

                        // If the executable is absent, nothing is started and nothing is logged.
                        if (File.Exists(schirmfotoPath))
                        {
                            System.Diagnostics.Process proc = new System.Diagnostics.Process();
                            System.Diagnostics.ProcessStartInfo schirmfotoInfos = new System.Diagnostics.ProcessStartInfo(schirmfotoPath);

                            proc.StartInfo = schirmfotoInfos;
                            proc.Start();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                AbSettings.G.log("Error when invoking Schirmfoto main appliation! " + e);
            }
        }
    }
}
