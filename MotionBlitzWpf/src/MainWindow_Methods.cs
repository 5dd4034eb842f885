/*
 * Reads the key/value description file that comes with an exported image sequence, and handles
 * plugin events for connecting, losing, disconnecting and selecting cameras and for switching
 * modes on a plugin's request. _camControl_cameraConnected subscribes the plugin's events to the
 * handlers here. Those handlers move the window between live, record, playback, display and stop
 * through shared state: _progMode, _openedFileMode, _connectedDevices, dynCamControl, _recModule
 * and _cameraDisplayPropertiesHash. Handlers that a plugin may raise off the UI thread re-enter
 * themselves through the Dispatcher before touching controls. Busy flags such as
 * _connectionProcessRunningFlag and _exportRunningFlag block mode starts and hold back device-loss
 * handling until running operations finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using PluginInterface;
using System.IO;
using System.Windows.Controls;
using IniHelper;
using System.Windows.Interop;
using System.Diagnostics;
using DorleDor;
using ExternalImageImporter;
using DisplayWindow;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using System.Threading;


namespace MotionBlitzWpf
{
    public partial class MainWindow : Window
    {
        #region private read methods
        /// <summary>
        /// This method loads information about exported files, like bayer information and open range.
        /// For further information see the SDK manual:
        /// 3.5.2 - Information about the export file 
        /// 3.5.3 - Opening exported record files 
        /// 
        /// </summary>
        private void readExternalFileInfo(FileInfo fileInfo, ref ExternalImageInfo externalImageInfo)
        {
            // _bayerMode starts at -1. _additionalInfoFilePath and the comment are stored before
            // any parsing, so they are set even if the method returns early further down.
            IniFile iniFile = new IniFile(fileInfo.FullName);
            string imageFormat = iniFile.IniReadValue("IMAGEDESCRIPTION", "ImageFormat");
            externalImageInfo._bayerMode = -1;
            externalImageInfo._additionalInfoFilePath = fileInfo.FullName;
            string additionalInfoComment = iniFile.IniReadValue("COMMENT", "Comment");
            externalImageInfo._externalImageInfoComment = additionalInfoComment;
            string fpsSetting;
            string shutterSetting;
            string modelSetting;
            string firmwareSetting;
            string serialSetting;
            string recordDate;

            // The camera fields are read in order, and a conversion failure is swallowed. A
            // non-numeric Framerate therefore leaves _framerate, _exposureTime, _camera,
            // _firmware, _serial and _recordDate all at their previous values, because the lines
            // after the failing one never run.
            try
            {
                //give camera information to openFilesControl
                fpsSetting = iniFile.IniReadValue("CAMERA", "Framerate");
                externalImageInfo._framerate = Convert.ToInt32(fpsSetting);
                shutterSetting = iniFile.IniReadValue("CAMERA", "Shuttertime");
                externalImageInfo._exposureTime = Convert.ToInt32(shutterSetting);
                modelSetting = iniFile.IniReadValue("CAMERA", "Model");
                externalImageInfo._camera = modelSetting;
                firmwareSetting = iniFile.IniReadValue("CAMERA", "Firmware");
                externalImageInfo._firmware = firmwareSetting;
                serialSetting = iniFile.IniReadValue("CAMERA", "Serial");
                externalImageInfo._serial = serialSetting;
                recordDate = iniFile.IniReadValue("RECORD", "StartTime");
                externalImageInfo._recordDate = recordDate;
            }
            catch (Exception)
            {
            }
            //the ImageFormat in info File describes the bayer mode of exported file
            if (imageFormat == "BAYER_GRBG")
            {
                // The four Bayer pattern names map to codes 1 through 4. Any other ImageFormat,
                // including an empty one, gives -1, and the per-channel lookup below is skipped.
                externalImageInfo._bayerMode = 1;
            }
            else if (imageFormat == "BAYER_GBRG")
            {
                externalImageInfo._bayerMode = 2;
            }
            else if (imageFormat == "BAYER_RGGB")
            {
                externalImageInfo._bayerMode = 3;
            }
            else if (imageFormat == "BAYER_BGGR")
            {
                externalImageInfo._bayerMode = 4;
            }
            else
            {
                externalImageInfo._bayerMode = -1;
            }
            // BayerRed, BayerGreen and BayerBlue are read only for codes 1 to 4. If any one of the
            // three fails to convert, all three are set to 1.0, so a partly parsed set is never
            // kept.
            if (externalImageInfo._bayerMode != -1)
            {
                //bayer system, check for further bayer information
                string bayerRedInformation = iniFile.IniReadValue("IMAGEDESCRIPTION", "BayerRed");
                string bayerGreenInformation = iniFile.IniReadValue("IMAGEDESCRIPTION", "BayerGreen");
                string bayerBlueInformation = iniFile.IniReadValue("IMAGEDESCRIPTION", "BayerBlue");

                try
                {
                    externalImageInfo._bayerInfo.bayerRed = Convert.ToDouble(bayerRedInformation);
                    externalImageInfo._bayerInfo.bayerGreen = Convert.ToDouble(bayerGreenInformation);
                    externalImageInfo._bayerInfo.bayerBlue = Convert.ToDouble(bayerBlueInformation);
                }
                catch (Exception)
                {
                    externalImageInfo._bayerInfo.bayerRed = 1.0;
                    externalImageInfo._bayerInfo.bayerGreen = 1.0;
                    externalImageInfo._bayerInfo.bayerBlue = 1.0;
                }
            }
            // Reads the EXPORTEDIMAGES keys 0, 1, 2 and so on until the first key whose value
            // reads as empty, so a gap in the numbering ends the scan. Each entry that splits on
            // '-' and ':' into exactly three parts is appended to _openedFilesRange as three
            // consecutive longs; for example "10-20:5" adds 10, 20 and 5. Entries with any other
            // part count are skipped, but the key number still advances.
            int count = 0;
            string temp = "";
            do
            {
                temp = iniFile.IniReadValue("EXPORTEDIMAGES", count.ToString());
                if (temp == string.Empty)
                {
                    break;
                }
                char[] charSeparators = new char[] { '-', ':' };
                string[] result = temp.Split(charSeparators);
                if (result.Count() == 3)
                {
                    externalImageInfo._openedFilesRange.Add(Convert.ToInt64(result[0]));
                    externalImageInfo._openedFilesRange.Add(Convert.ToInt64(result[1]));
                    externalImageInfo._openedFilesRange.Add(Convert.ToInt64(result[2]));
                }
                count++;

            }
            while (true);

            // ImageCount is the one value whose failure aborts the read. An error box is shown and
            // the method returns, so _count, _extension, _directory, the ImageBLITZ region, the
            // sequence mode and _additionalInfoAvailable stay unset. The fields filled above
            // remain as they were set.
            string extension = iniFile.IniReadValue("EXPORTINFO", "Type");
            long count_image = 0;
            try
            {
                count_image = Convert.ToInt64(iniFile.IniReadValue("RECORD", "ImageCount"));
            }
            catch (Exception)
            {
                MessageBox.Show(ERROR_LOADING_IMAGES_FROM_FILE, ERROR_STRING, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            // If reading Name or Source throws, the value falls back to an empty string and the
            // method continues.
            string exportName = string.Empty;
            try
            {
                exportName = iniFile.IniReadValue("EXPORTINFO", "Name");
            }
            catch (Exception)
            {
                exportName = string.Empty;
            }

            string exportSource = string.Empty;
            try
            {
                exportSource = iniFile.IniReadValue("EXPORTINFO", "Source");
            }
            catch (Exception)
            {
                exportSource = string.Empty;
            }

            // The ImageBLITZ region is marked enabled and then filled. If any of its four values
            // fails to convert, the whole region is reset to disabled with zero offset and size,
            // so a half-read region is never kept.
            try
            {
                externalImageInfo._imageBlitz.enabled = true;
                externalImageInfo._imageBlitz.offsetX = Convert.ToInt32(iniFile.IniReadValue("ImageBLITZ", "OffsetX"));
                externalImageInfo._imageBlitz.offsetY = Convert.ToInt32(iniFile.IniReadValue("ImageBLITZ", "OffsetY"));
                externalImageInfo._imageBlitz.sizeX = Convert.ToInt32(iniFile.IniReadValue("ImageBLITZ", "Width"));
                externalImageInfo._imageBlitz.sizeY = Convert.ToInt32(iniFile.IniReadValue("ImageBLITZ", "Height"));

            }
            catch (Exception)
            {
                externalImageInfo._imageBlitz.enabled = false;
                externalImageInfo._imageBlitz.offsetX = 0;
                externalImageInfo._imageBlitz.offsetY = 0;
                externalImageInfo._imageBlitz.sizeX = 0;
                externalImageInfo._imageBlitz.sizeY = 0;

            }
            // These fields are written only after ImageCount converted. _extension gets a leading
            // dot, so a Type of "bmp" becomes ".bmp". Setting _additionalInfoAvailable marks that
            // the description was read.
            externalImageInfo._exportName = exportName;
            externalImageInfo._count = count_image;
            externalImageInfo._extension = "." + extension;
            externalImageInfo._directory = fileInfo.DirectoryName;
            externalImageInfo.setImageMode(ExternalImageInfo.ExternalFileMode.SEQUENCE);
            externalImageInfo._additionalInfoAvailable = true;
            externalImageInfo._source = exportSource;
        }
        #endregion

        #region private write methods
        #endregion

        #region MainWindow_Methods
        /// <summary>
        /// Maps a slider position to the image to show. In PLAYBACK the master stream's edit list
        /// holds [start, end] pairs. A value inside a pair is used as is, a value in a gap snaps
        /// forward to the next pair's start, and a value past the last pair changes nothing. With
        /// pairs 10–20 and 50–60: 15 gives image 15 and index 0, 30 gives image 50 and index 2, and
        /// 70 leaves both unchanged.
        /// </summary>
        private void _appControl_scroll(object sender, ValueArgs e)
        {
            if (_progMode == ProgramModes.PLAYBACK)
            {
                // With no edit list for the master stream (the index is out of range or the list
                // is empty), every position is playable. The value is used directly and
                // _playbackIndex is not touched.
                if (_recordMasterStream >= _editList.Count || _editList[_recordMasterStream].Count == 0)
                {
                    _currentPlaybackImage = e._value;
                    return;
                }

                int i = 0;
                //Check if the changed image is in the edit List

                for (int j = 0; j < _editList[_recordMasterStream].Count - 1; j += 2)
                {
                    // The bound Count - 1 keeps j + 1 in range, so a trailing unpaired element is
                    // never read. i advances in step with j and ends as the index of the matching
                    // pair's start.
                    if ((_editList[_recordMasterStream][j] <= (long)e._value) && (_editList[_recordMasterStream][j + 1] >= (long)e._value))
                    {
                        _currentPlaybackImage = e._value;
                        _playbackIndex = i;
                        return;
                    }
                    i += 2;
                }
                //Not found
                //Search pair that is greater than selected image
                i = 0;
                // Pairs are scanned from the front, so this picks the first start above the value.
                // It is the nearest following range only while the pairs are stored in ascending
                // order.
                for (int j = 0; j < _editList[_recordMasterStream].Count - 1; j += 2)
                {
                    if (_editList[_recordMasterStream][j] > (long)e._value)
                    {
                        _currentPlaybackImage = _editList[_recordMasterStream][j];
                        _playbackIndex = i;
                        return;
                    }
                    i += 2;
                }
                return;
            }
            else if (_progMode == ProgramModes.DISPLAY && (_openedFileMode == OpenFilesMode.INTERNALFILE))
            {
                // Internal recordings are redrawn in every record display at the new position.
                // External files and SD card sources below instead call their own loaders with the
                // image number.
                _currentPlaybackImage = e._value;
                updateAllRecordDisplays((long)_currentPlaybackImage);
                return;
            }
            else if (_progMode == ProgramModes.DISPLAY && (_openedFileMode == OpenFilesMode.EXTERNALFILE))
            {
                long image = (long)e._value;

                _currentPlaybackImage = image;

                displayExternalImageFromFile(image, -1);
            }
            else if (_progMode == ProgramModes.DISPLAY && (_openedFileMode == OpenFilesMode.SDCARD))
            {
                long image = (long)e._value;

                _currentPlaybackImage = image;

                displayExternalImageFromSD(image);
            }

        }

        /// <summary>
        /// Brackets a connection attempt. On start, the busy flag is raised before the application
        /// control, info control and window selection are disabled. On end they are re-enabled
        /// before the flag is cleared, so plugin_connectionToDeviceLost keeps waiting until the UI
        /// is usable again.
        /// </summary>
        private void _camControl_connectionProcessRunning(object sender, BooleanArgs e)
        {
            if (e._value)
            {
                _connectionProcessRunningFlag = true;
                _appControl.disableControl(true);
                _dragCanvas.enableWindowSelection(false);
                enableInfoControl(false);
            }
            else
            {
                _appControl.disableControl(false);
                _dragCanvas.enableWindowSelection(true);
                _connectionProcessRunningFlag = false;
                enableInfoControl(true);
            }
        }
        /// <summary>
        /// Copies application-wide options into the settings sent to a plugin. Each Application
        /// property is applied only if the key exists, so an absent key leaves the settings' own
        /// value. A present value that Convert.ToBoolean cannot convert yields false.
        /// </summary>
        private void getGlobalPluginSettings(ref PluginSettings settings)
        {
            settings.UseLogSlider = _appSettings.useLogSlider;

            if (Application.Current.Properties.Contains("DebugMode"))
            {
                try
                {

                    settings.DebugMode = Convert.ToBoolean(Application.Current.Properties["DebugMode"]);
                }
                catch (Exception)
                {
                    settings.DebugMode = false;
                }
            }

            if (Application.Current.Properties.Contains("DisableWarnings"))
            {
                try
                {

                    settings.DisableWarnings = Convert.ToBoolean(Application.Current.Properties["DisableWarnings"]);
                }
                catch (Exception)
                {
                    settings.DisableWarnings = false;
                }
            }
            if (Application.Current.Properties.Contains("PowerOnRecordingAndStandy"))
            {
                try
                {

                    settings.PowerOnRecordingAndStandy = Convert.ToBoolean(Application.Current.Properties["PowerOnRecordingAndStandy"]);
                }
                catch (Exception)
                {
                    settings.PowerOnRecordingAndStandy = false;
                }
            }
        }
        /// <summary>
        /// Takes in a newly connected plugin. The running mode is stopped, every plugin event is
        /// subscribed, global settings and the last saved configuration are applied, and the plugin
        /// joins _connectedDevices and the camera panel. Only the event flagged lastCamera picks
        /// the next mode. That is record mode if the camera reports recording; otherwise playback
        /// of stored sequences, live view, or the last record source.
        /// </summary>
        private void _camControl_cameraConnected(object sender, DorleDor.ConnectionArgs e)
        {
            if (e.plugin != null)
            {
                stopCurrentRunningMode(true);

                //TRIGGER PART
                e.plugin.frameTriggerActivated += new System.EventHandler<PluginInterface.ImageBLITZArgs>(dynCamControl_frameTriggerActivated);
                e.plugin.triggerOccured += new System.EventHandler<EventArgs>(dynCamControl_triggerOccured);
                e.plugin.roiControlSizeChanged += new System.EventHandler<DimensionArgs>(dynCamControl_roiSizeChanged);
                e.plugin.roiControlActivationState += new System.EventHandler<ROIArgs>(dynCamControl_roiControlActivated);
                e.plugin.internalStorageInvalidate += new System.EventHandler<InvalidationArgs>(dynCamControl_internalStorageInvalidate);
                e.plugin.disableUserInterface += new System.EventHandler<DisableUIArgs>(plugin_disableUserInterface);
                e.plugin.connectionToDeviceLost += new System.EventHandler<EventArgs>(plugin_connectionToDeviceLost);

                e.plugin.recordingStarted += new System.EventHandler<EventArgs>(plugin_recordingStarted);
                e.plugin.recordDependsChanged += new System.EventHandler<RecordTimeDependsArgs>(plugin_recordDependsChanged);
                e.plugin.updateRecordStopInformation += new System.EventHandler<StringArgs>(plugin_updateRecordStopInformation);
                e.plugin.cameraSelected += new System.EventHandler<ValueArgs>(plugin_cameraSelected);
                e.plugin.stopSelectedMode += new System.EventHandler<AppModeArgs>(plugin_stopSelectedMode);
                e.plugin.startSelectedMode += new System.EventHandler<AppModeArgs>(plugin_startSelectedMode);
                // The settings reach the plugin before its last configuration is loaded, so
                // DebugMode, DisableWarnings and the other flags are already set during that load.
                PluginSettings settings = new PluginSettings();
                getGlobalPluginSettings(ref settings);
                e.plugin.setPluginSettings(settings);
                _camControl.loadLastConfiguration(e.plugin);

                _appControl.isConnected(true);

                // With OperationMode 1 or higher, the record module receives the frame rate, the
                // pixel count and the grabber serial. The pixel count is xsize * ysize, for
                // example 1280 × 1024 = 1310720. The device is then inserted so that
                // _connectedDevices stays ordered by card ID.
                if (((int)Application.Current.Properties["OperationMode"] >= 1))
                {
                    CameraInformation info = new CameraInformation();
                    e.plugin.getCameraInformation(ref info);
                    uint serial = info.m_serialGrabber;

                    int fps_nr = 0;
                    int shutter = 0;

                    int xoffset = 0;
                    int yoffset = 0;
                    int xsize = 0;
                    int ysize = 0;

                    e.plugin.getAcquisitionSettings(ref fps_nr, ref shutter);
                    e.plugin.getROI(ref xoffset, ref yoffset, ref xsize, ref ysize);
                    RecordTimeDependsArgs infoArgs = new RecordTimeDependsArgs(fps_nr, xsize * ysize, e.plugin.getPluginID(), serial, true);
                    _recModule.updateRecordTimeDependsInModule(infoArgs);

                    DeviceInfoArgs devInfoArgs = new DeviceInfoArgs();
                    devInfoArgs.deviceID = serial;
                    _recModule.updateUserInterfaceInModule(devInfoArgs);
                    // position counts the connected devices with a lower card ID. With connected
                    // card IDs 0 and 2, a new card 1 gets position 1 and lands between them. Equal
                    // IDs are not counted, so a new device goes in front of devices with the same
                    // card ID.
                    int position = 0;
                    CameraInformation secinfo;
                    foreach (ICameraPlugin currentPlugin in _connectedDevices)
                    {
                        secinfo = new CameraInformation();
                        currentPlugin.getCameraInformation(ref secinfo);
                        if (info.m_cardID > secinfo.m_cardID)
                        {
                            position++;
                        }
                    }
                    addCameraToInternalList(e.plugin, position);
                }
                else
                {
                    // In the other operation modes, devices are appended in connection order.
                    addCameraToInternalList(e.plugin, -1);
                }

                // The plugin's user control is placed in the camera panel. selectCurrentCamControl
                // then refreshes dynCamControl and the record controls for whichever camera is
                // current.
                _camControl.addCameraControl((UIElement)(e.plugin as UserControl));
                selectCurrentCamControl();
                // The flag is reset for every connected camera and set again only when the last
                // camera reports a running recording.
                _recordingIsRunningOnConnect = false;
                if (e.lastCamera)
                {
                    if (e.currentMode == ConnectionArgs.Mode.RECORDING)
                    {
                        _recordingIsRunningOnConnect = true;
                        // With several devices, the user is told that a camera is already
                        // recording before record mode starts for this plugin's ID.
                        if (_connectedDevices.Count > 1)
                        {
                            MessageBox.Show(CAMERA_IS_IN_RECORD_MODE, INFO_STRING, MessageBoxButton.OK, MessageBoxImage.Hand);
                        }
                        startRecordMode(e.plugin.getPluginID());
                    }
                    else
                    {
                        // A stored sequence on any connected device triggers playback. The record
                        // module is rebuilt for internal storage with only the devices that hold a
                        // sequence, the source is saved, and the internal files are opened before
                        // playback starts.
                        bool recorded_data_available = false;
                        //Auto start playback
                        foreach (ICameraPlugin pl in _connectedDevices)
                        {
                            if (pl.recordedSequenceAvailable())
                            {
                                recorded_data_available = true;
                            }
                        }

                        if (recorded_data_available)
                        {
                            stopPlayback();
                            //RELAUNCH
                            _recModule.clearAllRecordDevicesInModule();
                            // The medium is set after clearing and before devices are re-added, so
                            // the module is in internal-storage mode when each device joins.
                            _recModule.setRecordMedium(RecordingModule.RecModule.RecordStorage.INTERNAL);

                            foreach (ICameraPlugin pl in _connectedDevices)
                            {
                                if (pl.recordedSequenceAvailable())
                                {
                                    _recModule.addRecordingDeviceToModule(pl, null);
                                }
                            }

                            saveLastRecordSource();
                            openInternalFiles(false);
                            StartPlayback();
                        }
                        else if (_appSettings.startLiveViewOnConnect == true)
                        {
                            // When no device holds a sequence, startLiveViewOnConnect chooses
                            // between starting live view and reloading the last record source.
                            startLiveMode(-1);
                        }
                        else
                        {
                            loadLastRecordSource(true);
                        }
                    }
                    // After the mode is chosen, the selected camera's window and info panel entry
                    // are highlighted. -1 is passed to the info panel when no camera is selected.
                    if (dynCamControl != null)
                    {
                        _dragCanvas.setWindowSelected(dynCamControl.getPluginID());
                    }
                    if (_appSettings.infoPanelActive == true)
                    {
                        createCameraInfoPanel();
                        if (dynCamControl != null)
                        {
                            highlightInfoPanel(dynCamControl.getPluginID());
                        }
                        else
                        {
                            highlightInfoPanel(-1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts a mode on a plugin's request by simulating the matching button click. Live starts
        /// only when neither live nor record is running and no export is active. Record starts
        /// whenever it is not already running and no export is active, so a record request is also
        /// honoured from live, playback or display.
        /// </summary>
        private void plugin_startSelectedMode(object sender, AppModeArgs e)
        {
            if (e._mode == AppModeArgs.AppMode.LIVE && // Check if Live should be started
                this._progMode != ProgramModes.LIVE && // Check if another other mode (playback, display) is active
                this._progMode != ProgramModes.RECORD &&
                this._exportRunningFlag == false)
            {
                appControl_liveViewClicked(null, EventArgs.Empty);
            }
            if (e._mode == AppModeArgs.AppMode.RECORD && //Check if Record should be started
                this._progMode != ProgramModes.RECORD &&
                this._exportRunningFlag == false)
            {
                appControl_recordClicked(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// A stop request ends the mode only if it names the mode that is running. A LIVE stop that
        /// arrives during recording is ignored.
        /// </summary>
        private void plugin_stopSelectedMode(object sender, AppModeArgs e)
        {
            if (_progMode == ProgramModes.LIVE && e._mode == AppModeArgs.AppMode.LIVE)
            {
                stopCurrentRunningMode(true);
            }
            if (_progMode == ProgramModes.RECORD && e._mode == AppModeArgs.AppMode.RECORD)
            {
                stopCurrentRunningMode(true);
            }
        }

        /// <summary>
        /// Forwards the plugin's status text to the waiting control once the canvas exists.
        /// </summary>
        private void plugin_updateRecordStopInformation(object sender, StringArgs e)
        {
            if (_dragCanvas != null)
            {
                _dragCanvas.updateWaitingControlText(e._value);
            }
        }

        private void plugin_recordDependsChanged(object sender, RecordTimeDependsArgs e)
        {
            if (_recModule != null)
            {
                _recModule.updateRecordTimeDependsInModule(e);
            }
        }

        private void plugin_recordingStarted(object sender, EventArgs e)
        {
            startRecord();
        }
        /// <summary>
        /// A plugin can call this from its own thread. Off the UI thread it re-invokes itself
        /// synchronously through Dispatcher.Invoke, and that second call, now on the UI thread,
        /// performs the simulated record click.
        /// </summary>
        public void startRecord()
        {
            if (this.Dispatcher.Thread == Thread.CurrentThread)
            {
                appControl_recordClicked(this, EventArgs.Empty);
            }
            else
            {

                startRecordDelegate d = new startRecordDelegate(startRecord);
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, d);
            }
        }
        /// <summary>
        /// Adds the plugin at position, or at the end for -1. A position past the end of the list
        /// makes Insert throw, and the plugin is appended instead. Any display properties stored
        /// under the same plugin ID are removed first, so Add never meets an existing key and the
        /// camera always starts with a fresh DisplayProperties.
        /// </summary>
        public void addCameraToInternalList(ICameraPlugin plugin, int position)
        {

            if (position == -1)
            {
                _connectedDevices.Add(plugin);
            }
            else
            {
                try
                {
                    _connectedDevices.Insert(position, plugin);
                }
                catch (Exception)
                {
                    _connectedDevices.Add(plugin);
                }
            }
            if (_cameraDisplayPropertiesHash.Contains(plugin.getPluginID()))
            {
                _cameraDisplayPropertiesHash.Remove(plugin.getPluginID());
            }
            _cameraDisplayPropertiesHash.Add(plugin.getPluginID(), new DisplayProperties());
        }
        /// <summary>
        /// A handler can be removed through a new delegate because delegates to the same method on
        /// the same instance compare equal. Each line drops the matching subscription made on
        /// connect. When the info panel is enabled it is rebuilt, so the removed camera no longer
        /// appears in it.
        /// </summary>
        public void removeCameraFromInternalList(ICameraPlugin plugin)
        {
            _connectedDevices.Remove(plugin);
            _cameraDisplayPropertiesHash.Remove(plugin.getPluginID());
            //detach event handler
            plugin.frameTriggerActivated -= new System.EventHandler<PluginInterface.ImageBLITZArgs>(dynCamControl_frameTriggerActivated);
            plugin.triggerOccured -= new System.EventHandler<EventArgs>(dynCamControl_triggerOccured);
            plugin.roiControlSizeChanged -= new System.EventHandler<DimensionArgs>(dynCamControl_roiSizeChanged);
            plugin.roiControlActivationState -= new System.EventHandler<ROIArgs>(dynCamControl_roiControlActivated);
            plugin.internalStorageInvalidate -= new System.EventHandler<InvalidationArgs>(dynCamControl_internalStorageInvalidate);
            plugin.disableUserInterface -= new System.EventHandler<DisableUIArgs>(plugin_disableUserInterface);
            plugin.connectionToDeviceLost -= new System.EventHandler<EventArgs>(plugin_connectionToDeviceLost);
            plugin.recordingStarted -= new System.EventHandler<EventArgs>(plugin_recordingStarted);
            plugin.cameraSelected -= new System.EventHandler<ValueArgs>(plugin_cameraSelected);



            if (_appSettings.infoPanelActive == true)
            {
                createCameraInfoPanel();
            }
        }

        /// <summary>
        /// Device-loss events are serialized by _connectionLostLock. The handler then loops,
        /// pumping UI messages through DoEvents, until none of these is flagged: stop, auto-save,
        /// connection, export, ROI, initialization or profile loading. The loss is handled only
        /// after those finish. A sender that is not an ICameraPlugin is ignored.
        /// </summary>
        private void plugin_connectionToDeviceLost(object sender, EventArgs e)
        {
            lock (_connectionLostLock)
            {
                while (_stopProcessRunningFlag == true || _autoSaveRunningFlag == true ||
                    _connectionProcessRunningFlag == true ||
                    _exportRunningFlag == true ||
                    _roiControlActivatedFlag == true ||
                    _initializationRunningFlag == true ||
                    _loadProfileRunningFlag == true)
                {
                    DoEvents();
                }
                if (sender != null && sender as ICameraPlugin != null)
                {
                    this.connectionToDeviceLost(sender as ICameraPlugin);
                }
            }

        }
        /// <summary>
        /// Tears down a lost device on the UI thread, marshalling there first if needed. What
        /// happens depends on _progMode. Live and record show an error on the device's window and
        /// stop only when no device is left. Playback and display rebuild playback if internal
        /// recordings are shown. Stop mode clears the record module. After removal, the playback,
        /// display and stop branches select the first remaining camera in the list.
        /// </summary>
        public void connectionToDeviceLost(ICameraPlugin plugin)
        {
            if (this.Dispatcher.Thread == Thread.CurrentThread)
            {
                System.Media.SystemSounds.Beep.Play();
                Trace.WriteLine("Connection to device Lost Handler");
                _camControl.connectionToDeviceLost(plugin.getPluginID());
                if (_progMode == ProgramModes.LIVE ||
                    _progMode == ProgramModes.RECORD)
                {
                    try
                    {
                        _connectionToDeviceLostFlag = true;
                        // If the lost device is the selected camera, its control is removed and
                        // dynCamControl cleared before the rest of the teardown.
                        if ((dynCamControl != null) && dynCamControl.Equals(plugin))
                        {
                            _camControl.removeSelectedCameraControl();
                            dynCamControl = null;
                        }
                        _recModule.removeRecordingDeviceFromModule(plugin);
                        CameraInformation info = new CameraInformation();
                        plugin.getCameraInformation(ref info);
                        _camControl.deletePluginInstances(plugin.getPluginID());
                        if (_progMode == ProgramModes.LIVE)
                        {
                            // The device's window is looked up by plugin ID in the window list for
                            // the running mode. A negative or out-of-range result skips the error
                            // display but not the removal that follows.
                            int pos = getWindowByPluginId(plugin.getPluginID(), CameraDisplay.Mode.LIVE);
                            if (pos >= 0 && pos < _liveViewWnd.Count)
                            {
                                _liveViewWnd[pos].EnableInfoPanel(true, CameraDisplay.InformationLineMode.ERROR);
                                _liveViewWnd[pos].SetDisplayWndInfo(CONNECTION_TO_DEVICE_LOST);
                                _dragCanvas.setWindowOnTop(plugin.getPluginID());
                            }
                        }
                        else
                        {
                            int pos = getWindowByPluginId(plugin.getPluginID(), CameraDisplay.Mode.RECORD_PREVIEW);
                            if (pos >= 0 && pos < _recordPrevWnd.Count)
                            {
                                _recordPrevWnd[pos].EnableInfoPanel(true, CameraDisplay.InformationLineMode.ERROR);
                                _recordPrevWnd[pos].SetDisplayWndInfo(CONNECTION_TO_DEVICE_LOST);
                                _dragCanvas.setWindowOnTop(plugin.getPluginID());
                            }
                        }
                        removeCameraFromInternalList(plugin);
                        // The mode is stopped and the UI switched to disconnected only when the
                        // last device is gone. While other devices remain, stopCurrentRunningMode
                        // is not called.
                        if (_connectedDevices.Count == 0)
                        {
                            stopCurrentRunningMode(true);
                            _camControl.removeRecordControl();
                            _appControl.isConnected(false);
                            MessageBox.Show(CONNECTION_TO_DEVICE_LOST, ERROR_STRING, MessageBoxButton.OK, MessageBoxImage.Hand);
                        }
                    }
                    catch (Exception)
                    { }
                }
                else if (_progMode == ProgramModes.PLAYBACK ||
                    _progMode == ProgramModes.DISPLAY)
                {
                    if ((dynCamControl != null) && dynCamControl.Equals(plugin))
                    {
                        _camControl.removeSelectedCameraControl();
                        dynCamControl = null;
                    }
                    // When internal recordings are on screen, playback is rebuilt from the
                    // internal files without this device before the device leaves
                    // _connectedDevices.
                    if (isCameraWithInternalStorageDisplayed())
                    {
                        stopCurrentRunningMode(true);
                        _recModule.removeRecordingDeviceFromModule(plugin);
                        openInternalFiles(false);
                        StartPlayback();
                        CameraInformation info = new CameraInformation();
                        plugin.getCameraInformation(ref info);
                        _camControl.deletePluginInstances(plugin.getPluginID());
                        // The error caption includes the camera model, which is read before the
                        // plugin instances are deleted.
                        MessageBox.Show(CONNECTION_TO_DEVICE_LOST, ERROR_STRING + " " + info.m_Model, MessageBoxButton.OK, MessageBoxImage.Hand);
                        removeCameraFromInternalList(plugin);
                        // With devices left, the first one is selected in the camera list, so a
                        // camera is still selected after the lost one's control was removed.
                        if (_connectedDevices.Count == 0)
                        {
                            _camControl.removeRecordControl();
                            _appControl.isConnected(false);
                        }
                        else
                            if (_connectedDevices[0] != null)
                            {
                                _camControl.setCameraListViewItemSelected(_connectedDevices[0].getPluginID());

                            }
                    }
                    else
                    {
                        CameraInformation info = new CameraInformation();
                        plugin.getCameraInformation(ref info);
                        _camControl.deletePluginInstances(plugin.getPluginID());
                        MessageBox.Show(CONNECTION_TO_DEVICE_LOST, ERROR_STRING + " " + info.m_Model, MessageBoxButton.OK, MessageBoxImage.Hand);
                        removeCameraFromInternalList(plugin);

                        if (_connectedDevices.Count == 0)
                        {
                            _camControl.removeRecordControl();
                            _appControl.isConnected(false);
                        }
                        else
                            if (_connectedDevices[0] != null)
                            {
                                _camControl.setCameraListViewItemSelected(_connectedDevices[0].getPluginID());
                            }
                    }
                }
                else
                    if (_progMode == ProgramModes.STOP)
                    {
                        try
                        {
                            if ((dynCamControl != null) && dynCamControl.Equals(plugin))
                            {
                                _camControl.removeSelectedCameraControl();
                                dynCamControl = null;
                            }
                            // In stop mode the whole record module is cleared, not just this
                            // device. It is cleared again if any later step throws.
                            _recModule.clearAllRecordDevicesInModule();

                            CameraInformation info = new CameraInformation();
                            plugin.getCameraInformation(ref info);
                            _camControl.deletePluginInstances(plugin.getPluginID());
                            MessageBox.Show(CONNECTION_TO_DEVICE_LOST, ERROR_STRING + " " + info.m_Model, MessageBoxButton.OK, MessageBoxImage.Hand);
                            removeCameraFromInternalList(plugin);

                            if (_connectedDevices.Count == 0)
                            {
                                _camControl.removeRecordControl();
                                _appControl.isConnected(false);
                            }
                            else
                                if (_connectedDevices[0] != null)
                                {
                                    _camControl.setCameraListViewItemSelected(_connectedDevices[0].getPluginID());
                                }

                        }
                        catch (Exception)
                        {
                            _recModule.clearAllRecordDevicesInModule();
                        }
                    }
            }
            else
            {
                connectionToDeviceLostDelegate d = new connectionToDeviceLostDelegate(connectionToDeviceLost);
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, d, plugin);
            }
        }

        /// <summary>
        /// Disable requests nest. Each disable pushes an entry and each enable pops one, and the UI
        /// is re-enabled only when the stack is empty. Two disables followed by one enable keep the
        /// UI disabled, while an enable arriving with an empty stack re-enables it at once.
        /// </summary>
        private void plugin_disableUserInterface(object sender, DisableUIArgs e)
        {
            if (e._disable == true)
            {
                disableUserInterfaceStack.Push(new object());
                //hide, while settings are sended to device
                _camControl.disableUserInterface(e._allowDisconnect);
                enableAppControl(false);
                enableInfoControl(false);
            }
            else
            {
                if (disableUserInterfaceStack.Count != 0)
                {
                    disableUserInterfaceStack.Pop();
                }

                if (disableUserInterfaceStack.Count == 0)
                {
                    // Leaving the last disable first calls stopModeSelected on the camera control,
                    // then enables the application and info controls again.
                    _camControl.stopModeSelected();
                    enableAppControl(true);
                    enableInfoControl(true);
                }

            }



        }
        /// <summary>
        /// Handles a plugin reporting that its stored recordings are invalid. The mode is stopped
        /// if requested, the close and delete buttons are disabled, and the saved last record
        /// source is cleared. If internal files are open they are closed and the info panel is
        /// rebuilt; otherwise playback is started.
        /// </summary>
        private void dynCamControl_internalStorageInvalidate(object sender, InvalidationArgs e)
        {
            if (e.stopApp == true)
            {
                stopCurrentRunningMode(true);
            }
            // Display settings are reset only for the selected camera, and only if an entry exists
            // for its plugin ID.
            if (dynCamControl != null && _cameraDisplayPropertiesHash.Contains(dynCamControl.getPluginID()))
            {
                ((DisplayProperties)_cameraDisplayPropertiesHash[dynCamControl.getPluginID()]).resetSettings();
            }


            _appControl.enableCloseBtn(false);
            _appControl.enableDeleteBtn(false);
            clearLastRecordSource();
            if (_openedFileMode == OpenFilesMode.INTERNALFILE)
            {
                closeOpenedFiles(true);

                if (_appSettings.infoPanelActive)
                {
                    createCameraInfoPanel();
                }
            }
            else
            {
                StartPlayback();
            }
        }



        /// <summary>
        /// Outside record mode, the running mode is stopped, the selected camera is removed from
        /// the record module and the device list, and playback is restarted. In record mode only
        /// the device is removed. Recording stops only when the module has no active device left;
        /// otherwise the method returns.
        /// </summary>
        private void _camControl_cameraDisconnected(object sender, EventArgs e)
        {
            if (_progMode != ProgramModes.RECORD)
            {
                stopCurrentRunningMode(true);
                if (dynCamControl != null)
                {
                    _recModule.removeRecordingDeviceFromModule(dynCamControl);
                    if (dynCamControl.internalRecordStorageAvailable() == true && _openedFileMode == OpenFilesMode.INTERNALFILE)
                    {
                        // The external record file list is copied before closeOpenedFiles and put
                        // back afterwards, so the internal files are reopened with the same
                        // external files still listed.
                        List<string> tempExternalFiles = new List<string>(_externalRecordFiles);

                        closeOpenedFiles(true);
                        _externalRecordFiles = tempExternalFiles;
                        openInternalFiles(false);
                    }
                    removeCameraFromInternalList(dynCamControl);
                    if (_connectedDevices.Count == 0)
                    {
                        _camControl.removeRecordControl();
                        _appControl.isConnected(false);
                    }
                }

                // Playback restarts even when no camera was selected, and dynCamControl is cleared
                // only after that.
                StartPlayback();



                dynCamControl = null;


            }
            else
            {
                _recModule.removeRecordingDeviceFromModule(dynCamControl);
                // The active count is read after removal, so 0 means the removed device was the
                // last active one in the module.
                int count = _recModule.getNumberOfActiveDevicesInModule();
                removeCameraFromInternalList(dynCamControl);
                if (count == 0)
                {
                    stopCurrentRunningMode(true);
                    if (_connectedDevices.Count == 0)
                    {
                        _camControl.removeRecordControl();
                        _appControl.isConnected(false);
                    }
                }
                else
                {
                    return;
                }
            }
        }
        /// <summary>
        /// Refreshes dynCamControl, then updates the windows. In live, record and stop, all windows
        /// are deselected and only the selected camera's window is highlighted. In playback or
        /// display, windows change only when internal recordings are shown. With OperationMode 1 or
        /// higher, the selected camera's grabber serial and plugin ID are sent to the record
        /// module.
        /// </summary>
        private void _camControl_cameraSelectionChanged(object sender, EventArgs e)
        {
            selectCurrentCamControl();
            if (_progMode == ProgramModes.LIVE ||
                _progMode == ProgramModes.RECORD ||
                _progMode == ProgramModes.STOP)
            {
                _dragCanvas.deselectAllWindows();
                if (dynCamControl != null)
                {
                    _dragCanvas.setWindowSelected(dynCamControl.getPluginID());
                }
                if (_appSettings.infoPanelActive == true)
                {
                    if (dynCamControl != null)
                    {
                        highlightInfoPanel(dynCamControl.getPluginID());
                    }
                    else
                    {
                        highlightInfoPanel(-1);
                    }
                }

                if (((int)Application.Current.Properties["OperationMode"] >= 1))
                {
                    if (dynCamControl != null)
                    {
                        CameraInformation info = new CameraInformation();
                        dynCamControl.getCameraInformation(ref info);

                        DeviceInfoArgs devInfoArgs = new DeviceInfoArgs();
                        devInfoArgs.deviceID = info.m_serialGrabber;
                        devInfoArgs.pluginID = dynCamControl.getPluginID();

                        if (_recModule != null)
                        {
                            _recModule.updateUserInterfaceInModule(devInfoArgs);
                        }
                    }
                }
            }
            else  //playback or display
            {
                if (isCameraWithInternalStorageDisplayed())
                {
                    if (dynCamControl != null)
                    {
                        // Outside sync record mode, only the camera's window is selected and it
                        // becomes the master device for the info control. In sync record mode,
                        // every window is selected instead.
                        if (_isSyncRecordModeActive == false)
                        {
                            _dragCanvas.setWindowSelected(dynCamControl.getPluginID());
                            _infoControl.setMasterDevice(dynCamControl.getPluginID());
                        }
                        else
                        {
                            _dragCanvas.selectAllWindows();
                        }
                        if (_appSettings.infoPanelActive == true)
                        {
                            if (dynCamControl != null)
                            {
                                highlightInfoPanel(dynCamControl.getPluginID());
                            }
                            else
                            {
                                highlightInfoPanel(-1);
                            }
                        }
                    }
                }

                if (((int)Application.Current.Properties["OperationMode"] >= 1))
                {
                    if (dynCamControl != null)
                    {
                        CameraInformation info = new CameraInformation();
                        dynCamControl.getCameraInformation(ref info);

                        DeviceInfoArgs devInfoArgs = new DeviceInfoArgs();
                        devInfoArgs.deviceID = info.m_serialGrabber;
                        devInfoArgs.pluginID = dynCamControl.getPluginID();

                        if (_recModule != null)
                        {
                            _recModule.updateUserInterfaceInModule(devInfoArgs);
                        }
                    }
                }

            }
        }

        /// <summary>
        /// The event value is cast to int and passed to the camera list as the item to select. A
        /// closed control panel is shown again.
        /// </summary>
        private void plugin_cameraSelected(object sender, ValueArgs e)
        {
            int index = (int)e._value;
            _camControl.setCameraListViewItemSelected(index);
            if (_dragCanvas != null)
                if (_dragCanvas.isControlPanelClosed())
                {
                    _dragCanvas.showControlPanel();
                }
        }
        /// <summary>
        /// The record control is removed first, so none is left over from a previously selected
        /// camera, and then the current plugin is read. Record mode is enabled for cameras that
        /// offer it, and the record module's control is added only for those without internal
        /// record storage. With no current plugin, the record-mode button state is left unchanged.
        /// </summary>
        private void selectCurrentCamControl()
        {
            _camControl.removeRecordControl();
            dynCamControl = _camControl.getCurrentPlugin();

            if (dynCamControl != null)
            {
                if (dynCamControl.isRecordModeAvailable() == true)
                {
                    _appControl.enableRecordingMode(true);
                    if (dynCamControl.internalRecordStorageAvailable() == false)
                        _camControl.addRecordControl(this._recModule.getRecordingControl());
                }
                else
                {
                    _camControl.removeRecordControl();
                    _appControl.enableRecordingMode(false);
                }
            }
        }
        #endregion
    }
}
