/*
 * Keeps the main window's edit-region state, recording shortcut, camera info panel and docking
 * layout in step with the application control and camera control. Region handlers copy the
 * application control's current selections into the master stream's slot of _editList, and reset
 * playback to the first selected entry. The info panel is rebuilt by clearing three stack panels
 * and the InfoRow height, then refilling them from one source picked by program mode and
 * opened-file mode: connected devices, recorded streams, external images or the SD card importer.
 * Methods that touch the UI re-invoke themselves synchronously through the Dispatcher when called
 * from another thread. The docking handlers move a control between docked panels and a borderless
 * owned window, then size the grid columns, rows and splitters for the new state.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Resources;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Threading;
using System.Windows.Input;
using System.IO.Ports;
using System.Linq;
using Microsoft.Win32;
using DorleDor;
using MBApplicationControl;
using IniHelper;
using PluginInterface;
using MotionBlitzWpf.ControlHeader;
using MotionBlitzWpf;
using XMLHelper;
using ExternalImageImporter;
using SDCardImporter;

namespace MotionBlitzWpf
{
	/// <summary>
	/// Interaktionslogik für MainWindow.xaml
	/// </summary>
	public partial class MainWindow : System.Windows.Window
	{

        /// <summary>
        /// Runs after one region was removed in the application control: the master stream's stored
        /// selection list is replaced by the control's current selections. If no selections remain,
        /// the remove buttons are hidden; otherwise playback restarts at the first remaining
        /// selection.
        /// </summary>
        private void _appControl_removeSelClicked(object sender, EventArgs e) //remove single selection 
		{
            // _recordMasterStream may point past the per-stream lists, for example master 2 with
            // only 2 lists, in which case nothing is stored.
            if (_recordMasterStream < _editList.Count)
            {
                _editList[_recordMasterStream].Clear(); 
                _editList[_recordMasterStream] = _appControl.getCurrentSelections();

            }  

            // The short-circuit keeps the indexer from running when the index is out of range, so
            // an invalid master index ends here just like an empty selection list.
            if (_recordMasterStream >= _editList.Count || _editList[_recordMasterStream].Count == 0)
            {
                _appControl.showRemoveButtons(false);
                return;
            }

            //after selection was removed set counter to 0 and event to new selection (unit = 1 frame) 
            //first element of the regions array 
            _playbackIndex = 0;
            // The first entry of the master stream's selection list becomes the current playback
            // image, matching the playback index of 0.
            _currentPlaybackImage = _editList[_recordMasterStream][_playbackIndex];
        }
        /// <summary>
        /// Empties the master stream's stored selections when the index is valid, then clears the
        /// regions shown in the control.
        /// </summary>
        private void _appControl_removeAllSelections(object sender, EventArgs e)
        {
            if (_recordMasterStream < _editList.Count)
                _editList[_recordMasterStream].Clear();

            // This runs even when the master index is out of range, so the control's regions and
            // remove buttons are reset in every case.
            removeRegions();
        }
        /// <summary>
        /// Resets only the playback index and the control's display. It never touches _editList, so
        /// a caller that also needs the stored lists emptied must clear them first, as
        /// _appControl_removeAllSelections does.
        /// </summary>
        private void removeRegions()
        {
            //after selection was removed set counter to 0 and event to new selection (unit = 1 frame) 
            //first element of the regions array 
            _playbackIndex = 0;
            _appControl.removeAllRegions();
            _appControl.showRemoveButtons(false);
        }
        /// <summary>
        /// Forwards to the application control only; no list in this window is changed.
        /// </summary>
        private void removeAllMarkers()
        {
            _appControl.removeAllMarkers();
        }
        /// <summary>
        /// Called when the user changes the selections in the application control. The stored list
        /// follows the control, and the remove buttons are shown only while the master stream has
        /// at least one selection. Unlike _appControl_removeSelClicked, the previous list object is
        /// replaced here without being cleared.
        /// </summary>
        private void _appControl_editSelectionChanged(object sender, EventArgs e)
        {

            if (_recordMasterStream < _editList.Count)
            {
                // The reference returned by the control is stored directly, so _editList holds
                // whatever list object getCurrentSelections hands out.
                _editList[_recordMasterStream] = _appControl.getCurrentSelections();   // regions drop down menu aktualisieren

                if (_editList[_recordMasterStream].Count > 0)
                {
                    _appControl.showRemoveButtons(true);
                    //after selection was removed set counter to 0 and event to new selection (unit = 1 frame)
                    //first element of the regions array
                    _playbackIndex = 0;
                    // A new selection resets playback to its first entry, the same way as after a
                    // removal.
                    _currentPlaybackImage = _editList[_recordMasterStream][_playbackIndex];
                }
                else
                {
                    _appControl.showRemoveButtons(false);
                }
            }
            else
            {
                // An out-of-range master index is treated like an empty selection.
                _appControl.showRemoveButtons(false);
            }
        }

		#region CameraControl-Delegates

        /// <summary>
		/// Proceeds key events when recording is started via key shortcut.
		/// </summary>
		/// <param name="e">Key event data.</param>
		private void Window_KeyDown(Object sender, System.Windows.Input.KeyEventArgs e)
		{
            // While recording (RECORD mode) every key goes to the stop logic, so F5 cannot start a
            // second recording.
            if (_progMode == ProgramModes.RECORD)
            {
                // The key is passed on without filtering. Whether it stops the recording is left
                // to stopRecordingByKey.
                stopRecordingByKey(e.Key);
            }
            else
            {
                if (e.Key == Key.F5)
                {
                    // F5 is ignored while any stop, autosave, connection, export, ROI or
                    // initialization operation is flagged as running, so a recording cannot start
                    // in the middle of one of them.
                    if (_stopProcessRunningFlag || _autoSaveRunningFlag || _connectionProcessRunningFlag || _exportRunningFlag || _roiControlActivatedFlag || _initializationRunningFlag)
                    {
                        return;
                    }
                    // The same handler is also attached to the floating application window, so F5
                    // works while that window has focus.
                    startRecord();
                    return;
                }
            }
		}

        /// <summary>
        /// Evt-Handler des Info-Button
        /// </summary>
        private void _camControl_showCameraInfoPanelClicked(object sender, BooleanArgs e)
        {
            // The choice is stored in _appSettings.infoPanelActive before the panel is built or
            // removed, so the setting matches what is shown.
            if (e._value == true)
            {
                _appSettings.infoPanelActive = true;
                createCameraInfoPanel();
            }
            else
            {
                _appSettings.infoPanelActive = false;
                deleteCameraInfoPanel();
            }
        }

        
        /// <summary>
        /// Evt-Handler des Plugins bei einem wechsel der Kamera
        /// </summary>
        private void highlightInfoPanel(int ID)
        {

            // Calls from other threads are marshalled to the UI thread, because the info panels
            // are WPF controls.
            if (this.Dispatcher.Thread == Thread.CurrentThread)
            {
                UserControl infoPopupWindow = null;
                UserControl infoPanel = null;
                int popupWidth = 0;
                int panelHeight = 0;

                // In live, record and stop modes, every connected device is visited. Devices whose
                // plugin ID equals ID get highlight(true) and all others get highlight(false), so
                // only the matching panel stands out.
                if (_progMode == ProgramModes.LIVE || _progMode == ProgramModes.RECORD || _progMode == ProgramModes.STOP)
                {
                    for (int i = 0; i < _connectedDevices.Count; i++)
                    {
                        if (_connectedDevices[i].getPluginID() == ID)
                        {
                            // getInfoControl fills all four ref values, but only the per-device
                            // infoPanel is used here.
                            _connectedDevices[i].getInfoControl(ref infoPopupWindow, ref popupWidth, ref infoPanel, ref panelHeight);
                            if (infoPanel is IInfoPanel && infoPanel != null)
                            {
                                ((IInfoPanel)infoPanel).highlight(true);
                            }
                        }
                        else
                        {
                            _connectedDevices[i].getInfoControl(ref infoPopupWindow, ref popupWidth, ref infoPanel, ref panelHeight);
                            if (infoPanel is IInfoPanel && infoPanel != null)
                            {
                                ((IInfoPanel)infoPanel).highlight(false);
                            }
                        }
                    }
                }
                else
                {
                    // In the other modes, highlighting applies only when the files shown come from
                    // a camera's internal storage; otherwise no panel changes.
                    if (isCameraWithInternalStorageDisplayed()) // if first video file is a camera file
                    {
                        for (int i = 0; i < _connectedDevices.Count; i++)
                        {
                            if (_connectedDevices[i].getPluginID() == ID)
                            {
                                _connectedDevices[i].getInfoControl(ref infoPopupWindow, ref popupWidth, ref infoPanel, ref panelHeight);
                                if (infoPanel is IInfoPanel && infoPanel != null)
                                {
                                    ((IInfoPanel)infoPanel).highlight(true);
                                }
                            }
                            else
                            {
                                _connectedDevices[i].getInfoControl(ref infoPopupWindow, ref popupWidth, ref infoPanel, ref panelHeight);
                                if (infoPanel is IInfoPanel && infoPanel != null)
                                {
                                    ((IInfoPanel)infoPanel).highlight(false);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Dispatcher.Invoke is synchronous, so the calling thread waits until the UI
                // thread has run this method with the same ID.
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new highlightInfoPanelDelegate(highlightInfoPanel), ID);
            }
        }

        #endregion

        /// <summary>
        /// Erzeugt den Kamera-Info-Button mit der Kameraspezifischen Info-Popup
        /// </summary>
        private void createCameraInfoPanel()
        {
            // Builds the info panel for the current mode. Controls go into
            // infoPanelGlobalSettingsSP, infoPanelRecordSettingsSP or infoPanelControlSettingsSP,
            // and the summed heights become the InfoRow height. Calls from other threads are
            // forwarded to the UI thread.
            if (this.Dispatcher.Thread == Thread.CurrentThread)
            {
                try
                {
                    // Starting from empty stack panels and a zero row height keeps repeated calls
                    // from stacking duplicate controls.
                    deleteCameraInfoPanel();

                    // infoPanelHeight collects the sizes reported by each source, and in most
                    // branches it becomes InfoRow.Height. popupWidth and panelHeight are shared
                    // across loop iterations and are overwritten by each call that fills them.
                    int infoPanelHeight = 0;
                    int panelHeight = 0;
                    int popupWidth = 0;

                    if (_progMode == ProgramModes.LIVE || _progMode == ProgramModes.RECORD || _progMode == ProgramModes.STOP)
                    {
                        // An OperationMode property of 1 or more adds the recording module's
                        // panels. The unboxing cast throws when the property is missing or not an
                        // int; the catch below then ends the build with the panels left empty.
                        if ((int)System.Windows.Application.Current.Properties["OperationMode"] >= 1)
                        {
                            for (int i = 0; i < _connectedDevices.Count; i++)
                            {
                                UserControl infoPopupWindow = null;
                                UserControl infoPanel = null;
                                UserControl recPanel = null;
                                UserControl recPopupWindow = null;

                                _connectedDevices[i].getInfoControl(ref infoPopupWindow, ref popupWidth, ref infoPanel, ref panelHeight);
                                // The camera's grabber serial number identifies the device to the
                                // recording module.
                                CameraInformation info = new CameraInformation();
                                _connectedDevices[i].getCameraInformation(ref info);
                                DeviceInfoArgs args = new DeviceInfoArgs();
                                args.deviceID = info.m_serialGrabber;
                                // The same popupWidth and panelHeight variables are passed again
                                // here, so the heights added below are whatever the recording
                                // module leaves in them, not the values from getInfoControl.
                                _recModule.getInfoControlFromModule(args, ref recPanel, ref popupWidth, ref recPopupWindow, ref panelHeight);

                                // The shared popup window and the recording-settings panel come
                                // from the first device only, and the popup size is added once.
                                if (i == 0)
                                {
                                    if (infoPopupWindow != null)
                                    {
                                        infoPanelGlobalSettingsSP.Children.Add(infoPopupWindow);
                                    }

                                    if (recPanel != null)
                                    {
                                        infoPanelRecordSettingsSP.Children.Add(recPanel);
                                    }

                                    // For example, if the first iteration leaves popupWidth at 40
                                    // and each of three devices leaves panelHeight at 30, the row
                                    // becomes 40 + 3 × 30 = 130.
                                    infoPanelHeight += popupWidth;
                                }

                                if (infoPanel != null)
                                {
                                    infoPanelGlobalSettingsSP.Children.Add(infoPanel);
                                }

                                if (recPopupWindow != null)
                                {
                                    infoPanelRecordSettingsSP.Children.Add(recPopupWindow);
                                }

                                // In this branch panelHeight is added for every device, even when
                                // it supplied no panel.
                                infoPanelHeight += panelHeight;
                            }

                            InfoRow.Height = new GridLength(infoPanelHeight);
                        }
                        else
                        {
                            // Without recording-module panels, a size is added only when the
                            // matching control actually exists.
                            for (int i = 0; i < _connectedDevices.Count; i++)
                            {
                                UserControl infoPopupWindow = null;
                                UserControl infoPanel = null;

                                _connectedDevices[i].getInfoControl(ref infoPopupWindow, ref popupWidth, ref infoPanel, ref panelHeight);

                                if (i == 0 && infoPopupWindow != null)
                                {
                                    infoPanelGlobalSettingsSP.Children.Add(infoPopupWindow);
                                    infoPanelHeight += popupWidth;
                                }

                                if (infoPanel != null)
                                {
                                    infoPanelGlobalSettingsSP.Children.Add(infoPanel);
                                    infoPanelHeight += panelHeight;
                                }
                            }

                            InfoRow.Height = new GridLength(infoPanelHeight);
                        }
                    }
                    else if (_openedFileMode == OpenFilesMode.INTERNALFILE && !isCameraWithInternalStorageDisplayed())
                    {
                        // This branch covers internal files that include external record files.
                        // The multi-stream control panel is built only when more than one stream
                        // was recorded.
                        if (_recInfo.Count > 1)
                        {
                            List<ControlParams> paramsList = new List<ControlParams>();
                            for (int i = 0; i < _recInfo.Count; i++) //set IDs and enable all
                            {
                                paramsList.Add(new ControlParams(_recInfo[i].pluginID, true));
                            }
                            // The panel is created and switched to internal-file mode before any
                            // device is configured on it.
                            _infoControl.createNewControlPanel(paramsList);
                            _infoControl.setMode(InfoControl.InfoMode.INTERNAL_FILE);

                            // Saved playback settings are applied to each stream. Enabled streams
                            // become playback devices. The master stream gets offset 0 with the
                            // flag false, and every other stream gets its saved offset with the
                            // flag true.
                            for (int i = 0; i < _recInfo.Count; i++)
                            {
                                int ID = _recInfo[i].pluginID;
                                if (_playbackParams.ContainsKey(ID))
                                {
                                    // The 'as' cast gives null for an entry of another type, and
                                    // that stream is then left unconfigured.
                                    PLAYBACK_PARAMS param = _playbackParams[ID] as PLAYBACK_PARAMS;
                                    if (param != null)
                                    {
                                        if (param._isEnabled)
                                        {
                                            _infoControl.setPlaybackDevice(ID);
                                        }

                                        if (_recInfo[_recordMasterStream].pluginID == ID) //master is used as default playback device
                                        {
                                            _infoControl.setOffsetDevice(ID, 0, false);
                                        }
                                        else
                                        {
                                            _infoControl.setOffsetDevice(ID, param._offset, true);
                                        }
                                    }
                                }
                                else
                                {
                                    // Streams with no saved settings default to being played back,
                                    // with offset 0 and the flag true.
                                    _infoControl.setPlaybackDevice(ID);
                                    _infoControl.setOffsetDevice(ID, 0, true);
                                }
                            }
                            // The control panel's height is not added to infoPanelHeight.
                            infoPanelControlSettingsSP.Children.Add(_infoControl.getControlPanel());

                            // In sync record mode, multi-camera mode is switched on instead of
                            // naming a single master device.
                            if (_isSyncRecordModeActive)
                            {
                                _infoControl.activateMultiCamMode();
                            }
                            else
                            {
                                _infoControl.setMasterDevice(_recInfo[_recordMasterStream].pluginID);
                            }
                        }

                        // Panels for external record files are looked up by index through
                        // deviceNumber. The first returned control is added only for file 0, with
                        // popupWidth; the second is added for every file, with panelHeight.
                        for (int i = 0; i < _externalRecordFiles.Count; i++)
                        {
                            UserControl infoPanel = null;
                            UserControl infoPopupWindow = null;
                            DeviceInfoArgs args = new DeviceInfoArgs();
                            args.deviceNumber = i;
                            _recModule.getInfoControlFromModule(args, ref infoPanel, ref popupWidth, ref infoPopupWindow, ref panelHeight);
                            if (i == 0 && infoPanel != null)
                            {
                                infoPanelGlobalSettingsSP.Children.Add(infoPanel);
                                infoPanelHeight += popupWidth;
                            }
                            if (infoPopupWindow != null)
                            {
                                infoPanelGlobalSettingsSP.Children.Add(infoPopupWindow);
                                infoPanelHeight += panelHeight;
                            }
                        }
                        InfoRow.Height = new GridLength(infoPanelHeight);
                    }
                    else if (_openedFileMode == OpenFilesMode.INTERNALFILE && isCameraWithInternalStorageDisplayed())
                    {
                        // For playback from camera internal storage, every connected device is
                        // listed, but only devices whose plugin ID appears in _recInfo are
                        // enabled. For example, devices 3, 5 and 7 with recordings from 3 and 7
                        // give (3, true), (5, false), (7, true).
                        if (_recInfo.Count > 1)
                        {
                            List<ControlParams> paramsList = new List<ControlParams>();
                            for (int i = 0; i < _connectedDevices.Count; i++)
                            {
                                bool enableState = false;
                                for (int j = 0; j < _recInfo.Count; j++)
                                {
                                    if (_connectedDevices[i].getPluginID() == _recInfo[j].pluginID)
                                    {
                                        enableState = true;
                                    }
                                }
                                if (enableState)
                                {
                                    paramsList.Add(new ControlParams(_connectedDevices[i].getPluginID(), true));
                                }
                                else
                                {
                                    paramsList.Add(new ControlParams(_connectedDevices[i].getPluginID(), false));
                                }
                            }

                            _infoControl.createNewControlPanel(paramsList);
                            _infoControl.setMode(InfoControl.InfoMode.INTERNAL_FILE);

                            // Offsets and playback flags follow the same rules as in the branch
                            // above.
                            for (int i = 0; i < _recInfo.Count; i++)
                            {
                                int ID = _recInfo[i].pluginID;
                                if (_playbackParams.ContainsKey(ID))
                                {
                                    PLAYBACK_PARAMS param = _playbackParams[ID] as PLAYBACK_PARAMS;
                                    if (param != null)
                                    {
                                        if (param._isEnabled)
                                        {
                                            _infoControl.setPlaybackDevice(ID);
                                        }

                                        if (_recInfo[_recordMasterStream].pluginID == ID) //master is used as default playback device
                                        {
                                            _infoControl.setOffsetDevice(ID, 0, false);
                                        }
                                        else
                                        {
                                            _infoControl.setOffsetDevice(ID, param._offset, true);
                                        }
                                    }
                                }
                                else
                                {
                                    _infoControl.setPlaybackDevice(ID);
                                    _infoControl.setOffsetDevice(ID, 0, true);
                                }
                            }
                            infoPanelControlSettingsSP.Children.Add(_infoControl.getControlPanel());

                            if (_isSyncRecordModeActive)
                            {
                                _infoControl.activateMultiCamMode();
                            }
                            else
                            {
                                _infoControl.setMasterDevice(_recInfo[_recordMasterStream].pluginID);
                            }
                        }

                        // Device panels are added the same way as in live mode without the
                        // recording module: the popup only once, and a size only for controls that
                        // exist.
                        for (int i = 0; i < _connectedDevices.Count; i++)
                        {
                            UserControl infoPopupWindow = null;
                            UserControl infoPanel = null;

                            _connectedDevices[i].getInfoControl(ref infoPopupWindow, ref popupWidth, ref infoPanel, ref panelHeight);

                            if (i == 0 && infoPopupWindow != null) //show only once
                            {
                                infoPanelGlobalSettingsSP.Children.Add(infoPopupWindow);
                                infoPanelHeight += popupWidth;
                            }

                            if (infoPanel != null)
                            {
                                infoPanelGlobalSettingsSP.Children.Add(infoPanel);
                                infoPanelHeight += panelHeight;
                            }
                        }

                        InfoRow.Height = new GridLength(infoPanelHeight);
                    }
                    else if (_openedFileMode == OpenFilesMode.EXTERNALFILE)
                    {
                        // For external images, each image source becomes one enabled entry, and
                        // _recordMasterStream indexes _externalImageInfoList instead of _recInfo.
                        if (_externalImageInfoList.Count > 1)
                        {
                            List<ControlParams> paramsList = new List<ControlParams>();
                            for (int i = 0; i < _externalImageInfoList.Count; i++)
                            {
                                paramsList.Add(new ControlParams(_externalImageInfoList[i]._id, true));
                            }
                            _infoControl.createNewControlPanel(paramsList);

                            for (int i = 0; i < _externalImageInfoList.Count(); i++)
                            {
                                int ID = _externalImageInfoList[i]._id;
                                if (_playbackParams.ContainsKey(ID))
                                {
                                    PLAYBACK_PARAMS param = _playbackParams[ID] as PLAYBACK_PARAMS;
                                    if (param != null)
                                    {
                                        if (param._isEnabled)
                                        {
                                            _infoControl.setPlaybackDevice(ID);
                                        }

                                        // The master image source keeps offset 0 with the flag
                                        // false; every other source gets its saved offset with the
                                        // flag true.
                                        if (_externalImageInfoList[_recordMasterStream]._id == ID) //master is used as default playback device
                                        {
                                            _infoControl.setOffsetDevice(ID, 0, false);
                                        }
                                        else
                                        {
                                            _infoControl.setOffsetDevice(ID, param._offset, true);
                                        }
                                    }
                                }
                                else
                                {
                                    _infoControl.setPlaybackDevice(ID);
                                    _infoControl.setOffsetDevice(ID, 0, true);
                                }
                            }
                            infoPanelControlSettingsSP.Children.Add(_infoControl.getControlPanel());
                            // Here the master device and the external-file mode are set only after
                            // the panel has been added and configured.
                            _infoControl.setMasterDevice(_externalImageInfoList[_recordMasterStream]._id);
                            _infoControl.setMode(InfoControl.InfoMode.EXTERNAL_FILE);
                        }

                        // Each image source supplies its own panels. The popup from the first
                        // source is added once, with popupWidth.
                        for (int i = 0; i < _externalImageInfoList.Count; i++)
                        {
                            UserControl infoPopupWindow = null;
                            UserControl infoPanel = null;
                            _externalImageInfoList[i].getInfoControl(ref infoPopupWindow, ref popupWidth, ref infoPanel, ref panelHeight);
                            if (i == 0 && infoPopupWindow != null)
                            {
                                infoPanelGlobalSettingsSP.Children.Add(infoPopupWindow);
                                infoPanelHeight += popupWidth;
                            }
                            if (infoPanel != null)
                            {
                                infoPanelGlobalSettingsSP.Children.Add(infoPanel);
                                infoPanelHeight += panelHeight;
                            }
                        }
                        InfoRow.Height = new GridLength(infoPanelHeight);
                    }
                    else if (_openedFileMode == OpenFilesMode.SDCARD)
                    {
                        UserControl infoPopupWindow = null;
                        UserControl infoPanel = null;
                        // Without an importer this returns before any height is set, so the row
                        // keeps the zero height set by deleteCameraInfoPanel.
                        if (_sdImporter == null)
                        {
                            return;
                        }
                        _sdImporter.getInfoControl(ref infoPopupWindow, ref popupWidth, ref infoPanel, ref panelHeight);

                        if (infoPopupWindow != null)
                        {
                            infoPanelGlobalSettingsSP.Children.Add(infoPopupWindow);
                            infoPanelHeight += popupWidth;
                        }
                        if (infoPanel != null)
                        {
                            infoPanelGlobalSettingsSP.Children.Add(infoPanel);
                            infoPanelHeight += panelHeight;
                        }
                        InfoRow.Height = new GridLength(infoPanelHeight);
                    }

                    // UpdateLayout runs a layout pass so that the ActualWidth values read below
                    // reflect the controls just added.
                    this.UpdateLayout();
                    _infoPanelHeight = infoPanelHeight;
                    // When the content is wider than the scroll viewer and the scrollbar is still
                    // hidden, the horizontal scrollbar is shown and the row grows by 20 to make
                    // room for it. For example, 130 becomes 150, while _infoPanelHeight keeps 130.
                    if (infoPanelScrollViewer.ActualWidth < infoPanelSP.ActualWidth && infoPanelScrollViewer.HorizontalScrollBarVisibility == System.Windows.Controls.ScrollBarVisibility.Hidden)
                    {
                        if (_infoPanelHeight > 0)
                        {
                            InfoRow.Height = new GridLength(_infoPanelHeight + 20);
                        }
                        infoPanelScrollViewer.HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Visible;
                    }
                }
                catch (Exception)
                {
                }
            }
            else
            {
                // Synchronous hand-off to the UI thread; the caller waits until the panel is
                // built.
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new createCameraInfoPanelDelegate(createCameraInfoPanel));
            }
        }

        /// <summary>
        /// True only when internal files are open and no external record files are loaded. Both
        /// createCameraInfoPanel and highlightInfoPanel rely on it to choose their branch.
        /// </summary>
        public bool isCameraWithInternalStorageDisplayed() //do not move
        {
            if (_openedFileMode == OpenFilesMode.INTERNALFILE && _externalRecordFiles.Count == 0)
            {
                return true;
            }
                
            return false;
        }

        /// <summary>
        /// Returns the info area to its empty state. Every stack panel is cleared, the row height
        /// and _infoPanelHeight go to 0, and the horizontal scrollbar is hidden.
        /// </summary>
        private void deleteCameraInfoPanel()
        {
            if (this.Dispatcher.Thread == Thread.CurrentThread)
            {
                if (_infoControl != null)
                {
                    // Multi-camera display is turned off before the control panel holding it is
                    // removed.
                    _infoControl.showMultiCamMode(false);
                }
                infoPanelControlSettingsSP.Children.Clear();
                infoPanelGlobalSettingsSP.Children.Clear();
                infoPanelRecordSettingsSP.Children.Clear();
                _infoPanelHeight = 0;
                InfoRow.Height = new GridLength(_infoPanelHeight);
                // Hiding the scrollbar again lets the width check in createCameraInfoPanel show it
                // only when the new content needs it.
                infoPanelScrollViewer.HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Hidden;
                this.UpdateLayout();
            }
            else
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new deleteCameraInfoPanelDelegate(deleteCameraInfoPanel));
            }
        }

        /// <summary>
        /// Rebuilds the panel on the UI thread. createCameraInfoPanel also clears the panel first.
        /// </summary>
        private void updateCameraInfoPanel()
        {
            if (this.Dispatcher.Thread == Thread.CurrentThread)
            {
                deleteCameraInfoPanel();
                createCameraInfoPanel();
            }
            else
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new updateCameraInfoPanelDelegate(updateCameraInfoPanel));
            }
        }

        /// <summary>
        /// Moves _camControl to its new dock state. The docked side gets a 300-wide column and a
        /// 3-wide splitter, and the other side gets 0. An external state closes or creates the
        /// floating window, and any other state hides the control.
        /// </summary>
        private void camControl_DockStateChanged(object sender, RoutedPropertyChangedEventArgs<MBControl.DockState> e)
        {
            if (e.NewValue == MBControl.DockState.LEFT)
            {
                // When the old and new state are both LEFT, the control is not added again; WPF
                // throws when an element that already has a parent is added to another panel.
                if (e.OldValue != MBControl.DockState.LEFT)
                {
                    if (e.OldValue == MBControl.DockState.RIGHT)
                    {
                        dockPanelRight.Children.Remove(_camControl);
                        dockPanelLeft.Children.Add(_camControl);
                    }
                    else if (e.OldValue == MBControl.DockState.EXTERNAL)
                    {
                        // The floating window is closed first; it detaches the control so it can
                        // be added to the left panel.
                        closeExternalControlWindow();
                        dockPanelLeft.Children.Add(_camControl);
                    }
                    else
                    {
                        // From any other state the control is not in a panel, so it is only added.
                        dockPanelLeft.Children.Add(_camControl);
                    }
                }
                _camControl.setDockIcon(true);
                gridSplitterLeft.Visibility = Visibility.Visible;
                LeftColumn.Width = new GridLength(300);
                gridSplitterRight.Visibility = Visibility.Collapsed;
                RightColumn.Width = new GridLength(0);
                SplitterRight.Width = new GridLength(0);
                SplitterLeft.Width = new GridLength(3);
            }
            else if (e.NewValue == MBControl.DockState.RIGHT)
            {
                if (e.OldValue == MBControl.DockState.LEFT)
                {
                    dockPanelLeft.Children.Remove(_camControl);
                    dockPanelRight.Children.Add(_camControl);
                }
                else if (e.OldValue != MBControl.DockState.RIGHT)
                {
                    if (e.OldValue == MBControl.DockState.EXTERNAL)
                    {
                        closeExternalControlWindow();
                        dockPanelRight.Children.Add(_camControl);
                    }
                    else
                    {
                        dockPanelRight.Children.Add(_camControl);
                    }
                }
                _camControl.setDockIcon(true);
                gridSplitterRight.Visibility = Visibility.Visible;
                RightColumn.Width = new GridLength(300);
                gridSplitterLeft.Visibility = Visibility.Collapsed;
                LeftColumn.Width = new GridLength(0);
                SplitterRight.Width = new GridLength(3);
                SplitterLeft.Width = new GridLength(0);
            }
            else if (e.NewValue == MBControl.DockState.EXTERNAL)
            {
                // position -1 places the floating window near the main window's left edge, and 1
                // places it near the right edge. Coming from EXTERNAL itself, nothing is moved.
                if (e.OldValue == MBControl.DockState.LEFT)
                {
                    dockPanelLeft.Children.Remove(_camControl);
                    createExternalControlWindow(-1);
                }
                else if (e.OldValue == MBControl.DockState.RIGHT)
                {
                    dockPanelRight.Children.Remove(_camControl);
                    createExternalControlWindow(1);
                }
                _camControl.setDockIcon(false);
                gridSplitterRight.Visibility = Visibility.Collapsed;
                RightColumn.Width = new GridLength(0);
                gridSplitterLeft.Visibility = Visibility.Collapsed;
                LeftColumn.Width = new GridLength(0);
                SplitterRight.Width = new GridLength(0);
                SplitterLeft.Width = new GridLength(0);
            }
            else
            {
                // Any state other than LEFT, RIGHT or EXTERNAL removes the control. The drag
                // canvas then shows a control button on the side it left; coming from the floating
                // window, the button goes to the left.
                if (e.OldValue == MBControl.DockState.LEFT)
                {
                    dockPanelLeft.Children.Remove(_camControl);
                    LeftColumn.Width = new GridLength(0);
                    _dragCanvas.showControlButton(DragCanvas.CONTROLPOSITION.LEFT);
                }
                else if (e.OldValue == MBControl.DockState.RIGHT)
                {
                    dockPanelRight.Children.Remove(_camControl);
                    RightColumn.Width = new GridLength(0);
                    _dragCanvas.showControlButton(DragCanvas.CONTROLPOSITION.RIGHT);
                }
                else if (e.OldValue == MBControl.DockState.EXTERNAL)
                {
                    closeExternalControlWindow();
                    LeftColumn.Width = new GridLength(0);
                    _dragCanvas.showControlButton(DragCanvas.CONTROLPOSITION.LEFT);
                }
                gridSplitterRight.Visibility = Visibility.Collapsed;
                RightColumn.Width = new GridLength(0);
                gridSplitterLeft.Visibility = Visibility.Collapsed;
                LeftColumn.Width = new GridLength(0);
                SplitterRight.Width = new GridLength(0);
                SplitterLeft.Width = new GridLength(0);
            }
        }

        /// <summary>
        /// Moves _appControl between the top and bottom panels and a floating window, in the same
        /// way as the camera control. The used row gets the control's current height and a 3-high
        /// splitter. New states other than BOTTOM, TOP and EXTERNAL leave the layout unchanged.
        /// </summary>
        private void appControl_DockStateChanged(object sender, RoutedPropertyChangedEventArgs<MBAppControl.DockState> e)
        {
            // The height is read once, before the control is moved, and used for whichever row
            // receives it.
            double controlHeight = _appControl.getCurrentControlHeight();

            if (e.NewValue == MBAppControl.DockState.BOTTOM)
            {
                if (e.OldValue != MBAppControl.DockState.BOTTOM)
                {
                    if (e.OldValue == MBAppControl.DockState.TOP)
                    {
                        dockPanelTop.Children.Remove(_appControl);
                        dockPanelBottom.Children.Add(_appControl);
                    }
                    else if (e.OldValue == MBAppControl.DockState.EXTERNAL)
                    {
                        // The floating window must release the control before it can be added to
                        // the bottom panel.
                        closeExternalAppWindow();
                        dockPanelBottom.Children.Add(_appControl);
                    }
                    else
                    {
                        dockPanelBottom.Children.Add(_appControl);
                    }
                }
                _appControl.setDockIcon(true);
                gridSplitterBottom.Visibility = Visibility.Visible;
                BottomRow.Height = new GridLength(controlHeight);
                gridSplitterTop.Visibility = Visibility.Collapsed;
                TopRow.Height = new GridLength(0);
                SplitterTop.Height = new GridLength(0);
                SplitterBottom.Height = new GridLength(3);
            }
            else if (e.NewValue == MBAppControl.DockState.TOP)
            {
                if (e.OldValue == MBAppControl.DockState.BOTTOM)
                {
                    dockPanelBottom.Children.Remove(_appControl);
                    dockPanelTop.Children.Add(_appControl);
                }
                else if (e.OldValue != MBAppControl.DockState.TOP)
                {
                    if (e.OldValue == MBAppControl.DockState.EXTERNAL)
                    {
                        closeExternalAppWindow();
                        dockPanelTop.Children.Add(_appControl);
                    }
                    else
                    {
                        dockPanelTop.Children.Add(_appControl);
                    }
                }
                _appControl.setDockIcon(true);
                gridSplitterBottom.Visibility = Visibility.Collapsed;
                BottomRow.Height = new GridLength(0);
                gridSplitterTop.Visibility = Visibility.Visible;
                TopRow.Height = new GridLength(controlHeight);
                SplitterTop.Height = new GridLength(3);
                SplitterBottom.Height = new GridLength(0);
            }
            else if (e.NewValue == MBAppControl.DockState.EXTERNAL)
            {
                // Leaving the top row places the floating window near the top (-1); leaving the
                // bottom row places it near the bottom (1).
                if (e.OldValue == MBAppControl.DockState.TOP)
                {
                    dockPanelTop.Children.Remove(_appControl);
                    createExternalAppWindow(-1);
                }
                else if (e.OldValue == MBAppControl.DockState.BOTTOM)
                {
                    dockPanelBottom.Children.Remove(_appControl);
                    createExternalAppWindow(1);
                }
                _appControl.setDockIcon(false);
                gridSplitterTop.Visibility = Visibility.Collapsed;
                TopRow.Height = new GridLength(0);
                gridSplitterBottom.Visibility = Visibility.Collapsed;
                BottomRow.Height = new GridLength(0);
                SplitterTop.Height = new GridLength(0);
                SplitterBottom.Height = new GridLength(0);
            }
        }

        /// <summary>
        /// Creates a borderless window owned by the main window, sized to the control with 10 extra
        /// in height, and moves _appControl into it. For example, a control height of 120 gives a
        /// window height of 130.
        /// </summary>
        public void createExternalAppWindow(int position)
        {
            if (_appControl == null)
            {
                return;
            }

            int height = (int)_appControl.getCurrentControlHeight() + 10;

            _externalAppWindow = new System.Windows.Window();
            _externalAppWindow.MinWidth = 100;
            _externalAppWindow.MinHeight = 20;
            // Key presses in the floating window go to Window_KeyDown, so F5 and the record-stop
            // keys keep working there.
            _externalAppWindow.KeyDown += new KeyEventHandler(Window_KeyDown);
            // Without a title bar, the window is moved through _appControl_moveWindow.
            _externalAppWindow.WindowStyle = WindowStyle.None;
            _externalAppWindow.ShowInTaskbar = false;
            _externalAppWindow.Width = (int)_appControl.getCurrentControlWidth();
            _externalAppWindow.Height = height;
            // As an owned window it stays above the main window.
            _externalAppWindow.Owner = this;
            _externalAppWindow.Focusable = true;

            DockPanel panel = new DockPanel();
            _externalAppWindow.Content = panel;
            panel.Children.Add(_appControl);

            if (position == -1)
            {
                // Offsetting by the left column's width lines the window up with the area to the
                // right of a docked camera control.
                _externalAppWindow.Left = Left + LeftColumn.Width.Value;
                _externalAppWindow.Top = SystemParameters.WindowCaptionHeight + Top + 10;
            }
            else
            {
                _externalAppWindow.Left = Left + LeftColumn.Width.Value + 10;
                // For example, a main window Height of 800 and a window height of 130 give Top =
                // 800 − 130 − 10 = 660.
                _externalAppWindow.Top = this.Height - height - 10;
            }

            _externalAppWindow.Show();
        }

        /// <summary>
        /// DragMove works only while the left mouse button is pressed, and it needs a floating
        /// window to exist, that is, the application control must be in EXTERNAL state.
        /// </summary>
        private void _appControl_moveWindow(object sender, EventArgs e)
        {
            _externalAppWindow.DragMove();
        }

        /// <summary>
        /// Detaches _appControl before closing, so it can be added to a docked panel afterwards.
        /// The null field then marks that no floating window exists.
        /// </summary>
        public void closeExternalAppWindow()
        {
            if (_externalAppWindow != null)
            {
                DockPanel panel = (DockPanel)_externalAppWindow.Content;
                // Removing the handler undoes the subscription made in createExternalAppWindow.
                _externalAppWindow.KeyDown -= new KeyEventHandler(Window_KeyDown);
                panel.Children.Remove(_appControl);
                _externalAppWindow.Close();
                _externalAppWindow = null;
            }
        }

        /// <summary>
        /// The control's layout is refreshed before its height is read, so the docked row follows
        /// the new size. In EXTERNAL state no row changes and the floating window keeps its size.
        /// </summary>
        private void _appControl_controlHeightChanged(object sender, EventArgs e)
        {
            _appControl.UpdateLayout();

            if (_appControl.dockingStateProperty == MBAppControl.DockState.BOTTOM)
            {
                BottomRow.Height = new GridLength(_appControl.getCurrentControlHeight());
            }
            else if (_appControl.dockingStateProperty == MBAppControl.DockState.TOP)
            {
                TopRow.Height = new GridLength(_appControl.getCurrentControlHeight());
            }

            this.UpdateLayout();
        }

        /// <summary>
        /// Acts only when the camera control floats. It toggles the window between a fixed 300 ×
        /// 930 normal size and maximized. The MINIMIZED state of the control means the normal-size
        /// window here, not a minimized one.
        /// </summary>
        void _camControl_maxMinButtonClicked(object sender, EventArgs e)
		{
			if (_externalControlWindow != null)
			{
				if (_camControl.getCurrentWindowState() == MBControl.WindowState.MAXIMIZED)
				{
					_externalControlWindow.WindowState = System.Windows.WindowState.Normal;

					// These are the same dimensions createExternalControlWindow uses, so restoring
					// returns the window to its original size.
					int width = 300;
					int height = 930;

					_externalControlWindow.Width = width;
					_externalControlWindow.Height = height;

					_camControl.setCurrentWindowState (MBControl.WindowState.MINIMIZED);
				}
				else if (_camControl.getCurrentWindowState() == MBControl.WindowState.MINIMIZED)
				{
					_externalControlWindow.WindowState = System.Windows.WindowState.Maximized;
					_camControl.setCurrentWindowState (MBControl.WindowState.MAXIMIZED);
				}
			}
		}

        /// <summary>
        /// Creates a borderless 300 × 930 window owned by the main window and moves _camControl
        /// into it. Unlike the application window, it cannot take focus and has no key handler.
        /// </summary>
        public void createExternalControlWindow(int position)
        {
            int width = 300;
            int height = 930;

            _externalControlWindow = new System.Windows.Window();
            _externalControlWindow.WindowStyle = WindowStyle.None;
            _externalControlWindow.ShowInTaskbar = false;
            _externalControlWindow.Width = width;
            _externalControlWindow.Height = height;
            _externalControlWindow.Owner = this;
            _externalControlWindow.Focusable = false;

            DockPanel panel = new DockPanel();
            _externalControlWindow.Content = panel;
            panel.Children.Add(_camControl);

            if (position == -1)
            {
                _externalControlWindow.Left = Left + 10;
                _externalControlWindow.Top = SystemParameters.WindowCaptionHeight + Top + 10;
            }
            else
            {
                // position 1 aligns the window to the right edge. For example, Left 100 and Width
                // 1600 give 100 + 1600 − 300 − 10 = 1390.
                _externalControlWindow.Left = Left + this.Width - width - 10;
                _externalControlWindow.Top = SystemParameters.WindowCaptionHeight + Top + 10;
            }

            _externalControlWindow.Show();
            // The control is marked MINIMIZED so that the max/min button's first click maximizes
            // the window.
            _camControl.setCurrentWindowState(MBControl.WindowState.MINIMIZED);
        }
	}
}
