/*
 * Builds the main window's startup state and handles events raised by its panels. Window_Loaded
 * creates the info, camera and app controls, the recording module and a DragCanvas holding four
 * CameraDisplay windows. It subscribes handlers, applies stored _appSettings, loads camera and
 * export plugins, and may open a file passed in through application properties. The handlers below
 * then work through shared fields: _progMode, _openedFileMode, _recordMasterStream,
 * _currentPlaybackImage, _recInfo, _externalImageInfoList, _playbackWnd, _playbackParams and
 * _editList. The master-stream handler rebuilds the scroll bar, markers and edit regions around
 * the chosen stream and redraws the displays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Diagnostics;
using System.IO;
using DisplayWindow;
using IniHelper;
using PluginInterface;
using DorleDor;
using MBApplicationControl;
using XMLHelper;


using System.Linq.Expressions;
using Microsoft.Win32;
using MotionBlitzWpf.ControlHeader;

using System.Diagnostics.CodeAnalysis;




namespace MotionBlitzWpf
{
    public partial class MainWindow : Window
    {
        //-------------------------------------------------------------------------
        // window initialization
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            #region try catch block

            // One catch covers the whole startup sequence, so a failure at any step shows the
            // message and leaves the window in whatever partly built state it had reached.
            try
            {
                // The flag stays true for the whole startup and is cleared on both the success
                // path and the exception path.
                _initializationRunningFlag = true;
                Trace.WriteLine("MainWindow (-3.0-)");
                // The displayed version is the AppVersion property with a "V" prefix, for example
                // "2.1" becomes "V2.1".
                _currentSoftwareVersion = "V" + (string)Application.Current.Properties["AppVersion"];


                string currentWindowName = (string)Application.Current.Properties["AppTitle"];

                this.Title = currentWindowName;

                StartupSplashSelector splash = null;
                // The check is case-insensitive because both strings are lowered first. The vendor
                // style is chosen only when the vendor text matches and the window title does not
                // contain "kit". Every other combination gets the default splash.
                if (((string)Application.Current.Properties["AppVendor"]).ToLower().Contains("ralsaza") && !currentWindowName.ToLower().Contains("kit"))
                {
                    splash = new StartupSplashSelector((int)StartupSplashSelector.windowStyle.RALSAZA);
                }
                else
                {
                    splash = new StartupSplashSelector((int)StartupSplashSelector.windowStyle.DEFAULT);
                }

                // The numeric OperationMode maps to the splash mode label as follows: 1 gives
                // "LTR", 2 "KIT", 3 "LTR CXP" and 4 "CVR CXP". Any other value, including 0, gives
                // an empty label.
                if ((int)Application.Current.Properties["OperationMode"] == 1)
                {
                    splash.setMode("LTR");
                }
                else if ((int)Application.Current.Properties["OperationMode"] == 2)
                {
                    splash.setMode("KIT");
                }
                else if ((int)Application.Current.Properties["OperationMode"] == 4)
                {
                    splash.setMode("CVR CXP");
                }
                else if ((int)Application.Current.Properties["OperationMode"] == 3)
                {
                    splash.setMode("LTR CXP");
                }
                else
                {
                    splash.setMode("");
                }

                Trace.WriteLine("MainWindow (-3.1-)");
                splash.setTitle(currentWindowName);
                splash.setVersion((string)Application.Current.Properties["AppVersion"]);
                splash.setState(INITIALIZE_APP);

                // The splash stays open through plugin loading, display creation and the optional
                // startup camera configuration. It is closed just before the device finder starts.
                splash.open();

                // The info control's events are wired before any file can be opened, so master,
                // offset, playback and multi-camera changes reach the handlers further down this
                // file.
                _infoControl = new InfoControl();
                _infoControl.masterStateActive += new EventHandler<InfoControl.controlStateArgs>(_infoControl_masterStateActive);
                _infoControl.offsetStateValueChanged += new EventHandler<InfoControl.offsetStateArgs>(_infoControl_offsetStateValueChanged);
                _infoControl.playbackStateActive += new EventHandler<InfoControl.controlStateArgs>(_infoControl_playbackStateActive);
                _infoControl.multiCamModeChanged += new EventHandler<PluginInterface.BooleanArgs>(_infoControl_multiCamModeChanged);

                //-- initialize recording module

                _recModule = new RecordingModule.RecModule();
                // Modes at or above LTR make the recording module record to RAM. Lower modes keep
                // the module's own default medium.
                if ((int)Application.Current.Properties["OperationMode"] >= (int)MBConstants.SOFTWARE_MODI.LTR)
                {
                    _recModule.setRecordMedium(RecordingModule.RecModule.RecordStorage.RAM);
                }

                _cameraDisplayPropertiesHash = new System.Collections.Hashtable();
                _externalDisplayPropertiesHash = new System.Collections.Hashtable();
                Trace.WriteLine("MainWindow (-4-)");

                _recInfo = new List<RecordInformation>();

                // The handler can cancel a logoff or shutdown while recording, or after the user
                // cancels the lost-record warning.
                SystemEvents.SessionEnding += new SessionEndingEventHandler(SystemEvents_SessionEnding);

                //----------------------------------------------------------
                // camera control

                _camControl = new MBControl();
                // The camera control starts docked. Its playback speed, live speed, info panel,
                // startup options, info line and slider style all come from _appSettings, so those
                // settings must be loaded before this window's Loaded event fires.
                _camControl.DockStateChanged += new RoutedPropertyChangedEventHandler<DorleDor.MBControl.DockState>(camControl_DockStateChanged);
                _camControl.dockingStateProperty = DorleDor.MBControl.DockState.Docked;
                _camControl.moveWindow += new EventHandler<EventArgs>(_camControl_moveWindow);
                _camControl.changedPlaybackSpeed += new EventHandler<ValueArgs>(_camControl_changedPlaybackSpeed);
                _camControl.changedLiveSpeed += new EventHandler<ValueArgs>(_camControl_changedLiveSpeed);
                _camControl.cameraConnected += new EventHandler<ConnectionArgs>(_camControl_cameraConnected);
                _camControl.cameraSelectionChanged += new EventHandler<EventArgs>(_camControl_cameraSelectionChanged);
                _camControl.cameraDisconnected += new EventHandler<EventArgs>(_camControl_cameraDisconnected);
                _camControl.setPlaybackSpeed(_appSettings.playbackTimerInterval);
                _camControl.setLiveSpeed(_appSettings.liveViewFPS);
                _camControl.setCameraInfoPanelActive(_appSettings.infoPanelActive);
                _camControl.profileLoadSaveHandler += new EventHandler<DorleDor.ProfileArgs>(_camControl_profileLoadSaveHandler);
                _camControl.connectionProcessRunning += new EventHandler<BooleanArgs>(_camControl_connectionProcessRunning);
                _camControl.startLiveViewOnConnectClicked += new EventHandler<BooleanArgs>(_camControl_startLiveViewOnConnectClicked);

                _camControl.loadLastCameraConfigurationClicked += new EventHandler<PluginInterface.BooleanArgs>(_camControl_loadLastCameraConfigurationClicked);
                _camControl.displayInfoLineClicked += new EventHandler<BooleanArgs>(_camControl_displayInfoLineClicked);

                _camControl.initializeStartLiveViewOnConnect(_appSettings.startLiveViewOnConnect);
                _camControl.initializeLoadLastCameraConfigurationOnConnect(_appSettings.loadStartupConfiguration);
                _camControl.initializeDisplayInfoLine(_appSettings.displayInfoLine);
                _camControl.setInfoLineSettings(_appSettings.infoLineParameters);


                _camControl.closeExternalFiles += new EventHandler<EventArgs>(_camControl_closeExternalFiles);
                _camControl.showCameraInfoPanelClicked += new EventHandler<PluginInterface.BooleanArgs>(_camControl_showCameraInfoPanelClicked);


                _camControl.BayerInterpolationChanged += new EventHandler<ValueArgs>(_camControl_BayerInterpolationChanged);
                _camControl.InfoParamChanged += new EventHandler<EventArgs>(_camControl_InfoParamChanged);
                _camControl.maxMinButtonClicked += new EventHandler<EventArgs>(_camControl_maxMinButtonClicked);
                _camControl.useLogarithmicSliderClicked += new EventHandler<PluginInterface.BooleanArgs>(_camControl_useLogarithmicSliderClicked);
                _camControl.setLogarithmicSlider(_appSettings.useLogSlider);

                //----------------------------------------------------------
                // app control

                Trace.WriteLine("MainWindow (-5-)");
                // The app control starts floating and is told no camera is connected, so it begins
                // in its disconnected state.
                _appControl = new MBAppControl();
                _appControl.DockStateChanged += new RoutedPropertyChangedEventHandler<MBApplicationControl.MBAppControl.DockState>(appControl_DockStateChanged);
                _appControl.OpenClicked += new EventHandler<EventArgs>(appControl_OpenClicked);
                _appControl.scroll += new MBAppControl.scrollDelegate(_appControl_scroll);
                _appControl.removeSelClicked += new EventHandler<EventArgs>(_appControl_removeSelClicked);
                _appControl.removeAllSelections += new EventHandler<EventArgs>(_appControl_removeAllSelections);
                _appControl.dockingStateProperty = MBAppControl.DockState.Floating;
                _appControl.stopClicked += new EventHandler<EventArgs>(appControl_stopClicked);
                _appControl.closeClicked += new EventHandler<EventArgs>(_appControl_closeClicked);
                _appControl.computeTimeSpan += new EventHandler<TimeSpanArgs>(_appControl_computeTimeSpan);
                _appControl.deleteClicked += new EventHandler<EventArgs>(_appControl_deleteClicked);
                _appControl.liveViewClicked += new EventHandler<EventArgs>(appControl_liveViewClicked);
                _appControl.recordClicked += new EventHandler<EventArgs>(appControl_recordClicked);
                _appControl.playBackwardClicked += new EventHandler<EventArgs>(_appControl_playBackwardClicked);
                _appControl.playForwardClicked += new EventHandler<EventArgs>(_appControl_playForwardClicked);
                _appControl.saveClicked += new EventHandler<EventArgs>(_appControl_saveClicked);
                _appControl.moveWindow += new EventHandler<EventArgs>(_appControl_moveWindow);
                _appControl.jumpToTriggerEvent += new EventHandler<EventArgs>(_appControl_jumpToTriggerEvent);
                _appControl.jumpToSequence += new EventHandler<PluginInterface.ValueArgs>(_appControl_jumpToSequence);
                _appControl.controlHeightChanged += new EventHandler<EventArgs>(_appControl_controlHeightChanged);
                _appControl.editSelectionChanged += new EventHandler<EventArgs>(_appControl_editSelectionChanged);
                _appControl.searchForFrame += new EventHandler<ValueArgs>(_appControl_searchForFrame);
                _appControl.jumpToMarker += new EventHandler<PluginInterface.LongArgs>(_appControl_jumpToMarker);
                _appControl.jumpToBurst += new EventHandler<PluginInterface.LongArgs>(_appControl_jumpToBurst);

                _appControl.isConnected(false);

                // The window first fills the work area from the top-left corner and is only
                // maximized once the display grid exists.
                Top = 0;
                Left = 0;
                this.Width = System.Windows.SystemParameters.WorkArea.Width;
                this.Height = System.Windows.SystemParameters.WorkArea.Height;

                //---------------------------------------
                // search for camera plugins
                // load camera plugins

                string currentPath = System.IO.Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
                // Camera plugins are searched in a CameraPlugins folder next to the running
                // executable. A non-zero result only shows an error, and startup continues without
                // plugins.
                string cameraPluginPath = currentPath + @"\CameraPlugins";

                Trace.WriteLine("MainWindow (-5a-)");
                if (_camControl.findAllAvailablePlugins(cameraPluginPath) != 0)
                {
                    MessageBox.Show(NO_CAMERA_PLUGINS_FOUND, ERROR_STRING, MessageBoxButton.OK, MessageBoxImage.Error);
                }

                //---------------------------------------
                // initialize app control
                try
                {
                    // AvailableLanguages is a semicolon-separated list. Any exception here, such
                    // as a missing property whose ToString call fails, falls back to English for
                    // both the camera control and the stored setting.
                    string[] languages = Application.Current.Properties["AvailableLanguages"].ToString().Split(';');
                    string selectedLanguage = Application.Current.Properties["SelectedLanguage"].ToString();
                    _camControl.setAvailableLanguages(languages, selectedLanguage);
                    _appSettings.language = selectedLanguage;
                }
                catch (Exception)
                {
                    _camControl.setAvailableLanguages(new string[] { "English" }, "English");
                    _appSettings.language = "English";
                }

                Trace.WriteLine("MainWindow (-6-)");

                //---------------------------------------
                // start export plugins

                string exportPluginPath = currentPath + @"\ExportPlugins";
                // Export plugins are looked up the same way, in an ExportPlugins folder beside the
                // executable.
                PluginInterface.ExportPluginServices.FindPlugins(exportPluginPath);
                //-----

                _dragCanvas = new DragCanvas(this);
                _dragCanvas.windowSelectionChanged += new EventHandler<SelectionArgs>(_dragCanvas_windowSelectionChanged);

                mainCanvas.Children.Add(_dragCanvas);
                _dragCanvas.setCurrentViewMode(DragCanvas.ViewMode.TILED, false);

                _dragCanvas.Visibility = Visibility.Hidden;
                // _editList is cleared here so that its entries line up one-to-one with the four
                // display positions added in the loop below.
                _editList.Clear();

                //-------------------------------------------------------------------
                // initialize basic view 
                Trace.WriteLine("MainWindow (-7-)");
                // This static switch is set before any CameraDisplay is created, and it applies to
                // the class as a whole rather than to one instance.
                DisplayWindow.CameraDisplay.UseMouseWheelOverImageWithStrg = _appSettings.mouseWheelOverWindowOnlyWithStrgKeyPressed;

                // Four displays are created for canvas positions 0 to 3, each with ID -1 and mode
                // NONE. Each gets one empty edit list, which later holds start/end frame pairs for
                // that position.
                for (int i = 0; i < 4; i++)
                {
                    CameraDisplay cameraDisplay = new CameraDisplay();
                    cameraDisplay.DisplayID = -1;
                    cameraDisplay.CanvasPosition = i;
                    cameraDisplay.DisplayMode = CameraDisplay.Mode.NONE;
                    cameraDisplay.displayROIMouseUp += new EventHandler<ROIPosition>(window_roiMouseUp);
                    // A quadInterpolationMode of 0 selects nearest neighbour. Any other value
                    // selects bilinear.
                    if (_appSettings.quadInterpolationMode == 0)
                    {
                        cameraDisplay.setInterpolationMethod(CameraDisplay.INTERPOLATION_METHOD.NEAREST_NEIGHBOUR);
                    }
                    else
                    {
                        cameraDisplay.setInterpolationMethod(CameraDisplay.INTERPOLATION_METHOD.BILINEAR);
                    }

                    _availableDisplayWnd.Add(cameraDisplay);
                    _dragCanvas.AddBaseElements(cameraDisplay);

                    _editList.Add(new List<long>());
                }
                // The control buttons and the waiting control are added after the base displays,
                // and every window starts disabled.
                _dragCanvas.addControlButtons();
                _dragCanvas.addWaitingControl();
                _dragCanvas.DisableWindows();
                _dragCanvas.Visibility = Visibility.Visible;

                // The recording module's events are subscribed only once the canvas and displays
                // exist, because their handlers may act on them.
                _recModule.stopCurrentRunningMode += new EventHandler<PluginInterface.StopEventArgs>(_recModule_stopCurrentRunningMode);
                _recModule.recordMediumInvalidate += new EventHandler<EventArgs>(_recModule_recordMediumInvalidate);
                _recModule.disableUI += new EventHandler<RecordingModule.DisableArgs>(_recModule_disableUI);
                _recModule.showImageBLITZOnFile += new EventHandler<PluginInterface.ImageBLITZOnFile>(_recModule_showImageBLITZOnFile);

                Trace.WriteLine("MainWindow (-8-)");
                enableEditMode(false); // quad mode

                WindowState = WindowState.Maximized;


                // A non-empty AssignedFile skips the startup camera connection entirely, so a file
                // passed in at launch is opened instead of a camera configuration being loaded.
                bool openFileInitiatedFromThirdApp = false;
                if ((string)Application.Current.Properties["AssignedFile"] != string.Empty)
                {
                    openFileInitiatedFromThirdApp = true;
                }
                else
                {
                    openFileInitiatedFromThirdApp = false;
                    if (_appSettings.connectCameraOnStartup)
                    {
                        // The camera control receives the loadStartupConfiguration setting and
                        // decides itself what to restore.
                        _camControl.loadStartupConfiguration(_appSettings.loadStartupConfiguration);
                    }
                }

                splash.close();
                _camControl.startDeviceFinder(); // look for interfaces and connected devices


                

                // The Bayer interpolation mode is given to both the camera control and the canvas
                // so that both start from the same stored value.
                _camControl.disableControl(false);
                _camControl.setBayerInterpolationMode(_appSettings.bayerInterpolationMode);

                _dragCanvas.setBayerInterpolationMode(_appSettings.bayerInterpolationMode);

                // The flag is cleared before the assigned file is opened, so openFiles runs as a
                // normal open rather than as part of initialization.
                _initializationRunningFlag = false;

                if (openFileInitiatedFromThirdApp)
                {
                    string fileName = (string)Application.Current.Properties["AssignedFile"];
                    // The file is opened only if it still exists and its lowercased extension
                    // passes isFileTypeSupported. Otherwise it is silently ignored. openFiles
                    // takes an array, so the single name is wrapped in a one-element array.
                    if (fileName != string.Empty && File.Exists(fileName))
                    {
                        FileInfo fi = new FileInfo(fileName); // for a short test
                        if (isFileTypeSupported(fi.Extension.ToLower()))
                        {
                            string[] fileArray = { fileName };
                            openFiles(fileArray);
                        }
                    }
                }


                Trace.WriteLine("MainWindow (-9-)");
            }
            catch (Exception ex)
            {
                _initializationRunningFlag = false; // else the window could never be closed
                MessageBox.Show(ex.Message, ERROR_STRING, MessageBoxButton.OK, MessageBoxImage.Error);
            }

            #endregion

        }

        /// <summary>
        /// Decides whether a Windows session end may proceed. While recording, it always cancels
        /// and shows a mode-specific notice. In KIT or mode 4 it optionally warns that the record
        /// will be lost. All other modes let the session end without a prompt.
        /// </summary>
        void SystemEvents_SessionEnding(object sender, SessionEndingEventArgs e)
        {
            if(_progMode == ProgramModes.RECORD)
            {
                // The session end is cancelled before the notice is shown, so the user must stop
                // recording and shut down again.
                e.Cancel = true;
                if((int)Application.Current.Properties["OperationMode"] == 0) // CUBE
                {
                    MessageBox.Show(STOP_RECORD_MODE_BEFORE_CLOSING_CUBE, INFO_STRING, MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    MessageBox.Show(STOP_RECORD_MODE_BEFORE_CLOSING, INFO_STRING, MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            else
            {
                string currentWindowName = (string)Application.Current.Properties["AppTitle"];

                // The warning shows only in KIT mode or OperationMode 4, and only while
                // displayWarningRecordLostWhenShuttingDown is set.
                if ((int)Application.Current.Properties["OperationMode"] == (int)MBConstants.SOFTWARE_MODI.KIT || (int)Application.Current.Properties["OperationMode"] == 4) // KIT OR CVR CXP
                {
                    if (_appSettings.displayWarningRecordLostWhenShuttingDown)
                    {
                        // The default button is Cancel. Cancel stops the session end. Yes lets it
                        // proceed and turns the warning off for later shutdowns. No lets it
                        // proceed and keeps the warning.
                        MessageBoxResult result = MessageBox.Show(WARNING_RECORD_LOST_WHEN_SHUTDOWN + "\r\n\r\n" + SUPPRESS_WARNING, INFO_STRING, MessageBoxButton.YesNoCancel, MessageBoxImage.Information, MessageBoxResult.Cancel);
                        if (result == MessageBoxResult.Cancel)
                        {
                            e.Cancel = true;
                        }
                        else if (result == MessageBoxResult.Yes)
                        {
                            _appSettings.displayWarningRecordLostWhenShuttingDown = false;
                        }
                    }
                }
            }
        }

        #region appControl events
        //--------------------------------------------------------
        // appControl events

        private void _appControl_deleteClicked(object sender, EventArgs e)
        {
            // Only modes at or above LTR delete anything. In lower modes the handler just disables
            // the delete button.
            if ((int)Application.Current.Properties["OperationMode"] >= (int)MBConstants.SOFTWARE_MODI.LTR)
            {
                if (_recModule != null)
                {
                    // Answering No returns before the delete button is disabled, so the button
                    // stays usable. If _recModule is null, clearLastRecordSource still runs
                    // without a prompt.
                    MessageBoxResult result = MessageBox.Show(DELETE_CURRENT_RECORD_FILE, "", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (result == MessageBoxResult.No)
                    {
                        return;
                    }

                    _recModule.deleteRecordMediumInModule();
                }
                clearLastRecordSource();
            }
            _appControl.enableDeleteBtn(false);
        }

        /// <summary>
        /// Stores a new offset for the playback window whose DisplayID matches the event ID, in
        /// that window's PLAYBACK_PARAMS entry keyed by the same ID. A missing or wrongly typed
        /// entry is skipped without error.
        /// </summary>
        private void _infoControl_offsetStateValueChanged(object sender, InfoControl.offsetStateArgs e)
        {
            foreach (CameraDisplay cd in _playbackWnd)
            {
                if (cd != null && cd.DisplayID == e._id)
                {
                    if(_playbackParams.ContainsKey((int)e._id))
                    {
                        PLAYBACK_PARAMS pp = _playbackParams[(int)e._id] as PLAYBACK_PARAMS;
                        if (pp != null)
                        {
                            pp._offset = e._offset;
                        }
                    }

                    // Only in DISPLAY mode is the current frame redrawn at once with the new
                    // offset. Internal recordings and external files each use their own display
                    // path. Any other mode does not redraw here.
                    if (_progMode == ProgramModes.DISPLAY) // otherwise playback which is triggered by a timer
                    {
                        if (_openedFileMode == OpenFilesMode.INTERNALFILE)
                        {
                            updateAllRecordDisplays((long)_currentPlaybackImage);
                        }
                        if (_openedFileMode == OpenFilesMode.EXTERNALFILE)
                        {
                            displayExternalImageFromFile((long)_currentPlaybackImage, -1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the enabled flag in the PLAYBACK_PARAMS of the playback window whose ID matches.
        /// Nothing is redrawn; the stored flag is only read by other code.
        /// </summary>
        void _infoControl_playbackStateActive(object sender, InfoControl.controlStateArgs e)
        {
            foreach (CameraDisplay cd in _playbackWnd)
            {
                if (cd != null && cd.DisplayID == e._id)
                {
                    if (_playbackParams.ContainsKey((int)e._id))
                    {
                        PLAYBACK_PARAMS pp = _playbackParams[(int)e._id] as PLAYBACK_PARAMS;
                        if (pp != null)
                        {
                            pp._isEnabled = e._enabled;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Switching multi-camera mode stops the running mode, reopens the internal files with the
        /// new flag and restarts playback, in that order. When the mode is switched on, every
        /// window is selected.
        /// </summary>
        private void _infoControl_multiCamModeChanged(object sender, PluginInterface.BooleanArgs e)
        {
            stopCurrentRunningMode(true);
            openInternalFiles(e._value);
            StartPlayback();

            if (e._value && _dragCanvas != null)
            {
                _dragCanvas.selectAllWindows();
            }

            // The sync-record setting is persisted only while the last recorded file is the one
            // displayed, so toggling on other files does not change it.
            if (_lastRecordedFileDisplayed)
            {
                _appSettings.syncRecordActivated = e._value;
            }
        }

        /// <summary>
        /// Makes the stream of the clicked window the playback master. It stops or resets playback,
        /// finds the master's index, clamps the current frame to that stream's length, and rebuilds
        /// the scroll bar, sequence, burst, marker and edit-region views from the master's data
        /// before redrawing. Internal recordings and external files follow separate paths, and any
        /// other open mode only changes the window selection.
        /// </summary>
        void _infoControl_masterStateActive(object sender, InfoControl.controlStateArgs e)
        {
            if (_dragCanvas != null)
            {
                _dragCanvas.setWindowSelected((int)e._id);
            }

            if (_openedFileMode == OpenFilesMode.INTERNALFILE)
            {
                if (_recInfo.Count == 0)
                {
                    return;
                }

                // If the chosen window already belongs to the current master, nothing is reset.
                // The bounds check keeps a stale index from reading past the list.
                if (_recordMasterStream < _recInfo.Count)
                {
                    if (_recInfo[_recordMasterStream].pluginID == e._id) // master is already set
                    {
                        return;
                    }
                }

                // Regions and markers are removed before the master is looked up. If no recording
                // matches, the handler returns with them already removed and playback already
                // stopped.
                removeRegions();
                removeAllMarkers();

                // in the record mode stop all playbacks to ensure that resources are available
                switch (_progMode)
                {
                    // In PLAYBACK, stopPlaybackMode runs on a worker task while this thread loops,
                    // calling DoEvents, until _progMode becomes DISPLAY. The loop depends on the
                    // stop path eventually setting DISPLAY.
                    case ProgramModes.PLAYBACK:
                        StopPlaybackModeDelegate stopPlaybackModeDelegate = new StopPlaybackModeDelegate(stopPlaybackMode);
                        System.Threading.Tasks.Task.Run(() => stopPlaybackModeDelegate());
                        while (_progMode != ProgramModes.DISPLAY)
                        {
                            DoEvents();
                        }
                        break;

                    case ProgramModes.DISPLAY:
                        break;

                    // Any other mode, such as live view or record, is stopped outright and
                    // playback is restarted before the new master is applied.
                    default:
                        stopCurrentRunningMode(true);
                        StartPlayback();
                        this.UpdateLayout();
                        break;
                }

                bool masterStreamFound = false;
                // The master index is the position in _recInfo of the first recording whose
                // pluginID equals the event ID.
                for (int i = 0; i < _recInfo.Count; i++)
                {
                    if (_recInfo[i].pluginID == e._id)
                    {
                        _recordMasterStream = i; // set record master
                        masterStreamFound = true;
                        break;
                    }
                }
                if (!masterStreamFound)
                {
                    return;
                }
                string strStamp = "";
                double time = 0;
                int ms = 0;
                Int64 imagePointer = 0;
                // The starting frame is the master's sync frame pointer at offset 0. The time,
                // millisecond and stamp outputs are not used here.
                _recModule.getSyncFramePtrFromModule(_recordMasterStream, ref imagePointer, 0, ref ms, ref time, ref strStamp);

                _currentPlaybackImage = imagePointer;

                // The frame is clamped to the valid range 0 to numberOfImages - 1. For example,
                // with 100 images a pointer of 120 becomes 99, and -5 becomes 0.
                if (_currentPlaybackImage > _recInfo[_recordMasterStream].numberOfImages - 1)
                {
                    _currentPlaybackImage = _recInfo[_recordMasterStream].numberOfImages - 1;
                }
                else if (_currentPlaybackImage < 0)
                {
                    _currentPlaybackImage = 0;
                }


                // More than one image enables the scroll bar over the full frame range. Exactly
                // one image disables it but enables saving. Zero images only disable it.
                if (_recInfo[_recordMasterStream].numberOfImages > 1) // scroll bar if more than one image in the streamed file
                {
                    _appControl.enableScrollBar(true);
                    _appControl.setScrollBarRange(0, _recInfo[_recordMasterStream].numberOfImages - 1, (long)_currentPlaybackImage);
                }
                else if (_recInfo[_recordMasterStream].numberOfImages == 1)
                {
                    _appControl.enableScrollBar(false);
                    _appControl.enabledSaveButton(true);
                }
                else
                {
                    _appControl.enableScrollBar(false);
                }

                // The multi-sequence view appears only for recordings with more than one sequence,
                // and the burst view only when burstCountModulo is positive.
                if (_recInfo[_recordMasterStream].numberOfSequences > 1)
                {
                    setMultiSequenceViewData(_recordMasterStream);
                    _appControl.enableMultiSequenceView(true);
                }
                else
                {
                    _appControl.enableMultiSequenceView(false);
                }

                if (_recInfo[_recordMasterStream].burstCountModulo > 0)
                {
                    _appControl.enableBurstView(true, _recInfo[_recordMasterStream].burstCountModulo);
                }
                else
                {
                    _appControl.enableBurstView(false, 0);
                }
                

                // Each record marker of the master is placed on the scroll bar at its position and
                // type, and the marker view is shown only if at least one exists.
                if (_recInfo[_recordMasterStream].recordMarkers.Count > 0)
                {
                    foreach (RecordMarker rm in _recInfo[_recordMasterStream].recordMarkers)
                    {
                        _appControl.addScrollbarMarker(rm._position, rm._type);
                    }
                    _appControl.enableRecordMarkerView(true);
                }
                else
                {
                    _appControl.enableRecordMarkerView(false);
                }

                // set bar segements
                if (_recordMasterStream < _editList.Count)
                {
                    // Each edit list is read as consecutive start/end pairs. For example, [10, 20,
                    // 50, 60] adds regions 10–20 and 50–60.
                    for (int i = 0; i < _editList[_recordMasterStream].Count; i += 2)
                    {
                        _appControl.addScrollbarRegion(_editList[_recordMasterStream][i], _editList[_recordMasterStream][i + 1]);
                    }
                    if (_editList[_recordMasterStream].Count != 0)
                    {
                        _appControl.showRemoveButtons(true);
                    }
                }

                // The camera list follows the new master only when a camera with internal storage
                // is displayed.
                if (isCameraWithInternalStorageDisplayed())
                {
                    _camControl.setCameraListViewItemSelected(_recInfo[_recordMasterStream].pluginID);
                }
                updateAllRecordDisplays((long)_currentPlaybackImage);
            }
            else if (_openedFileMode == OpenFilesMode.EXTERNALFILE)
            {
                if (_externalImageInfoList.Count == 0)
                {
                    return;
                }

                // The external path mirrors the internal one, but the master index is a position
                // in _playbackWnd, not an ID stored in the image info list.
                if (_recordMasterStream < _externalImageInfoList.Count)
                {
                    if (_externalImageInfoList[_recordMasterStream]._id == e._id) // master is already set
                    {
                        return;
                    }
                }

                removeRegions();
                removeAllMarkers();


                // in the record mode stop all playbacks to ensure that resources are available
                switch (_progMode)
                {
                    case ProgramModes.PLAYBACK:
                        StopPlaybackModeDelegate stopPlaybackModeDelegate = new StopPlaybackModeDelegate(stopPlaybackMode);
                        System.Threading.Tasks.Task.Run(() => stopPlaybackModeDelegate());
                        while (_progMode != ProgramModes.DISPLAY)
                        {
                            DoEvents();
                        }
                        break;

                    case ProgramModes.DISPLAY:
                        break;

                    default:
                        stopCurrentRunningMode(true);
                        StartPlayback();
                        this.UpdateLayout();
                        break;
                }

                bool masterStreamFound = false;
                // The index found is the playback window's position. If it lies beyond the
                // external image list, it falls back to 0 so that the lookups below stay in range.
                for (int i = 0; i < _playbackWnd.Count; i++)
                {
                    if (_playbackWnd[i].DisplayID == e._id)
                    {
                        _recordMasterStream = i; // set record master
                        masterStreamFound = true;
                        break;
                    }
                }
                if (!masterStreamFound)
                {
                    return;
                }

                if (_recordMasterStream >= _externalImageInfoList.Count)
                {
                    _recordMasterStream = 0;
                }

                // Unlike the internal path, no sync pointer is fetched. The current frame is kept
                // and only clamped to this file's image count, for example frame 80 becomes 49 for
                // a 50-image file.
                if (_currentPlaybackImage > _externalImageInfoList[_recordMasterStream].getNumberOfImages() - 1)
                {
                    _currentPlaybackImage = _externalImageInfoList[_recordMasterStream].getNumberOfImages() - 1;
                }
                else if (_currentPlaybackImage < 0)
                {
                    _currentPlaybackImage = 0;
                }


                // The scroll bar rules match the internal path. No sequence, burst or marker views
                // are set for external files.
                if (_externalImageInfoList[_recordMasterStream].getNumberOfImages() > 1) // scroll bar if more than one image in the streamed file
                {
                    _appControl.enableScrollBar(true);
                    _appControl.setScrollBarRange(0, _externalImageInfoList[_recordMasterStream].getNumberOfImages() - 1, (long)_currentPlaybackImage);
                }
                else if (_externalImageInfoList[_recordMasterStream].getNumberOfImages() == 1)
                {
                    _appControl.enableScrollBar(false);
                    _appControl.enabledSaveButton(true);
                }
                else
                {
                    _appControl.enableScrollBar(false);
                }

                // set bar segements
                if (_recordMasterStream < _editList.Count)
                {
                    for (int i = 0; i < _editList[_recordMasterStream].Count; i += 2)
                    {
                        _appControl.addScrollbarRegion(_editList[_recordMasterStream][i], _editList[_recordMasterStream][i + 1]);
                    }
                    if (_editList[_recordMasterStream].Count != 0)
                    {
                        _appControl.showRemoveButtons(true);
                    }
                }

                displayExternalImageFromFile((long)_currentPlaybackImage, -1);
            }
        }
        #endregion



        /// <summary>
        /// Stores the camera control's info line settings and, in DISPLAY mode, redraws the current
        /// playback image so that the info line reflects them at once.
        /// </summary>
        void _camControl_InfoParamChanged(object sender, EventArgs e)
        {
            _appSettings.infoLineParameters = _camControl.getInfoLineSettings();

            if (_progMode == ProgramModes.DISPLAY)
            {
                displayPlaybackImage();
            }
        }

        /// <summary>
        /// The event value is cast to int, stored as the Bayer mode and passed on to the canvas if
        /// it exists.
        /// </summary>
        void _camControl_BayerInterpolationChanged(object sender, ValueArgs e)
        {
            _appSettings.bayerInterpolationMode = (int)e._value;
            if (_dragCanvas != null)
            {
                _dragCanvas.setBayerInterpolationMode(_appSettings.bayerInterpolationMode);
            }
        }

        /// <summary>
        /// After storing the slider choice, fresh global plugin settings are built through
        /// getGlobalPluginSettings and pushed to every non-null connected camera plugin, so that
        /// each one picks up the change.
        /// </summary>
        private void _camControl_useLogarithmicSliderClicked(object sender, PluginInterface.BooleanArgs e)
        {
            _appSettings.useLogSlider = e._value;

            PluginSettings ps = new PluginSettings();
            getGlobalPluginSettings(ref ps);

            foreach (ICameraPlugin cp in _connectedDevices)
            {
                if (cp != null)
                {
                    cp.setPluginSettings(ps);
                }
            }
        }

        /// <summary>
        /// Only the setting is stored, truncated to int. The live view rate is not changed here.
        /// </summary>
        private void _camControl_changedLiveSpeed(object sender, ValueArgs e)
        {
            _appSettings.liveViewFPS = (int)e._value;
        }

        /// <summary>
        /// Shows the time between the selected start and end frames. Internal recordings read frame
        /// times from the recording module for the master stream. SD card imports compute the span
        /// from frame pointers and timerBasis. Other file types get a not-available notice, and any
        /// exception is swallowed without a message.
        /// </summary>
        private void _appControl_computeTimeSpan(object sender, TimeSpanArgs e)
        {
            try
            {
                if (_openedFileMode == OpenFilesMode.INTERNALFILE)
                {

                    string strStamp = "";
                    double time_start = 0;
                    double time_end = 0;
                    int ms = 0;

                    // Both calls read only the frame time of the master stream. The shared ms and
                    // stamp outputs are overwritten and not used.
                    _recModule.getFramePointerFromModule(e._start, ref ms, ref time_start, ref strStamp, _recordMasterStream, true);
                    _recModule.getFramePointerFromModule(e._end, ref ms, ref time_end, ref strStamp, _recordMasterStream, true);

                    string display_time = "";

                    // CUBE mode shows the raw difference in milliseconds with one decimal place,
                    // for example 12.34 becomes "0012.3 [ms]".
                    if ((int)Application.Current.Properties["OperationMode"] == (int)MBConstants.SOFTWARE_MODI.CUBE)
                    {
                        display_time = string.Format(string.Format("{0:0000.0} [ms]", time_end - time_start));
                    }
                    else
                    {
                        // A negative span, where the end lies before the start, is made positive
                        // and shown with a leading minus sign. A positive span gets a leading
                        // space so that both formats have the same width.
                        bool inverse = false;
                        double d_time = time_end - time_start;
                        if (d_time < 0)
                        {
                            inverse = true;
                            d_time = -d_time;
                        }
                        // The divisors treat the times as milliseconds, and the cast applies
                        // before each division. For example, 3723456.5 gives HH 1, MM 2 (123456 /
                        // 60000), SS 3 (3456 / 1000) and mmm 456.5, shown as " 01:02:03:456.50".
                        Int64 HH = (Int64)d_time / 3600000;
                        Int64 MM = (Int64)d_time % 3600000 / 60000;
                        Int64 SS = (Int64)d_time % 3600000 % 60000 / 1000;
                        double mmm = d_time % (3600000.0) % 60000.0 % 1000.0;
                        if (inverse)
                        {
                            display_time = string.Format("-{0:00}:{1:00}:{2:00}:{3:000.00} [HH:MM:SS:mm]", HH, MM, SS, mmm);
                        }
                        else
                        {
                            display_time = string.Format(" {0:00}:{1:00}:{2:00}:{3:000.00} [HH:MM:SS:mm]", HH, MM, SS, mmm);
                        }
                    }

                    MessageBox.Show(SPAN_OF_TIME + " " + e._start + " - " + e._end + "\n" + display_time, INFO_STRING, MessageBoxButton.OK, MessageBoxImage.None);
                }
                else if (_openedFileMode == OpenFilesMode.SDCARD)
                {
                    string strStamp = "";
                    Int64 ptr_start = 0;
                    Int64 ptr_end = 0;

                    // The SD importer returns frame pointers, and their difference times
                    // timerBasis divided by 1000 gives the value shown. For example, 500 frames
                    // apart with a timerBasis of 20 shows "0010.0 [ms]".
                    _sdImporter.getFramePtr(e._start, ref ptr_start, ref strStamp);
                    _sdImporter.getFramePtr(e._end, ref ptr_end, ref strStamp);

                    string display_time = "";

                    if ((int)Application.Current.Properties["OperationMode"] == (int)MBConstants.SOFTWARE_MODI.CUBE)
                    {
                        display_time = string.Format(string.Format("{0:0000.0} [ms]", ((ptr_end - ptr_start) * _sdImporter.timerBasis) / 1000.0));
                    }
                    // Outside CUBE mode display_time stays empty, so only the frame range is
                    // shown.
                    MessageBox.Show(SPAN_OF_TIME + " " + e._start + " - " + e._end + "\n" + display_time, INFO_STRING, MessageBoxButton.OK, MessageBoxImage.None);
                }
                else
                {
                    MessageBox.Show(NOT_AVAILABLE_FOR_IMAGE_TYPE, INFO_STRING, MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
