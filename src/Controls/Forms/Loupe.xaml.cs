using System.Windows;

namespace CaptureAndTray.Controls.Forms
{
    /// <summary>
    /// The magnified area beside the cursor that DrawingWindow shows.
    /// </summary>
    public partial class Loupe : Window
    {
        /// <summary>
        /// All layout and content come from the XAML markup.
        /// </summary>
        public Loupe()
        {
            InitializeComponent();
        }
    }
}
