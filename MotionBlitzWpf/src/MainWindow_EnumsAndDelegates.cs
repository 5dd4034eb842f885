/*
 * Part of MainWindow. It docks the camera control back when its external window closes and passes
 * the live display frame rate to the application control. It also shows or hides the info panel's
 * horizontal scroll bar on resize and accepts a file drag only when every dropped file is an
 * existing .txt file. The file further holds the mode enums and the delegate types used for
 * dispatcher calls. Finally, it deletes an exported directory after the user confirms, sending the
 * request to the UI thread when it is called from another thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Threading;

using Microsoft.Win32;

using PluginInterface;

using DorleDor;
using MBApplicationControl;
using System.Windows.Controls;
using DisplayWindow;

namespace MotionBlitzWpf
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        # region Begin-End Region: Private Methods

        /// <summary>
        /// Lets the camera control drag the external window around; it does nothing while the
        /// control is docked and no external window exists.
        /// </summary>
        private void _camControl_moveWindow(object sender, EventArgs e)
        {
            if (_externalControlWindow != null)
            {
                _externalControlWindow.DragMove();
            }
        }

        /// <summary>
        /// Called from CameraWindow's Closed handler among others; the control is detached from the
        /// external window's DockPanel before closing, because a WPF element can have only one
        /// logical parent and must be free to be placed back in the main window.
        /// </summary>
        public void closeExternalControlWindow()
        {
            if (_externalControlWindow != null)
            {
                // Assumes the external window's Content is a DockPanel; any other content type
                // makes this cast throw.
                DockPanel dockPanelWindow = (DockPanel)_externalControlWindow.Content;
                dockPanelWindow.Children.Remove(_camControl);
                _externalControlWindow.Close();
                _externalControlWindow = null;
            }
            // Runs even when no external window existed, so the control always ends up in the
            // DOCKED state.
            _camControl.setCurrentWindowState(MBControl.WindowState.DOCKED);
        }

        private void mainCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_dragCanvas != null)
            {
                // The drag canvas is laid out again for the new size on every size change, not
                // only on width changes.
                _dragCanvas.updateView(e.NewSize.Width, e.NewSize.Height, false);
            }

            if (e.WidthChanged)
            {
                // When the stack panel is wider than its scroll viewer, the panel overflows, so
                // the scroll bar is shown and the row grows by 20 to make room, e.g. 100 becomes
                // 120; the visibility check makes each switch happen only once rather than on
                // every resize.
                if (infoPanelScrollViewer.ActualWidth < infoPanelSP.ActualWidth)
                {
                    if (_appSettings.infoPanelActive && (infoPanelScrollViewer.HorizontalScrollBarVisibility == ScrollBarVisibility.Hidden))
                    {
                        if (_infoPanelHeight > 0)
                        {
                            // display scrollbar; increase InfoRow height
                            InfoRow.Height = new GridLength(_infoPanelHeight + 20);
                        }
                        infoPanelScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;
                    }
                }
                else
                {
                    // The reverse case: once the content fits again, the row height returns to
                    // _infoPanelHeight and the scroll bar is hidden.
                    if (_appSettings.infoPanelActive && (infoPanelScrollViewer.HorizontalScrollBarVisibility == ScrollBarVisibility.Visible))
                    {
                        if (_infoPanelHeight > 0)
                        {
                            // display no scrollbar; set height back to normal
                            InfoRow.Height = new GridLength(_infoPanelHeight);
                        }
                        infoPanelScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
                    }
                }
            }
        }

        /// <summary>
        /// Called by LiveImageWorker.Grabbing about every three seconds with the rounded rate, when
        /// the DisplayRate setting is on.
        /// </summary>
        public void setCurrentDisplayFrameRate(int value)
        {
            _appControl.SetCurrentDisplayFrameRate(value);
        }

        public void clearCurrentDisplayFrameRate()
        {
            _appControl.ClearDisplayFrameRate();
        }

        public void enableInfoLineComboBox(bool value)
        {
            _camControl.enableInfoLineCB(value);
        }

        # endregion // Private Methods

        #region Begin-End Region: Delegates

        //-----------------------------------------------------------------------------------------
        private void Window_PreviewDragEnter(object sender, DragEventArgs e)
        {
            // Starts as true, so a drag that carries no file list is accepted; one missing file or
            // any extension other than ".txt" rejects the whole drop.
            bool result = true;
            if (e.Data.GetDataPresent(DataFormats.FileDrop, true))
            {
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop, true);
                foreach (string file in files)
                {
                    if (!File.Exists(file))
                    {
                        result = false;
                        break;
                    }
                    FileInfo fileInfo = new FileInfo(file);
                    // The string comparison is case-sensitive, so a file ending in ".TXT" is
                    // rejected.
                    if (fileInfo.Extension != ".txt")
                    {
                        result = false;
                        break;
                    }
                }
            }

            if (result)
                e.Effects = DragDropEffects.All;
            else
                e.Effects = DragDropEffects.None;
            // Marking the event handled keeps the chosen effect from being overridden by handlers
            // further down the route.
            e.Handled = true;
        }

        /// <summary>
        /// Passed to getImageInfoString to pick how the info line is built; LiveImageWorker uses
        /// LIVE.
        /// </summary>
        public enum InfoStringMode : int
        {
            LIVE = 0,
            PLAYBACK = 1,
            RECORD_PREVIEW = 2
        }

        private enum LASTRECORDMODE : int
        {
            NONE = 0,
            HD = 1,
            INTERNAL = 2
        }

        private enum PlaybackModes : int
        {
            FORWARD = 0,
            BACKWARD = 1,
            STOPPED = 2
        }

        private enum ProgramModes : int
        {
            RECORD = 0,
            LIVE = 1,
            STOP = 2,
            PLAYBACK = 3,
            DISPLAY = 4
        }
        //-----------------------------------------------------------------------------------------

        //-----------------------------------------------------------------------------------------
        //DELEGATES
        private delegate void abortRecordingDelegate(RecordStopMode mode);
        /// <summary>
        /// These delegate types give method signatures a type that can be passed to Dispatcher
        /// calls, as requestToDeleteDirectoryDelegate is below.
        /// </summary>
        private delegate void startRecordDelegate();

        private delegate void _recModule_stopCurrentRunningModeDelegate(object sender, StopEventArgs e);
        private delegate void connectionToDeviceLostDelegate(ICameraPlugin plugin);
        private delegate void updateCameraInfoPanelDelegate();
        private delegate void createCameraInfoPanelDelegate();
        private delegate void deleteCameraInfoPanelDelegate();
        private delegate void enableConnectedDevicesDelegate();
        private delegate void enableEditModeDelegate(bool state);
        private delegate void highlightInfoPanelDelegate(int ID);

        private delegate void startWaitingControlDelegate(string text);
        private delegate int startAutoSaveDelegate(List<ICameraPlugin> autosaveDevices);

        private delegate void StopPlaybackModeDelegate();

        public void requestToDeleteDirectory(string directory)
        {
            // When called off the UI thread, the method calls itself again through a synchronous
            // Dispatcher.Invoke, so the message box always appears on the UI thread and the caller
            // waits for the answer and the deletion.
            if (this.Dispatcher.Thread == Thread.CurrentThread)
            {
                MessageBoxResult result = MessageBox.Show(DELETE_EXPORTED_FILES, INFO_STRING, MessageBoxButton.YesNo, MessageBoxImage.Question);

                if (result == MessageBoxResult.Yes)
                {
                    // Any failure during deletion is ignored, so the directory may be left partly
                    // deleted without any message.
                    try
                    {
                        // delete all subfolders
                        DeleteAllSubfolders(directory);

                        // delete folder
                        Directory.Delete(directory, true);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            else
            {
                Dispatcher.Invoke(DispatcherPriority.Normal,
                    new requestToDeleteDirectoryDelegate(this.requestToDeleteDirectory), directory);
            }
        }

        private delegate void requestToDeleteDirectoryDelegate(string directory);

        /// <summary>
        /// Works depth-first: it deletes the files in this folder one by one, then for each child
        /// folder it first recurses and then deletes that child recursively; each failure is
        /// skipped, and a failure to list the folder ends the call silently.
        /// </summary>
        private void DeleteAllSubfolders(string directoryPath)
        {
            try
            {
                // Delete all files from folder
                foreach (string file in Directory.GetFiles(directoryPath))
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch (Exception)
                    { }
                }

                // Delete all child folders and its content
                foreach (string folder in Directory.GetDirectories(directoryPath))
                {
                    // Emptying the child first means that files which can be deleted are removed
                    // even when one locked file makes the Directory.Delete below fail.
                    DeleteAllSubfolders(folder);
                    try
                    {
                        Directory.Delete(folder, true);
                    }
                    catch (Exception)
                    { }
                }
            }
            catch (Exception)
            { }
        }
        //-----------------------------------------------------------------------------------------

        # endregion // Begin-End Region: Delegates

    }
}
