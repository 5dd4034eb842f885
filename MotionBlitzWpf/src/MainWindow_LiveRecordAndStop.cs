/*
 * Moves MainWindow between its program modes (STOP, LIVE, RECORD, PLAYBACK, DISPLAY), which are
 * kept in _progMode. Live view and recording both claim panes from _availableDisplayWnd for the
 * chosen cameras, record those cameras in _usedDevices, and start one worker on _basicThread.
 * Stopping asks that worker to stop and pumps the dispatcher with DoEvents until it ends, because
 * the workers draw through the dispatcher. After a recording stops, the record module's medium is
 * opened into _recInfo and _playbackParams for playback, and closeOpenedFiles resets that state.
 * Most mode changes end with UpdateUserInterface, which enables the controls for the new mode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using DisplayWindow;
using PluginInterface;
using RecordingModule;

namespace MotionBlitzWpf
{
    /// <summary>
    /// Program modes of MainWindow: live view, recording, stopping, opening and closing recordings.
    /// </summary>
    public partial class MainWindow : Window
    {
        #region LIVE_AND_RECORD

        private void appControl_liveViewClicked(object sender, EventArgs e)
        {
            // A second click during live view or a recording does nothing. From STOP, PLAYBACK or
            // DISPLAY it starts live view for all connected cameras (-1).
            if (_progMode == ProgramModes.LIVE || _progMode == ProgramModes.RECORD)
                return;

            startLiveMode(-1);
        }

        /// <summary>
        /// Shows the live images of the camera with the given plugin id, or of all connected
        /// cameras for -1, one display pane each, fed by a LiveImageWorker thread.
        /// </summary>
        public void startLiveMode(int pluginID)
        {
            // Playback or a still display is ended first, without opening a recording. From STOP
            // there is nothing to end.
            if (_progMode != ProgramModes.STOP)
                stopCurrentRunningMode(false);

            // _usedDevices is rebuilt so that it holds just the cameras that got a pane.
            // stopCurrentRunningMode later stops exactly these cameras.
            _usedDevices.Clear();
            foreach (ICameraPlugin device in _connectedDevices)
            {
                // Skips cameras other than the requested one, and every camera once all available
                // panes are taken. _liveViewWnd.Count is both the number of panes used and the
                // index of the next free pane. Example: with 4 panes and 6 cameras, the fifth and
                // sixth cameras are skipped.
                if ((pluginID != -1 && device.getPluginID() != pluginID) || _liveViewWnd.Count == _availableDisplayWnd.Count)
                    continue;

                // A camera that fails to start is reported and skipped, and the remaining cameras
                // still go live.
                if (device.startLiveMode() != 0)
                {
                    MessageBox.Show(CANT_START_LIVE_MODE, ERROR_STRING, MessageBoxButton.OK, MessageBoxImage.Error);
                    continue;
                }
                // The pane is only added to _liveViewWnd after both steps succeed, so a camera
                // that fails leaves the same pane free for the next camera. Its live mode is
                // stopped again so that it does not keep streaming without a pane.
                if (initCameraWindow(_availableDisplayWnd[_liveViewWnd.Count], device, CameraDisplay.Mode.LIVE) != 0)
                {
                    device.stopLiveMode();
                    MessageBox.Show(CANT_INIT_DISPLAY_WINDOW, ERROR_STRING, MessageBoxButton.OK, MessageBoxImage.Error);
                    continue;
                }
                _liveViewWnd.Add(_availableDisplayWnd[_liveViewWnd.Count]);
                _usedDevices.Add(device);
            }

            // The worker and the LIVE mode are set up only when at least one pane works. Otherwise
            // the program stays in STOP.
            if (_liveViewWnd.Count != 0)
            {
                showCameraWindows(_liveViewWnd);
                _liveThreadObject = new LiveImageWorker(this);
                _basicThread = new Thread(_liveThreadObject.Grabbing);
                _progMode = ProgramModes.LIVE;
                _basicThread.Start();
            }
            // The info panel is rebuilt whenever the setting is on, even when no camera went live.
            if (_appSettings.infoPanelActive)
                createCameraInfoPanel();
            UpdateUserInterface();
        }

        /// <summary>
        /// Records with the camera of the given plugin id (a camera found recording on connect), or
        /// for -1 with every connected camera that records like the selected one, through the
        /// record module; a PreviewImageWorker shows the previews.
        /// </summary>
        public void startRecordMode(int pluginID)
        {
            // Asking to record while already recording is ignored.
            if (_progMode == ProgramModes.RECORD)
                return;

            // For -1, the camera selected in dynCamControl is the reference. Without a selected
            // camera, or if that camera has no record mode, nothing starts and the current mode
            // keeps running.
            if (pluginID == -1 && dynCamControl == null)
            {
                MessageBox.Show(NO_CAMERA_SELECTED_FOR_RECORDING, INFO_STRING, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            if (pluginID == -1 && !dynCamControl.isRecordModeAvailable())
            {
                MessageBox.Show(RECORDMODE_NOT_AVAILABLE_FOR_CAMERA, INFO_STRING, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            List<ICameraPlugin> devices = new List<ICameraPlugin>();
            foreach (ICameraPlugin device in _connectedDevices)
            {
                // With an explicit id, only that camera is taken. With -1, every connected camera
                // that can record and has the same kind of storage (internal or not) as the
                // selected camera is taken, so all of them suit the one medium chosen below from
                // devices[0]. Example: if the selected camera has internal storage, only other
                // cameras with internal storage join.
                if (device.getPluginID() == pluginID || (pluginID == -1 && device.isRecordModeAvailable() &&
                    device.internalRecordStorageAvailable() == dynCamControl.internalRecordStorageAvailable()))
                {
                    devices.Add(device);
                }
            }
            // When no camera qualifies, the running mode is left untouched.
            if (devices.Count == 0)
                return;

            // From here on the running mode is stopped and every opened recording or file is
            // closed, file lists included. The checks below that return do not undo this, so the
            // program is then left in STOP with nothing opened.
            if (_progMode != ProgramModes.STOP)
                stopCurrentRunningMode(false);
            closeOpenedFiles(true);

            // cameras with internal storage record into it, the others into the PC's RAM (LTR and up) or files
            if (devices[0].internalRecordStorageAvailable())
                _recModule.setRecordMedium(RecModule.RecordStorage.INTERNAL);
            else if ((int)Application.Current.Properties["OperationMode"] >= (int)MBConstants.SOFTWARE_MODI.LTR)
                _recModule.setRecordMedium(RecModule.RecordStorage.RAM);
            else
                _recModule.setRecordMedium(RecModule.RecordStorage.HD);

            // The limit is read after the record medium has been set. If there are more cameras
            // than allowed, the start is aborted and the limit is shown.
            if (devices.Count > _recModule.getMaximumAllowedNumberOfDevices())
            {
                MessageBox.Show(NUMBER_OF_ALLOWED_RECORD_DEVICES + " " + _recModule.getMaximumAllowedNumberOfDevices(), INFO_STRING, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Every camera's auto-save state is checked before anything records. An active
            // auto-save with an empty directory, or with a directory that does not exist, aborts
            // the start. Cameras with auto-save active are kept in _autoSaveDevices for
            // startAutoSave after Stop.
            _autoSaveDevices.Clear();
            foreach (ICameraPlugin device in devices)
            {
                bool active = false;
                string directory = "", format = "";
                long framesBeforeTrigger = 0, framesAfterTrigger = 0;
                device.getAutoSaveState(ref active, ref directory, ref format, ref framesBeforeTrigger, ref framesAfterTrigger);
                if (active && directory == string.Empty)
                {
                    MessageBox.Show(AUTOSAVEDIRECTORY_IS_NOT_SELECTED, ERROR_STRING, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                if (active && !Directory.Exists(directory))
                {
                    MessageBox.Show(AUTOSAVEDIRECTORY_DOES_NOT_EXIST, ERROR_STRING, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                if (active)
                    _autoSaveDevices.Add(device);
            }

            // The module is emptied before each camera is added together with its preview pane,
            // and _usedDevices is rebuilt in step with _recordPrevWnd.
            _recModule.clearAllRecordDevicesInModule();
            _usedDevices.Clear();
            foreach (ICameraPlugin device in devices)
            {
                // The pane index is _recordPrevWnd.Count, so a camera whose pane fails to
                // initialise is skipped and its pane goes to the next camera.
                CameraDisplay window = _availableDisplayWnd[_recordPrevWnd.Count];
                if (initCameraWindow(window, device, CameraDisplay.Mode.RECORD_PREVIEW) != 0)
                {
                    MessageBox.Show(CANT_INIT_DISPLAY_WINDOW, ERROR_STRING, MessageBoxButton.OK, MessageBoxImage.Error);
                    continue;
                }
                // Record preview panes show the record information line in their info panel.
                window.EnableInfoPanel(true, CameraDisplay.InformationLineMode.RECORD);
                _recordPrevWnd.Add(window);
                _usedDevices.Add(device);
                _recModule.addRecordingDeviceToModule(device, window);
            }

            // Reset for each recording, so that F5 can end this recording once.
            _recordStoppedByKeyFlag = false;
            List<int> errorDevices = new List<int>();
            // If no pane could be prepared, or the module fails to start, the cameras are removed
            // from the module and the panes are freed. The program then stays in STOP.
            if (_usedDevices.Count == 0 || _recModule.startRecordingInModule(errorDevices) != 0)
            {
                MessageBox.Show(CANT_START_RECORDING, ERROR_STRING, MessageBoxButton.OK, MessageBoxImage.Error);
                _recModule.clearAllRecordDevicesInModule();
                releaseCameraWindows(_recordPrevWnd);
                UpdateUserInterface();
                return;
            }

            // The same steps as for live view, but with a PreviewImageWorker and the RECORD mode.
            showCameraWindows(_recordPrevWnd);
            _previewThreadObject = new PreviewImageWorker(this);
            _basicThread = new Thread(_previewThreadObject.Grabbing);
            _progMode = ProgramModes.RECORD;
            _basicThread.Start();
            if (_appSettings.infoPanelActive)
                createCameraInfoPanel();
            UpdateUserInterface();
        }

        /// <summary>
        /// F5 (which starts a recording) triggers the end of the recording: the cameras record
        /// their trailer frames and the record module then reports the stop. Escape aborts the
        /// recording without keeping images.
        /// </summary>
        private void stopRecordingByKey(Key key)
        {
            // The flag lets F5 act once per recording, so further presses while the trailer is
            // being recorded do nothing. The waiting overlay stays up until the stop path started
            // by the module's stop event removes it.
            if (key == Key.F5 && !_recordStoppedByKeyFlag)
            {
                _recordStoppedByKeyFlag = true;
                startWaitingControl(PLEASE_WAIT_UNTIL_RECORD_END);
                _recModule.stopRecordingInModule(RecordStopMode.STOP_BY_SOFTWARE_TRIGGER);
            }
            else if (key == Key.Escape)
            {
                // The mode is checked after the answer, because the recording may have ended while
                // the dialog was open.
                if (MessageBox.Show(DESTROY_RECORDED_SEQUENCE, WARNING_STRING, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes &&
                    _progMode == ProgramModes.RECORD)
                {
                    abortRecording(RecordStopMode.ABORT);
                    UpdateUserInterface();
                }
            }
        }

        /// <summary>
        /// Ends the running recording in the record module (stop or abort) and frees the preview
        /// panes; the program is then in STOP mode.
        /// </summary>
        private void abortRecording(RecordStopMode mode)
        {
            // The flag stays set for the whole stop, so that a stop event the record module raises
            // meanwhile is ignored by _recModule_stopCurrentRunningMode instead of starting a
            // second stop.
            _stopRecordRunningFlag = true;
            startWaitingControl(mode == RecordStopMode.ABORT ? PLEASE_WAIT_ABORT_RECORD : PLEASE_WAIT_UNTIL_RECORD_END);
            // The preview worker is stopped and waited for before the module itself is stopped.
            _previewThreadObject.requestStop();
            // the workers draw through the dispatcher, so it keeps running while they finish
            while (_basicThread.IsAlive)
            {
                DoEvents();
            }
            // the record medium waits for the cameras, which report through the dispatcher
            System.Threading.Tasks.Task stopping = System.Threading.Tasks.Task.Run(() => _recModule.stopRecordingInModule(mode));
            // Polling IsCompleted while calling DoEvents keeps the UI thread serving the
            // dispatcher. A blocking Wait here would hold up the very thread those reports need.
            while (!stopping.IsCompleted)
            {
                DoEvents();
            }
            // The panes are freed only after the module has stopped. The overlay is removed and
            // the flag is cleared last, once the mode is already STOP.
            releaseCameraWindows(_recordPrevWnd);
            _progMode = ProgramModes.STOP;
            stopWaitingControl();
            _stopRecordRunningFlag = false;
        }

        /// <summary>
        /// The record module ends a recording by itself (trailer recorded, medium full); with
        /// restart set it asks for the next recording right away, else it ends as Stop does.
        /// </summary>
        private void _recModule_stopCurrentRunningMode(object sender, StopEventArgs e)
        {
            // The record module may raise this event on another thread. The handler re-runs itself
            // on the UI thread with Dispatcher.Invoke, which blocks the raising thread until it
            // finishes.
            if (Dispatcher.Thread != Thread.CurrentThread)
            {
                Dispatcher.Invoke(DispatcherPriority.Normal, new _recModule_stopCurrentRunningModeDelegate(_recModule_stopCurrentRunningMode), sender, e);
                return;
            }
            // Ignored unless a recording runs, and also while abortRecording is already stopping
            // one.
            if (_progMode != ProgramModes.RECORD || _stopRecordRunningFlag)
                return;

            // With restart set, the finished recording is stopped without being opened, and a new
            // recording starts with the selected camera's group (-1). If dynCamControl is no
            // longer set, the restart only shows a message and the program stays in STOP.
            if (e._restart)
            {
                stopCurrentRunningMode(false);
                startRecordMode(-1);
            }
            else
                appControl_stopClicked(null, EventArgs.Empty);
        }

        /// <summary>
        /// Runs on the UI thread like the handler above. If recordings from the medium are shown,
        /// they are closed together with the file lists, and the info panel is rebuilt.
        /// </summary>
        private void _recModule_recordMediumInvalidate(object sender, EventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new EventHandler<EventArgs>(_recModule_recordMediumInvalidate), sender, e);
                return;
            }
            clearLastRecordSource();
            if (_openedFileMode == OpenFilesMode.INTERNALFILE)
            {
                closeOpenedFiles(true);
                if (_appSettings.infoPanelActive)
                    createCameraInfoPanel();
            }
            UpdateUserInterface();
        }

        #endregion

        #region STOP

        private void appControl_stopClicked(object sender, EventArgs e)
        {
            // Playback pauses into DISPLAY. A recording is stopped, opened and played, and
            // auto-save may follow. Live view stops. On a still image (DISPLAY) the button does
            // nothing.
            if (_progMode == ProgramModes.PLAYBACK)
            {
                stopPlaybackMode();
                UpdateUserInterface();
            }
            else if (_progMode == ProgramModes.RECORD)
            {
                stopCurrentRunningMode(true);
                StartPlayback();
                // Auto-save runs only when the stopped recording was opened (INTERNALFILE). It
                // reads the _recInfo that openInternalFiles filled and the cameras that
                // startRecordMode put into _autoSaveDevices.
                if (_autoSaveDevices.Count != 0 && _openedFileMode == OpenFilesMode.INTERNALFILE)
                    startAutoSave(_autoSaveDevices);
            }
            else if (_progMode != ProgramModes.DISPLAY)
            {
                stopCurrentRunningMode(true);
            }
        }

        /// <summary>
        /// Stops whatever runs (live view, recording, playback) and frees its panes; the program is
        /// then in STOP mode. A stopped recording is opened when showRecordedSequence is set; the
        /// caller shows it with StartPlayback.
        /// </summary>
        public void stopCurrentRunningMode(bool showRecordedSequence)
        {
            // This may be called from worker threads. It is then re-run on the UI thread, and the
            // caller waits for it.
            if (Dispatcher.Thread != Thread.CurrentThread)
            {
                Dispatcher.Invoke(new Action<bool>(stopCurrentRunningMode), showRecordedSequence);
                return;
            }

            _stopProcessRunningFlag = true;
            if (_progMode == ProgramModes.LIVE)
            {
                // The live worker is stopped and waited for before the cameras in _usedDevices,
                // the ones that actually went live, are stopped.
                _liveThreadObject.requestStop();
                while (_basicThread.IsAlive)
                {
                    DoEvents();
                }
                foreach (ICameraPlugin device in _usedDevices)
                {
                    device.stopLiveMode();
                }
                releaseCameraWindows(_liveViewWnd);
                _progMode = ProgramModes.STOP;
            }
            else if (_progMode == ProgramModes.RECORD)
            {
                // STOP ends the recording and keeps its images, unlike ABORT from Escape. With
                // showRecordedSequence set, the medium is then opened with the current sync
                // setting, and the recording is marked as displayed; closeOpenedFiles clears that
                // mark.
                abortRecording(RecordStopMode.STOP);
                if (showRecordedSequence)
                {
                    saveLastRecordSource();
                    openInternalFiles(_appSettings.syncRecordActivated);
                    _lastRecordedFileDisplayed = true;
                }
            }
            else if (_progMode == ProgramModes.PLAYBACK || _progMode == ProgramModes.DISPLAY)
            {
                // stopPlaybackMode leaves the program in DISPLAY. stopPlayback then ends the
                // display, and the mode becomes STOP.
                stopPlaybackMode();
                stopPlayback();
                _progMode = ProgramModes.STOP;
            }
            _stopProcessRunningFlag = false;
            UpdateUserInterface();
        }

        /// <summary>
        /// Stops the playback thread; the current image stays shown (DISPLAY) and can be edited
        /// again, as after StartPlayback.
        /// </summary>
        public void stopPlaybackMode()
        {
            // Without a playback thread object only the states change, for example when only a
            // still image is shown.
            if (_playbackThreadObject != null)
            {
                // the playback thread draws through the dispatcher, so it keeps running meanwhile
                System.Threading.Tasks.Task stopping = System.Threading.Tasks.Task.Run(new Action(stopPlaybackThread));
                // Pumped like the other worker stops, since the playback thread needs the
                // dispatcher to finish.
                while (!stopping.IsCompleted)
                {
                    DoEvents();
                }
            }
            enableEditMode(true);
            _appControl.playbackRunning(false);
            _playbackMode = PlaybackModes.STOPPED;
            _progMode = ProgramModes.DISPLAY;
        }

        public void startWaitingControl(string text)
        {
            // The waiting overlay lives on _dragCanvas. Before that canvas exists, these calls do
            // nothing.
            if (_dragCanvas != null)
                _dragCanvas.startWaitingControl(text);
        }

        public void stopWaitingControl()
        {
            if (_dragCanvas != null)
                _dragCanvas.stopWaitingControl();
        }

        #endregion

        #region OPEN_AND_CLOSE

        /// <summary>
        /// Opens the recordings of the record medium (or the record files in _externalRecordFiles)
        /// into _recInfo; syncMode plays all streams in step with the master.
        /// </summary>
        private void openInternalFiles(bool syncMode)
        {
            // A recording already opened from the medium is closed before it is reopened. The mode
            // stays NONE until something is read, so a failed open leaves nothing opened.
            if (_openedFileMode == OpenFilesMode.INTERNALFILE)
                _recModule.closeRecordMediumInModule();
            _recInfo.Clear();
            _isSyncRecordModeActive = syncMode;
            _openedFileMode = OpenFilesMode.NONE;

            // A copy of _externalRecordFiles is passed. If it holds names, those files are opened
            // from disk (HD); otherwise the medium currently used for recording is opened.
            List<string> fileNames = new List<string>(_externalRecordFiles);
            RecModule.RecordMedium medium = (fileNames.Count != 0) ? RecModule.RecordMedium.HD : RecModule.RecordMedium.CURRENT_USED;
            if (_recModule.openRecordMediumInModule(fileNames, medium) != 0)
            {
                MessageBox.Show(CANT_OPEN_MEDIUM, ERROR_STRING, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Each camera's record information is read by index. A camera whose information can't
            // be read is skipped, so _recInfo positions can differ from the module's indices. Each
            // camera read gets fresh playback parameters under its plugin id.
            for (int i = 0; i < _recModule.getRecordCameraCountInModule(); i++)
            {
                RecordInformation info = new RecordInformation();
                if (_recModule.getRecordInformationFromModule(i, ref info) == 0)
                {
                    _recInfo.Add(info);
                    _playbackParams[info.pluginID] = new PLAYBACK_PARAMS(0, true);
                }
            }

            // The mode becomes INTERNALFILE only if at least one recording was read.
            if (_recInfo.Count != 0)
                _openedFileMode = OpenFilesMode.INTERNALFILE;
            // A master stream index that is still in range is kept; otherwise the first stream
            // becomes master. Example: master 2 with only 2 recordings read falls back to 0.
            if (_recordMasterStream >= _recInfo.Count)
                _recordMasterStream = 0;
            _currentPlaybackImage = 0;
        }

        /// <summary>
        /// Closes the opened recordings, image files or SD card; clearFileLists also forgets the
        /// opened file names.
        /// </summary>
        public void closeOpenedFiles(bool clearFileLists)
        {
            // Running playback is stopped first, and then any shown playback panes are ended.
            if (_progMode == ProgramModes.PLAYBACK)
                stopPlaybackMode();
            if (_playbackWnd.Count != 0)
                stopPlayback();

            // Only the source named by _openedFileMode is closed. The SD importer is dropped after
            // closing, so a later SD open creates a new one.
            if (_openedFileMode == OpenFilesMode.INTERNALFILE)
            {
                _recModule.closeRecordMediumInModule();
            }
            else if (_openedFileMode == OpenFilesMode.SDCARD && _sdImporter != null)
            {
                _sdImporter.close();
                _sdImporter = null;
            }
            // Image infos are freed before the list is emptied. With false, the names in both
            // lists are kept.
            if (clearFileLists)
            {
                foreach (ExternalImageImporter.ExternalImageInfo imageInfo in _externalImageInfoList)
                {
                    imageInfo.free();
                }
                _externalImageInfoList.Clear();
                _externalRecordFiles.Clear();
            }

            // These resets happen on every call. The edit lists are emptied in place and kept as
            // objects. A still display falls back to STOP, while live view or recording keep their
            // mode.
            _recInfo.Clear();
            _playbackParams.Clear();
            foreach (List<long> edits in _editList)
            {
                edits.Clear();
            }
            _openedFileMode = OpenFilesMode.NONE;
            _currentPlaybackImage = 0;
            _recordMasterStream = 0;
            _lastRecordedFileDisplayed = false;
            _appControl.enableScrollBar(false);
            _appControl.enableJumpToTrigger(false);
            if (_progMode == ProgramModes.DISPLAY)
                _progMode = ProgramModes.STOP;
            UpdateUserInterface();
        }

        /// <summary>
        /// Exports the frames around the trigger that each camera's auto-save state asks for, with
        /// the export plugin of its format, into its auto-save directory.
        /// </summary>
        private void startAutoSave(List<ICameraPlugin> autosaveDevices)
        {
            // result turns -1 for any camera that can't be exported. The remaining cameras are
            // still exported, and one message at the end reports the outcome for all of them.
            int result = 0;
            _autoSaveRunningFlag = true;
            // The controls stay disabled and _autoSaveRunningFlag stays set until every camera has
            // been exported one after another.
            enableAppControl(false);
            enableCameraControl(false);
            enableInfoControl(false);
            // _saveExceptions takes the current export settings only when it is still null.
            if (_saveExceptions == null)
                _saveExceptions = _currentExportSettings;

            foreach (ICameraPlugin device in autosaveDevices)
            {
                bool active = false;
                string directory = "", format = "";
                long framesBeforeTrigger = 0, framesAfterTrigger = 0;
                device.getAutoSaveState(ref active, ref directory, ref format, ref framesBeforeTrigger, ref framesAfterTrigger);

                // The stream is the _recInfo entry with the camera's plugin id. If there is none,
                // the camera's position in _usedDevices is used, and that position is accepted
                // only if it lies within _recInfo.
                int stream = _recInfo.FindIndex(info => info.pluginID == device.getPluginID());
                if (stream < 0)
                    stream = _usedDevices.IndexOf(device);
                // A negative position means the format has no export plugin, so the camera is
                // skipped.
                int plugin = ExportPluginServices.availableExportPlugins.getPosition(format);
                string exportDate = getCurrentDateString();
                // createExportDirectory may change directory through ref. It is given the stream
                // number and whether more than one camera saves.
                if (!active || stream < 0 || stream >= _recInfo.Count || plugin < 0 ||
                    !createExportDirectory(ref directory, exportDate, _appSettings.currentExportName, stream, autosaveDevices.Count > 1))
                {
                    result = -1;
                    continue;
                }

                // single recordings (-1) are saved whole, ring recordings around the trigger
                List<long> exportList = new List<long>() { 0, _recInfo[stream].numberOfImages - 1 };
                // Example: 1000 images, trigger on frame 400, 100 before and 200 after give frames
                // 300 to 600. A trigger on frame 50 with 100 before starts at 0, and the end is
                // clipped to 999.
                if (framesBeforeTrigger >= 0 && framesAfterTrigger >= 0)
                {
                    exportList[0] = Math.Max(0, _recInfo[stream].triggerOnFrame - framesBeforeTrigger);
                    exportList[1] = Math.Min(exportList[1], _recInfo[stream].triggerOnFrame + framesAfterTrigger);
                }

                // Each camera is exported from the opened recording, uncropped, on its own thread.
                // The UI thread pumps the dispatcher until that thread ends, then moves to the
                // next camera.
                ExportImageWorker worker = new ExportImageWorker(this, ExportPluginServices.availableExportPlugins.getAt(plugin).Instance, stream, exportList,
                    directory, _appSettings.currentExportName, exportDate, "", OpenFilesMode.INTERNALFILE, new CROP_PARAMETERS(), true, false);
                Thread exportThread = new Thread(worker.Export);
                exportThread.Start();
                while (exportThread.IsAlive)
                {
                    DoEvents();
                }
            }

            // The controls come back only after all cameras are done. The message covers every
            // camera, so a single failure shows the error text.
            enableAppControl(true);
            enableCameraControl(true);
            enableInfoControl(true);
            _autoSaveRunningFlag = false;
            if (result == 0)
                MessageBox.Show(AUTOSAVE_FINISHED, INFO_STRING, MessageBoxButton.OK, MessageBoxImage.Information);
            else
                MessageBox.Show(CANT_START_AUTOSAVE, ERROR_STRING, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        #endregion

        #region DISPLAY_PANES

        /// <summary>
        /// Prepares a pane for a camera's live or record-preview images, with the display settings
        /// stored for that camera. Returns the result of setImageData (0 = ok).
        /// </summary>
        private int initCameraWindow(CameraDisplay window, ICameraPlugin device, CameraDisplay.Mode mode)
        {
            // The pane is sized from the camera's ROI width and height and its data type. The
            // offsets are read but not used for the pane.
            CameraInformation info = new CameraInformation();
            device.getCameraInformation(ref info);
            int offsetX = 0, offsetY = 0, width = 0, height = 0;
            device.getROI(ref offsetX, ref offsetY, ref width, ref height);
            ImageFormats format = new ImageFormats();
            device.getDataType(ref format);

            window.DisplayMode = mode;
            window.DisplayID = device.getPluginID();
            // On failure nothing else is set, and the caller skips the camera.
            int ret = window.setImageData(width, height, format, getUsedColorMatrix(info.m_Model));
            if (ret != 0)
                return ret;

            window.DisplayedModel = info.m_Model;
            window.DisplayedName = info.m_userDefinedName;
            window.DisplayedManufacturer = info.m_Manufacturer;
            window.setWindowTitle(info.m_Model + " " + info.m_userDefinedName, info.m_Model + " " + info.m_userDefinedName);

            // The same three variables carry the Bayer factors and then the gamma factors. They
            // start at 1 for any value the camera leaves unchanged.
            double red = 1, green = 1, blue = 1;
            device.getBayerInformation(ref red, ref green, ref blue);
            window.SetBayerFactors(red, green, blue);
            device.getGammaInformation(ref red, ref green, ref blue);
            window.SetGammaFactors(red, green, blue);

            // Settings are looked up by plugin id. When none are stored (null), the pane keeps its
            // own values.
            DisplayProperties displayProperties = (DisplayProperties)_cameraDisplayPropertiesHash[window.DisplayID];
            if (displayProperties != null)
            {
                window.InitBrightness(displayProperties.brightness);
                window.initZoom(displayProperties.zoom);
                window.setDisplayPosition(new Point(displayProperties.xPos, displayProperties.yPos));
                window.InitContrast(displayProperties.contrast);
                window.setCurrentDisplayRotation(displayProperties.rotation);
                window.setCurrentFlipPosition(displayProperties.flipDirection);
                window.UserDefinedInfoText = displayProperties.userDefinedInfoString;
                window.setGridSettings(displayProperties.gridHDist, displayProperties.gridVDist, displayProperties.gridBrush);
            }
            // The info line and visibility are set for every pane, whether or not settings were
            // stored.
            window.EnableInfoLine(_appSettings.displayInfoLine);
            window.SetWindowVisible(true);
            return 0;
        }

        /// <summary>
        /// Keeps the display settings of the camera panes for their next use and frees the panes.
        /// </summary>
        private void releaseCameraWindows(List<CameraDisplay> windows)
        {
            // The settings are written into the stored object in place. A pane whose camera has no
            // entry is not saved, so only cameras that already have an entry keep their settings.
            foreach (CameraDisplay window in windows)
            {
                DisplayProperties displayProperties = (DisplayProperties)_cameraDisplayPropertiesHash[window.DisplayID];
                if (displayProperties == null)
                    continue;
                displayProperties.brightness = window.GetBrightness();
                displayProperties.contrast = window.GetContrast();
                displayProperties.zoom = window.getZoom();
                displayProperties.xPos = window.getDisplayPosition().X;
                displayProperties.yPos = window.getDisplayPosition().Y;
                displayProperties.rotation = window.getCurrentDisplayRotation();
                displayProperties.flipDirection = window.getCurrentFlipPosition();
                displayProperties.userDefinedInfoString = window.UserDefinedInfoText;
                window.getGridSettings(ref displayProperties.gridHDist, ref displayProperties.gridVDist, ref displayProperties.gridBrush);
            }
            // The list is emptied in place, so the caller's field (_liveViewWnd or _recordPrevWnd)
            // is empty afterwards. The canvas is left alone when the list was already empty.
            if (windows.Count != 0)
            {
                windows.Clear();
                _dragCanvas.DisableWindows();
            }
        }

        private void showCameraWindows(List<CameraDisplay> windows)
        {
            // A single pane is maximised and several are tiled, laid out to the canvas size. The
            // selected camera's pane is then marked as selected.
            _dragCanvas.setCurrentViewMode(windows.Count == 1 ? DragCanvas.ViewMode.MAXIMIZED : DragCanvas.ViewMode.TILED, false);
            _dragCanvas.updateView(mainCanvas.ActualWidth, mainCanvas.ActualHeight, false);
            if (dynCamControl != null)
                _dragCanvas.setWindowSelected(dynCamControl.getPluginID());
        }

        /// <summary>
        /// Colour table of CameraDisplay for a camera model: 0 is the default conversion; the tree
        /// names no model with a table of its own.
        /// </summary>
        private int getUsedColorMatrix(string model)
        {
            return 0;
        }

        private void setMultiSequenceViewData(int stream)
        {
            // For an SD card the sequence count comes from the importer; otherwise it comes from
            // the recording at the given stream.
            if (_openedFileMode == OpenFilesMode.SDCARD)
                _appControl.setNumberOfSequences(_sdImporter.numberOfSequences);
            else
                _appControl.setNumberOfSequences(_recInfo[stream].numberOfSequences);
        }

        /// <summary>
        /// Jumps to the first frame of the previous (-1) or next (-2) burst of the master
        /// recording, or of the typed one-based burst number.
        /// </summary>
        private void _appControl_jumpToBurst(object sender, LongArgs e)
        {
            // Works only on recordings opened from the record medium, with a valid master stream.
            if (_openedFileMode != OpenFilesMode.INTERNALFILE || _recordMasterStream >= _recInfo.Count)
                return;
            // bursts is a rounded-up division, and Max keeps it from dividing by zero; a zero or
            // negative length then returns. Example: 1000 images with 300 per burst give 4 bursts,
            // the last one holding 100.
            long burstLength = _recInfo[_recordMasterStream].burstCountModulo;
            long bursts = (_recInfo[_recordMasterStream].numberOfImages + burstLength - 1) / Math.Max(burstLength, 1);
            if (burstLength <= 0 || bursts <= 0)
                return;

            long position = _appControl.getSliderValue();
            long burst;
            // Previous uses frame position-1: position 450 goes to burst 1 (frame 300), position
            // 300 goes to burst 0, and position 0 wraps to the last burst. Next from 450 goes to
            // burst 2 (frame 600), and from 950 it wraps to burst 0. A typed 9 is clamped to the
            // 4th burst, frame 900.
            if (e.value == -1)
                burst = (position <= 0) ? bursts - 1 : (position - 1) / burstLength;
            else if (e.value == -2)
                burst = (position / burstLength + 1) % bursts;
            else
                burst = Math.Min(Math.Max(e.value - 1, 0), bursts - 1);

            // Only the position and the shown burst number change here. The image is redrawn here
            // only in DISPLAY.
            _currentPlaybackImage = burst * burstLength;
            _appControl.setBurstValue(burst + 1);
            if (_progMode == ProgramModes.DISPLAY)
            {
                displayPlaybackImage();
            }
        }

        /// <summary>
        /// Enables the camera and application controls by program mode.
        /// </summary>
        public void UpdateUserInterface()
        {
            // While recording, the camera control is disabled, told whether the selected camera
            // supports disconnecting while recording. Otherwise the stop-mode controls come back
            // only when disableUserInterfaceStack is empty.
            bool recording = (_progMode == ProgramModes.RECORD);
            bool live = (_progMode == ProgramModes.LIVE);
            if (recording)
                _camControl.disableUserInterface(dynCamControl != null && dynCamControl.supportsDisconnectWhileRecording());
            else if (disableUserInterfaceStack.Count == 0)
                _camControl.stopModeSelected();

            // Live view and recording turn off editing, the scroll bar and jump-to-trigger. Other
            // modes leave them as they are.
            if (recording || live)
            {
                enableEditMode(false);
                _appControl.enableScrollBar(false);
                _appControl.enableJumpToTrigger(false);
            }
            // Delete is offered only for recordings on the record medium, not for opened record
            // files, and only with OperationMode LTR (1) or higher.
            _appControl.enableDeleteBtn(!recording && !live && _openedFileMode == OpenFilesMode.INTERNALFILE && _externalRecordFiles.Count == 0 &&
                (int)Application.Current.Properties["OperationMode"] >= (int)MBConstants.SOFTWARE_MODI.LTR);
            // Time search is offered for any opened recording, including opened record files.
            _appControl.enableTimeSearch(!recording && !live && _openedFileMode == OpenFilesMode.INTERNALFILE);
            // Close closes what Open opened (closeExternalFiles)
            _appControl.enableCloseBtn(!recording && !live && (_openedFileMode == OpenFilesMode.SDCARD || _openedFileMode == OpenFilesMode.EXTERNALFILE ||
                (_openedFileMode == OpenFilesMode.INTERNALFILE && _externalRecordFiles.Count != 0)));
        }

        #endregion
    }
}
