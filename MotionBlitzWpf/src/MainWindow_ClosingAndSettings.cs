/*
 * Handles several main-window jobs: seeking playback to a time measured from the trigger frame,
 * shutting the application down, reading and writing application settings as XML in the app data
 * folder, loading and saving camera profiles, and reacting to selection and ROI events from the
 * display windows. Camera-control event handlers change _appSettings in memory, and Window_Closing
 * writes it to disk through saveApplicationSettings, so these settings persist only when the
 * application closes. _progMode decides whether trigger and ROI overlays go to the live windows in
 * _liveViewWnd or the playback windows in _playbackWnd. Busy flags such as _exportRunningFlag and
 * _initializationRunningFlag block closing and window selection while work runs. The enable*
 * helpers can be called from any thread because they pass the call to the window's dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Threading;
using System.Windows.Threading;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

using DisplayWindow;
using MBApplicationControl;
using PluginInterface;
using RecordingModule;
using MotionBlitzWpf.ControlHeader;
using DorleDor;

namespace MotionBlitzWpf
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Moves playback to a frame chosen by e._value, a time measured from the trigger frame's
        /// timestamp. Zero returns to the trigger frame, negative values search the frames before
        /// it and positive values the frames after it. Timestamps are read one frame at a time from
        /// the recording module, and the binary search below relies on them rising with the frame
        /// index.
        /// </summary>
        void _appControl_searchForFrame(object sender, PluginInterface.ValueArgs e)
        {
            long maxImages = _recInfo[_recordMasterStream].numberOfImages;

            // An empty recording has no frame to show, so the playback position is left as it is.
            if (maxImages == 0)
                return;

            long lastImage = maxImages - 1;
            // triggerOnFrame is treated as one-based, so subtracting one gives the frame index; a
            // value of zero would give -1, which is clamped to the first frame.
            long triggerPos = _recInfo[_recordMasterStream].triggerOnFrame - 1;
            if (triggerPos < 0)
                triggerPos = 0;

            if (e._value == 0)
            {
                _currentPlaybackImage = triggerPos;
                displayPlaybackImage();
                return;
            }

            Double referenceTime = e._value;

            Double actTimeStamp = 0;
            string actFileName = "";
            int actFileOffset = 0;

            long searchIntervalStart = 0;
            long searchIntervalEnd = 0;

            // Each direction first settles the cases that need no search: no frames on that side
            // of the trigger, or a requested time beyond the outermost frame on that side, which
            // then becomes the result.
            if (e._value < 0) // search backwards
            {
                if (triggerPos == 0)
                {
                    _currentPlaybackImage = triggerPos;
                    displayPlaybackImage();
                    return;
                }
                // The backward interval is every frame before the trigger frame; for example,
                // triggerPos 4 gives frames 0 to 3.
                searchIntervalStart = 0;
                searchIntervalEnd = triggerPos - 1;

                // Only the timestamp from this call is used; the offset and file name are filled
                // by reference and ignored. Subtracting timeStampTrigger makes the time relative
                // to the trigger, so frames before the trigger have negative times.
                _recModule.getFramePointerFromModule(searchIntervalStart, ref actFileOffset, ref actTimeStamp, ref actFileName, _recordMasterStream, false);
                actTimeStamp -= _recInfo[_recordMasterStream].timeStampTrigger;
                // A requested time at or before the earliest frame's time clamps the result to
                // frame 0.
                if (referenceTime <= actTimeStamp)
                {
                    _currentPlaybackImage = 0;
                    displayPlaybackImage();
                    return;
                }
            }
            else
            {
                // The forward branch mirrors the backward one. With the trigger on the last frame
                // nothing follows it. Otherwise the interval runs from the frame after the trigger
                // to the last frame, and a requested time at or past the last frame's time takes
                // the last frame.
                if (triggerPos == lastImage)
                {
                    _currentPlaybackImage = triggerPos;
                    displayPlaybackImage();
                    return;
                }
                searchIntervalStart = triggerPos + 1;
                searchIntervalEnd = lastImage;
                _recModule.getFramePointerFromModule(searchIntervalEnd, ref actFileOffset, ref actTimeStamp, ref actFileName, _recordMasterStream, false);
                actTimeStamp -= _recInfo[_recordMasterStream].timeStampTrigger;
                if (referenceTime >= actTimeStamp)
                {
                    _currentPlaybackImage = searchIntervalEnd;
                    displayPlaybackImage();
                    return;
                }
            }

            // This is a lower-bound binary search over [s, e2]. It ends on the first frame whose
            // relative time is not less than referenceTime, or on e2 if no frame qualifies.
            // Example with relative times 0:-4, 1:-2, 2:-1, 3:-0.5, the trigger on frame 4 and
            // referenceTime -1.5: starting at s=0, e2=3, mid 1 has -2 < -1.5, so s=2; mid 2 has
            // -1, which is not less, so e2=2; the loop stops with s=2.
            long s = searchIntervalStart;
            long e2 = searchIntervalEnd;
            while (s < e2)
            {
                // While s < e2, mid lies in [s, e2-1], so each step moves s up or e2 down and the
                // loop always ends.
                long mid = (s + e2) / 2;
                _recModule.getFramePointerFromModule(mid, ref actFileOffset, ref actTimeStamp, ref actFileName, _recordMasterStream, false);
                actTimeStamp -= _recInfo[_recordMasterStream].timeStampTrigger;

                if (actTimeStamp < referenceTime)
                    s = mid + 1;
                else
                    e2 = mid;
            }

            // When searching backwards, s is kept if its time is at or before the requested time,
            // otherwise the frame just before it is taken, so the result is the last frame at or
            // before the requested time. In the example above that is frame 1 (-2). A forward
            // search keeps s, the first frame at or after the requested time.
            if (referenceTime < 0)
            {
                _recModule.getFramePointerFromModule(s, ref actFileOffset, ref actTimeStamp, ref actFileName, _recordMasterStream, false);
                actTimeStamp -= _recInfo[_recordMasterStream].timeStampTrigger;
                if (actTimeStamp <= referenceTime)
                    _currentPlaybackImage = s;
                else if(s>=1)
                    _currentPlaybackImage = s-1;
            }
            else
                _currentPlaybackImage = s;

            // displayPlaybackImage shows whatever _currentPlaybackImage holds, so it is called
            // only after the index has been set.
            displayPlaybackImage();
        }

        /// <summary>
        /// Runs the full shutdown sequence when the main window is about to close, unless a busy
        /// state or RECORD mode cancels the close.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // While any background operation, ROI control or initialization is running, the close
            // is cancelled without a message. _initializationRunningFlag is also raised below for
            // the shutdown itself, so a second close request during shutdown is rejected here too.
            if (_stopProcessRunningFlag || _autoSaveRunningFlag ||  _connectionProcessRunningFlag ||
                _exportRunningFlag || _roiControlActivatedFlag || _initializationRunningFlag)
            {
                e.Cancel = true;

                return;
            }
            // In RECORD mode the window does not close. The user is asked to stop the record mode
            // first, and the wording depends on OperationMode 0.
            if (_progMode == ProgramModes.RECORD)
            {                
                e.Cancel = true;
                if ((int)Application.Current.Properties["OperationMode"] == 0)
                    MessageBox.Show(STOP_RECORD_MODE_BEFORE_CLOSING_CUBE, INFO_STRING, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                else
                    MessageBox.Show(STOP_RECORD_MODE_BEFORE_CLOSING, INFO_STRING, MessageBoxButton.OK, MessageBoxImage.Asterisk);

                return;
            }

            String appTitle = (String)Application.Current.Properties["AppTitle"];
            MessageBoxResult msgResult;
            // For operation modes 2 and 4, a warning that the record will be lost is shown unless
            // it was turned off before. Cancel, which is also the default button, aborts the
            // close. Yes continues and turns the warning off. No continues and leaves it on. The
            // changed flag is persisted because saveApplicationSettings runs later in this method.
            if ((int)Application.Current.Properties["OperationMode"] == 2 || (int)Application.Current.Properties["OperationMode"] == 4)
            {
                if (_appSettings.displayWarningRecordLostWhenShuttingDown == true)
                {
                    msgResult = MessageBox.Show(WARNING_RECORD_LOST_WHEN_SHUTDOWN + "\r\n\r\n" + SUPPRESS_WARNING, INFO_STRING, MessageBoxButton.YesNoCancel, MessageBoxImage.Asterisk, MessageBoxResult.Cancel);
                    if (msgResult == MessageBoxResult.Cancel)
                    {
                        e.Cancel = true;
                        return;
                    }
                    if (msgResult == MessageBoxResult.Yes)
                    {
                        _appSettings.displayWarningRecordLostWhenShuttingDown = false;
                    }
                }
            }
            // From this point the close is no longer cancelled. Disabling the window blocks input
            // while plugins and windows are torn down.
            IsEnabled = false;
            _initializationRunningFlag = true;

            appTitle = (String)Application.Current.Properties["AppTitle"];
            String appVendor = (String)Application.Current.Properties["AppVendor"];
            StartupSplashSelector splash = null;
            // The splash style depends on a case-insensitive match on the vendor and title strings
            // from the application properties. Every other combination uses the default style.
            if (appVendor.ToLower().Contains("ralsaza") && !appTitle.ToLower().Contains("kit"))
            {
                splash = new StartupSplashSelector((int)StartupSplashSelector.windowStyle.RALSAZA);
            }
            else
            {
                splash = new StartupSplashSelector((int)StartupSplashSelector.windowStyle.DEFAULT);
            }
            // The splash mode label follows OperationMode: 1, 2, 3 and 4 each have their own
            // label, and any other value gets an empty label.
            if ((int)Application.Current.Properties["OperationMode"] == 1)
                splash.setMode("LTR");
            else if ((int)Application.Current.Properties["OperationMode"] == 2)
                splash.setMode("KIT");
            else if ((int)Application.Current.Properties["OperationMode"] == 4)
                splash.setMode("CVR CXP");
            else if ((int)Application.Current.Properties["OperationMode"] == 3)
                splash.setMode("LTR CXP");
            else
                splash.setMode("");
            splash.setTitle(appTitle);
            splash.setVersion((String)Application.Current.Properties["AppVersion"]);
            splash.setState(CLOSE_APP);
            splash.open();

            // The running mode is stopped before settings are saved. The selected language is read
            // from the camera control before that control is disabled, so the saved file holds the
            // final state.
            stopCurrentRunningMode(true);
            Thread.Sleep(50);
            _appSettings.language = _camControl.getSelectedLanguage();
            saveApplicationSettings(_appSettings);

            _camControl.disableControl(true);
            _appControl.disableControl(true);
            closeOpenedFiles(true);

            // The camera startup configuration is saved and device discovery is stopped while the
            // plugin instances still exist, because they are deleted two calls later.
            _camControl.saveStartupConfiguration();
            _camControl.stopDeviceFinder();
            Thread.Sleep(50);
            _camControl.deleteAllPluginInstances();
            Thread.Sleep(50);

            ExportPluginServices.ClosePlugins();

            // The display windows are removed from the canvas and every window list is emptied, so
            // these lists keep no display objects after the plugins are gone.
            _dragCanvas.removeAllElements();
            _playbackWnd.Clear();
            _liveViewWnd.Clear();
            _recordPrevWnd.Clear();
            _availableDisplayWnd.Clear();

            closeExternalAppWindow();
            closeExternalControlWindow();

            splash.close();

            // Resetting the flag is the last step. e.Cancel stays false, so the window goes on to
            // close.
            _initializationRunningFlag = false;
        }

        void _camControl_closeExternalFiles(object sender, EventArgs e)
        {
            closeExternalFiles();
        }

        /// <summary>
        /// Stops playback and closes the open files for the current file mode, returning true when
        /// it closed something. Playback parameters are cleared in every case, even when nothing is
        /// open. INTERNALFILE closes only when external record files are listed, while SDCARD and
        /// EXTERNALFILE always close.
        /// </summary>
        Boolean closeExternalFiles()
        {
            _playbackParams.Clear();
            if (_externalRecordFiles.Count != 0 && _openedFileMode == OpenFilesMode.INTERNALFILE)
            {
                stopPlayback();
                closeOpenedFiles(true);
                return true;
            }
            else if (_openedFileMode == OpenFilesMode.SDCARD)
            {
                stopPlayback();
                closeOpenedFiles(true);
                return true;
            }
            else if (_openedFileMode == OpenFilesMode.EXTERNALFILE)
            {
                stopPlayback();
                closeOpenedFiles(true);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The event carries an enabled state, but disableControl expects the opposite, so the
        /// value is inverted. Values that name neither control are ignored.
        /// </summary>
        void _recModule_disableUI(object sender, DisableArgs e)
        {
            if (e.ctrl == DisableArgs.SELECTED_CONTROL.APPCONTROL)
            {
                _appControl.disableControl(!e.enabled);
            }
            else if (e.ctrl == DisableArgs.SELECTED_CONTROL.CAMERACONTROL)
            {
                _camControl.disableControl(!e.enabled);
            }
        }

        /// <summary>
        /// Only the in-memory setting changes here. It reaches appCfg.xml when
        /// saveApplicationSettings runs during Window_Closing, and the same holds for the handlers
        /// that follow.
        /// </summary>
        void _camControl_startLiveViewOnConnectClicked(object sender, BooleanArgs e)
        {
            _appSettings.startLiveViewOnConnect = e._value;
        }

        void _camControl_loadLastCameraConfigurationClicked(object sender, BooleanArgs e)
        {
            _appSettings.loadStartupConfiguration = e._value;
        }

        void _camControl_displayInfoLineClicked(object sender, BooleanArgs e)
        {
            _appSettings.displayInfoLine = e._value;

            // Only visible display windows are updated now. Hidden windows do not receive the new
            // info-line state from this loop.
            foreach (CameraDisplay win in _availableDisplayWnd)
            {
                if (win != null && win.IsVisible)
                {
                    win.EnableInfoLine(_appSettings.displayInfoLine);
                }
            }
        }

        void _camControl_changedPlaybackSpeed(object sender, ValueArgs e)
        {
            // The value is cut down to an int and stored as playbackTimerInterval, which the
            // settings file saves under the PlaybackFPS element.
            _appSettings.playbackTimerInterval = (int)e._value;
        }

        /// <summary>
        /// Reads appCfg.xml from AppDataPath into settings. If the file cannot be loaded or has no
        /// AppSettings root, setDefault is applied and the method returns. Otherwise each element
        /// is optional: a missing or unparsable element leaves that field as it already was in
        /// settings, so the caller's values act as fallbacks.
        /// </summary>
        private void loadApplicationSettings(ref AppSettings settings)
        {
            String path = (String)Application.Current.Properties["AppDataPath"];
            XmlDocument doc = new XmlDocument();
            // With no resolver, loading the document resolves no external resources such as DTDs
            // or external entities.
            doc.XmlResolver = null;

            try
            {
                doc.Load(path + "\\appCfg.xml");
            }
            catch (Exception)
            {
                settings.setDefault();
                return;
            }

            XmlNode cfgParent = doc.SelectSingleNode("AppSettings");
            if (cfgParent == null)
            {
                settings.setDefault();
                return;
            }

            XmlNode cfgTmp = cfgParent.SelectSingleNode("LiveViewFPS");
            if (cfgTmp != null)
            {
                try
                {
                    // The value is clamped to 1..25, so "40" gives 25 and "0" gives 1. Non-numeric
                    // text makes Convert throw; the exception is caught and the field stays as it
                    // was.
                    int fps = Convert.ToInt32(cfgTmp.InnerText);
                    if (fps < 1)
                        fps = 1;
                    if (fps > 25)
                        fps = 25;
                    settings.liveViewFPS = fps;
                }
                catch (Exception)
                {

                }
            }
            cfgTmp = cfgParent.SelectSingleNode("PlaybackFPS");
            if (cfgTmp != null)
            {
                try
                {
                    // The value is clamped to 1..1000 and stored in playbackTimerInterval. The
                    // save method writes the same field under the same element name, so the value
                    // round-trips.
                    int fps = Convert.ToInt32(cfgTmp.InnerText);
                    if (fps < 1)
                        fps = 1;
                    if (fps > 1000)
                        fps = 1000;
                    settings.playbackTimerInterval = fps;
                }
                catch (Exception)
                {
                }
            }
            cfgTmp = cfgParent.SelectSingleNode("AutoConnectCameraOnStartup");
            if (cfgTmp != null)
            {
                try
                {
                    // Convert.ToBoolean accepts "True" and "False" in any letter case, which
                    // matches the bool.ToString output written by saveApplicationSettings. Any
                    // other text throws and is ignored, as in the boolean elements below.
                    Boolean ret = Convert.ToBoolean(cfgTmp.InnerText);
                    settings.connectCameraOnStartup = ret;
                }
                catch (Exception)
                {
                }
            }
            cfgTmp = cfgParent.SelectSingleNode("LoadLastConfigurationOnStartup");
            if (cfgTmp != null)
            {
                try
                {
                    Boolean ret = Convert.ToBoolean(cfgTmp.InnerText);
                    settings.loadStartupConfiguration = ret;
                }
                catch (Exception)
                {
                }
            }
            cfgTmp = cfgParent.SelectSingleNode("StartLiveViewOnConnect");
            if (cfgTmp != null)
            {
                try
                {
                    Boolean ret = Convert.ToBoolean(cfgTmp.InnerText);
                    settings.startLiveViewOnConnect = ret;
                }
                catch (Exception)
                {
                }
            }
            cfgTmp = cfgParent.SelectSingleNode("DisplayInfoLine");
            if (cfgTmp != null)
            {
                try
                {
                    Boolean ret = Convert.ToBoolean(cfgTmp.InnerText);
                    settings.displayInfoLine = ret;
                }
                catch (Exception)
                {
                }
            }
            cfgTmp = cfgParent.SelectSingleNode("InfoLineParameters");
            if (cfgTmp != null)
            {
                try
                {
                    // Negative numbers or values above UInt32.MaxValue throw in ToUInt32, so the
                    // field keeps its previous value.
                    UInt32 ret = Convert.ToUInt32(cfgTmp.InnerText);
                    settings.infoLineParameters = ret;
                }
                catch (Exception)
                {
                }
            }
            cfgTmp = cfgParent.SelectSingleNode("DisplayCameraPanel");
            if (cfgTmp != null)
            {
                try
                {
                    Boolean ret = Convert.ToBoolean(cfgTmp.InnerText);
                    settings.infoPanelActive = ret;
                }
                catch (Exception)
                {
                }
            }
            cfgTmp = cfgParent.SelectSingleNode("UseLogSlider");
            if (cfgTmp != null)
            {
                try
                {
                    Boolean ret = Convert.ToBoolean(cfgTmp.InnerText);
                    settings.useLogSlider = ret;
                }
                catch (Exception)
                {
                }
            }
            cfgTmp = cfgParent.SelectSingleNode("BayerMode");
            if (cfgTmp != null)
            {
                try
                {
                    // The value is clamped to 0..2, so "5" gives 2 and "-1" gives 0.
                    int bayerMode = Convert.ToInt32(cfgTmp.InnerText);
                    if (bayerMode < 0)
                        bayerMode = 0;
                    if (bayerMode > 2)
                        bayerMode = 2;
                    settings.bayerInterpolationMode = bayerMode;
                }
                catch (Exception)
                {
                }
            }
            cfgTmp = cfgParent.SelectSingleNode("QuadMode");
            if (cfgTmp != null)
            {
                try
                {
                    // An out-of-range value is replaced by 1, not by the nearest bound, so both
                    // "-3" and "7" give 1.
                    int quadMode = Convert.ToInt32(cfgTmp.InnerText);
                    if (quadMode < 0 || quadMode > 1)
                        quadMode = 1;
                    settings.quadInterpolationMode = quadMode;
                }
                catch (Exception)
                {
                }
            }
            cfgTmp = cfgParent.SelectSingleNode("FixFrameRateMode");
            if (cfgTmp != null)
            {
                try
                {
                    // Same rule as QuadMode: any value other than 0 or 1 becomes 1.
                    int frMode = Convert.ToInt32(cfgTmp.InnerText);
                    if (frMode < 0 || frMode > 1)
                        frMode = 1;
                    settings.fixFrameRateMode = frMode;
                }
                catch (Exception)
                {
                }
            }
            cfgTmp = cfgParent.SelectSingleNode("ExportDir");
            if (cfgTmp != null)
            {
                try
                {
                    String exDir = cfgTmp.InnerText;
                    // A directory is accepted only if it exists at load time; otherwise the
                    // previous value stays. Path text that DirectoryInfo rejects throws and is
                    // caught the same way.
                    DirectoryInfo dir = new DirectoryInfo(exDir);
                    if(dir.Exists)
                        settings.currentExportDirectory = exDir;
                }
                catch (Exception)
                {
                }
            }
            cfgTmp = cfgParent.SelectSingleNode("OpenDir");
            if (cfgTmp != null)
            {
                try
                {
                    String opDir = cfgTmp.InnerText;
                    DirectoryInfo dir = new DirectoryInfo(opDir);
                    if(dir.Exists)
                        settings.currentOpenDirectory = opDir;
                }
                catch (Exception)
                {
                }
            }
            cfgTmp = cfgParent.SelectSingleNode("Language");
            if (cfgTmp != null)
            {
                try
                {
                    // The language text is taken as written, with no check against known languages
                    // here.
                    String language = cfgTmp.InnerText;
                    settings.language = language;
                }
                catch (Exception)
                {
                }
            }
            cfgTmp = cfgParent.SelectSingleNode("ExportFormat");
            if (cfgTmp != null)
            {
                // ExportFormat and ExportName are copied as plain text with no parsing, so they
                // need no try block; an empty element gives an empty string.
                settings.currentExportFormat = cfgTmp.InnerText;
            }
            cfgTmp = cfgParent.SelectSingleNode("ExportName");
            if (cfgTmp != null)
            {
                settings.currentExportName = cfgTmp.InnerText;
            }
            cfgTmp = cfgParent.SelectSingleNode("ExportDisplay");
            if (cfgTmp != null)
            {
                try
                {
                    Boolean ret = Convert.ToBoolean(cfgTmp.InnerText);
                    settings.displayWhileExport = ret;
                }
                catch (Exception)
                {
                }
            }
            cfgTmp = cfgParent.SelectSingleNode("SyncRecord");
            if (cfgTmp != null)
            {
                try
                {
                    settings.syncRecordActivated = Convert.ToBoolean(cfgTmp.InnerText);
                }
                catch (Exception)
                {
                }
            }
            cfgTmp = cfgParent.SelectSingleNode("MouseWheelOverWindowOnlyWithStrgKeyPressed");
            if (cfgTmp != null)
            {
                try
                {
                    settings.mouseWheelOverWindowOnlyWithStrgKeyPressed = Convert.ToBoolean(cfgTmp.InnerText);
                }
                catch (Exception)
                {
                }
            }
            cfgTmp = cfgParent.SelectSingleNode("DisplayWarningRecordLostWhenShuttingDown");
            if (cfgTmp != null)
            {
                try
                {
                    settings.displayWarningRecordLostWhenShuttingDown = Convert.ToBoolean(cfgTmp.InnerText);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Builds a new document with an AppSettings root and one child element per setting, using
        /// the element names the loader looks up, then overwrites appCfg.xml. The elements are
        /// written in a different order than they are read, which does not matter because the
        /// loader finds each one by name.
        /// </summary>
        private void saveApplicationSettings(AppSettings settings)
        {
            String path = (String)Application.Current.Properties["AppDataPath"];
            XmlDocument doc = new XmlDocument();

            XmlNode cfgParent = doc.CreateElement("AppSettings");
            doc.AppendChild(cfgParent);

            XmlNode cfgTmp = doc.CreateElement("LiveViewFPS");
            // Numbers and booleans are written through ToString, so booleans appear as "True" or
            // "False", the form the loader's Convert.ToBoolean calls accept.
            cfgTmp.InnerText = settings.liveViewFPS.ToString();
            cfgParent.AppendChild(cfgTmp);

            cfgTmp = doc.CreateElement("PlaybackFPS");
            cfgTmp.InnerText = settings.playbackTimerInterval.ToString();
            cfgParent.AppendChild(cfgTmp);

            cfgTmp = doc.CreateElement("AutoConnectCameraOnStartup");
            cfgTmp.InnerText = settings.connectCameraOnStartup.ToString();
            cfgParent.AppendChild(cfgTmp);

            cfgTmp = doc.CreateElement("LoadLastConfigurationOnStartup");
            cfgTmp.InnerText = settings.loadStartupConfiguration.ToString();
            cfgParent.AppendChild(cfgTmp);

            cfgTmp = doc.CreateElement("StartLiveViewOnConnect");
            cfgTmp.InnerText = settings.startLiveViewOnConnect.ToString();
            cfgParent.AppendChild(cfgTmp);

            cfgTmp = doc.CreateElement("DisplayInfoLine");
            cfgTmp.InnerText = settings.displayInfoLine.ToString();
            cfgParent.AppendChild(cfgTmp);

            cfgTmp = doc.CreateElement("InfoLineParameters");
            cfgTmp.InnerText = settings.infoLineParameters.ToString();
            cfgParent.AppendChild(cfgTmp);

            cfgTmp = doc.CreateElement("DisplayCameraPanel");
            cfgTmp.InnerText = settings.infoPanelActive.ToString();
            cfgParent.AppendChild(cfgTmp);

            cfgTmp = doc.CreateElement("UseLogSlider");
            cfgTmp.InnerText = settings.useLogSlider.ToString();
            cfgParent.AppendChild(cfgTmp);

            cfgTmp = doc.CreateElement("BayerMode");
            cfgTmp.InnerText = settings.bayerInterpolationMode.ToString();
            cfgParent.AppendChild(cfgTmp);

            cfgTmp = doc.CreateElement("QuadMode");
            cfgTmp.InnerText = settings.quadInterpolationMode.ToString();
            cfgParent.AppendChild(cfgTmp);

            cfgTmp = doc.CreateElement("FixFrameRateMode");
            cfgTmp.InnerText = settings.fixFrameRateMode.ToString();
            cfgParent.AppendChild(cfgTmp);

            cfgTmp = doc.CreateElement("ExportDir");
            cfgTmp.InnerText = settings.currentExportDirectory;
            cfgParent.AppendChild(cfgTmp);

            cfgTmp = doc.CreateElement("OpenDir");
            cfgTmp.InnerText = settings.currentOpenDirectory;
            cfgParent.AppendChild(cfgTmp);

            cfgTmp = doc.CreateElement("ExportName");
            cfgTmp.InnerText = settings.currentExportName;
            cfgParent.AppendChild(cfgTmp);

            cfgTmp = doc.CreateElement("ExportFormat");
            cfgTmp.InnerText = settings.currentExportFormat;
            cfgParent.AppendChild(cfgTmp);

            cfgTmp = doc.CreateElement("ExportDisplay");
            cfgTmp.InnerText = settings.displayWhileExport.ToString();
            cfgParent.AppendChild(cfgTmp);

            cfgTmp = doc.CreateElement("Language");
            cfgTmp.InnerText = settings.language.ToString();
            cfgParent.AppendChild(cfgTmp);

            cfgTmp = doc.CreateElement("SyncRecord");
            cfgTmp.InnerText = settings.syncRecordActivated.ToString();
            cfgParent.AppendChild(cfgTmp);

            cfgTmp = doc.CreateElement("MouseWheelOverWindowOnlyWithStrgKeyPressed");
            cfgTmp.InnerText = settings.mouseWheelOverWindowOnlyWithStrgKeyPressed.ToString();
            cfgParent.AppendChild(cfgTmp);

            cfgTmp = doc.CreateElement("DisplayWarningRecordLostWhenShuttingDown");
            cfgTmp.InnerText = settings.displayWarningRecordLostWhenShuttingDown.ToString();
            cfgParent.AppendChild(cfgTmp);

            // Save errors, such as a missing folder or no write access, are caught and ignored.
            // The settings are then simply not persisted, and the caller, such as Window_Closing,
            // carries on.
            try
            {
                doc.Save(path + "\\appCfg.xml");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Loads or saves a camera profile for the selected device. It does nothing when there is
        /// no device or the program is recording. Live mode is stopped first so the plugin is not
        /// streaming while its configuration changes.
        /// </summary>
        void _camControl_profileLoadSaveHandler(object sender, ProfileArgs e)
        {
            // UpdateLayout runs a synchronous layout pass after live mode stops and before the
            // blocking load or save starts.
            if (dynCamControl != null && _progMode != ProgramModes.RECORD)
            {
                if (_progMode == ProgramModes.LIVE)
                {
                    stopCurrentRunningMode(true);

                    UpdateLayout();
                }

                try
                {
                    // The flag is raised and all three control areas are disabled for the whole
                    // operation. The finally block restores them on every exit, including the
                    // early returns below.
                    _loadProfileRunningFlag = true;
                    startWaitingControl(PLEASE_WAIT_STRING);
                    enableAppControl(false);
                    enableCameraControl(false);
                    enableInfoControl(false);

                    if (e.loadConfig)
                    {
                        // The return code -1 shows an error, 1 returns without a message, and any
                        // other value counts as success. Because finally still runs after these
                        // returns, startLiveMode(-1) is called after every load attempt, failed
                        // ones included.
                        int ret = dynCamControl.loadConfiguration(e.fileName, false);
                        if (ret == -1)
                        {
                            MessageBox.Show(CANT_LOAD_CONFIGURATION, ERROR_STRING, MessageBoxButton.OK, MessageBoxImage.Hand);
                            return;
                        }
                        else if (ret == 1)
                        {
                            return;
                        }
						else
						{
						// load config might change the display properties (width, height) -> reset them
						if (_cameraDisplayPropertiesHash.Contains(dynCamControl.getPluginID()))
						{
							((DisplayProperties)_cameraDisplayPropertiesHash[dynCamControl.getPluginID()]).resetSettings();
						}
						}
                    }
                    else
                    {
                        // Any non-zero return from saveConfiguration is reported as a failure.
                        int ret = dynCamControl.saveConfiguration(e.fileName);
                        if (ret != 0)
                        {
                            MessageBox.Show(CANT_SAVE_CONFIGURATION, ERROR_STRING, MessageBoxButton.OK, MessageBoxImage.Hand);
                        }
                    }
                }
                catch (Exception)
                {
                    // An exception is swallowed here: the controls are re-enabled, and then the
                    // finally block re-enables them again.
                    enableAppControl(true);
                    enableCameraControl(true);
                    enableInfoControl(true);
                    stopWaitingControl();
                    _loadProfileRunningFlag = false;
                }
                finally
                {
                    enableAppControl(true);
                    enableCameraControl(true);
                    enableInfoControl(true);
                    stopWaitingControl();
                    // Only a load restarts live mode. After a save, a live view that was stopped
                    // above stays stopped.
                    if (e.loadConfig)
                    {
                        startLiveMode(-1);
                    }
                    _loadProfileRunningFlag = false;
                }
            }
        }

        /// <summary>
        /// This delegate type lets enableCameraControl be queued on the dispatcher with its Boolean
        /// argument.
        /// </summary>
        public delegate void enableCameraControlDelegate(Boolean enable);
        public void enableCameraControl(Boolean enable)
        {
            // When called from another thread, the method calls itself again on the window's
            // dispatcher thread, where changing IsEnabled is allowed. Dispatcher.Invoke blocks the
            // caller until that call finishes.
            if (Dispatcher.Thread != Thread.CurrentThread)
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new enableCameraControlDelegate(enableCameraControl), enable);
                return;
            }

            _camControl.IsEnabled = enable;
        }

        public delegate void enableAppControlDelegate(Boolean enable);
        /// <summary>
        /// Uses the same dispatcher pattern as enableCameraControl, here for the application
        /// control.
        /// </summary>
        public void enableAppControl(Boolean enable)
        {
            if (Dispatcher.Thread != Thread.CurrentThread)
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new enableAppControlDelegate(enableAppControl), enable);
                return;
            }

            _appControl.IsEnabled = enable;
        }

        public delegate void enableInfoControlDelegate(Boolean enable);
        /// <summary>
        /// Uses the same dispatcher pattern as enableCameraControl, here for the info panel stack.
        /// </summary>
        public void enableInfoControl(Boolean enable)
        {
            if (Dispatcher.Thread != Thread.CurrentThread)
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new enableInfoControlDelegate(enableInfoControl), enable);
                return;
            }

            infoPanelSP.IsEnabled = enable;
        }

        /// <summary>
        /// Ignored while an export or auto-save is running. In LIVE or RECORD mode the list selection
        /// follows the clicked window, but the highlighted window is the current device. In
        /// playback modes, sync record mode selects all windows so they stay together.
        /// </summary>
        void _dragCanvas_windowSelectionChanged(object sender, SelectionArgs e)
        {
            if (_exportRunningFlag || _autoSaveRunningFlag)
                return;

            if (_progMode == ProgramModes.LIVE || _progMode == ProgramModes.RECORD)
            {
                // The list selection follows the clicked window, but the canvas selection and the
                // info panel highlight come from dynCamControl, with -1 meaning no device.
                _camControl.setCameraListViewItemSelected(e.windowID);
                if (dynCamControl != null)
                    _dragCanvas.setWindowSelected(dynCamControl.getPluginID());

                if (_appSettings.infoPanelActive)
                {
                    if (dynCamControl != null)
                        highlightInfoPanel(dynCamControl.getPluginID());
                    else
                        highlightInfoPanel(-1);
                }
            }
            else
            {
                if (isCameraWithInternalStorageDisplayed())
                {
                    if (_isSyncRecordModeActive == false)
                    {
                        _dragCanvas.setWindowSelected(e.windowID);
                        // If the clicked window's list item is already selected, the info panel
                        // highlight and the master-device update are skipped.
                        if (_camControl.isCameraListViewItemSelected(e.windowID) == true)
                        {
                            return;
                        }
                        _camControl.setCameraListViewItemSelected(e.windowID);
                        // This is a linear search for connected devices whose plugin ID equals the
                        // window ID. Each match is highlighted, if the info panel is active, and
                        // made the master device.
                        foreach (PluginInterface.ICameraPlugin cam in _connectedDevices)
                        {
                            if (cam != null && cam.getPluginID() == e.windowID)
                            {
                                if (_appSettings.infoPanelActive)
                                {
                                    highlightInfoPanel(cam.getPluginID());
                                }
                                _infoControl.setMasterDevice(e.windowID);
                            }
                        }
                    }
                    else
                    {
                        _dragCanvas.selectAllWindows();
                    }
                }
                else
                {
                    if (_isSyncRecordModeActive == false)
                    {
                        _dragCanvas.setWindowSelected(e.windowID);
                        // Without a camera with internal storage, the master device is set
                        // directly from the window ID, with no device lookup.
                        _infoControl.setMasterDevice(e.windowID);
                    }
                    else
                    {
                        _dragCanvas.selectAllWindows();
                    }
                }
            }
        }

        /// <summary>
        /// When the plugin reports a trigger, the current mode is stopped first and playback is
        /// then started from the recorded data.
        /// </summary>
        void dynCamControl_triggerOccured(object sender, EventArgs e)
        {
            stopCurrentRunningMode(true);
            StartPlayback();
        }

        /// <summary>
        /// Shows or hides the trigger-area overlay in the current device's window when the plugin
        /// switches its frame trigger on or off. A disconnected device, or a window index outside
        /// the matching list, leaves the display unchanged.
        /// </summary>
        void dynCamControl_frameTriggerActivated(object sender, PluginInterface.ImageBLITZArgs e)
        {
            if (dynCamControl != null)
            {
                if (dynCamControl.isConnected() == false)
                    return;
                if (_progMode == ProgramModes.LIVE)
                {
                    int windIndex = getWindowByPluginId(dynCamControl.getPluginID(), CameraDisplay.Mode.LIVE);

                    if (windIndex < 0 || windIndex >= _liveViewWnd.Count)
                        return;

                    if (e._active)
                    {
                        int h = 0;
                        int w = 0;
                        int xOff = 0;
                        int yOff = 0;
                        dynCamControl.getROI(ref h, ref w, ref xOff, ref yOff);

                        _liveViewWnd[windIndex].FitToWindow(true, false);                       

                        int yTrig = 0;
                        int xTrig = 0;
                        int hTrig = 0;
                        int wTrig = 0;
                        // The trigger position is read and then written back through ref
                        // parameters, so any values the plugin changes during the set are the ones
                        // drawn. The getter order is y, x, h, w, while setRoi takes x, y, h, w.
                        dynCamControl.getFrameTriggerPosition(ref yTrig, ref xTrig, ref hTrig, ref wTrig);
                        dynCamControl.setFrameTriggerPosition(ref yTrig, ref xTrig, ref hTrig, ref wTrig);
                        _liveViewWnd[windIndex].setRoi(xTrig, yTrig, hTrig, wTrig, CameraDisplay.USED_ROI.TRIGGER);
                        // e._maxSize from the event sets the largest size the trigger overlay may
                        // take in the window.
                        _liveViewWnd[windIndex].setRoiMaxSize(e._maxSize, CameraDisplay.USED_ROI.TRIGGER);
                        _liveViewWnd[windIndex].SetRoiVisible(true, CameraDisplay.USED_ROI.TRIGGER);
                    }
                    else
                    {
                        _liveViewWnd[windIndex].SetRoiVisible(false, CameraDisplay.USED_ROI.TRIGGER);
                    }
                }
                else if (_progMode == ProgramModes.DISPLAY || _progMode == ProgramModes.PLAYBACK)
                {
                    // In the playback modes the overlay is looked up only when no external record
                    // files are open. Otherwise windIndex stays -1 and the method returns.
                    int windIndex = -1;
                    if (_externalRecordFiles.Count == 0)
                        windIndex = getWindowByPluginId(dynCamControl.getPluginID(), CameraDisplay.Mode.PLAYBACK);

                    if (windIndex < 0 || windIndex >= _playbackWnd.Count)
                        return;

                    if (e._active)
                    {
                        int h = 0;
                        int w = 0;
                        int xOff = 0;
                        int yOff = 0;
                        dynCamControl.getROI(ref h, ref w, ref xOff, ref yOff);

                        _playbackWnd[windIndex].FitToWindow(true, false);

                        int yTrig = 0;
                        int xTrig = 0;
                        int hTrig = 0;
                        int wTrig = 0;
                        dynCamControl.getFrameTriggerPosition(ref yTrig, ref xTrig, ref hTrig, ref wTrig);
                        dynCamControl.setFrameTriggerPosition(ref yTrig, ref xTrig, ref hTrig, ref wTrig);
                        _playbackWnd[windIndex].setRoi(xTrig, yTrig, hTrig, wTrig, CameraDisplay.USED_ROI.TRIGGER);
                        _playbackWnd[windIndex].setRoiMaxSize(e._maxSize, CameraDisplay.USED_ROI.TRIGGER);
                        _playbackWnd[windIndex].SetRoiVisible(true, CameraDisplay.USED_ROI.TRIGGER);
                        // Playback windows also draw the trigger overlay in yellow; the live
                        // branch leaves its colour unchanged.
                        _playbackWnd[windIndex].setRoiColor(Brushes.Yellow, CameraDisplay.USED_ROI.TRIGGER);
                    }
                    else
                    {
                        _playbackWnd[windIndex].SetRoiVisible(false, CameraDisplay.USED_ROI.TRIGGER);
                    }
                }
            }
        }

        /// <summary>
        /// Handles the end of a mouse drag on an ROI. An open _saveWin takes the rectangle first,
        /// and nothing else is updated then.
        /// </summary>
        void window_roiMouseUp(object sender, ROIPosition e)
        {
            if (_saveWin != null)
            {
                _saveWin.ROIControlPositionChanged(e.roiXOff, e.roiYOff, e.roiWidth, e.roiHeight);
                return;
            }

            if (dynCamControl != null)
            {
                if (_progMode == ProgramModes.LIVE)
                {
                    int windIndex = getWindowByPluginId(dynCamControl.getPluginID(), CameraDisplay.Mode.LIVE);

                    if (windIndex < 0 || windIndex >= _liveViewWnd.Count)
                        return;

                    int yOff = e.roiYOff;
                    int xOff = e.roiXOff;
                    int w = e.roiHeight;
                    int h = e.roiWidth;
                    int cubeEnabled = 0;

                    // In live view an active ROI control takes precedence over the frame trigger.
                    // The position goes to the plugin through ref parameters, and the window is
                    // redrawn with whatever values come back. The cubeEnabled output is not used.
                    if (dynCamControl.isRoiControlActive())
                    {
                        dynCamControl.setRoiControlPosition(ref xOff, ref yOff, ref h, ref w);
                        _liveViewWnd[windIndex].setRoi(xOff, yOff, h, w, CameraDisplay.USED_ROI.ROI_CONTROL);
                    }
                    else if (dynCamControl.isFrameTriggerActivated(ref cubeEnabled))
                    {
                        dynCamControl.setFrameTriggerPosition(ref yOff, ref xOff, ref h, ref w);
                        _liveViewWnd[windIndex].setRoi(xOff, yOff, h, w, CameraDisplay.USED_ROI.TRIGGER);
                    }
                }
                else if (_progMode == ProgramModes.DISPLAY || _progMode == ProgramModes.PLAYBACK)
                {
                    // In playback, the window and device are found by the event's displayID, so
                    // the ROI goes to the device whose window was edited, which need not be
                    // dynCamControl.
                    int windIndex = getWindowByPluginId(e.displayID, CameraDisplay.Mode.PLAYBACK);
                    if (windIndex < 0 || windIndex >= _playbackWnd.Count)
                        return;

                    int yOff = e.roiYOff;
                    int xOff = e.roiXOff;
                    int w = e.roiHeight;
                    int h = e.roiWidth;
                    int cubeEnabled = 0;

                    PluginInterface.ICameraPlugin cam = getDeviceByPluginId(e.displayID);
                    if (cam != null)
                    {
                        if (cam.isFrameTriggerActivated(ref cubeEnabled))
                        {
                            cam.setFrameTriggerPosition(ref yOff, ref xOff, ref h, ref w);
                            _playbackWnd[windIndex].setRoi(xOff, yOff, h, w, CameraDisplay.USED_ROI.TRIGGER);
                            _playbackWnd[windIndex].setRoiColor(Brushes.Yellow, CameraDisplay.USED_ROI.TRIGGER);
                        }
                    }
                }
            }
        }

    }
}
