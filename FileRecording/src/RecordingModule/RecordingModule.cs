/*
 * A facade that owns one recorder for each storage kind (hard disk file recording, RAM and
 * internal) and routes every recording, playback and frame-block call to whichever one is
 * currently selected. The constructor builds all three and subscribes to their events, which this
 * class re-raises with a null sender, so callers subscribe here only. setRecordMedium chooses the
 * active recorder, and openRecordMediumInModule can replace that choice with file recording. A
 * hashtable maps each camera plugin added while a recorder is active to its display window, so
 * getDisplay can find it later.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Windows.Threading;

using PluginInterface;
using XMLHelper;

namespace RecordingModule
{
    /// <summary>
    /// Tells listeners to enable or disable one group of user interface controls.
    /// </summary>
    public class DisableArgs : EventArgs
    {
        /// <summary>
        /// Identifies which control group the request targets: application, camera or selection
        /// controls.
        /// </summary>
        public enum SELECTED_CONTROL { APPCONTROL, CAMERACONTROL, SELECTIONCONTROL };

        public DisableArgs(SELECTED_CONTROL _ctrl, bool _enabled)
        {
            ctrl = _ctrl;
            enabled = _enabled;
        }
        public bool enabled;
        public SELECTED_CONTROL ctrl;
    }

    public class RecModule
    {

        /// <summary>
        /// RecordMedium mirrors RecordStorage and adds CURRENT_USED, which openRecordMediumInModule
        /// treats as keeping the active recorder rather than as a storage kind.
        /// </summary>
        public enum RecordMedium { HD, RAM, INTERNAL, CURRENT_USED }
        public enum RecordStorage { INTERNAL, HD, RAM }

        public event EventHandler<StopEventArgs> stopCurrentRunningMode;
        public event EventHandler<EventArgs> recordMediumInvalidate;
        public event EventHandler<DisableArgs> disableUI;
        public event EventHandler<ImageBLITZOnFile> showImageBLITZOnFile;

        public FileRecording.FileRecordingBase _fileRec;
        public RAMRecording.RamRecordingControl _ramRec;
        public InternalRecording.InternalRecordingControl _intRec;

        /// <summary>
        /// The recorder that calls are sent to; null until setRecordMedium or
        /// openRecordMediumInModule assigns one, and the guarded methods below return 0 or null, or
        /// do nothing, in that case.
        /// </summary>
        IRecordingInterface _recordMediumInf;
        /// <summary>
        /// Static, so the value chosen through any RecModule instance is what every instance
        /// reports from getCurrentRecordMedium.
        /// </summary>
        public static RecordMedium _recordMedium;
        /// <summary>
        /// Maps camera plugins to their display windows; the plugin is the Hashtable key, so adding
        /// the same plugin twice throws ArgumentException.
        /// </summary>
        Hashtable _usedRecordDisplays = new Hashtable();

        public static void DoEvents()
        {
            // Synchronously invokes an empty delegate at Background priority, which returns only
            // after the dispatcher has run queued work of higher priority, such as layout and
            // rendering; without a running Application it does nothing.
            if (Application.Current != null)
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate { }));
        }

        public RecModule()
        {

            _fileRec = new FileRecording.FileRecordingBase(this);

            // Only the file recorder's image-overlay event is forwarded; the RAM and internal
            // recorders below are wired for stop, disable and invalidate alone.
            _fileRec.stop += new EventHandler<StopEventArgs>(_recordMediumInf_stop);
            _fileRec.disableUIControl += new EventHandler<DisableArgs>(_recordMediumInf_disableUIControl);
            _fileRec.invalidateCurrentRecordMedium += new EventHandler<EventArgs>(_recordMediumInf_invalidateCurrentRecordMedium);
            _fileRec.showImageBLITZOnFile += new EventHandler<ImageBLITZOnFile>(_recordMediumInf_showImageBLITZOnFile);

            _ramRec = new RAMRecording.RamRecordingControl(this);

            _ramRec.stop += new EventHandler<StopEventArgs>(_recordMediumInf_stop);
            _ramRec.disableUIControl += new EventHandler<DisableArgs>(_recordMediumInf_disableUIControl);
            _ramRec.invalidateCurrentRecordMedium += new EventHandler<EventArgs>(_recordMediumInf_invalidateCurrentRecordMedium);
           
            _intRec = new InternalRecording.InternalRecordingControl(this);

            _intRec.stop += new EventHandler<StopEventArgs>(_recordMediumInf_stop);
            _intRec.disableUIControl += new EventHandler<DisableArgs>(_recordMediumInf_disableUIControl);
            _intRec.invalidateCurrentRecordMedium += new EventHandler<EventArgs>(_recordMediumInf_invalidateCurrentRecordMedium);
        }

        void _recordMediumInf_showImageBLITZOnFile(object sender, ImageBLITZOnFile e)
        {
            showImageBLITZOnFile(null, e);
        }

        void _recordMediumInf_invalidateCurrentRecordMedium(object sender, EventArgs e)
        {
            recordMediumInvalidate(null, e);
        }

        void _recordMediumInf_disableUIControl(object sender, DisableArgs e)
        {
            disableUI(null, e);
            
        }

        public System.Windows.Controls.UserControl getRecordingControl()
        {
            return _recordMediumInf.getUserControl();
        }

        public void enableRecordUI(bool value)
        {
            if (_recordMediumInf != null)
                _recordMediumInf.enableUserControl(value);
        }

        public void setRecordMedium(RecordStorage storage)
        {
            // Anything other than HD or RAM, including INTERNAL, falls through to the internal
            // recorder.
            if (RecordStorage.HD == storage)
            {
                _recordMedium = RecordMedium.HD;
                _recordMediumInf = _fileRec;
            }
            else if (RecordStorage.RAM == storage)
            {
                _recordMedium = RecordMedium.RAM;
                _recordMediumInf = _ramRec;
            }
            else
            {
                _recordMedium = RecordMedium.INTERNAL;
                _recordMediumInf = _intRec;
            }
        }

        public RecordMedium getCurrentRecordMedium(List<string> filenames)
        {
            // Hands the caller's list to the active recorder before reporting the static medium;
            // with no recorder selected, the list is left as passed.
            if (_recordMediumInf != null)
                _recordMediumInf.getLastRecordMedium(filenames);
            return _recordMedium;
        }

        public void updateRecordTimeDependsInModule(RecordTimeDependsArgs args)
        {
            if (_recordMediumInf != null)
                 _recordMediumInf.updateRecordTimeDepends(args);
        }

        void _recordMediumInf_stop(object sender, StopEventArgs e)
        {
            // Stop requests from all three recorders reach stopCurrentRunningMode, not only the
            // active one's, since all three stay subscribed.
            stopCurrentRunningMode(null, e);
        }

        public DisplayWindow.CameraDisplay getDisplay(ICameraPlugin plugin)
        {
            if (_usedRecordDisplays.Contains(plugin))
                return (DisplayWindow.CameraDisplay)_usedRecordDisplays[plugin];
            else
                return null;
        }

        public void addRecordingDeviceToModule(ICameraPlugin plugin, DisplayWindow.CameraDisplay window)
        {
            // With no recorder selected the call is ignored entirely, so neither the window nor
            // the device is recorded.
            if (_recordMediumInf == null) return;

            // A null window still lets the device be added to the recorder; getDisplay then
            // returns null for that plugin.
            if (window != null)
                _usedRecordDisplays.Add(plugin, window);

            _recordMediumInf.addRecordingDevice(plugin);
        }

        public void removeRecordingDeviceFromModule(ICameraPlugin plugin)
        {
            if (plugin == null) return;

            // Hashtable.Remove on a plugin that was never added has no effect.
            _usedRecordDisplays.Remove(plugin);

            if (_recordMediumInf != null)
                _recordMediumInf.removeRecordingDevice(plugin);
        }

        public int getMaximumAllowedNumberOfDevices()
        {
            // These four device getters return 0 or null when no recorder is selected.
            if (_recordMediumInf == null) return 0;
            return _recordMediumInf.getMaximumAllowedNumberOfDevices();
        }

        public int getNumberOfRecordingDevicesInModule()
        {
            if (_recordMediumInf == null) return 0;
            return _recordMediumInf.getRecordingDevicesCount();
        }

        public int getNumberOfActiveDevicesInModule()
        {
            if (_recordMediumInf == null) return 0;
            return _recordMediumInf.getNumberOfActiveDevices();
        }

        public ICameraPlugin getRecordingDeviceAtPositionFromModule(int position)
        {
            if (_recordMediumInf == null) return null;
            return _recordMediumInf.getRecordingDeviceAtPosition(position);
        }

        /// <summary>
        /// Like the playback and frame-block forwarders that follow, this has no null guard, so a
        /// recorder must have been selected first.
        /// </summary>
        public int getRecordingDeviceIDFromModule(int position)
        {
            return _recordMediumInf.getRecordingDeviceID(position);    
        }

        public void clearAllRecordDevicesInModule()
        {
            // Display mappings are cleared even when no recorder is selected.
            _usedRecordDisplays.Clear();

            if (_recordMediumInf != null)
                _recordMediumInf.clearAllRecordDevices();
        }

        public int startRecordingInModule(List<int> errorDevices)
        {
            return _recordMediumInf.startRecording(errorDevices);
        }

        public void stopRecordingInModule(RecordStopMode mode)
        {
            _recordMediumInf.stopRecording(mode);
        }

        public IntPtr getRecordPreviewImageFromModule(int camera, ref int triggerResult, ref string ioValues)
        {
            return _recordMediumInf.getRecordPreviewImage(camera, ref triggerResult, ref ioValues);
        }

        public int openRecordMediumInModule(List<string> filenames, RecordMedium medium)
        {
            try
            {
                // CURRENT_USED reopens with the active recorder; any other value, RAM and INTERNAL
                // included, switches the active recorder to file recording before opening.
                if (medium == RecordMedium.CURRENT_USED)
                {
                    return _recordMediumInf.openRecordMedium(filenames);
                }
                else
                {
                    _recordMediumInf = _fileRec;
                    return _recordMediumInf.openRecordMedium(filenames);
                }
                
            }
            catch(Exception)
            {
                return 0;
            }
        }

        public int closeRecordMediumInModule()
        {
            if (_recordMediumInf != null)
                return _recordMediumInf.closeRecordMedium();

            // With no recorder selected there is nothing to close, and 0 is returned.
            return 0;
        }

        public int deleteRecordMediumInModule()
        {
            return _recordMediumInf.deleteRecordMedium();
        }

        public IntPtr getFramePointerFromModule(long iFrameNr, ref int sequence, ref double timeStampInMS, ref string ioValues,int masterCamera, bool synchronize)
        {
            return _recordMediumInf.getFramePointer(iFrameNr, ref sequence, ref timeStampInMS, ref ioValues, masterCamera, synchronize);
        }

        public IntPtr getSyncFramePtrFromModule(int camera,ref long frameNumber, long offset, ref int sequence, ref double timeStampInMS, ref string ioValues)
        {
            return _recordMediumInf.getSyncFramePtr(camera,ref frameNumber, offset, ref sequence, ref timeStampInMS, ref ioValues);
        }

        public int getRecordInformationFromModule(int camera, ref RecordInformation recordInfo)
        {
            return _recordMediumInf.getRecordInformation(camera, ref recordInfo);
        }

        public int getRecordSequenceInformationFromModule(int camera, int sequence, ref long frameCount, ref long triggerOnFrame, ref double triggerTimestampInMS)
        {
            return _recordMediumInf.getRecordSequenceInformation(camera, sequence, ref frameCount, ref triggerOnFrame, ref triggerTimestampInMS);
        }

        public int getRecordCameraCountInModule()
        {
            // Guarded like the device counters: reports 0 cameras when no recorder is selected.
            if(_recordMediumInf == null) return 0;
            return _recordMediumInf.getRecordCameraCount();
        }

        public string getRecordingStateFromModule(int camera, ref long numberOfImages, ref long lostFrames, ref int bufferStatus, ref int currentSequence, ref bool recordFinished)
        {
            return _recordMediumInf.getRecordingState(camera, ref numberOfImages, ref lostFrames, ref bufferStatus, ref currentSequence, ref recordFinished);
        }

        /// <summary>
        /// From here on, each block-transfer call passes its arguments unchanged to the active
        /// recorder, so results depend entirely on which recorder setRecordMedium or
        /// openRecordMediumInModule selected.
        /// </summary>
        public bool isBlockTransferSupportedByModule(int camera, ref int maxFramesInBlock, ref int numberOfBuffers)
        {
            return _recordMediumInf.isBlockTransferSupported(camera, ref maxFramesInBlock, ref numberOfBuffers);
        }

        public int startBlockTransferModeInModule(int camera)
        {
            return _recordMediumInf.startFrameBlockTransfer(camera);
        }

        public int stopBlockTransferModeInModule(int camera)
        {
            return _recordMediumInf.stopFrameBlockTransfer(camera);
        }

        public int getRecordedFrameBlockFromModule(int camera, int bufferID, int sequence, long startFrame, long numberOfFrames)
        {
            return _recordMediumInf.getFrameBlock(camera, bufferID, sequence, startFrame, numberOfFrames);
        }

        public int abortBlockRequestInModule(int camera)
        {
            return _recordMediumInf.abortBlockRequest(camera);
        }

        public IntPtr getRecordedFrameBlockResultFromModule(int camera, int bufferID, ref long numberOfFrames, ref int result)
        {
            return _recordMediumInf.getFrameBlockResult(camera, bufferID, ref numberOfFrames, ref result);
        }

        public int getRecordedFrameBlockInfoFromModule(int camera, int bufferID, int frame, ref double timeStampInMS, ref string ioValues)
        {
            return _recordMediumInf.getFrameBlockInfo(camera, bufferID, frame, ref timeStampInMS, ref ioValues);
        }

        public int getInfoControlFromModule(DeviceInfoArgs args, ref UserControl infoHeader, ref int infoHeaderHeight, ref UserControl infoControl, ref int infoControlHeight)
        {
            
            // The ref controls and heights come back from the active recorder, so the info panel
            // shown depends on which medium is selected.
            return _recordMediumInf.getInfoControl(args, ref infoHeader, ref infoHeaderHeight, ref infoControl,ref infoControlHeight);
        }

        public int updateAnnotationInModule(int camera, string annotation)
        {
            return _recordMediumInf.updateAnnotation(camera, annotation);
        }

        public void updateUserInterfaceInModule(DeviceInfoArgs args)
        {
            _recordMediumInf.updateUserInterface(args);
        }
    }
}
