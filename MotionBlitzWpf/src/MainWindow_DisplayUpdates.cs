/*
 * Receives frame callbacks from the recording module, the playback provider and the SD-card
 * importer, fetches or accepts native frame pointers, and draws them in the playback display
 * windows with an info line. Every update method takes the shared _thisLock with Monitor.TryEnter
 * and no timeout, so a callback that arrives while another update holds the lock drops that frame
 * instead of waiting. getImageInfoString builds all info lines except the SD one from the bit
 * flags in _appSettings.infoLineParameters. The rest of the partial class handles the camera
 * plugin's ROI control events, finds windows and devices by plugin ID, and switches edit mode,
 * moving the call onto the UI thread when needed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Threading;
using System.Linq;
using System.Timers;
using ExternalImageImporter;
using PluginInterface;
using DorleDor;
using MBApplicationControl;
using DisplayWindow;
using RecordingModule;
using SDCardImporter;
using System.Windows.Controls.Primitives;

namespace MotionBlitzWpf
{
    public partial class MainWindow : Window
    {
        #region  MEMBER VARIABLES

        #endregion

        #region THREAD-SAFE UPDATE CALLBACK METHODS

        // Called by the recording module to update a record preview.
        public void updateRecordDisplay(int camera, IntPtr data, long frameNumber, int sequence, double currentTimestamp, string currentIOValues)
        {
            // With no timeout, TryEnter returns false at once if another display update holds
            // _thisLock, and this frame is skipped; the finally block that releases the lock runs
            // only when the lock was taken.
            if (Monitor.TryEnter(_thisLock))
            {
                try
                {
                    // The check covers only _playbackWnd; the same camera index also selects the
                    // entry in _recInfo below.
                    if (camera < 0 || camera > _playbackWnd.Count - 1)
                        return;

                    // A null frame pointer leaves nothing to draw; returning inside the try still
                    // releases the lock through finally.
                    if (data == IntPtr.Zero)
                        return;

                    // With several sequences, the relative time is measured from the trigger of
                    // the sequence this frame belongs to, not from the recording-wide trigger. For
                    // example, if the sequence trigger is at 5000 ms and the frame is at 5012.5
                    // ms, the relative time is 12.5 ms.
                    if (_recInfo[camera].numberOfSequences > 1)
                    {
                        _playbackWnd[camera].SetInfoLineText(getImageInfoString(InfoStringMode.PLAYBACK, _recInfo[camera].recordStartTime, _recInfo[camera].sequenceInfo[sequence].triggerTimeStampInSequence,
                            currentTimestamp, _recInfo[camera].model, _recInfo[camera].cameraName, _recInfo[camera].manufacturer, _playbackWnd[camera].ImageSourceWidth, _playbackWnd[camera].ImageSourceHeight, 
                            _recInfo[camera].framerate, _recInfo[camera].shuttertime, frameNumber, currentIOValues, _currentSoftwareVersion, _playbackWnd[camera].IsQuadModeActive));
                        
                        // While an export is running, the application control's relative time is
                        // left unchanged; only the info line is updated.
                        if (!_exportRunningFlag)
                            _appControl.setRelativeTimestamp(currentTimestamp - _recInfo[camera].sequenceInfo[sequence].triggerTimeStampInSequence);
                    }
                    else
                    {
                        // A single-sequence recording uses the recording-wide timeStampTrigger as
                        // the reference for the relative time.
                        _playbackWnd[camera].SetInfoLineText(getImageInfoString(InfoStringMode.PLAYBACK, _recInfo[camera].recordStartTime, _recInfo[camera].timeStampTrigger,
                            currentTimestamp, _recInfo[camera].model, _recInfo[camera].cameraName, _recInfo[camera].manufacturer, _playbackWnd[camera].ImageSourceWidth, _playbackWnd[camera].ImageSourceHeight,
                            _recInfo[camera].framerate, _recInfo[camera].shuttertime, frameNumber, currentIOValues, _currentSoftwareVersion, _playbackWnd[camera].IsQuadModeActive));

                        if (!_exportRunningFlag)
                            _appControl.setRelativeTimestamp(currentTimestamp - _recInfo[camera].timeStampTrigger);
                    }

                    // The caller's pointer is passed straight to the window with the UPDATE_FRAME
                    // render type; this method does not read or own the frame memory.
                    _playbackWnd[camera].setPicture(data, (int)RenderTypes.UPDATE_FRAME);
                }
                finally
                {
                    Monitor.Exit(_thisLock);
                }
            }
        }

        // Called by the recprovider to update a preview within the Playback module or display
        public void updateAllRecordDisplays(long frame)
        {
            // Uses the same drop-if-busy locking as updateRecordDisplay, so a playback step that
            // arrives during another update is not drawn.
            if (Monitor.TryEnter(_thisLock))
            {
                try
                {
                    // With no playback windows there is nothing to update; the lock is still
                    // released through finally.
                    if (_playbackWnd.Count == 0)
                        return;

                    // Local variables
                    int sequencenumber = 0;
                    // sequencenumber, vTimeStamp and vIOString are ref outputs shared by the
                    // master read and every synchronized read, so each read overwrites them before
                    // that stream's info line uses them.
                    double vTimeStamp = 0;
                    string vIOString = "";

                    // Read the master image and timeStampInMS from the module
                    IntPtr[] cnt = new IntPtr[4] { IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero };

                    // cnt has four slots indexed by stream, which lines up with _recInfo and
                    // _playbackWnd. The master stream is read by the requested frame number; the
                    // other streams are read afterwards relative to it.
                    cnt[_recordMasterStream] = _recModule.getFramePointerFromModule(frame, ref sequencenumber, ref vTimeStamp, ref vIOString, _recordMasterStream, true);

                    // Display the info string for the main image
                    if (cnt[_recordMasterStream] != IntPtr.Zero)
                    {
                        // The reference trigger is chosen the same way as in updateRecordDisplay.
                        // Here the relative time is always sent, whether or not an export is
                        // running.
                        if (_recInfo[_recordMasterStream].numberOfSequences > 1)
                        {
                            _playbackWnd[_recordMasterStream].SetInfoLineText(getImageInfoString(InfoStringMode.PLAYBACK, _recInfo[_recordMasterStream].recordStartTime,
                                _recInfo[_recordMasterStream].sequenceInfo[sequencenumber].triggerTimeStampInSequence, vTimeStamp, _recInfo[_recordMasterStream].model, _recInfo[_recordMasterStream].cameraName,
                                _recInfo[_recordMasterStream].manufacturer, _playbackWnd[_recordMasterStream].ImageSourceWidth, _playbackWnd[_recordMasterStream].ImageSourceHeight, _recInfo[_recordMasterStream].framerate,
                                _recInfo[_recordMasterStream].shuttertime, frame, vIOString, _currentSoftwareVersion, _playbackWnd[_recordMasterStream].IsQuadModeActive));
                            // The relative time given to the application control comes only from
                            // the master stream; the other streams update only their own info
                            // lines.
                            _appControl.setRelativeTimestamp(vTimeStamp - _recInfo[_recordMasterStream].sequenceInfo[sequencenumber].triggerTimeStampInSequence);
                        }
                        else
                        {
                            _playbackWnd[_recordMasterStream].SetInfoLineText(getImageInfoString(InfoStringMode.PLAYBACK, _recInfo[_recordMasterStream].recordStartTime, _recInfo[_recordMasterStream].timeStampTrigger,
                                vTimeStamp, _recInfo[_recordMasterStream].model, _recInfo[_recordMasterStream].cameraName, _recInfo[_recordMasterStream].manufacturer, _playbackWnd[_recordMasterStream].ImageSourceWidth,
                                _playbackWnd[_recordMasterStream].ImageSourceHeight, _recInfo[_recordMasterStream].framerate, _recInfo[_recordMasterStream].shuttertime, frame, vIOString, _currentSoftwareVersion, 
                                _playbackWnd[_recordMasterStream].IsQuadModeActive));
                            _appControl.setRelativeTimestamp(vTimeStamp - _recInfo[_recordMasterStream].timeStampTrigger);
                        }
                    }

                    // framenr receives the frame number the module resolves for each synchronized
                    // stream, and that number, not the requested frame, is shown in the stream's
                    // info line.
                    long framenr = 0;

                    // Read images from recPlayback
                    for (int i = 0; i < _recInfo.Count; i++)
                    {
                        // The master stream was already read above, so it is skipped here to avoid
                        // a second fetch.
                        if (i != _recordMasterStream)
                        {
                            // A stream with no entry in _playbackParams stays enabled with a zero
                            // offset.
                            bool isEnabled = true;
                            long offset = 0;

                            if (_playbackParams.ContainsKey(_recInfo[i].pluginID))
                            {
                                // The as cast yields null for an entry of another type, so the
                                // defaults above remain in that case.
                                PLAYBACK_PARAMS val = _playbackParams[_recInfo[i].pluginID] as PLAYBACK_PARAMS;

                                if (val != null)
                                {
                                    isEnabled = val._isEnabled;
                                    offset = val._offset;
                                }
                            }

                            if (isEnabled)
                            {
                                // framenr, sequencenumber, vTimeStamp and vIOString are passed by
                                // ref and hold this stream's values after the call; offset shifts
                                // the stream against the master.
                                cnt[i] = _recModule.getSyncFramePtrFromModule(i, ref framenr, offset, ref sequencenumber, ref vTimeStamp, ref vIOString);

                                if (cnt[i] != IntPtr.Zero)
                                {
                                    // sequencenumber now holds the value returned for this stream,
                                    // so the sequence trigger is looked up per stream.
                                    if (_recInfo[i].numberOfSequences > 1)
                                    {
                                        _playbackWnd[i].SetInfoLineText(getImageInfoString(InfoStringMode.PLAYBACK, _recInfo[i].recordStartTime, _recInfo[i].sequenceInfo[sequencenumber].triggerTimeStampInSequence,
                                            vTimeStamp, _recInfo[i].model, _recInfo[i].cameraName, _recInfo[i].manufacturer, _playbackWnd[i].ImageSourceWidth, _playbackWnd[i].ImageSourceHeight,
                                            _recInfo[i].framerate, _recInfo[i].shuttertime, framenr, vIOString, _currentSoftwareVersion, _playbackWnd[i].IsQuadModeActive));
                                    }
                                    else
                                    {
                                        _playbackWnd[i].SetInfoLineText(getImageInfoString(InfoStringMode.PLAYBACK, _recInfo[i].recordStartTime, _recInfo[i].timeStampTrigger,
                                            vTimeStamp, _recInfo[i].model, _recInfo[i].cameraName, _recInfo[i].manufacturer, _playbackWnd[i].ImageSourceWidth, _playbackWnd[i].ImageSourceHeight,
                                            _recInfo[i].framerate, _recInfo[i].shuttertime, framenr, vIOString, _currentSoftwareVersion, _playbackWnd[i].IsQuadModeActive));
                                    }
                                }
                            }
                        }
                    }

                    // Draw images
                    for (int i = 0; i < _recInfo.Count; i++)
                    {
                        // Drawing runs as a second pass, after all info lines are set, and reads
                        // the enabled flag again. Slots of disabled or unread streams stay
                        // IntPtr.Zero and are skipped.
                        bool isEnabled = true;

                        if (_playbackParams.ContainsKey(_recInfo[i].pluginID))
                        {
                            PLAYBACK_PARAMS val = _playbackParams[_recInfo[i].pluginID] as PLAYBACK_PARAMS;

                            if (val != null)
                            {
                                isEnabled = val._isEnabled;
                            }
                        }

                        if (isEnabled && cnt[i] != IntPtr.Zero)
                        {
                            _playbackWnd[i].setPicture(cnt[i], (int)RenderTypes.UPDATE_FRAME);
                        }
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    // The empty catch above swallows any failure during the update, and this
                    // finally releases the lock in every case.
                    Monitor.Exit(_thisLock);
                }
            }
        }

        // Called by the playback provider to update an external image display module
        public void displayExternalImageFromFile(long frame, int file)
        {
            // Both branches below release the lock in their own finally block, so each path that
            // takes the lock also frees it.
            if (Monitor.TryEnter(_thisLock))
            {
                // A file value of -1 refreshes every external image; any other value refreshes
                // only that index.
                if (file == -1)
                {
                    try
                    {
                        for (int i = 0; i < _externalImageInfoList.Count; i++)
                        {
                            // Entries missing from _playbackParams, or not of type
                            // PLAYBACK_PARAMS, count as enabled with no offset.
                            long offset = 0;
                            bool isEnabled = true;

                            if (_playbackParams.ContainsKey(_externalImageInfoList[i]._id))
                            {
                                PLAYBACK_PARAMS val = _playbackParams[_externalImageInfoList[i]._id] as PLAYBACK_PARAMS;

                                if (val != null)
                                {
                                    isEnabled = val._isEnabled;
                                    offset = val._offset;
                                }
                            }

                            // The offset moves the frame read from this file; for example, frame
                            // 100 with offset -5 reads image 95. A disabled entry keeps its
                            // previous pointer in _extImagePtrList.
                            if (isEnabled)
                                _extImagePtrList[i] = _externalImageInfoList[i].getImagePtr(frame + offset);
                        }

                        // Draw images
                        for (int i = 0; i < _externalImageInfoList.Count; i++)
                        {
                            // Second pass: draws after every pointer has been fetched, checking
                            // the enabled flag again.
                            bool isEnabled = true;

                            if (_playbackParams.ContainsKey(_externalImageInfoList[i]._id))
                            {
                                PLAYBACK_PARAMS val = _playbackParams[_externalImageInfoList[i]._id] as PLAYBACK_PARAMS;

                                if (val != null)
                                {
                                    isEnabled = val._isEnabled;
                                }
                            }

                            if (isEnabled)
                            {
                                // Window i shows external file i, so the two lists are kept in the
                                // same order.
                                _playbackWnd[i].setPicture(_extImagePtrList[i], (int)RenderTypes.UPDATE_FRAME);
                                // The title joins FILE_ID, the entry's id and the file name; the
                                // full path is passed as the second argument.
                                _playbackWnd[i].setWindowTitle(FILE_ID + " " + _externalImageInfoList[i]._id + "  " + _externalImageInfoList[i]._ffinfo.Name, _externalImageInfoList[i]._ffinfo.FullName);
                            }
                        }
                    }
                    catch
                    {
                    }
                    finally
                    {
                        Monitor.Exit(_thisLock);
                    }
                }
                else
                {
                    try
                    {
                        // file must be a valid index in both lists; an out-of-range value returns,
                        // and finally releases the lock.
                        if (file >= _externalImageInfoList.Count || file >= _playbackWnd.Count)
                            return;

                        long offset = 0;
                        bool isEnabled = true;

                        if (_playbackParams.ContainsKey(_externalImageInfoList[file]._id))
                        {
                            PLAYBACK_PARAMS val = _playbackParams[_externalImageInfoList[file]._id] as PLAYBACK_PARAMS;

                            if (val != null)
                            {
                                isEnabled = val._isEnabled;
                                offset = val._offset;
                            }
                        }

                        // The image pointer is fetched even for a disabled entry; only the drawing
                        // below depends on the flag.
                        IntPtr imgPtr = _externalImageInfoList[file].getImagePtr(frame + offset);

                        if (isEnabled)
                        {
                            _playbackWnd[file].setPicture(imgPtr, (int)RenderTypes.UPDATE_FRAME);
                            // The single-file path uses a different title text from the
                            // refresh-all path above.
                            _playbackWnd[file].setWindowTitle("External file: " + _externalImageInfoList[file]._ffinfo.Name, _externalImageInfoList[file]._ffinfo.FullName);
                        }
                    }
                    catch
                    {
                    }
                    finally
                    {
                        Monitor.Exit(_thisLock);
                    }
                }
            }
        }

        /// <summary>
        /// Shows one frame from the SD-card importer in the first playback window. The info line is
        /// built here from the importer's own fields instead of through getImageInfoString.
        /// </summary>
        public void displayExternalImageFromSD(long frame)
        {
            // Uses the same drop-if-busy lock as the other display callbacks.
            if (Monitor.TryEnter(_thisLock))
            {
                try
                {
                    // tickCount stays empty unless the frame lies inside one of the importer's
                    // sequences.
                    string tickCount = "";
                    string IOString = "";
                    long trigTick = 0;

                    // getFramePtr fills trigTick and IOString for the requested frame through its
                    // ref parameters.
                    IntPtr img = _sdImporter.getFramePtr(frame, ref trigTick, ref IOString);

                    // Returning here skips both the info line and the drawing for a frame the
                    // importer cannot supply.
                    if (img == IntPtr.Zero)
                        return;

                    for (int iRun = 0; iRun < _sdImporter.startAndEndFrameInSequence.Count; iRun += 2)
                    {
                        // startAndEndFrameInSequence holds start and end frames as consecutive
                        // pairs, so the loop steps by 2 and iRun / 2 is the sequence index. For
                        // example, with [0, 499, 500, 999] and frame 620, the match is at iRun 2,
                        // which is sequence 1.
                        if (frame >= _sdImporter.startAndEndFrameInSequence[iRun] && frame <= _sdImporter.startAndEndFrameInSequence[iRun + 1])
                        {
                            int index = iRun / 2;

                            // diff is the frame's tick count relative to its own sequence's
                            // trigger tick.
                            long diff = trigTick - _sdImporter.triggerTickCountInSequence[index];

                            // The outer string.Format has no arguments and returns the inner
                            // result unchanged. If diff * timerBasis / 1000 evaluates to 250, the
                            // text is "0250.0[ms]".
                            tickCount = string.Format(string.Format("{0:0000.0}[ms]", diff * _sdImporter.timerBasis / 1000), new object[0]);

                            _appControl.setRelativeTimestamp(diff * _sdImporter.timerBasis / 1000);
                        }
                    }

                    // Uses the same flag bits as getImageInfoString, but several fields have no SD
                    // source and add only a space or nothing.
                    string text = "";

                    // Start time
                    if ((_appSettings.infoLineParameters & 0x01) > 0)
                    {
                        text = text + " ";
                    }

                    // Tick count
                    if ((_appSettings.infoLineParameters & 0x02) > 0)
                    {
                        text = text + tickCount + " ";
                    }

                    // FrameNumber
                    if ((_appSettings.infoLineParameters & 0x04) > 0)
                    {
                        // The frame number is padded to nine digits; for example, 1234 becomes
                        // 000001234.
                        text = text + string.Format("{0:000000000}", frame) + " ";
                    }

                    // Camera Model
                    if ((_appSettings.infoLineParameters & 0x08) > 0)
                    {
                        // Fixed substrings are removed from the model name before it is shown.
                        text = text + _sdImporter.cameraModel.Replace("MotionBLITZ", "").Replace(" color", "") + " ";
                    }

                    // Manufacturer
                    if ((_appSettings.infoLineParameters & 0x10) > 0)
                    {
                        text = text + "";
                    }

                    // Camera Resolution
                    if ((_appSettings.infoLineParameters & 0x20) > 0)
                    {
                        // In quad mode the importer's width and height are doubled for display;
                        // for example, 640x480 is shown as 1280x960(Q).
                        if (_sdImporter.format.quadModeEnabled)
                            text = text + (_sdImporter.imageWidth * 2).ToString() + "x" + (_sdImporter.imageHeight * 2).ToString() + "(Q) ";
                        else
                            text = text + _sdImporter.imageWidth.ToString() + "x" + _sdImporter.imageHeight.ToString() + " ";
                    }

                    // Camera Framerate
                    if ((_appSettings.infoLineParameters & 0x40) > 0)
                    {
                        text = text + _sdImporter.framerate.ToString() + "fps ";
                    }

                    // Camera Shutter Time
                    if ((_appSettings.infoLineParameters & 0x80) > 0)
                    {
                        text = text + "";
                    }

                    // IOValues
                    if ((_appSettings.infoLineParameters & 0x100) > 0)
                    {
                        text = text + IOString;
                    }

                    // The SD import always writes to the first playback window.
                    _playbackWnd[0].SetInfoLineText(text);

                    _playbackWnd[0].setPicture(img, (int)RenderTypes.UPDATE_FRAME);
                }
                finally
                {
                    Monitor.Exit(_thisLock);
                }
            }
        }
        #endregion

        #region INFORMATION CREATOR
        /// <summary>
        /// Builds the info line as a sequence of space-terminated fields, each enabled by one bit
        /// of _appSettings.infoLineParameters, in a fixed order. LIVE and RECORD_PREVIEW produce
        /// the same fields. Playback also computes the frame's absolute time from startTime and its
        /// time relative to refTimeStamp.
        /// </summary>
        public string getImageInfoString(InfoStringMode mode, string startTime, double refTimeStamp, double timeStampInMS, string model,
            string name, string manufacturer, int width, int height, int framerate, int shuttertime, long frameNumber, string ios, string softwareVersion, bool quadMode)
        {
            // str collects the fields; timeStampStr is filled only in playback.
            string str = "";
            string[] iosValues;
            string timeStampStr = string.Empty;

            // Live view and record preview pass no frame time or number and return early from
            // these two branches, so the time computation further down runs only in playback.
            if (mode == InfoStringMode.LIVE)
            {
                // Start time
                if ((_appSettings.infoLineParameters & 0x01) > 0)
                {
                    str = str + startTime + " ";
                }

                // Timestamp of def frame
                if ((_appSettings.infoLineParameters & 0x02) > 0)
                {
                    // In live view the timestamp bit adds nothing, and the frame number bit below
                    // adds nothing either.
                    str = str + "";
                }
                // FrameNumber
                if ((_appSettings.infoLineParameters & 0x04) > 0)
                {
                    str = str + "";
                }

                // Camera Model
                if ((_appSettings.infoLineParameters & 0x08) > 0)
                {
                    str = str + model.Replace("MotionBLITZ", "").Replace(" color", "") + " ";
                }

                // Camera Name
                if ((_appSettings.infoLineParameters & 0x1000) > 0)
                {
                    // An empty camera name is left out, so no stray space is added.
                    if (name != string.Empty)
                        str = str + name + " ";
                }

                // Manufacturer
                if ((_appSettings.infoLineParameters & 0x10) > 0)
                {
                    // A fixed company suffix is removed from the manufacturer name.
                    str = str + manufacturer.Replace(" GmbH", "") + " ";
                }

                // Camera Resolution
                if ((_appSettings.infoLineParameters & 0x20) > 0)
                {
                    // Quad mode only adds the (Q) marker; width and height are shown as passed,
                    // unlike the SD path, which doubles them.
                    if (quadMode)
                        str = str + width.ToString() + "x" + height.ToString() + "(Q) ";
                    else
                        str = str + width.ToString() + "x" + height.ToString() + " ";
                }

                // Camera Framerate
                if ((_appSettings.infoLineParameters & 0x40) > 0)
                {
                    str = str + framerate.ToString() + "fps ";
                }

                // Camera Shutter Time
                if ((_appSettings.infoLineParameters & 0x80) > 0)
                {
                    // A shutter time of 0 is shown as AutoShutter; otherwise the value is in
                    // microseconds, so 500 gives "500µs ".
                    if (shuttertime == 0)
                        str = str + "AutoShutter ";
                    else
                        str = str + shuttertime.ToString() + "µs ";
                }

                // The IO section is parsed only if at least one of the four IO bits is set.
                if ((_appSettings.infoLineParameters & 0x100) > 0 || (_appSettings.infoLineParameters & 0x200) > 0 || (_appSettings.infoLineParameters & 0x800) > 0 || (_appSettings.infoLineParameters & 0x2000) > 0)
                {
                    if (ios != string.Empty)
                    {
                        // ios is a semicolon-separated list. A string without semicolons yields
                        // one field.
                        iosValues = ios.Split(new char[] { ';' });

                        // A single field is shown only under bit 0x100. Two to four fields match
                        // neither branch and show nothing.
                        if (iosValues.Count() == 1)
                        {
                            if ((_appSettings.infoLineParameters & 0x100) > 0)
                            {
                                str = str + iosValues[0] + " ";
                            }
                        }
                        else if (iosValues.Count() >= 5)
                        {
                            // With five or more fields, fields 0 and 2 follow bit 0x100, field 1
                            // follows 0x200, and field 3 follows 0x800. For example, "a;b;c;d;e"
                            // with only 0x100 set adds "a c ".
                            if ((_appSettings.infoLineParameters & 0x100) > 0 && iosValues[0] != string.Empty)
                                str = str + iosValues[0] + " ";

                            if ((_appSettings.infoLineParameters & 0x100) > 0 && iosValues[2] != string.Empty)
                                str = str + iosValues[2] + " ";

                            if ((_appSettings.infoLineParameters & 0x200) > 0 && iosValues[1] != string.Empty)
                                str = str + iosValues[1] + " ";

                            if ((_appSettings.infoLineParameters & 0x800) > 0 && iosValues[3] != string.Empty)
                                str = str + iosValues[3] + " ";

                            // Field 4 is shown only when the string has exactly six fields.
                            if ((_appSettings.infoLineParameters & 0x2000) > 0 && iosValues.Count() == 6 && iosValues[4] != string.Empty)
                                str = str + iosValues[4] + " ";
                        }
                    }
                }

                // Software version
                if ((_appSettings.infoLineParameters & 0x400) > 0)
                {
                    str = str + softwareVersion.ToString() + " ";
                }

                return str;
            }
            else if (mode == InfoStringMode.RECORD_PREVIEW)
            {
                // Start time
                if ((_appSettings.infoLineParameters & 0x01) > 0)
                {
                    // Record preview uses the same field order and rules as the live branch above.
                    str = str + startTime + " ";
                }

                // Timestamp of def frame
                if ((_appSettings.infoLineParameters & 0x02) > 0)
                {
                    str = str + "";
                }

                // FrameNumber
                if ((_appSettings.infoLineParameters & 0x04) > 0)
                {
                    str = str + "";
                }

                // Camera Model
                if ((_appSettings.infoLineParameters & 0x08) > 0)
                {
                    str = str + model.Replace("MotionBLITZ", "").Replace(" color", "") + " ";
                }

                // Camera Name
                if ((_appSettings.infoLineParameters & 0x1000) > 0)
                {
                    if (name != string.Empty)
                        str = str + name + " ";
                }

                // Manufacturer
                if ((_appSettings.infoLineParameters & 0x10) > 0)
                {
                    str = str + manufacturer.Replace(" GmbH", "") + " ";
                }

                // Camera Resolution
                if ((_appSettings.infoLineParameters & 0x20) > 0)
                {
                    if (quadMode)
                        str = str + width.ToString() + "x" + height.ToString() + "(Q) ";
                    else
                        str = str + width.ToString() + "x" + height.ToString() + " ";
                }

                // Camera Framerate
                if ((_appSettings.infoLineParameters & 0x40) > 0)
                {
                    str = str + framerate.ToString() + "fps ";
                }

                // Camera Shutter Time
                if ((_appSettings.infoLineParameters & 0x80) > 0)
                {
                    if (shuttertime == 0)
                        str = str + "AutoShutter ";
                    else
                        str = str + shuttertime.ToString() + "µs ";
                }

                if ((_appSettings.infoLineParameters & 0x100) > 0 || (_appSettings.infoLineParameters & 0x200) > 0 || (_appSettings.infoLineParameters & 0x800) > 0 || (_appSettings.infoLineParameters & 0x2000) > 0)
                {
                    if (ios != string.Empty)
                    {
                        iosValues = ios.Split(new char[] { ';' });

                        if (iosValues.Count() == 1)
                        {
                            if ((_appSettings.infoLineParameters & 0x100) > 0)
                            {
                                str = str + iosValues[0] + " ";
                            }
                        }
                        else if (iosValues.Count() >= 5)
                        {
                            if ((_appSettings.infoLineParameters & 0x100) > 0 && iosValues[0] != string.Empty)
                                str = str + iosValues[0] + " ";

                            if ((_appSettings.infoLineParameters & 0x100) > 0 && iosValues[2] != string.Empty)
                                str = str + iosValues[2] + " ";

                            if ((_appSettings.infoLineParameters & 0x200) > 0 && iosValues[1] != string.Empty)
                                str = str + iosValues[1] + " ";

                            if ((_appSettings.infoLineParameters & 0x800) > 0 && iosValues[3] != string.Empty)
                                str = str + iosValues[3] + " ";

                            if ((_appSettings.infoLineParameters & 0x2000) > 0 && iosValues.Count() == 6 && iosValues[4] != string.Empty)
                                str = str + iosValues[4] + " ";
                        }
                    }
                }

                // Software version
                if ((_appSettings.infoLineParameters & 0x400) > 0)
                {
                    str = str + softwareVersion.ToString() + " ";
                }

                return str;
            }

            // Only playback reaches this point; startTime is turned into the frame's absolute
            // time, or into an empty string when that fails.
            try
            {
                // A start time of "Unknown" becomes an empty field instead of being parsed.
                if (startTime != "Unknown")
                {
                    try
                    {
                        // TimeSpan ticks are 100 ns, so a millisecond is 10000 ticks; 1500 ms
                        // gives 15,000,000 ticks and moves the start time forward 1.5 s.
                        long bla = (long)(10000 * timeStampInMS);
                        // DateTime.Parse uses the current culture, and a string it cannot parse
                        // throws into the catch below.
                        DateTime oldTime = DateTime.Parse(startTime);
                        TimeSpan ts = new TimeSpan(bla);
                        oldTime = oldTime.Add(ts);
                        // The "G" format prints to whole seconds, so the milliseconds added above
                        // do not appear in this field.
                        startTime = string.Format("{0:G}", oldTime);
                    }
                    catch (Exception)
                    {
                        startTime = "";
                    }
                }
                else
                {
                    startTime = "";
                }
            }
            catch (Exception)
            {
                startTime = "";
            }

            // Summarize time
            // Different while playback or liveview
            if ((int)Application.Current.Properties["OperationMode"] == (int)MBConstants.SOFTWARE_MODI.CUBE)
            {
                // In the CUBE operation mode the relative time is shown as plain milliseconds with
                // one decimal. The sign is handled separately so that negative and positive values
                // keep the same width: 980 ms against a reference of 1000 ms gives "-0020.0[ms]".
                bool negative1 = false;
                double result1 = timeStampInMS - refTimeStamp;
                if (result1 < 0)
                {
                    negative1 = true;
                    result1 = -result1;
                }

                if (negative1)
                    timeStampStr = string.Format(string.Format("-{0:0000.0}[ms]", result1), new object[0]);
                else
                    timeStampStr = string.Format(string.Format(" {0:0000.0}[ms]", result1), new object[0]);
            }
            else
            {
                bool negative = false;

                // In other modes the magnitude of the relative time is split into hours, minutes,
                // seconds and milliseconds, with the sign added in front.
                double result = timeStampInMS - refTimeStamp;

                if (result < 0)
                {
                    negative = true;
                    result = -result;
                }

                // For example, 3723456.78 ms gives hours 1, minutes 2 and seconds 3, with 456.78
                // ms left over, which prints as " 01:02:03:456.78[HH:MM:SS:mm]".
                long hours = (long)result / 3600000;
                long minutes = ((long)result % 3600000) / 60000;
                long seconds = (((long)result % 3600000) % 60000) / 1000;
                // The milliseconds are computed on the double, not the truncated long, so
                // fractions of a millisecond are kept.
                double milliseconds = (((result % 3600000) % 60000) % 1000);

                if (negative)
                    timeStampStr = string.Format("-{0:00}:{1:00}:{2:00}:{3:000.00}[HH:MM:SS:mm]", hours, minutes, seconds, milliseconds);
                else
                    timeStampStr = string.Format(" {0:00}:{1:00}:{2:00}:{3:000.00}[HH:MM:SS:mm]", hours, minutes, seconds, milliseconds);

            }

            // Start time
            if ((_appSettings.infoLineParameters & 0x01) > 0)
            {
                str = str + startTime + " ";
            }

            // Timestamp of def frame
            if ((_appSettings.infoLineParameters & 0x02) > 0)
            {
                str = str + timeStampStr + " ";
            }

            // FrameNumber
            if ((_appSettings.infoLineParameters & 0x04) > 0)
            {
                // The frame number is padded to nine digits, as in the SD path.
                str = str + frameNumber.ToString("000000000") + " ";
            }

            // Camera Model
            if ((_appSettings.infoLineParameters & 0x08) > 0)
            {
                str = str + model.Replace("MotionBLITZ", "").Replace(" color", "") + " ";
            }


            // Camera Name
            if ((_appSettings.infoLineParameters & 0x1000) > 0)
            {
                if (name != string.Empty)
                    str = str + name + " ";
            }

            // Manufacturer
            if ((_appSettings.infoLineParameters & 0x10) > 0)
            {
                str = str + manufacturer.Replace(" GmbH", "") + " ";
            }

            // Camera Resolution
            if ((_appSettings.infoLineParameters & 0x20) > 0)
            {
                if (quadMode)
                    str = str + width.ToString() + "x" + height.ToString() + "(Q) ";
                else
                    str = str + width.ToString() + "x" + height.ToString() + " ";
            }

            // Camera Framerate
            if ((_appSettings.infoLineParameters & 0x40) > 0)
            {
                str = str + framerate.ToString() + "fps ";
            }

            // Camera Shutter Time
            if ((_appSettings.infoLineParameters & 0x80) > 0)
            {
                if (shuttertime == 0)
                    str = str + "AutoShutter ";
                else
                    str = str + shuttertime.ToString() + "µs ";
            }

            if ((_appSettings.infoLineParameters & 0x100) > 0 || (_appSettings.infoLineParameters & 0x200) > 0 || (_appSettings.infoLineParameters & 0x800) > 0 || (_appSettings.infoLineParameters & 0x2000) > 0)
            {
                if (ios != string.Empty)
                {
                    iosValues = ios.Split(new char[] { ';' });

                    if (iosValues.Count() == 1)
                    {
                        if ((_appSettings.infoLineParameters & 0x100) > 0)
                        {
                            str = str + iosValues[0] + " ";
                        }
                    }
                    else if (iosValues.Count() >= 5)
                    {
                        if ((_appSettings.infoLineParameters & 0x100) > 0 && iosValues[0] != string.Empty)
                            str = str + iosValues[0] + " ";
                        
                        if ((_appSettings.infoLineParameters & 0x100) > 0 && iosValues[2] != string.Empty)
                            str = str + iosValues[2] + " ";

                        if ((_appSettings.infoLineParameters & 0x200) > 0 && iosValues[1] != string.Empty)
                            str = str + iosValues[1] + " ";

                        if ((_appSettings.infoLineParameters & 0x800) > 0 && iosValues[3] != string.Empty)
                            str = str + iosValues[3] + " ";

                        // In playback, bit 0x2000 shows field 5 of a six-field string, not field 4
                        // as in the live and preview branches.
                        if ((_appSettings.infoLineParameters & 0x2000) > 0 && iosValues.Count() == 6 && iosValues[5] != string.Empty)
                            str = str + iosValues[5] + " ";

                        // Field 4 is added whenever _debugMode is set, independent of its own
                        // flag, but only inside the IO-bit check and only with five or more
                        // fields.
                        if (_debugMode && iosValues[4] != string.Empty)
                            str = str + iosValues[4] + " ";
                    }
                }
            }

            // Software version
            if ((_appSettings.infoLineParameters & 0x400) > 0)
            {
                // The software version is always the last field.
                str = str + softwareVersion.ToString() + " ";
            }

            return str;
        }
        #endregion

        #region OPERATION CONTROL
        /// <summary>
        /// Handles the camera plugin's ROI control events in four states: start, run, stop and
        /// center. While a state is handled, _roiControlActivatedFlag is set and the camera and
        /// application controls are disabled; the finally block undoes both for every state.
        /// Nothing happens unless dynCamControl reports a connection.
        /// </summary>
        private void dynCamControl_roiControlActivated(object sender, ROIArgs e)
        { 
            if (dynCamControl.isConnected())
            {
                try
                {
                    _roiControlActivatedFlag = true;
                    enableCameraControl(false);
                    enableAppControl(false);

                    // START stops any running mode, sets the camera to the full sensor size
                    // (offset 0, camWidth by camHeight) in ROI_ADJUST_MODE, and starts live view
                    // for this plugin only, so the ROI can be placed on the whole image.
                    if (e.state == (int)ROICHANGEAGENTSTATE.CHANGE_AGENT_START)
                    {
                        if (_progMode != ProgramModes.STOP)
                            stopCurrentRunningMode(false);

                        // The wait indicator is shown around setROI and hidden before live view
                        // starts.
                        startWaitingControl(PLEASE_WAIT_STRING);
                        int dx = 0;
                        int dy = 0;
                        int dwidth = e.camWidth;
                        int dheight = e.camHeight;
                        dynCamControl.setROI(ref dx, ref dy, ref dwidth, ref dheight, ROISetMode.ROI_ADJUST_MODE);
                        stopWaitingControl();

                        startLiveMode(dynCamControl.getPluginID());

                        // Live windows of other cameras lose their external-window button; the
                        // controlled camera's window gets the ROI overlay.
                        foreach (CameraDisplay cd in _liveViewWnd)
                        {
                            if (cd.DisplayID != dynCamControl.getPluginID())
                            {
                                cd.EnableExternalWndBtn(false);
                            }
                            else
                            {
                                cd.setControlRoiCentered(e.showCentered);
                                // Rotation and flip are reset before the ROI overlay is set and
                                // the image is fitted to the window.
                                cd.setCurrentDisplayRotation((int)(RenderTypes.NO_ROTATE));
                                cd.setCurrentFlipPosition((int)(RenderTypes.NO_FLIP));
                                cd.setRoi(e.roiXOff, e.roiYOff, e.roiWidth, e.roiHeight, CameraDisplay.USED_ROI.ROI_CONTROL);
                                cd.SetRoiVisible(true, CameraDisplay.USED_ROI.ROI_CONTROL);
                                cd.FitToWindow(true, false);
                            }
                        }

                        // Both controls switch to ROI mode. The info control and window selection
                        // stay disabled until a RUN or STOP event enables them again.
                        _camControl.roiControlModeSelected();
                        _appControl.roiControlModeSelected();

                        enableInfoControl(false);

                        _dragCanvas.enableWindowSelection(false);
                    }
                    else if (e.state == (int)ROICHANGEAGENTSTATE.CHANGE_AGENT_RUN)
                    {
                        // RUN stops the current mode unconditionally before applying the chosen
                        // ROI, then restarts live view with -1 rather than this plugin's ID.
                        stopCurrentRunningMode(false);
                        startWaitingControl(PLEASE_WAIT_STRING);
                        // The event's ROI fields are passed by ref, so setROI can write adjusted
                        // values back into e.
                        dynCamControl.setROI(ref e.roiXOff, ref e.roiYOff, ref e.roiWidth, ref e.roiHeight, ROISetMode.DEFAULT);
                        stopWaitingControl();

                        // Stored display settings for this plugin are reset after the ROI changes,
                        // if any are held in the hash.
                        if (_cameraDisplayPropertiesHash.Contains(dynCamControl.getPluginID()))
                        {
                            (_cameraDisplayPropertiesHash[dynCamControl.getPluginID()] as DisplayProperties).resetSettings();
                        }

                        startLiveMode(-1);

                        enableInfoControl(true);

                        _dragCanvas.enableWindowSelection(true);
                        _appControl.stopModeSelected();
                    }
                    else if (e.state == (int)ROICHANGEAGENTSTATE.CHANGE_AGENT_STOP)
                    {
                        // STOP applies the ROI without stopping the current mode or restarting
                        // live view, and resets the display settings after re-enabling the
                        // controls.
                        startWaitingControl(PLEASE_WAIT_STRING);
                        dynCamControl.setROI(ref e.roiXOff, ref e.roiYOff, ref e.roiWidth, ref e.roiHeight, ROISetMode.DEFAULT);
                        stopWaitingControl();

                        enableInfoControl(true);

                        _dragCanvas.enableWindowSelection(true);
                        _appControl.stopModeSelected();

                        if (_cameraDisplayPropertiesHash.Contains(dynCamControl.getPluginID()))
                        {
                            (_cameraDisplayPropertiesHash[dynCamControl.getPluginID()] as DisplayProperties).resetSettings();
                        }
                    }
                    else if (e.state == (int)ROICHANGEAGENTSTATE.CHANGE_AGENT_CENTER)
                    {
                        // CENTER changes only the overlay on the controlled camera's live window;
                        // the ROI rectangle is set again only when centering is switched on.
                        foreach (CameraDisplay cd in _liveViewWnd)
                        {
                            if (cd.DisplayID == dynCamControl.getPluginID())
                            {
                                if (e.showCentered)
                                {
                                    cd.setControlRoiCentered(true);
                                    cd.setRoi(e.roiXOff, e.roiYOff, e.roiWidth, e.roiHeight, CameraDisplay.USED_ROI.ROI_CONTROL);
                                }
                                else
                                {
                                    cd.setControlRoiCentered(false);
                                }
                            }
                        }
                    }
                }
                finally
                {
                    // Runs for every state, including one that matches no branch, so the controls
                    // are never left disabled.
                    _roiControlActivatedFlag = false;

                    enableCameraControl(true);
                    enableAppControl(true);
                }
            }
        }

        // This method returns the window index for a given pluginId and a given mode, if a window could not be found it returns -1
        public int getWindowByPluginId(int pluginID, CameraDisplay.Mode mode)
        {
            // The returned index is a position in the list for that mode, not an index across all
            // windows. The first window whose mode and plugin ID both match wins; null entries are
            // skipped, and any other mode returns -1.
            if (mode == CameraDisplay.Mode.LIVE)
            {
                for (int i = 0; i < _liveViewWnd.Count; i++)
                {
                    if (_liveViewWnd[i] != null)
                    {
                        if (_liveViewWnd[i]._displayMode == mode && _liveViewWnd[i].DisplayID == pluginID)
                            return i;
                    }
                }
            }
            else if (mode == CameraDisplay.Mode.PLAYBACK)
            {
                for (int i = 0; i < _playbackWnd.Count; i++)
                {
                    if (_playbackWnd[i] != null)
                    {
                        if (_playbackWnd[i]._displayMode == mode && _playbackWnd[i].DisplayID == pluginID)
                            return i;
                    }
                }
            }
            else if (mode == CameraDisplay.Mode.RECORD_PREVIEW)
            {
                for (int i = 0; i < _recordPrevWnd.Count; i++)
                {
                    if (_recordPrevWnd[i] != null)
                    {
                        if (_recordPrevWnd[i]._displayMode == mode && _recordPrevWnd[i].DisplayID == pluginID)
                            return i;
                    }
                }
            }
            return -1;
        }

        // This method returns the camera object for a given pluginId, if a camera could not be found it returns null
        public ICameraPlugin getDeviceByPluginId(int pluginID)
        {
            // Returns the first connected device with a matching plugin ID; null entries in
            // _connectedDevices are skipped.
            foreach (ICameraPlugin plugin in _connectedDevices)
            {
                if (plugin != null)
                {
                    if (plugin.getPluginID() == pluginID)
                        return plugin;
                }
            }
            return null;
        }

        // This method is the callback method for "roiChanged" of a camera plugin, as soon as the roi changes by a camera plugin,
        // the method setRoi will be called to set the dispaly- and roi type.
        private void dynCamControl_roiSizeChanged(object sender, DimensionArgs e)
        {
            // Only the first live window showing the controlled camera gets the new ROI; the break
            // stops the search. If dynCamControl is null or disconnected, no window is changed.
            foreach (CameraDisplay dispWindow in _liveViewWnd)
            {
                if (dynCamControl != null && dynCamControl.isConnected())
                {
                    if (dispWindow != null && dispWindow.DisplayID == dynCamControl.getPluginID())
                    {
                        dispWindow.setRoi(e.dxOff, e.dyOff, e.dwidth, e.dheight, CameraDisplay.USED_ROI.ROI_CONTROL);
                        break;
                    }
                }
            }
        }
        #endregion

        #region EDIT MODE CONTROL
        /// <summary>
        /// Runs on the UI thread; from any other thread it re-invokes itself through the Dispatcher
        /// with the same state.
        /// </summary>
        public void enableEditMode(bool state)
        {
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                if (state)
                {
                    _appControl.enableSelection(true);
                    // Enabling selection also gives this window keyboard focus; disabling does not
                    // change the focus.
                    Keyboard.Focus(this);
                }
                else
                    _appControl.enableSelection(false);
            }
            else
            {
                // Dispatcher.Invoke is synchronous, so the calling thread waits until the UI
                // thread has run enableEditMode.
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new enableEditModeDelegate(enableEditMode), state);
            }
        }
        #endregion
    }
}
