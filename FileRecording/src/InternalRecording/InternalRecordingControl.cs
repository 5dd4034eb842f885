/*
 * Drives a list of camera plugins through record mode, reports their progress, and afterwards
 * reads recorded frames back, keeping frames from several cameras aligned on their trigger frames.
 * Devices are appended to a position-indexed list and subscribed to their stop notification.
 * Removing a device leaves a null slot, so the other positions keep their meaning until
 * getRecordCameraCount compacts the list. startRecording arms every device, and once every active
 * device has reported a stop, the stop event is raised. Before frames are read,
 * getRecordInformation must run for each camera, because it builds the per-camera start/end and
 * trigger tables that getFramePointer and getSyncFramePtr index into.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Controls;
using System.Windows;
using RecordingModule;
using PluginInterface;
using System.Linq;

namespace InternalRecording
{
    /// <summary>
    /// Internal Camera Recording plugin for the camera control recording module.
    /// </summary>
    public class InternalRecordingControl : IRecordingInterface
    {
        #region Events

        /// <summary>
        /// Raised from the stop handler once all active devices have reported a stop, and by
        /// stopByMainApp on a worker task with a null sender.
        /// </summary>
        public event EventHandler<StopEventArgs> stop;
        public event EventHandler<DisableArgs> disableUIControl;
        public event EventHandler<EventArgs> invalidateCurrentRecordMedium;
        public event EventHandler<ImageBLITZOnFile> showImageBLITZOnFile;
        #endregion

        #region Private Members

        /// <summary>
        /// Indexed by camera position. A removed device leaves null at its position rather than
        /// shifting later devices, so every lookup below checks for null.
        /// </summary>
        private List<ICameraPlugin> _recordDevices = new List<ICameraPlugin>();
        /// <summary>
        /// Plugin IDs that reported a stop since the last startRecording. getRecordingState uses it
        /// to answer "finished" without asking the device.
        /// </summary>
        private List<int> _stoppedDevices = new List<int>();
        /// <summary>
        /// Static, so it is shared by all instances. Only the stop handler takes it.
        /// </summary>
        private static readonly object _locker = new object();
        /// <summary>
        /// Time of the most recent start call. MinValue means recording never started, which
        /// getRecordInformation reports as "Unknown".
        /// </summary>
        private DateTime _startTime = DateTime.MinValue;
        /// <summary>
        /// Set by getFramePointer from the master camera and read by getSyncFramePtr, so the master
        /// frame must be fetched before synchronized frames.
        /// </summary>
        private int _currentSelectedMasterSequence;
        /// <summary>
        /// Distance of the requested master frame from its sequence's trigger frame, for example
        /// frame 120 with trigger 99 gives 21.
        /// </summary>
        private long _currentMasterTriggerOffset;
        /// <summary>
        /// Keyed by camera position. Each value is a flat list of start and end frames: sequence s
        /// has its start at index 2s and its end at 2s+1.
        /// </summary>
        private Hashtable _recordedStartAndEndFrame = new Hashtable();
        /// <summary>
        /// Keyed by camera position. Each value lists the zero-based absolute trigger frame of each
        /// sequence.
        /// </summary>
        private Hashtable _recordedTriggerFrame = new Hashtable();
        private int _numberOfStopEvents;
        /// <summary>
        /// These display strings stay empty if the resource lookup in the constructor fails.
        /// </summary>
        private string RECORD_FINISHED = "";
        private string RECORDING_MESSAGE = "";
        private string SEQUENCE_MESSAGE = "";
        private string IMAGE_MESSAGE = "";
        private string CANT_STOP_RECORD_MODE = "";
        private string ERROR_STRING = "";
        /// <summary>
        /// True between a startRecording that left at least one device and the next stopRecording.
        /// It gates the stop handler, the state text and the preview images.
        /// </summary>
        private bool _recordingStarted;
        private RecModule _recModule;

        public delegate int StopRecordingOnDeviceDelegate(int device, RecordStopMode mode);
        #endregion

        public InternalRecordingControl(RecModule recModule)
        {

            _recModule = recModule;

            try
            {
                // FindResource throws on a missing key. The catch then leaves that string and
                // every later one empty instead of failing construction.
                RECORD_FINISHED = (string)(Application.Current.FindResource("Dict_InternalRecording_RecordFinished"));
                RECORDING_MESSAGE = (string)(Application.Current.FindResource("Dict_InternalRecording_RecordingMsg"));
                SEQUENCE_MESSAGE = (string)(Application.Current.FindResource("Dict_InternalRecording_RecordingSequenceMsg"));
                IMAGE_MESSAGE = (string)(Application.Current.FindResource("Dict_InternalRecording_RecordingImagesMsg"));
                CANT_STOP_RECORD_MODE = (string)(Application.Current.FindResource("Dict_RecordingMsgBox_CANT_STOP_RECORD_MODE"));
                ERROR_STRING = (string)(Application.Current.FindResource("Dict_MsgBoxError"));
            }
            catch (Exception)
            {
            }
        }

        #region IRecordingInterface Members

        public void updateRecordTimeDepends(RecordTimeDependsArgs args)
        {
        }

        public int updateAnnotation(int camera, string value)
        {
            return 0;
        }

        public int getInfoControl(DeviceInfoArgs args, ref UserControl infoHeader,
            ref int infoHeaderHeight, ref UserControl infoControl, ref int infoControlHeight)
        {
            if (_recordDevices == null) { return 0; }
            // Forwards only for an occupied position inside the list. The result is 0 whether or
            // not anything was filled in.
            if (args.deviceNumber < _recordDevices.Count && _recordDevices[args.deviceNumber] != null)
            {
                _recordDevices[args.deviceNumber].getInfoControl(ref infoHeader, ref infoHeaderHeight,
                    ref infoControl, ref infoControlHeight);
            }
            return 0;
        }

        public void enableUserControl(bool value)
        {
        }

        public UserControl getUserControl()
        {
            return null;
        }

        public void addRecordingDevice(ICameraPlugin plugin)
        {
            // The list index at which the plugin lands becomes its camera position for every other
            // method.
            _recordDevices.Add(plugin);
            plugin.recordingStopped += new EventHandler<EventArgs>(plugin_recordingStopped);
            plugin.dataAvailable += new EventHandler<DataAvailableArgs>(plugin_dataAvailable);
        }

        public void removeRecordingDevice(ICameraPlugin plugin)
        {
            // Nulls every slot holding this plugin instead of removing it, so the positions of the
            // other cameras do not change.
            for (int c = 0; c < _recordDevices.Count; c++)
            {
                if (_recordDevices[c] == plugin)
                    _recordDevices[c] = null;
            }
            if (plugin != null)
            {
                // Unsubscribing with a fresh delegate works because delegates compare equal by
                // target and method.
                plugin.recordingStopped -= new EventHandler<EventArgs>(plugin_recordingStopped);
                plugin.dataAvailable -= new EventHandler<DataAvailableArgs>(plugin_dataAvailable);
            }
        }

        /// <summary>
        /// Besides unsubscribing and emptying the list, this drops the frame tables, so frame
        /// queries need getRecordInformation again.
        /// </summary>
        public void clearAllRecordDevices()
        {
            for (int c = 0; c < _recordDevices.Count; c++)
            {
                if (_recordDevices[c] != null)
                {
                    _recordDevices[c].recordingStopped -= new EventHandler<EventArgs>(plugin_recordingStopped);
                    _recordDevices[c].dataAvailable -= new EventHandler<DataAvailableArgs>(plugin_dataAvailable);
                }

            }
            _recordedTriggerFrame.Clear();
            _recordedStartAndEndFrame.Clear();
            _recordDevices.Clear();
        }

        /// <summary>
        /// Event itself is not used because frame index query uses better getFramePointer(iFrameNr,...)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void plugin_dataAvailable(object sender, DataAvailableArgs e)
        {

        }

        void plugin_recordingStopped(object sender, EventArgs e)
        {
            // Plugins may report from their own threads, and the lock serializes the counter and
            // the stopped list.
            lock (_locker)
            {
                // Reports arriving while not recording are ignored and not counted. This includes
                // reports caused by stopRecording, which clears the flag first.
                if (_recordingStarted == true)
                {
                    _numberOfStopEvents++;
                    if (sender != null && sender is ICameraPlugin)
                    {
                        int stoppedID = ((ICameraPlugin)sender).getPluginID();
                        _stoppedDevices.Add(stoppedID);
                        for (int c = 0; c < _recordDevices.Count(); c++)
                        {
                            if (_recordDevices[c] != null && _recordDevices[c].getPluginID() == stoppedID)
                            {
                                _recModule.getDisplay(_recordDevices[c]).SetDisplayWndInfo(RECORD_FINISHED);
                            }
                        }
                    }
                    // The target is the current count of non-null devices. For example, with three
                    // active devices the third report makes 3 == 3 and the stop event fires with
                    // false.
                    if (_numberOfStopEvents == getNumberOfActiveDevices())
                    {
                        stop(this, new StopEventArgs(false));
                    }
                }
            }
        }

        public int getRecordingDevicesCount()
        {
            return _recordDevices.Count;
        }

        public int getNumberOfActiveDevices()
        {
            int actives = 0;
            for (int d = 0; d < _recordDevices.Count; d++)
            {
                if (_recordDevices[d] != null) { actives++; }
            }
            return actives;
        }

        /// <summary>
        /// Checks are made in order. An empty slot gives empty text, and a stopped device sets
        /// recordFinished and gives the finished text. Otherwise the device is queried: -1 images
        /// gives the plain recording text, and a real sequence number gives the sequence and image
        /// count (for example, sequence 2 with 150 images reads "&lt;recording&gt; &lt;sequence&gt;
        /// 2 &lt;images&gt; 150").
        /// </summary>
        public String getRecordingState(int camera, ref long numberOfImages, ref long lostFrames, ref int bufferStatus,
              ref int currentSequence, ref bool recordFinished)
        {
            if (_recordingStarted)
            {
                if (_recordDevices[camera] == null)
                {
                    return String.Empty;
                }
                if (_stoppedDevices.Contains(_recordDevices[camera].getPluginID()))
                {
                    recordFinished = true;
                    return RECORD_FINISHED;
                }
                _recordDevices[camera].getRecordingState(ref numberOfImages, ref lostFrames, ref bufferStatus, ref currentSequence);
                if (numberOfImages == -1)
                {
                    return RECORDING_MESSAGE;
                }
                if (currentSequence != -1)
                {
                    return RECORDING_MESSAGE + " " + SEQUENCE_MESSAGE + " " + currentSequence.ToString() +
                        " " + IMAGE_MESSAGE + " " + numberOfImages.ToString();
                }
                // With no sequence reported, the caller sees sequence 0 and either an image count
                // or "..." when no images have arrived yet.
                currentSequence = 0;
                if (numberOfImages > 0)
                {
                    return RECORDING_MESSAGE + " " + IMAGE_MESSAGE + " " + numberOfImages.ToString();
                }
                else
                {
                    return RECORDING_MESSAGE + " " + IMAGE_MESSAGE + " " + "...";
                }
            }
            return String.Empty;
        }

        public void updateUserInterface(DeviceInfoArgs args)
        {
        }

        /// <summary>
        /// Returns null for a position past the end or for an emptied slot.
        /// </summary>
        public ICameraPlugin getRecordingDeviceAtPosition(int position)
        {
            if (position >= _recordDevices.Count)
            {
                return null;
            }
            if (_recordDevices[position] == null)
            {
                return null;
            }
            return _recordDevices[position];
        }

        /// <summary>
        /// Returns -1 for a position past the end or for an emptied slot.
        /// </summary>
        public int getRecordingDeviceID(int position)
        {
            if (position >= _recordDevices.Count)
            {
                return -1;
            }
            if (_recordDevices[position] == null)
            {
                return -1;
            }
            return _recordDevices[position].getPluginID();
        }

        private const int MAX_NUMBER_OF_DEVICES = 4;

        public int getMaximumAllowedNumberOfDevices()
        {
            return MAX_NUMBER_OF_DEVICES;
        }

        /// <summary>
        /// Resets stop tracking, then arms every occupied slot. A device that returns a nonzero
        /// error is removed (its slot nulled and its events unsubscribed), and its position is
        /// added to errorDevices.
        /// </summary>
        public int startRecording(List<int> errorDevices)
        {
            _numberOfStopEvents = 0;
            _stoppedDevices.Clear();
            for (int c = 0; c < _recordDevices.Count(); c++)
            {
                if (_recordDevices[c] == null) { continue; }
                // Overwritten on each iteration, so the stored start time is taken just before the
                // last occupied device is armed.
                _startTime = DateTime.Now;
                int error = _recordDevices[c].startRecordMode();
                if (error != 0)
                {
                    removeRecordingDevice(_recordDevices[c]);
                    errorDevices.Add(c);
                }
            }
            int aktiveDevices = getNumberOfActiveDevices();
            // If no device remains, the method returns -1 and leaves the recording flag unchanged.
            if (aktiveDevices == 0) { return -1; }
            // The flag is set only after the loop, so stop reports during arming are ignored by
            // the handler.
            _recordingStarted = true;
            return 0;
        }

        /// <summary>
        /// Shows an error box on a nonzero code and returns that code. In STOP mode it runs on
        /// worker tasks, one per device.
        /// </summary>
        public int stopRecordingOnDevice(int device, RecordStopMode mode)
        {
            int error = _recordDevices[device].stopRecordMode(mode);
            if (error != 0)
            {
                MessageBox.Show(CANT_STOP_RECORD_MODE, ERROR_STRING + " " + error.ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return error;
        }

        /// <summary>
        /// Clears the flag before stopping, so device stop reports caused by this call do not raise
        /// the stop event again. A mode other than the three handled here only clears the flag.
        /// </summary>
        public void stopRecording(RecordStopMode mode)
        {
            _recordingStarted = false;
            if (mode == RecordStopMode.STOP)
            {
                List<WaitHandle> waitHandles = new List<WaitHandle>();
                for (int c = 0; c < _recordDevices.Count(); c++)
                {
                    if (_recordDevices[c] != null)
                    {
                        StopRecordingOnDeviceDelegate dele = new StopRecordingOnDeviceDelegate(stopRecordingOnDevice);
                        // A fresh copy per iteration so each lambda captures its own position, not
                        // the loop variable's final value.
                        int device = c;
                        // Task implements IAsyncResult, and its wait handle is signaled when the
                        // device's stop call completes.
                        IAsyncResult async = System.Threading.Tasks.Task.Run(() => dele(device, mode));
                        waitHandles.Add(async.AsyncWaitHandle);
                    }
                }
                if (waitHandles.Count > 0)
                {
                    // Blocks until every device has finished stopping, so the method returns only
                    // after all stop calls have run in parallel.
                    WaitHandle.WaitAll(waitHandles.ToArray());
                }
            }
            else
            {
                if (mode == RecordStopMode.ABORT)
                {
                    // Abort stops devices one after another and then unsubscribes and forgets all
                    // of them.
                    for (int c = 0; c < _recordDevices.Count(); c++)
                    {
                        if (_recordDevices[c] != null)
                        {
                            int error = _recordDevices[c].stopRecordMode(mode);
                            if (error != 0)
                            {
                                MessageBox.Show(CANT_STOP_RECORD_MODE, ERROR_STRING + " " + error.ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                        }
                    }
                    clearAllRecordDevices();
                }
                else
                {
                    if (mode == RecordStopMode.STOP_BY_SOFTWARE_TRIGGER)
                    {
                        stopByMainApp();
                    }
                }
            }
        }

        /// <summary>
        /// Returns a preview image only while recording and for an occupied slot. Otherwise it
        /// returns a zero pointer.
        /// </summary>
        public IntPtr getRecordPreviewImage(int camera, ref int triggerResult, ref string ioValues)
        {
            if (_recordDevices[camera] == null)
            {
                return IntPtr.Zero;
            }
            if (_recordingStarted)
            {
                return _recordDevices[camera].getRecordPreviewImage(ref triggerResult, ref ioValues);
            }
            return IntPtr.Zero;
        }

        public int openRecordMedium(List<string> filenames)
        {
            return 0;
        }

        public int getLastRecordMedium(List<string> filenames)
        {
            return 0;
        }

        public int closeRecordMedium()
        {
            return 0;
        }

        public int deleteRecordMedium()
        {
            return 0;
        }

        /// <summary>
        /// Reads the master camera's frame and then remembers its sequence and its offset from that
        /// sequence's trigger frame for getSyncFramePtr. The trigger table for masterCamera must
        /// already exist from getRecordInformation.
        /// </summary>
        public IntPtr getFramePointer(long iFrameNr, ref int sequence, ref double timeStampInMS,
            ref string ioValues, int masterCamera, bool synchronize)
        {
            if (masterCamera > (_recordDevices.Count - 1))
            {
                return IntPtr.Zero;
            }
            if (_recordDevices[masterCamera] == null)
            {
                return IntPtr.Zero;
            }
            IntPtr buffer = IntPtr.Zero;
            if (_recordDevices.Count != 0)
            {
                buffer = _recordDevices[masterCamera].getRecordedFrame(iFrameNr, ref sequence, ref timeStampInMS, ref ioValues);
            }
            _currentSelectedMasterSequence = sequence;
            _currentMasterTriggerOffset = iFrameNr - ((List<long>)_recordedTriggerFrame[masterCamera])[sequence];
            return buffer;
        }

        /// <summary>
        /// Aligns another camera to the master. It uses the master's sequence, or this camera's
        /// last sequence if it has fewer. The target frame is that sequence's trigger frame plus
        /// the master offset plus offset, clamped to the sequence's start and end.
        /// </summary>
        public IntPtr getSyncFramePtr(int camera, ref long frameNumber, long offset, ref int sequence,
            ref double timeStampInMS, ref string ioValues)
        {
            if (camera > (_recordDevices.Count - 1))
            {
                return IntPtr.Zero;
            }
            if (_recordDevices[camera] == null)
            {
                return IntPtr.Zero;
            }
            if (_currentSelectedMasterSequence > ((List<long>)_recordedTriggerFrame[camera]).Count - 1)
            {
                sequence = ((List<long>)_recordedTriggerFrame[camera]).Count - 1;
            }
            else
            {
                sequence = _currentSelectedMasterSequence;
            }

            // Example: trigger 49, master offset 21 and offset 0 give 70. If the sequence ends at
            // 60, the clamp below sets 60, and the caller sees the clamped number through the ref
            // parameter.
            frameNumber = ((List<long>)_recordedTriggerFrame[camera])[sequence] + _currentMasterTriggerOffset + offset;
            if (frameNumber < ((List<long>)_recordedStartAndEndFrame[camera])[sequence * 2])
            {
                frameNumber = ((List<long>)_recordedStartAndEndFrame[camera])[sequence * 2];
            }
            else
            {
                if (frameNumber > ((List<long>)_recordedStartAndEndFrame[camera])[(sequence * 2) + 1])
                {
                    frameNumber = ((List<long>)_recordedStartAndEndFrame[camera])[(sequence * 2) + 1];
                }
            }
            if (_recordDevices.Count != 0)
            {
                return _recordDevices[camera].getRecordedFrame(frameNumber, ref sequence, ref timeStampInMS, ref ioValues);
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Fills recordInfo from the plugin, stamps the start time in the general date/time format,
        /// then rebuilds this camera's start/end and trigger tables used by the frame-alignment
        /// methods.
        /// </summary>
        public int getRecordInformation(int camera, ref RecordInformation recordInfo)
        {
            if (camera >= _recordDevices.Count)
            {
                return -1;
            }
            if (_recordDevices[camera] == null)
            {
                return -1;
            }
            _recordDevices[camera].getRecordedFileInformation(ref recordInfo);
            string startTime = "";
            if (_startTime != DateTime.MinValue)
            {
                startTime = String.Format("{0:G}", _startTime);
            }
            else
            {
                startTime = "Unknown";
            }
            recordInfo.recordStartTime = startTime;
            List<long> startAndEndList = null;
            List<long> triggerFramesList = null;
            if (recordInfo.numberOfSequences > 1)
            {
                startAndEndList = new List<long>(recordInfo.startAndEndFrameInSequence);
                triggerFramesList = new List<long>();
                for (int c = 0; c < recordInfo.numberOfSequences; c++)
                {
                    // Converts the one-based trigger index within a sequence to an absolute
                    // zero-based frame. For example, sequence start 200 and trigger 50 give 249.
                    triggerFramesList.Add(recordInfo.startAndEndFrameInSequence[c * 2] +
                        recordInfo.sequenceInfo[c].triggerOnFrameInSequence - 1);
                }
            }
            else
            {
                // A single sequence spans 0 to numberOfImages-1. For example, 1000 images with
                // trigger 500 give [0, 999] and trigger frame 499.
                startAndEndList = new List<long>();
                startAndEndList.Add(0);
                startAndEndList.Add(recordInfo.numberOfImages - 1);
                triggerFramesList = new List<long>();
                triggerFramesList.Add(recordInfo.triggerOnFrame - 1);
            }
            // Replaces any earlier table for this camera, so calling this again after a new
            // recording refreshes the alignment data.
            if (_recordedStartAndEndFrame.Contains(camera))
            {
                _recordedStartAndEndFrame[camera] = startAndEndList;
            }
            else
            {
                _recordedStartAndEndFrame.Add(camera, startAndEndList);
            }
            if (_recordedTriggerFrame.Contains(camera))
            {
                _recordedTriggerFrame[camera] = triggerFramesList;
            }
            else
            {
                _recordedTriggerFrame.Add(camera, triggerFramesList);
            }
            return 0;
        }

        public int getRecordSequenceInformation(int camera, int sequence,
            ref long frameCount, ref long triggerOnFrame, ref double triggerTimestampInMS)
        {
            return _recordDevices[camera].getRecordedSequenceInformation(sequence, ref frameCount,
                ref triggerOnFrame, ref triggerTimestampInMS);
        }

        /// <summary>
        /// Compacts the list by dropping emptied slots, so positions after a removed device shift
        /// down by one. The frame tables keep their old keys until getRecordInformation runs again.
        /// </summary>
        public int getRecordCameraCount()
        {
            List<ICameraPlugin> recDev = new List<ICameraPlugin>();
            for (int c = 0; c < _recordDevices.Count; c++)
            {
                if (_recordDevices[c] != null)
                {
                    recDev.Add(_recordDevices[c]);
                }
            }
            _recordDevices.Clear();
            _recordDevices = recDev;
            return _recordDevices.Count;
        }

        public void stopByMainApp()
        {
            // Raises stop on a thread-pool task, so the caller does not wait for the handlers.
            System.Threading.Tasks.Task.Run(() => stop(null, new StopEventArgs(false)));
        }

        public void disableControl(DisableArgs args)
        {
            disableUIControl(null, args);
        }

        /// <summary>
        /// This and the block-transfer methods below pass straight through to the plugin at the
        /// given position. The caller must pass an occupied position inside the list.
        /// </summary>
        public bool isBlockTransferSupported(int camera, ref int maxNumberOfFrames, ref int numberOfBuffers)
        {
            return _recordDevices[camera].supportsBlockTransfer(ref maxNumberOfFrames, ref numberOfBuffers);
        }

        public int startFrameBlockTransfer(int camera)
        {
            return _recordDevices[camera].startBlockTransferMode();
        }

        public int stopFrameBlockTransfer(int camera)
        {
            return _recordDevices[camera].stopBlockTransferMode();
        }

        public int getFrameBlock(int camera, int bufferID, int sequence,
            long startFrame, long numberOfFrames)
        {
            return _recordDevices[camera].getRecordedFrameBlock(bufferID, sequence,
                startFrame, numberOfFrames);
        }

        public IntPtr getFrameBlockResult(int camera, int bufferID,
            ref long numberOfFrames, ref int result)
        {
            return _recordDevices[camera].getRecordedFrameBlockResult(bufferID,
                ref numberOfFrames, ref result);
        }

        public int abortBlockRequest(int camera)
        {
            return _recordDevices[camera].abortBlockRequest();
        }

        public int getFrameBlockInfo(int camera, int bufferID, int frame,
            ref double timeStampInMS, ref string ioValues)
        {
            return _recordDevices[camera].getRecordedFrameBlockInfo(bufferID, frame, ref timeStampInMS, ref ioValues);
        }
        #endregion
    }
}
