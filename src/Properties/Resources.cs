using System.Drawing;

namespace CaptureAndTray.Properties
{
    /// <summary>
    /// The images that the Windows Forms parts use, embedded in the program.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap settings
        {
            get { return new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("CaptureAndTray.Properties.settings.png")); }
        }
    }
}
