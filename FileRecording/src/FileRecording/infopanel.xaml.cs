/*
 * A per-camera WPF panel whose buttons and checkbox forward clicks as events carrying the camera
 * index given to the constructor, while it opens and closes the annotation popup itself. Every
 * event is raised with a null sender, so handlers identify the camera only from the argument.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using PluginInterface;

namespace FileRecording
{
    /// <summary>
    /// Interaction logic for infopanel.xaml.
    /// </summary>
    public partial class InfoPanel : UserControl, IInfoPanel
    {
        /// <summary>
        /// Camera index copied into each event argument; set once in the constructor.
        /// </summary>
        public int _camera;

        public event EventHandler<ValueArgs> refreshFileAnnotationClicked;
        public event EventHandler<ValueArgs> updateFileAnnotationClicked;
        public event EventHandler<ImageBLITZOnFile> imageBLITZOnFileClicked;

        public InfoPanel(int cam)
            : base()
        {
            InitializeComponent();

            _camera = cam;
        }

        private void RefreshFileAnnotationBtn_Click(object sender, RoutedEventArgs e)
        {
            refreshFileAnnotationClicked(null, new ValueArgs(_camera));
        }

        private void UpdateFileAnnotationBtn_Click(object sender, RoutedEventArgs e)
        {
            updateFileAnnotationClicked(null, new ValueArgs(_camera));
        }

        private void ReadFileAnnotationBtn_Click(object sender, RoutedEventArgs e)
        {
            // The read button toggles the popup: a second click closes what the first opened.
            if (AnnotationPopupWnd.IsOpen == true)
            {
                AnnotationPopupWnd.IsOpen = false;
            }
            else
            {
                AnnotationPopupWnd.IsOpen = true;
            }
        }

        private void CloseFileAnnotationBtn_Click(object sender, RoutedEventArgs e)
        {
            AnnotationPopupWnd.IsOpen = false;
        }

        private void ImageBLITZCB_Click(object sender, RoutedEventArgs e)
        {

            // Sends the checkbox state after the click together with this panel's camera.
            imageBLITZOnFileClicked(null, new ImageBLITZOnFile(ImageBLITZCB.IsChecked.Value, _camera));
        }

        public void highlight(bool highlight)
        {
        }
    }
}
