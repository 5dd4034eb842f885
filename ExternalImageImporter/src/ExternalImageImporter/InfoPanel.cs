/*
 * WPF panel code-behind that turns button and checkbox clicks into public events for a host to
 * handle, and opens or closes an annotation popup by itself. The host subscribes to the events,
 * and the panel keeps no state of its own apart from the popup's open flag.
 */
using PluginInterface;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ExternalImageImporter 
{
    public partial class InfoPanel : UserControl, IInfoPanel
    {      
        public event EventHandler<EventArgs> cameraSelectionClicked;                      
        
        public InfoPanel()
        {
            InitializeComponent();
        }
        

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            cameraSelectionClicked(this, EventArgs.Empty);
        }         

        public event EventHandler<EventArgs> refreshFileAnnotationClicked;

        private void RefreshFileAnnotationBtn_Click(object sender, RoutedEventArgs e)
        {
            // Handlers receive a null sender here, unlike the camera-selection event, which passes
            // this panel.
            refreshFileAnnotationClicked(null, EventArgs.Empty);
        }


        public event EventHandler<EventArgs> updateFileAnnotationClicked;

        private void UpdateFileAnnotationBtn_Click(object sender, RoutedEventArgs e)
        {
            updateFileAnnotationClicked(null, EventArgs.Empty);
        }

        private void CloseFileAnnotationBtn_Click(object sender, RoutedEventArgs e)
        {
            AnnotationPopupWnd.IsOpen = false;
        }

        private void FileAnnotationBtn_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the popup, so a second click on the same button closes it.
            if (AnnotationPopupWnd.IsOpen == true) {
                AnnotationPopupWnd.IsOpen = false;
            } else { 
                AnnotationPopupWnd.IsOpen = true; 
            }
        }

        public void highlight(bool highlight)
        {           
        }

        public event EventHandler<ImageBLITZOnFile> imageBLITZOnFileClicked;
        private void ImageBLITZCB_Click(object sender, RoutedEventArgs e)
        {
            // Forwards the checkbox's current checked state, with 0 as the second argument.
            imageBLITZOnFileClicked(null, new ImageBLITZOnFile((bool)ImageBLITZCB.IsChecked, 0));   
        }
    }
}
