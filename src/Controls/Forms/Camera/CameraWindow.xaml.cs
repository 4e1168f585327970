using System.Windows;
using System.Windows.Input;
using CaptureAndTray.Viewmodel;

namespace CaptureAndTray.Controls.Forms.Camera
{
    /// <summary>
    /// The camera icon: a click runs the default capture action of its CameraViewmodel.
    /// </summary>
    public partial class CameraWindow : Window
    {
        public CameraWindow()
        {
            InitializeComponent();
            Left = SystemParameters.WorkArea.Right - Width - 20;
            Top = SystemParameters.WorkArea.Bottom - Height - 20;
        }

        private void OnClick(object sender, MouseButtonEventArgs e)
        {
            var viewmodel = DataContext as CameraViewmodel;
            if (viewmodel != null)
            {
                viewmodel.DefaultActionCommand.Execute(this);
            }
        }
    }
}
