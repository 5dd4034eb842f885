/*
 * Runs image export from the save dialog and drives frame-by-frame playback for the main window.
 * The save handler picks a label and an image count for the open source (internal recording,
 * external file or SD card). It then offers only export plugins that match the image format, sets
 * up a modeless SaveWindow and disables the main controls. Starting an export checks the
 * directory, free space and plugin options, creates the export folders and builds one
 * ExportImageWorker thread per exported stream. It keeps pumping UI events until those threads
 * end, then restores the display and controls. The playback handlers start a PlaybackImageWorker
 * thread, and updatePlaybackImageCounter steps the current frame either over the whole recording
 * or across the start/end pairs of the edit list.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace MotionBlitzWpf
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Events

        #region Export_Events_And_Functions

        /// <summary>
        /// Opens the export dialog for the master stream. The first branch chain decides, from
        /// _openedFileMode, the label text and how many images can be exported. An out-of-range
        /// master stream leaves the count at 0, which ends the method at the no-images check. Any
        /// mode not handled here, such as NONE, returns without a message.
        /// </summary>
        void _appControl_saveClicked(object sender, System.EventArgs e)
        {
            long tmpImageCountExportWin = 0; //holds the current number of imajes shown in the export window
            string exportInfo = string.Empty; //Contains the export information 
            // Internal recording without extra record files: the label names the camera by model
            // and camera name taken from _recInfo.
            if (_openedFileMode == PluginInterface.OpenFilesMode.INTERNALFILE && _externalRecordFiles.Count == 0)
            {
                // The index check guards the _recInfo lookups. When it fails, no label is built
                // and the zero count stops the export further down.
                if (_recordMasterStream < _recInfo.Count)
                {
                    // In sync mode every stream can be exported, so one generic multi-camera label
                    // replaces the per-camera one.
                    if (_isSyncRecordModeActive)
                    {
                        exportInfo = (string)(System.Windows.Application.Current.FindResource("Dict_Save_Multi_Camera_Export"));
                    }
                    else
                    {
                        exportInfo = (string)(System.Windows.Application.Current.FindResource("Dict_Save_Camera_Export")) + " " + _recInfo[_recordMasterStream].model + " " + _recInfo[_recordMasterStream].cameraName;
                    }
                    tmpImageCountExportWin = (long)_recInfo[_recordMasterStream].numberOfImages;
                }
                else
                {
                    tmpImageCountExportWin = 0; // image is a black screen
                }
            }
            else if (_openedFileMode == PluginInterface.OpenFilesMode.INTERNALFILE && _externalRecordFiles.Count > 0)
            {
                if (_recordMasterStream < _recInfo.Count)
                {
                    if (_isSyncRecordModeActive)
                    {
                        exportInfo = (string)(System.Windows.Application.Current.FindResource("Dict_Save_Multi_Camera_Export"));
                    }
                    else
                    {
                        string fileNameFromRecInfo = "";
                        // FileInfo throws on a malformed path. The catch keeps fileNameFromRecInfo
                        // empty, so the label then ends in " ID n  -  " with no name. For a source
                        // of C:\rec\a.raw the name is "a.raw".
                        try
                        {
                            System.IO.FileInfo fileInfo = new System.IO.FileInfo(_recInfo[_recordMasterStream].source);
                            fileNameFromRecInfo = fileInfo.Name;
                        }
                        catch (System.Exception)
                        {

                        }
                        exportInfo = (string)(System.Windows.Application.Current.FindResource("Dict_Save_File_Export")) + " ID " + _recordMasterStream + "  -  " + fileNameFromRecInfo;
                    }
                    tmpImageCountExportWin = (long)_recInfo[_recordMasterStream].numberOfImages;
                }
                else
                {
                    tmpImageCountExportWin = 0; // image is a black screen
                }
            }
            else if (_openedFileMode == PluginInterface.OpenFilesMode.EXTERNALFILE)
            {
                // External image files are indexed by the same master stream number, so the same
                // bounds check applies to _externalImageInfoList.
                if (_recordMasterStream < _externalImageInfoList.Count)
                {
                    exportInfo = (string)(System.Windows.Application.Current.FindResource("Dict_Save_File_Export")) + " ID " + _externalImageInfoList[_recordMasterStream]._id.ToString();
                    tmpImageCountExportWin = (long)_externalImageInfoList[_recordMasterStream].getNumberOfImages();
                }
                else
                {
                    tmpImageCountExportWin = 0; // image is a black screen
                }
            }
            else if (_openedFileMode == PluginInterface.OpenFilesMode.SDCARD)
            {
                // SD card mode has a single importer, so there is no per-stream index to check.
                // Its image count is used directly.
                exportInfo = (string)(System.Windows.Application.Current.FindResource("Dict_Save_SD_Export"));
                tmpImageCountExportWin = _sdImporter.numberOfImages;
            }
            else
            {
                return; // No export is possible
            }

            // Also catches an in-range stream that holds no images, so an empty recording never
            // opens the dialog.
            if (tmpImageCountExportWin <= 0)
            {
                System.Windows.MessageBox.Show(NO_IMAGES_AVAILABLE, ERROR_STRING, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return;
            }

            // Clearing _dynExportControl here leaves no stale plugin from an earlier export
            // selected.
            if (PluginInterface.ExportPluginServices.availableExportPlugins.Count == 0)
            {
                System.Windows.MessageBox.Show(NO_EXPORT_PLUGINS_AVAILABLE, ERROR_STRING, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                _dynExportControl = null;
                return;
            }
            // Collects the plugin type names that the dialog will offer, in the order of the
            // available plugin list.
            System.Collections.Generic.List<string> avPlgList = new System.Collections.Generic.List<string>();

            // A RAW plugin is matched against the source image format and is never offered for
            // external files. Any other plugin is matched against the format currently displayed.
            // For example, if the display shows a format that a plugin lists but the raw source
            // does not, only non-RAW plugins listing that format get through.
            for (int i = 0; i < PluginInterface.ExportPluginServices.availableExportPlugins.Count; i++)
            {
                if (PluginInterface.ExportPluginServices.availableExportPlugins.getAt(i).Instance.isRAWFormat())
                {
                    if(_openedFileMode != PluginInterface.OpenFilesMode.EXTERNALFILE)
                    {
                        PluginInterface.ImageFormats type = _playbackWnd[_recordMasterStream].getSourceImageType();
                        if (PluginInterface.ExportPluginServices.availableExportPlugins.getAt(i).Instance.getSupportedFormats().Contains(type.format.ToString()))
                        {
                            avPlgList.Add(PluginInterface.ExportPluginServices.availableExportPlugins.getAt(i).Instance.getPluginType());
                        }
                    }
                }
                else
                {
                    PluginInterface.ImageFormats type = _playbackWnd[_recordMasterStream].getDisplayedImageType();
                    if (PluginInterface.ExportPluginServices.availableExportPlugins.getAt(i).Instance.getSupportedFormats().Contains(type.format.ToString()))
                    {
                        avPlgList.Add(PluginInterface.ExportPluginServices.availableExportPlugins.getAt(i).Instance.getPluginType());
                    }
                }
                
            }
          
            // The dialog starts with the last-used directory, format and name from _appSettings,
            // so it reopens with the previous choices.
            _saveWin = new SaveWindow(exportInfo, _appSettings.currentExportDirectory, _appSettings.currentExportFormat, _appSettings.currentExportName, avPlgList, tmpImageCountExportWin);
            // Format and directory changes are written back to _appSettings at once. Closing saves
            // the checkbox states, Closed restores the main window, and crop toggles drive the ROI
            // on the master display.
            _saveWin.exportImagesClicked += new EventHandler<EventArgs>(_saveWin_exportImagesClicked);
            _saveWin.exportFileChanged += new EventHandler<EventArgs>(_saveWin_exportFileChanged);
            _saveWin.exportFormatChanged += new EventHandler<EventArgs>(_saveWin_exportFormatChanged);
            _saveWin.Closed += new System.EventHandler(_saveWin_Closed);
            _saveWin.Closing += new CancelEventHandler(_saveWin_Closing);
            _saveWin.cropImageActivated += new EventHandler<PluginInterface.ROIArgs>(_saveWin_cropImageActivated);
            // Passes the master display's source size and rotation, which the crop ROI in the
            // dialog is measured against.
            _saveWin.setDimensions(_playbackWnd[_recordMasterStream].ImageSourceWidth, _playbackWnd[_recordMasterStream].ImageSourceHeight,_playbackWnd[_recordMasterStream].getCurrentDisplayRotation());
            _saveWin.setComment(_playbackWnd[_recordMasterStream].UserDefinedInfoText);
            // Restores the info line, grid and marker checkboxes from _currentExportSettings,
            // which _saveWin_Closing refreshes on every close.
            _saveWin.setCheckboxState(_currentExportSettings.saveInfoLine, _currentExportSettings.saveGridLines, _currentExportSettings.saveImageMarkers);
            // In multicameramode we can ensure that the user has applied all his changes
            if (_isSyncRecordModeActive && _openedFileMode == PluginInterface.OpenFilesMode.INTERNALFILE)
            {
                // Multi-camera mode applies only to synchronised internal recordings. External
                // files and SD cards always take the single-stream branch.
                _saveWin.setMultiCameraMode();
                if (_externalRecordFiles.Count == 0) // if not set, the files may be different
                {
                    // Keys are stream indexes and values are display labels, so the selection made
                    // in the dialog maps straight back to _recInfo indexes. For example, key 0
                    // maps to "model cameraName" of the first stream.
                    System.Collections.Hashtable _multiCameraNames = new System.Collections.Hashtable();
                    for (int i = 0; i < _recInfo.Count; i++)
                    {
                        _multiCameraNames.Add(i, _recInfo[i].model + " " + _recInfo[i].cameraName);
                    }
                    _saveWin.addAvailableCameras(_multiCameraNames);
                }
                else
                {
                    // With external record files, each stream is labelled by its source path,
                    // because camera names may not tell the files apart.
                    System.Collections.Hashtable _multiCameraFiles = new System.Collections.Hashtable();
                    for (int i = 0; i < _recInfo.Count; i++)
                    {
                        _multiCameraFiles.Add(i, _recInfo[i].source);
                    }
                    _saveWin.addAvailableCameras(_multiCameraFiles);
                }
                #region getAppliedChanges
                
                    // The revert flags are ORed over all streams. If any one stream has grid lines
                    // applied, the grid revert box is shown for the whole multi-camera export.
                    bool revertInfoLine = false;
                    bool revertGrid = false;
                    bool revertImageMarker = false;

                    for (int i = 0; i < _recInfo.Count; i++)
                    {
                        bool tmpInfoLine = false;
                        bool tmpGrid = false;
                        bool tmpImageMarker = false;
                        // Stream indexes beyond _playbackWnd just return the default
                        // AppliedChanges values.
                        getAppliedChanges(i, ref tmpInfoLine, ref tmpGrid, ref tmpImageMarker);
                        if (tmpInfoLine) revertInfoLine = true;
                        if (tmpGrid) revertGrid = true;
                        if (tmpImageMarker) revertImageMarker = true;
                    }

                    if (revertInfoLine || revertGrid || revertImageMarker)
                    {
                        _saveWin.setRevertChangesMode(revertGrid, revertInfoLine, revertImageMarker);
                        _saveWin.showRevertBoxes(true);
                    }

                    // The applied-changes text is set even when no revert box is shown.
                    _saveWin.setAppliedChangesText((string)(System.Windows.Application.Current.FindResource("Dict_Save_As_Displayed")));
                #endregion
            
            }
            else //single stream export
            {
                // In raw mode the dialog only learns the raw state. Revert boxes and the
                // applied-changes text are not set up.
                if (_playbackWnd[_recordMasterStream].IsRawModeActive)
                {
                    _saveWin.setCurrentRawState(true);
                }
                else
                {
                    bool revertInfoLine = false;
                    bool revertGrid = false;
                    bool revertImageMarker = false;
                    // Single-stream case: only the master display's overlays decide which revert
                    // boxes appear.
                    getAppliedChanges(_recordMasterStream, ref revertInfoLine, ref revertGrid, ref revertImageMarker);
                    if (revertInfoLine || revertGrid || revertImageMarker)
                    {
                        _saveWin.setRevertChangesMode(revertGrid, revertInfoLine, revertImageMarker);
                        _saveWin.showRevertBoxes(true);
                    }

                    _saveWin.setAppliedChangesText((string)(System.Windows.Application.Current.FindResource("Dict_Save_As_Displayed")));
                }
            }
            // The edit list of the master stream holds start/end frame pairs. When it is missing
            // or empty, null is passed instead.
            if (_recordMasterStream < _editList.Count && _editList[_recordMasterStream].Count != 0)
            {
                _saveWin.addExportList(_editList[_recordMasterStream]);
            }
            else
            {
                _saveWin.addExportList(null);
            }

            // The main controls stay disabled while the dialog is open. _saveWin_Closed turns them
            // back on.
            enableAppControl(false);
            enableCameraControl(false);
            enableInfoControl(false);
            _dragCanvas.EnableImageProcessingToolbar(false);
            // Show is modeless, so this handler returns at once. The export itself starts later
            // from the exportImagesClicked event.
            _saveWin.Topmost = true;
            _saveWin.Owner = this;
            _saveWin.Show();
        }

        /// <summary>
        /// Copies the dialog's checkbox states into _currentExportSettings so the next dialog opens
        /// with them. The null check covers a close after _saveWin was already released.
        /// </summary>
        void _saveWin_Closing(object sender, CancelEventArgs e)
        {
            if (_saveWin != null)
            {
                _currentExportSettings.saveGridLines = _saveWin.saveGridLines();
                _currentExportSettings.saveInfoLine = _saveWin.saveInfoLine();
                _currentExportSettings.saveImageMarkers = _saveWin.saveImageMarkers();
            }
        }

        /// <summary>
        /// Reads which overlays (info field, grid lines, image markers) are applied on one display.
        /// An index outside _playbackWnd leaves all three flags at the values of a freshly
        /// constructed AppliedChanges.
        /// </summary>
        public void getAppliedChanges(int camera, ref bool showRevertInfo, ref bool showRevertGrid, ref bool showRevertMarker)
        {
            DisplayWindow.AppliedChanges tmpChanges = new DisplayWindow.AppliedChanges();

            if (camera < _playbackWnd.Count)
            {
                _playbackWnd[camera].getAppliedChanges(ref tmpChanges);
            }
          
            showRevertInfo = tmpChanges.informationField;
            showRevertGrid = tmpChanges.gridLines;
            showRevertMarker = tmpChanges.imageMarker;
        }

        /// <summary>
        /// Turns the crop ROI on the master display on or off to follow the dialog's crop checkbox.
        /// </summary>
        void _saveWin_cropImageActivated(object sender, PluginInterface.ROIArgs e)
        {
            if (e.state == 1) // SaveWindow sends 1 when cropping is switched on, 0 when off
            {
                // Cropping with markers present needs the user's approval. Answering No unticks
                // crop in the dialog and leaves the display's ROI as it was.
                if (_playbackWnd[_recordMasterStream].getLineMarkerCount() > 0 || _playbackWnd[_recordMasterStream].getTextMarkerCount() > 0 || _playbackWnd[_recordMasterStream].getEllipseMarkerCount() > 0)
                {
                    MessageBoxResult tmpResult = MessageBox.Show(REMOVE_ALL_IMAGE_MARKERS, "", MessageBoxButton.YesNo, MessageBoxImage.Question);

                    if (tmpResult == MessageBoxResult.No)
                    {
                        if (_saveWin != null)
                        {
                            _saveWin.setCurrentCropState(false);
                        }
                        return;
                    }
                }
                // Applies the dialog's ROI as the ROI_CONTROL region, shows it, and refits the
                // view so the region is visible.
                _playbackWnd[_recordMasterStream].setRoi(e.roiXOff, e.roiYOff, e.roiWidth, e.roiHeight, DisplayWindow.CameraDisplay.USED_ROI.ROI_CONTROL);
                _playbackWnd[_recordMasterStream].SetRoiVisible(true, DisplayWindow.CameraDisplay.USED_ROI.ROI_CONTROL);
                _playbackWnd[_recordMasterStream].FitToWindow(true,false);
            }
            else
            {
                // Switching crop off only hides the ROI. The offsets stay set until the next
                // setRoi.
                _playbackWnd[_recordMasterStream].SetRoiVisible(false, DisplayWindow.CameraDisplay.USED_ROI.ROI_CONTROL);
            }
        }

        /// <summary>
        /// Undoes what the save handler did when it opened the dialog: hides the crop ROI, turns
        /// the main controls back on and drops the dialog reference. This also runs when the export
        /// handler closes the dialog itself.
        /// </summary>
        void _saveWin_Closed(object sender, System.EventArgs e)
        {
            if (_recordMasterStream < _playbackWnd.Count())
            {
                _playbackWnd[_recordMasterStream].SetRoiVisible(false, DisplayWindow.CameraDisplay.USED_ROI.ROI_CONTROL);
            }
            enableAppControl(true);
            enableCameraControl(true);
            enableInfoControl(true);
            _dragCanvas.EnableImageProcessingToolbar(true);
            _saveWin = null;
        }

        /// <summary>
        /// Format changes are saved right away, so they persist even if the dialog is cancelled.
        /// </summary>
        void _saveWin_exportFormatChanged(object sender, System.EventArgs e)
        {
            _appSettings.currentExportFormat = _saveWin.getExportFormat();
        }

        /// <summary>
        /// Directory changes are saved right away for the same reason.
        /// </summary>
        void _saveWin_exportFileChanged(object sender, System.EventArgs e)
        {
            _appSettings.currentExportDirectory = _saveWin.getExportDirectory();
        }

        /// <summary>
        /// Starts the export chosen in the dialog. A failed validation shows a message and returns
        /// with the dialog still open. Otherwise the dialog is closed, worker threads run while UI
        /// events are pumped, and then the crop and display are restored.
        /// </summary>
        void _saveWin_exportImagesClicked(object sender, System.EventArgs e)
        {
            // The settings are stored before validation, so a failed attempt still keeps the
            // user's choices.
            _appSettings.currentExportFormat = _saveWin.getExportFormat();
            _appSettings.currentExportDirectory = _saveWin.getExportDirectory();
            _appSettings.currentExportName = _saveWin.getExportName();

            string exportComment = _saveWin.getComment();
            string exportName = _appSettings.currentExportName;
            // One timestamp is taken for the whole export, so every camera folder of a
            // multi-camera export lands under the same parent folder name.
            string exportDate = getCurrentDateString();
            CROP_PARAMETERS cropParam = new CROP_PARAMETERS();
            // Crop stays off unless the non-sync ROI check below turns it on. A multi-camera
            // export is never cropped.
            cropParam.active = false;
            //please note CropROI is only saved for non multicameraexportmode
            if (!_isSyncRecordModeActive && _saveWin.isExportRoiEnabled())
            {
                cropParam.active = true;
               // Fills the crop offsets and size through the ref fields of cropParam.
               _saveWin.getROIControlPosition(ref cropParam.OffsetX, ref cropParam.OffsetY, ref cropParam.Width, ref cropParam.Height);
            }
            // Threads are only collected here. They start after the dialog has closed and the
            // controls are disabled.
            System.Collections.Generic.List<System.Threading.Thread> exportThreadList = new System.Collections.Generic.List<System.Threading.Thread>();
            try
            {
                // The selected plugin is kept in _dynExportControl. Missing plugin, missing export
                // list or no opened source all abort through the catch below.
                _dynExportControl = _saveWin.getSelectedPlugin();
                if (_dynExportControl == null || _saveWin.getExportList()  == null || _saveWin.getExportList().Count == 0 || _openedFileMode == PluginInterface.OpenFilesMode.NONE)
                {
                    throw new System.Exception(CANT_START_IMAGE_EXPORT);
                }

                if (!(new System.IO.DirectoryInfo(_appSettings.currentExportDirectory).Exists))
                {
                    throw new System.Exception(EXPORT_DIRECTORY_NOT_AVAILABLE);
                }

                // Checks free space on the root drive of the export directory. Exactly
                // MINIMUM_REQUIRED_EXPORT_SPACE bytes also counts as too little.
                System.IO.DriveInfo drive = new System.IO.DriveInfo(System.IO.Directory.GetDirectoryRoot(_appSettings.currentExportDirectory));
                if (drive.TotalFreeSpace <= MINIMUM_REQUIRED_EXPORT_SPACE)
                {
                    throw new System.Exception(EXPORT_DIRECTORY_NO_SPACE);
                }

                // The plugin has to report that all its options are set before any folder is
                // created.
                if (!_dynExportControl.optionsSet())
                {
                    throw new System.Exception(NOT_ALL_OPTIONS_SET);
                }
                if (_isSyncRecordModeActive)
                {
                    System.Collections.Generic.List<long> framePointerList = null;
                    //if there is only one stream, simply store the ponters
                    System.Collections.Generic.List<int> exportCameras = _saveWin.getSelectedCameras();
                    // Counts the threads actually created, not the loop position. The first thread
                    // uses the selected plugin and every later one gets copyPlugin, so each camera
                    // has its own plugin instance.
                    int firstThread = 0;

                    for (int cameraname = 0; cameraname < exportCameras.Count; cameraname++)
                    {
                        string _exportDirectory = _appSettings.currentExportDirectory;
                        int camera = exportCameras[cameraname];

                        //Calc Framepointer for simultaneously export
                        if (camera == _recordMasterStream)
                        {
                            // The master stream exports a copy of the dialog's frame list as it
                            // is.
                            framePointerList = new System.Collections.Generic.List<long>(_saveWin.getExportList());
                        }
                        else
                        {
                            // Every other camera gets one frame per master frame. The master frame
                            // is looked up first, and then getSyncFramePtrFromModule gives this
                            // camera's matching sync frame, so both lists have the same length.
                            framePointerList = new System.Collections.Generic.List<long>();
                            for (int i = 0; i < _saveWin.getExportList().Count; i++)
                            {
                                long sync_frame = 0;
                                int _imageTime = 0;
                                double _triggerTime = 0;
                                string _fileName = string.Empty;
                                _recModule.getFramePointerFromModule(_saveWin.getExportList()[i], ref _imageTime, ref  _triggerTime, ref _fileName, _recordMasterStream, true);
                                _recModule.getSyncFramePtrFromModule(camera, ref sync_frame, 0, ref _imageTime, ref _triggerTime, ref _fileName);
                                framePointerList.Add(sync_frame);
                            }
                        }
                        //Create export Folder
                        if (createExportDirectory(ref _exportDirectory, exportDate, exportName, camera, true) == false)
                        {
                            System.Windows.MessageBox.Show(EXPORT_DIRECTORY_NOT_AVAILABLE, ERROR_STRING, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                        }
                        else
                        {
                            // The parent folder is found by removing the camera folder name from
                            // the path. For D:\out\Run_T\Cam1_M_N this gives D:\out\Run_T\, and
                            // export.exp is written there.
                            string lastDir = new System.IO.DirectoryInfo(_exportDirectory).Name;
                            string configPath = _exportDirectory;
                            configPath = configPath.Replace(lastDir, "");
                            IniHelper.IniFile Ini = new IniHelper.IniFile(configPath+ "export.exp");
                            // The shared export.exp lists each camera's own export.exp under its
                            // position in the selection, together with the plugin type and "Multi"
                            // mode.
                            Ini.IniWriteValue("EXPORTEDCAMERAS", cameraname.ToString(), lastDir + "\\export.exp");
                            Ini.IniWriteValue("EXPORTINFO", "Type", _dynExportControl.getPluginType());
                            Ini.IniWriteValue("EXPORTINFO", "Mode", "Multi");

                            PluginInterface.IExportPlugin plugin = null; // ensures that the camera exports are independet
                            if (firstThread == 0)
                            {
                                plugin = _dynExportControl;
                            }
                            else
                            {
                                plugin = _dynExportControl.copyPlugin();
                            }

                            // Each worker gets its own frame list, folder and plugin. The thread
                            // runs the worker's Export method.
                            exportThreadList.Add(new System.Threading.Thread(new ExportImageWorker(this, plugin, camera, framePointerList, _exportDirectory, exportName, exportDate, exportComment, _openedFileMode, cropParam, false, _isSyncRecordModeActive).Export));
                            firstThread++;
                        }
                    }
                }
                else
                {
                    // Single-stream crop: the display is cropped before export, and the current
                    // frame is redrawn through the display path that matches the opened mode.
                    if (cropParam.active == true)
                    {
                        _playbackWnd[_recordMasterStream].cropImage(true, cropParam.OffsetX, cropParam.OffsetY, cropParam.Width, cropParam.Height);
                        //Must update image for caption ->  force update
                        if (_openedFileMode == PluginInterface.OpenFilesMode.INTERNALFILE)
                        {
                            updateAllRecordDisplays((long)_currentPlaybackImage);
                        }
                        else if(_openedFileMode == PluginInterface.OpenFilesMode.EXTERNALFILE)
                        {
                            displayExternalImageFromFile((long)_currentPlaybackImage,-1);
                        }
                        else if (_openedFileMode == PluginInterface.OpenFilesMode.SDCARD)
                        {
                            displayExternalImageFromSD((long)_currentPlaybackImage);
                        }
                    }

                    // A single export needs a folder that does not exist yet. If the folder
                    // already exists or cannot be made, the catch shows
                    // EXPORT_DIRECTORY_NOT_AVAILABLE.
                    string _exportDirectory = _appSettings.currentExportDirectory;
                    if (createExportDirectory(ref _exportDirectory, exportDate, exportName, _recordMasterStream, false) == false)
                    {
                        throw new System.Exception(EXPORT_DIRECTORY_NOT_AVAILABLE);
                    }

                    // The single-stream worker takes the dialog's export list directly, without
                    // copying or syncing it.
                    exportThreadList.Add(new System.Threading.Thread(new ExportImageWorker(this, _dynExportControl, _recordMasterStream, _saveWin.getExportList(), _exportDirectory, exportName, exportDate, exportComment, _openedFileMode, cropParam, false, false).Export));
                }
            }
            catch (System.Exception exception)
            {
                // Any exception above ends up here. Its message is shown, no thread is started,
                // and the dialog stays open for another try.
                System.Windows.MessageBox.Show(exception.Message, ERROR_STRING, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return;
            }

            //Store Export Information for next use
            _saveExceptions = new DisplayWindow.DisplayExceptions();
            // The overlay choices are read into _saveExceptions before the dialog is closed and
            // released.
            _saveExceptions.saveGridLines = _saveWin.saveGridLines();
            _saveExceptions.saveInfoLine = _saveWin.saveInfoLine();
            _saveExceptions.saveImageMarkers = _saveWin.saveImageMarkers();

            // Close runs _saveWin_Closing and _saveWin_Closed. Closed re-enables the main controls
            // and hides the ROI, which is why the controls are disabled again just below.
            _saveWin.Close();
            _saveWin = null;

            // _exportRunningFlag stays true from here until every export thread has ended.
            _exportRunningFlag = true;
            //Disable APP Control Buttons
            enableAppControl(false);
            enableCameraControl(false);
            enableInfoControl(false);
            _dragCanvas.EnableImageProcessingToolbar(false);

            //Start all export threads 
            if (exportThreadList.Count > 1)//multiexport -> show tiled view
            {
                // When more than one stream is exported, the canvas switches to the tiled view so
                // all streams are shown.
                _dragCanvas.setCurrentViewMode(DragCanvas.ViewMode.TILED, true);
            }


            /* Parallel export may cause errors!
             * Does reduce export time
             */
            if (parallelDownload)
            {
                // Parallel mode starts all threads, then polls until none is alive. DoEvents lets
                // the window process messages between polls.
                foreach (System.Threading.Thread exportJob in exportThreadList)
                {
                    exportJob.Start();
                }

                bool workerRunning = false;
                do
                {
                    workerRunning = false;
                    foreach (System.Threading.Thread exportJob in exportThreadList)
                    {
                        if (exportJob.IsAlive)
                            workerRunning = true;
                    }
                    if (!workerRunning)
                        break;
                    DoEvents();
                } 
                while (workerRunning);
            }
            else //Non parallel export and multicameraexport 
            {
                // Sequential mode starts each thread and waits for it to end before starting the
                // next, with DoEvents keeping the window responsive.
                foreach (System.Threading.Thread exportJob in exportThreadList)
                {
                    exportJob.Start();
                    bool workerRunning = false;
                    do
                    {
                        workerRunning = false;
                        if (exportJob.IsAlive)
                            workerRunning = true;
                        if (!workerRunning)
                            break;
                        DoEvents();
                    }
                    while (workerRunning);
                }
            }
            //Reset crop values 
            if (cropParam.active == true && _recordMasterStream < _playbackWnd.Count() && _playbackWnd[_recordMasterStream] != null)
            {
                // Removes the crop that was applied for a single-stream export, if the master
                // display still exists.
                _playbackWnd[_recordMasterStream].cropImage(false, 0, 0, 0, 0);
            }

            //Update Display Once (Frameinformation)
            if (_openedFileMode == PluginInterface.OpenFilesMode.INTERNALFILE)
            {       
                // Redraws the current frame after export so the frame information matches the
                // display again.
                updateAllRecordDisplays((long)_currentPlaybackImage);
                updateAllRecordDisplays((long)_currentPlaybackImage);
            }
            else if (_openedFileMode == PluginInterface.OpenFilesMode.EXTERNALFILE)
            {
                displayExternalImageFromFile((long)_currentPlaybackImage,-1);
            }
            else if (_openedFileMode == PluginInterface.OpenFilesMode.SDCARD)
            {
                displayExternalImageFromSD((long)_currentPlaybackImage);
            }
            //Enable Image Processing Toolbar
            _dragCanvas.EnableImageProcessingToolbar(true);
            //Enable information control and save button again
            enableInfoControl(true);
            enableAppControl(true);
            enableCameraControl(true);
            // The controls are enabled and the flag cleared only after all threads have ended.
            _exportRunningFlag = false;
        }

        /// <summary>
        /// Removes every character the OS rejects in file names, then also removes '.', '?', ':',
        /// '*', '\\' and '/' in any case. For example "a:b.c" becomes "abc". The name must not be
        /// null, because IndexOfAny would throw; an empty name comes back empty.
        /// </summary>
        public void checkFileNameForInvalidChars(ref string name)
        {
            if (name.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) != -1)
            {
                for (int i = 0; i < System.IO.Path.GetInvalidFileNameChars().Count(); i++)
                {
                    name = name.Replace(System.IO.Path.GetInvalidFileNameChars()[i].ToString(), "");
                }
            }
            name = name.Replace(".", "");
            name = name.Replace("?", "");
            name = name.Replace(":", "");
            name = name.Replace("*", "");
            name = name.Replace("\\", "");
            name = name.Replace("/", "");
        }

        /// <summary>
        /// Builds the folder timestamp from the date (yyyyMMdd) and the local time. At 3:04:05 PM
        /// the result is "&lt;date&gt;_030405_PM" under en-US and "&lt;date&gt;_150405" elsewhere.
        /// </summary>
        private string getCurrentDateString()
        {
            string dateFormat = "yyyyMMdd";
            string timeFormat = "HH:mm:ss"; //is also 24 hour format
            // Only the exact culture name "en-US" gets the 12-hour time with AM/PM. Every other
            // culture gets 24-hour time.
            if (System.Threading.Thread.CurrentThread.CurrentCulture.ToString() == "en-US")
                timeFormat = "hh:mm:ss tt";
            else
                timeFormat = "HH:mm:ss";

            string result = ((System.DateTime)System.DateTime.Now).ToString(dateFormat) + "_" + System.DateTime.Now.ToString(timeFormat);

            // The cleanup removes the colons of the time part. The later replace turns the space
            // before AM/PM into an underscore.
            checkFileNameForInvalidChars(ref result);

            // remove eventual whitespaces
            result = result.Replace(" ", "_");

            return result;
        }

        /*
         * camera information etc. is read from the current available informations!
        */
        private bool createExportDirectory(ref string expDirectory, string expDate, string expName, int expCamera, bool multiCameraExport)
        {
            // Builds "<dir>\<name>_<date>" (or "<dir>\<date>" when the cleaned name is empty),
            // creates it, and writes the result back into expDirectory. A missing base folder, an
            // out-of-range stream or any exception gives false and leaves expDirectory unchanged.
            try
            {
                System.IO.DirectoryInfo dirInfo = new System.IO.DirectoryInfo(expDirectory);
                if (!dirInfo.Exists)
                {
                    return false;
                }
                if (_openedFileMode == PluginInterface.OpenFilesMode.INTERNALFILE)
                {
                    // Internal recordings need the stream in _recInfo. External files are checked
                    // against _externalImageInfoList. The SD card skips this check.
                    if (expCamera >= _recInfo.Count)
                    {
                        return false;
                    }
                }
                else if (_openedFileMode == PluginInterface.OpenFilesMode.EXTERNALFILE)
                {
                    if (expCamera >= _externalImageInfoList.Count)
                    {
                        return false;
                    }
                }

                // The name is cleaned before use, so a name made only of removed characters falls
                // back to the date-only folder name.
                checkFileNameForInvalidChars(ref expName);

                string newPath = string.Empty;
                if (expName == string.Empty)
                {
                    // Checking for a trailing backslash stops a doubled separator when the base
                    // directory ends in one.
                    if (expDirectory.EndsWith("\\"))
                    {
                        newPath = expDirectory + expDate;
                    }
                    else
                    {
                        newPath = expDirectory + "\\" + expDate;
                    }
                }
                else
                {
                    if (expDirectory.EndsWith("\\"))
                    {
                        newPath = expDirectory + expName + "_" + expDate;
                    }
                    else
                    {
                        newPath = expDirectory + "\\" + expName + "_" + expDate;
                    }
                }

                // A single export refuses a folder that already exists. A multi-camera export
                // reuses it, so every camera can add its own subfolder under the same parent.
                if (!multiCameraExport) //Multi camera export all in a one folder
                {
                    dirInfo = new System.IO.DirectoryInfo(newPath);
                    if (dirInfo.Exists)
                    {
                        return false;
                    }
                }

                System.IO.Directory.CreateDirectory(newPath);
                #region CameraFolder Verzeichnis
                if (multiCameraExport)
                {
                    string tmpName;
                    string tmpCameraName;
                    // The camera subfolder name always comes from _recInfo, after the same
                    // character cleanup as the export name.
                    tmpName = _recInfo[expCamera].model;
                    tmpCameraName = _recInfo[expCamera].cameraName;
                    checkFileNameForInvalidChars(ref tmpName);
                    checkFileNameForInvalidChars(ref tmpCameraName);
                    string tmpCombination = "";
                    // A camera with model M1 and an empty camera name at index 2 gets "Cam2_M1".
                    // With camera name Left it gets "Cam2_M1_Left".
                    if (tmpCameraName == string.Empty)
                    {
                        tmpCombination = tmpName;
                    }
                    else
                    {
                        tmpCombination = tmpName + "_" + tmpCameraName;
                    }
                    newPath = newPath + "\\" + "Cam" + expCamera.ToString() + "_" + tmpCombination;
                    System.IO.Directory.CreateDirectory(newPath);
                }
                #endregion
                expDirectory = newPath;
                return true;

            }
            catch (System.Exception)
            {
                return false;
            }
        }
            #region PlaybackModule
        /// <summary>
        /// Starts a new PlaybackImageWorker on a fresh thread running Grabbing and tells the app
        /// control that playback is running.
        /// </summary>
        public void startPlaybackThread()
        {
            _playbackThreadObject = new PlaybackImageWorker(this);
            _basicThread = new System.Threading.Thread(_playbackThreadObject.Grabbing);
            _basicThread.Start();
            _appControl.playbackRunning(true);
        }

        /// <summary>
        /// Needs startPlaybackThread to have run first, because _playbackThreadObject would
        /// otherwise be null. It asks the worker to stop and then blocks the caller in 100 ms
        /// sleeps until the thread has ended.
        /// </summary>
        public void stopPlaybackThread()
        {
            if (_playbackThreadObject.isRunning())
            {
                _playbackThreadObject.requestStop();
                while(_basicThread.IsAlive)
                {
                    System.Threading.Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Does nothing when no source is open or the master stream has no images. In PLAYBACK it
        /// only switches the direction. From other modes it moves to the edit list position and
        /// starts the playback thread.
        /// </summary>
        private void _appControl_playForwardClicked(object sender, System.EventArgs e)
        {
            if (_openedFileMode == PluginInterface.OpenFilesMode.NONE)//Nothing opened 
            {
                return;
            }
            if (_openedFileMode == PluginInterface.OpenFilesMode.EXTERNALFILE && (_recordMasterStream >= _externalImageInfoList.Count || _externalImageInfoList[_recordMasterStream].getNumberOfImages() == 0))//external file opened but no images in it
            {
                return;
            }
            if (_openedFileMode == PluginInterface.OpenFilesMode.SDCARD && _sdImporter.numberOfImages == 0)
            {
                return;
            }
            if (_openedFileMode == PluginInterface.OpenFilesMode.INTERNALFILE && (_recordMasterStream >= _recInfo.Count || _recInfo[_recordMasterStream].numberOfImages == 0))//Motion blitz files 
            {
                return;
            }


            // While playback is already running, only the direction changes and no second thread
            // starts. DISPLAY goes straight on. Any other mode is stopped and StartPlayback is
            // called first.
            switch (_progMode)
            {
                case ProgramModes.PLAYBACK:
                    {
                        if (_playbackMode != PlaybackModes.FORWARD)
                        {
                            _playbackMode = PlaybackModes.FORWARD;
                            UpdateUserInterface();
                        }
                        return;
                    }
                case ProgramModes.DISPLAY:
                    {
                        break;
                    }
                default:
                    {
                        stopCurrentRunningMode(true);
                        StartPlayback();
                    }
                    break;
            }


            // Edit list entries come in start/end pairs. With {10,20,40,50} and frame 45, playback
            // resumes in the pair at index 2. With frame 30, which lies in no pair, playback jumps
            // to frame 10 at index 0.
            if (_recordMasterStream < _editList.Count && _editList[_recordMasterStream].Count != 0 )
            {
                bool gotoCurrentPosition = false;
                for (int i = 0; i < _editList[_recordMasterStream].Count; i = i + 2)
                {
                    if ((long)_currentPlaybackImage >= _editList[_recordMasterStream][i] && (long)_currentPlaybackImage <= _editList[_recordMasterStream][i+1])
                    {
                        gotoCurrentPosition = true;
                        _playbackIndex = i;
                        break;
                    }
                }
                if (!gotoCurrentPosition)
                {
                    _playbackIndex = 0;
                    _currentPlaybackImage = _editList[_recordMasterStream][_playbackIndex];
                }
            }

            // Edit mode is switched off before the thread starts, and the mode fields are set
            // afterwards.
            enableEditMode(false);
            startPlaybackThread();
            _progMode = ProgramModes.PLAYBACK;
            _playbackMode = PlaybackModes.FORWARD;
            UpdateUserInterface();
        }

        /// <summary>
        /// Same checks and mode handling as forward play, for the opposite direction. A frame
        /// outside every edit pair also jumps to the start of the first pair.
        /// </summary>
        private void _appControl_playBackwardClicked(object sender, System.EventArgs e)
        {
            if (_openedFileMode == PluginInterface.OpenFilesMode.NONE)//Nothing opened 
            {
                return;
            }
            if (_openedFileMode == PluginInterface.OpenFilesMode.EXTERNALFILE && (_recordMasterStream >= _externalImageInfoList.Count || _externalImageInfoList[_recordMasterStream].getNumberOfImages() == 0))//external file opened but no images in it
            {
                return;
            }
            if (_openedFileMode == PluginInterface.OpenFilesMode.SDCARD && _sdImporter.numberOfImages == 0)
            {
                return;
            }
            if (_openedFileMode == PluginInterface.OpenFilesMode.INTERNALFILE && (_recordMasterStream >= _recInfo.Count || _recInfo[_recordMasterStream].numberOfImages == 0))//Motion blitz files 
            {
                return;
            }

            switch (_progMode)
            {
                case ProgramModes.PLAYBACK:
                    {
                        if (_playbackMode != PlaybackModes.BACKWARD)
                        {
                            _playbackMode = PlaybackModes.BACKWARD;
                            UpdateUserInterface();
                        }
                        return;
                    }
                case ProgramModes.DISPLAY:
                    {
                        break;
                    }
                default:
                    {
                        stopCurrentRunningMode(true);
                        StartPlayback();
                    }
                    break;
            }


            // Finds the start/end pair that contains the current frame, as in forward play.
            if (_recordMasterStream < _editList.Count && _editList[_recordMasterStream].Count != 0)
            {
                bool gotoCurrentPosition = false;
                for (int i = 0; i < _editList[_recordMasterStream].Count; i = i + 2)
                {
                    if ((long)_currentPlaybackImage >= _editList[_recordMasterStream][i] && (long)_currentPlaybackImage <= _editList[_recordMasterStream][i+1])
                    {
                        gotoCurrentPosition = true;
                        _playbackIndex = i;
                        break;
                    }
                }
                if (!gotoCurrentPosition)
                {
                    _playbackIndex = 0;
                    _currentPlaybackImage = _editList[_recordMasterStream][_playbackIndex];
                }
            }
            
            enableEditMode(false);
            startPlaybackThread();
            _progMode = ProgramModes.PLAYBACK;
            _playbackMode = PlaybackModes.BACKWARD;
            UpdateUserInterface();
        }

        /// <summary>
        /// Moves _currentPlaybackImage one step of _playbackFactor in the current direction.
        /// Without an edit list it wraps at the recording's ends. With an edit list it jumps
        /// between the start/end pairs and wraps from the last pair to the first.
        /// </summary>
        public void updatePlaybackImageCounter()
        {
            if (_playbackMode == PlaybackModes.FORWARD)
            {
                if (_recordMasterStream >= _editList.Count || _editList[_recordMasterStream].Count == 0)
                {
                    // Overshooting the last image wraps to frame 0, not to the remainder. With 100
                    // images, factor 3 and frame 98, the next frame is 0.
                    _currentPlaybackImage += _playbackFactor;

                    if (_openedFileMode == PluginInterface.OpenFilesMode.INTERNALFILE)
                    {
                        if (_currentPlaybackImage > (int)_recInfo[_recordMasterStream].numberOfImages - 1)
                        {
                            _currentPlaybackImage = 0;
                        }
                    }
                    else if (_openedFileMode == PluginInterface.OpenFilesMode.EXTERNALFILE)
                    {
                        if (_currentPlaybackImage > (_externalImageInfoList[_recordMasterStream].getNumberOfImages() - 1))
                        {
                            _currentPlaybackImage = 0;
                        }
                    }
                    else if (_openedFileMode == PluginInterface.OpenFilesMode.SDCARD)
                    {
                        if (_currentPlaybackImage > (int)_sdImporter.numberOfImages - 1)
                        {
                            _currentPlaybackImage = 0;
                        }
                    }
                }
                else
                {
                    // Passing the end of the current pair jumps to the next pair's start. With
                    // {10,20,40,50} and factor 4, frame 18 goes to 40, and frame 48 wraps to 10.
                    _currentPlaybackImage+=_playbackFactor;
                    if (_currentPlaybackImage > _editList[_recordMasterStream][_playbackIndex + 1])
                    {
                        _playbackIndex = _playbackIndex + 2;
                        if (_playbackIndex > (_editList[_recordMasterStream].Count() - 1))
                        {
                            _playbackIndex = 0;
                        }
                        _currentPlaybackImage = _editList[_recordMasterStream][_playbackIndex];
                    }
                }
            }
            else if (_playbackMode == PlaybackModes.BACKWARD)
            {
                if (_recordMasterStream >= _editList.Count || _editList[_recordMasterStream].Count == 0)
                {
                    // Going below 0 wraps to the last image of the open source.
                    _currentPlaybackImage-= _playbackFactor;

                    if (_openedFileMode == PluginInterface.OpenFilesMode.INTERNALFILE)
                    {
                        if (_currentPlaybackImage < 0)
                        {
                            _currentPlaybackImage = (int)_recInfo[_recordMasterStream].numberOfImages - 1;
                        }
                    }
                    else if (_openedFileMode == PluginInterface.OpenFilesMode.EXTERNALFILE)
                    {
                        if (_currentPlaybackImage < 0)
                        {
                            _currentPlaybackImage = _externalImageInfoList[_recordMasterStream].getNumberOfImages() - 1;
                        }
                    }
                    else if (_openedFileMode == PluginInterface.OpenFilesMode.SDCARD)
                    {
                        if (_currentPlaybackImage < 0)
                        {
                            _currentPlaybackImage = _sdImporter.numberOfImages - 1;
                        }
                    }
                }
                else
                {
                    // Going below the current pair's start jumps to the previous pair's end. With
                    // {10,20,40,50} and factor 4, frame 42 goes to 20, and frame 12 wraps to 50.
                    _currentPlaybackImage-= _playbackFactor;
                    if (_currentPlaybackImage < _editList[_recordMasterStream][_playbackIndex])
                    {
                        _playbackIndex = _playbackIndex - 2;
                        if (_playbackIndex < 0)
                        {
                            _playbackIndex = _editList[_recordMasterStream].Count() - 2;
                        }
                        _currentPlaybackImage = _editList[_recordMasterStream][_playbackIndex + 1];
                    }
                }
            }
        }

        /// <summary>
        /// Moves the scrollbar and position text to the current frame, then draws it through the
        /// path for the opened mode. Exceptions from any of these steps are swallowed, so a failed
        /// frame is just not shown.
        /// </summary>
        public void displayPlaybackImage()
        {
            try
            {
                _appControl.setScrollBarValue((long)_currentPlaybackImage);
                _appControl.setPosEditText(_currentPlaybackImage.ToString());
                if (_openedFileMode == PluginInterface.OpenFilesMode.INTERNALFILE)
                {
                    updateAllRecordDisplays((long)_currentPlaybackImage);
                }
                else if (_openedFileMode == PluginInterface.OpenFilesMode.EXTERNALFILE)
                {
                    displayExternalImageFromFile((long)_currentPlaybackImage, -1);
                }
                else if (_openedFileMode == PluginInterface.OpenFilesMode.SDCARD)
                {
                    displayExternalImageFromSD((long)_currentPlaybackImage);
                }
            }
            catch (System.Exception)
            {
            }
        }

        #endregion

        /// <summary>
        /// Goes straight to startRecordMode with -1, without the opened-file checks that the
        /// playback handlers make.
        /// </summary>
        private void appControl_recordClicked(object sender, System.EventArgs e)
        {
            startRecordMode(-1);
        }
        #endregion

        #endregion

    }


}
