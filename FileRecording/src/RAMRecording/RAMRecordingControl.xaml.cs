/*
 * Records frames from camera plugins into a memory buffer that RamRecordingDll.dll manages, and
 * lets the recording be read back frame by frame. The user first enters a buffer size, which
 * AllocMemory reserves, and picks ring or until-end mode. startRecording then reads ROI, format
 * and settings from each registered plugin, calls initRecording and puts each camera into record
 * mode. Each plugin's dataAvailable event feeds plugin_dataAvailable, which writes batches with
 * writeDataToRAM under a lock and raises stop once the frames after the trigger exceed _backlash.
 * stopRecording with STOP or ABORT marks the recording readable, and getFramePointer and
 * getRecordInformation then query the native buffer. The static fields _recordRAMSize, _backlash
 * and _selectedRecordMode are shared by every instance, and _setValues mutes the change handlers
 * while code fills the controls.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Runtime.InteropServices;
using System.Linq;
using PluginInterface;
using RecordingModule;
using System.Timers;



namespace RAMRecording {
    /// <summary>
    /// Interaction logic for RAMRecordingControl.xaml
    /// </summary>
    public partial class RamRecordingControl : UserControl, IRecordingInterface {
        /// <summary>
        /// The order matches the indices of recordModeCB (0 ring, 1 until end), and the value cast
        /// to int is what initRecording receives as recordMode.
        /// </summary>
        public enum SelectedRecordMode {
            RING,
            UNTIL_END
        };

        /// <summary>
        /// Cameras feeding this recorder; each one gets plugin_dataAvailable attached when added
        /// and detached in clearAllRecordDevices.
        /// </summary>
        List<ICameraPlugin> recordDevices = new List<ICameraPlugin>();

        /// <summary>
        /// True while code sets control values, so the TextChanged and SelectionChanged handlers
        /// neither mark the text red nor change the mode.
        /// </summary>
        bool _setValues;
        /// <summary>
        /// -1 means no trigger has been seen in this recording; the first batch with a nonzero
        /// triggerOnFrame stores its cameraID here, and startRecording resets it.
        /// </summary>
        int _triggerOnCameraID = -1;

        /// <summary>
        /// Filled from each device in turn inside startRecording, so with several devices these
        /// fields end up holding the last device's values, which getRecordInformation reports.
        /// </summary>
        ImageFormats _currentFormat =  new ImageFormats();
        double _bayerRed = 0;
        double _bayerGreen = 0;
        double _bayerBlue = 0;
        string _cameraModel = "";
        string _cameraManufacturer = "";
        string _cameraName = "";

        /// <summary>
        /// MinValue means no recording was started yet; getRecordInformation then reports "Unknown"
        /// as the start time.
        /// </summary>
        DateTime _startTime = DateTime.MinValue;

        /// <summary>
        /// Copied from getAcquisitionSettings in startRecording and passed through unchanged in
        /// getRecordInformation.
        /// </summary>
        int _recFrameRate = 0;
        int _recShutterTime = 0;
        /// <summary>
        /// Buffer size from the text box; AllocMemory takes it by ref and may rewrite it. 0 means
        /// no buffer, and startRecording then refuses to start.
        /// </summary>
        public static int _recordRAMSize = 0;        	    
        int _writeDataResult;

        /// <summary>
        /// Once true, plugin_dataAvailable ignores all further batches; set when stopping or when a
        /// write fails, cleared by startRecording.
        /// </summary>
        bool _disableDataWriter = false;

        /// <summary>
        /// Serialises plugin_dataAvailable so the trigger counter and the native writes are never
        /// updated by two events at once.
        /// </summary>
        object writeLock = new object();
        /// <summary>
        /// True after a STOP or ABORT; gates openRecordMedium, getFramePointer,
        /// getRecordCameraCount and isRecordAvailable, and is cleared on unload.
        /// </summary>
        bool _mediumAvailable = false;

        /// <summary>
        /// Number of frames after the trigger that must be exceeded before the recording stops
        /// itself.
        /// </summary>
        public static int _backlash = 0;
        /// <summary>
        /// Frames counted from the trigger frame onward, only for the camera that triggered.
        /// </summary>
        int _backlashCounter = 0;
        bool _triggerBacklashReached = false;

        public static SelectedRecordMode _selectedRecordMode;

        #region DllImport

        /// <summary>
        /// Returns a pointer to frame iFrameNr in the native buffer and its raw timestamp, which
        /// getFramePointer treats as performance-counter ticks.
        /// </summary>
        [DllImport("RamRecordingDll.dll")]
        public static extern IntPtr GetFramePtr(Int64 iFrameNr, ref UInt64 timestamp);

        /// <summary>
        /// recordMode receives the SelectedRecordMode value cast to int.
        /// </summary>
        [DllImport("RamRecordingDll.dll")]
        public static extern int initRecording(int width, int height, int bpp, int recordMode);

        [DllImport("RamRecordingDll.dll")]
        public static extern int writeDataToRAM(IntPtr data, int numberOfImages, int triggerOnFrame, int camID);

        [DllImport("RamRecordingDll.dll")]
        public static extern int getRecordRAMInformation(int camera, ref int recWidth, ref int recHeight, ref int recBpp, ref Int64 recFrames, ref Int64 triggerOnFrame);

        [DllImport("RamRecordingDll.dll")]
        public static extern int getCurrentState(ref Int64 frames);

        /// <summary>
        /// Gives the performance-counter ticks per second, used to turn frame timestamps into time.
        /// </summary>
        [DllImport("Kernel32.dll")]
        private static extern bool QueryPerformanceFrequency(out long lpFrequency);

        /// <summary>
        /// The size is passed by ref, so the value written back replaces the requested one; 0 is
        /// treated as success.
        /// </summary>
        [DllImport("RamRecordingDll.dll")]
        public static extern int AllocMemory(ref int size);

        [DllImport("RamRecordingDll.dll")]
        public static extern int FreeMemory();       

        [DllImport("RamRecordingDll.dll")]
        public static extern uint GetMaxPossibleMemory();

        #endregion

        /// <summary>
        /// Set once in the constructor; it divides every raw frame timestamp in getFramePointer.
        /// </summary>
        ulong performanceCounterFreq;


        public RamRecordingControl(RecModule recModule) {    
            // Raised around InitializeComponent so change events fired while the XAML builds the
            // controls are ignored.
            _setValues = true;
      
			
		    InitializeComponent();

            _setValues = false;

            long lp;
            // Read once here rather than on each frame.
            QueryPerformanceFrequency(out lp);
            performanceCounterFreq = (ulong)lp;
			
        }

        #region GUIFunktions
        /// <summary>
        /// Selects the combo entry for the mode with _setValues raised, so
        /// recordModeCB_SelectionChanged does not write the mode back.
        /// </summary>
        public void setRecordMode(SelectedRecordMode mode) {
            _setValues = true;
            if (mode == SelectedRecordMode.RING) {
                recordModeCB.SelectedIndex = 0;
            }
            else {
                recordModeCB.SelectedIndex = 1;
            }

            _setValues = false;
        }		
							
		public void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
		}
        #endregion

        #region sm ask required void methods

        public void updateRecordTimeDepends(RecordTimeDependsArgs args) {
        }
		
	    public int updateAnnotation(int camera, string value) {
		    return 0;
	    }

	    /// <summary>
        /// If the TriggerBack will be edited.
        /// </summary>
        public void triggerBacklashTB_KeyDown(object sender, KeyEventArgs e) {
            // Only Return commits the value; other keys just leave the text red through
            // triggerBacklashTB_TextChanged.
            if (e.Key == Key.Return) {
                int back = 0;

                // Empty text returns at once, leaving _backlash and the red foreground unchanged.
                if (triggerBacklashTB.Text == "") {
                    back = 0;
                    return;
                }

                // Text that does not parse as an int becomes 0, and negatives are clamped to 0, so
                // "abc" and "-5" both commit a backlash of 0.
                try {
                    back = Convert.ToInt32(triggerBacklashTB.Text);
		        }
		        catch {
                    back = 0;
		        }

                if (back < 0){
                    back = 0;
                }

                // Writing back the normalised value and turning the text black shows the edit is
                // committed.
                triggerBacklashTB.Text = back.ToString();
                triggerBacklashTB.Foreground = System.Windows.Media.Brushes.Black;
                _backlash = back;
		    }
	    }

        /// <summary>
        /// change the color of this textbox, if the Textbox text change. 
        /// </summary>                                                                                     
        public void triggerBacklashTB_TextChanged(object sender, TextChangedEventArgs e) {
            // Red marks an edit not yet committed with Return.
            if (_setValues == false) {
			    triggerBacklashTB.Foreground = System.Windows.Media.Brushes.Red;
            }
        }
    
        /// <summary>
        /// If the RAMRecordSize will be edited.
        /// </summary>
        private void RamrecordSizeTB_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                try
                {
                    // If Convert throws, the assignment does not happen, so _recordRAMSize keeps
                    // its old value and the catch shows an error box.
                    RamRecordingControl._recordRAMSize = Convert.ToInt32(RamrecordSizeTB.Text);
                    // Zero or negative input sets the size to 0 without allocating; the typed text
                    // stays as entered.
                    if (_recordRAMSize <= 0)
                    {
                        _recordRAMSize = 0;
                        return;
                    }

                    // On success the text shows the size AllocMemory wrote back, which can differ
                    // from what was typed.
                    int result = AllocMemory(ref _recordRAMSize);
                    if (result != 0)
                    {
                        // The native error code is appended to the box title, and the size is
                        // reset to 0 so startRecording will refuse to run.
                        MessageBox.Show((String)Application.Current.FindResource("Dict_RecordingMsgBox_CANT_ALLOCATE_MEMORY"), (String)Application.Current.FindResource("Dict_MsgBoxError") + " " + result.ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
                        _recordRAMSize = 0;
                        RamrecordSizeTB.Text = _recordRAMSize.ToString();
                    }
                    else
                    {
                        RamrecordSizeTB.Text = _recordRAMSize.ToString();
                        RamrecordSizeTB.Foreground = System.Windows.Media.Brushes.Black;
                    }
                }
                catch
                {
                    MessageBox.Show((String)Application.Current.FindResource("Dict_RecordingMsgBox_CANT_SET_VALUE"), (String)Application.Current.FindResource("Dict_MsgBoxError"), MessageBoxButton.OK, MessageBoxImage.Error);

                }
            }
        }

        /// <summary>
        /// Called, if the model for recording will be changed.
        /// </summary>
        public void recordModeCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // Only user changes count; index 0 selects ring mode and index 1 until-end mode.
            if (_setValues == false)
            {
                uint index = Convert.ToUInt32(recordModeCB.SelectedIndex);

                switch (index)
                {
                    case 0:
                        _selectedRecordMode = SelectedRecordMode.RING;
                        break;
                    case 1:
                        _selectedRecordMode = SelectedRecordMode.UNTIL_END;
                        break;
                   
                }
            }
        }

        /// <summary>
        /// Sets only the field and the text, without calling AllocMemory, and with _setValues
        /// raised so the text does not turn red.
        /// </summary>
        public void setRamRecordSize(int size)
        {
            _setValues = true;
            RamRecordingControl._recordRAMSize = size;
            RamrecordSizeTB.Text = _recordRAMSize.ToString();
            _setValues = false;
        }

        /// <summary>
        /// Marks the record size box; on error the expander is opened as well.
        /// </summary>
        public void recordFileNotSelected(bool error)
        {
            // Passing true opens the expander and paints the size box red; startRecording does
            // this when no size is set.
            if (error == true)
            {
                recordEXP.IsExpanded = true;
                RamrecordSizeTB.Background = System.Windows.Media.Brushes.Red;
            }
            else
            {
                RamrecordSizeTB.Background = System.Windows.Media.Brushes.White;
            }
        }

        private void RamrecordSizeTB_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_setValues == false)
            {
                // Any user edit clears the error background and marks the text as uncommitted.
                recordFileNotSelected(false);
                RamrecordSizeTB.Foreground = System.Windows.Media.Brushes.Red;
            }
        }        
        #endregion


        #region IRecordingInterface Members

        /// <summary>
        /// event which sends commands to the recording module: e.g. if recording should be stopped now etc....
        /// </summary>
        public event EventHandler<DisableArgs> disableUIControl;

        /// <summary>
        /// event for stopping the current recording
        /// </summary>
        public event EventHandler<StopEventArgs> stop;

		public event EventHandler<EventArgs> invalidateCurrentRecordMedium;
		public event EventHandler<ImageBLITZOnFile> showImageBLITZOnFile;


        /// <summary>
        /// This recorder accepts a single device.
        /// </summary>
        public int getMaximumAllowedNumberOfDevices() {
            return 1;
        }

        /// <summary>
        /// Subscribing here is what routes the camera's frames into plugin_dataAvailable.
        /// </summary>
        public void addRecordingDevice(ICameraPlugin plugin) {
            recordDevices.Add(plugin);
            plugin.dataAvailable += new EventHandler<DataAvailableArgs>(plugin_dataAvailable);
        }

        public void removeRecordingDevice(ICameraPlugin plugin) {
        }

        public int getRecordingDevicesCount() {
            return recordDevices.Count();
        }

        /// <summary>
        /// Every registered device counts as active.
        /// </summary>
        public int getNumberOfActiveDevices() {
            return recordDevices.Count();
        }

        public void updateUserInterface(DeviceInfoArgs args)
        {
        }

        public void enableUserControl(bool value) {
			mainGD.IsEnabled = value;
        }

        public UserControl getUserControl() {
          return this;
        }

        /// <summary>
        /// An index at or past the end yields null instead of throwing.
        /// </summary>
        public ICameraPlugin getRecordingDeviceAtPosition(int position)
        {
            if (position >= recordDevices.Count)
            {
                return null;
            }
            return recordDevices[position];      
        }
        
        
        /// <summary>
        /// An index at or past the end yields -1.
        /// </summary>
        public int getRecordingDeviceID(int position) {
            if (position >= recordDevices.Count) {
                return -1;
            }
			return recordDevices[position].getPluginID();
        }

        /// <summary>
        /// A new delegate for the same method on this instance compares equal to the one added, so
        /// the -= detaches the handler before the list is cleared.
        /// </summary>
        public void clearAllRecordDevices() {
            for (int i = 0; i < recordDevices.Count(); i++)
            {
                recordDevices[i].dataAvailable -= new EventHandler<DataAvailableArgs>(plugin_dataAvailable);
            }

			recordDevices.Clear();
        }

        /// <summary>
        /// camera is used directly as an index into recordDevices.
        /// </summary>
        public IntPtr getRecordPreviewImage(int camera, ref int triggerResult, ref string ioValues) {
            return recordDevices[camera].getRecordPreviewImage(ref triggerResult, ref ioValues);
        }

        #region start/stop recording
        /// <summary>
        /// Returns -1 when no size is set or when every device fails to enter record mode. With no
        /// devices and an empty errorDevices both counts are 0, so it also returns -1.
        /// </summary>
        public int startRecording(List<int> errorDevices)
        {
            if (_recordRAMSize == 0)
            {
                recordFileNotSelected(true);
                return -1;
            }
            _disableDataWriter = false;
            _triggerBacklashReached = false;
            _backlashCounter = 0;
            _triggerOnCameraID = -1;
            // Resetting the trigger state here makes each recording count its backlash from zero.
            _startTime = DateTime.Now;

            int x;
            int y;
            int width;
            int height;
            int bitsPerPixel;

            for (int i = 0; i < recordDevices.Count(); i++)
            {
                x = 0;
                y = 0;
                width = 0;
                height = 0;
                bitsPerPixel = 0;

                recordDevices[i].getROI(ref x, ref y, ref width, ref height);
                _currentFormat =  new ImageFormats();
                recordDevices[i].getDataType(ref _currentFormat);
                bitsPerPixel = _currentFormat.getBitsPerPixel();


                recordDevices[i].getBayerInformation(ref _bayerRed, ref _bayerGreen, ref _bayerBlue);
                recordDevices[i].getAcquisitionSettings(ref _recFrameRate, ref _recShutterTime);
                CameraInformation cameraInfo = new CameraInformation();
                recordDevices[i].getCameraInformation(ref cameraInfo);
                _cameraModel = cameraInfo.m_Model;
                _cameraManufacturer = cameraInfo.m_Manufacturer;                
                _cameraName = cameraInfo.m_userDefinedName;

                // Called once per device with its ROI width and height; the x and y offsets are
                // read but not passed on.
                initRecording(width, height, bitsPerPixel, (int)_selectedRecordMode);
            }

            int result = 0;

            for (int i = 0; i < recordDevices.Count(); i++) {
                // Failing devices are listed by index in errorDevices and reported, while the
                // others keep recording.
                result = recordDevices[i].startRecordMode();
				if (result != 0) { 
					errorDevices.Add(i); 
					MessageBox.Show((String)Application.Current.FindResource("Dict_RecordingMsgBox_CANT_START_RECORD_MODE"), (String)Application.Current.FindResource("Dict_MsgBoxError") + " " + result.ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
				}
            }

            if (errorDevices.Count() == recordDevices.Count()) {
				return -1;
			}

			return 0;
        }

        /// <summary>
        /// STOP and ABORT end record mode on each device and make the buffer readable; any other
        /// mode only stops the writer and raises stop, leaving the devices registered.
        /// </summary>
        public void stopRecording(RecordStopMode mode) {
            if ((mode == RecordStopMode.STOP) || (mode == RecordStopMode.ABORT)) {
                int result;
                for (int i = 0; i < recordDevices.Count(); i++) {
                    result = recordDevices[i].stopRecordMode(mode);
                    if (result != 0) { 
						MessageBox.Show((String)Application.Current.FindResource("Dict_RecordingMsgBox_CANT_STOP_RECORD_MODE"), (String)Application.Current.FindResource("Dict_MsgBoxError") + " " + result.ToString(), MessageBoxButton.OK, MessageBoxImage.Error); 
                    }
                }
				// Set even if some devices failed to stop, and before the devices are
				// unregistered.
				_mediumAvailable = true;
                clearAllRecordDevices();
            }
            else {
                _disableDataWriter = true;
				stop.Invoke(null, new StopEventArgs(false));
            }
        }
#endregion 

        /// <summary>
        /// filenames is not used; the result is 0 once a recording has been stopped and -1 before
        /// that.
        /// </summary>
        public int openRecordMedium(List<string> filenames)
        {
			if (_mediumAvailable == true) {
                return 0;
            }
			else {
                return -1;
            }
        }

        public int getLastRecordMedium(List<string> filenames) {
            return 0;
        }
        
        public int closeRecordMedium() {
            return 0;
        }

		public int deleteRecordMedium() {
            return 0;
        }

		public bool isRecordAvailable() {
			return _mediumAvailable;
        }

        /// <summary>
        /// Divides raw ticks by the counter frequency and scales to ms; e.g. a timestamp of
        /// 3,000,000 with a frequency of 10,000,000 gives 0.3 s, so 300 ms. sequence is always 0
        /// and ioValues empty.
        /// </summary>
        public IntPtr getFramePointer(long iFrameNr, ref int sequence, ref double timeStampInMS, ref string ioValues, int masterCamera, bool synchronize) {
            if (_mediumAvailable) {
                ioValues = "";
                sequence = 0;
                UInt64 timestamp = 0;
                IntPtr data = GetFramePtr(iFrameNr, ref timestamp);
                double timestampInS = (double)timestamp/(double)performanceCounterFreq;
                timeStampInMS = (double)(timestampInS * Math.Pow(10, 3)); //in ms!!!
                return data;

            }
            else {
                return IntPtr.Zero;
            }
        }



        public int getRecordSequenceInformation(int camera, int sequence, ref Int64 frameCount, ref Int64 triggerOnFrame, ref double triggerTimestampInMS) {
            return 0;
        }


        /// <summary>
        /// Size, frame count and trigger frame come from the native buffer. Frame rate, shutter,
        /// camera identity and format come from the fields set in startRecording. There is one
        /// sequence, and the Bayer and gamma factors are fixed at 1. The native result code is
        /// returned.
        /// </summary>
        public int getRecordInformation(int camera, ref RecordInformation recordInfo) {
            recordInfo.pluginID = -1;
            int width = 0;
            int height = 0;
            int rec_rambpp = 0;
            int rec_ramFramerate = 0;
            int rec_ramShuttertime = 0;
            Int64 rec_ramFrames = 0;
            Int64 triggerOnFrame = 0;

            int rec_ramsequence = 0;

            rec_ramsequence = 1;
            rec_ramFramerate = _recFrameRate;
            rec_ramShuttertime = _recShutterTime;      

            int result = getRecordRAMInformation(camera, ref width, ref height, ref rec_rambpp, ref rec_ramFrames, ref triggerOnFrame);
            string triggerTime;
            // "G" formats the start time with the general date and long time pattern of the
            // current culture.
            if (_startTime != DateTime.MinValue) {
                triggerTime = string.Format("{0:G}", _startTime);
            }
            else {
                triggerTime = "Unknown";
            }

            recordInfo.imageOffsetX = 0;
            recordInfo.imageOffsetY = 0;

            recordInfo.firmware = "";
            recordInfo.serialnumber = "";

            recordInfo.imageWidth = width; 
            recordInfo.imageHeight = height;
            recordInfo.framerate = rec_ramFramerate;
            recordInfo.shuttertime = rec_ramShuttertime;
            recordInfo.numberOfImages = rec_ramFrames;
            recordInfo.triggerOnFrame = triggerOnFrame;
            recordInfo.numberOfSequences = rec_ramsequence;
            recordInfo.model = _cameraModel;
            recordInfo.manufacturer = _cameraManufacturer;
            recordInfo.cameraName = _cameraName;
            recordInfo.recordStartTime = triggerTime;            
            
            recordInfo.format.format = _currentFormat.format;
            recordInfo.format.quadModeEnabled = _currentFormat.quadModeEnabled;
            recordInfo.bayerInfo.bayerBlue = 1.0;
            recordInfo.bayerInfo.bayerRed = 1.0;
            recordInfo.bayerInfo.bayerGreen = 1.0;
            recordInfo.gammaInfo.gammaRed = 1;
            recordInfo.gammaInfo.gammaGreen = 1;
            recordInfo.gammaInfo.gammaBlue = 1;

            return result;
        }


        public IntPtr getSyncFramePtr(int camera, ref long frameNumber, long offset, ref int sequence, ref double timeStampInMS, ref string ioValues) {
            return IntPtr.Zero;
        }

        /// <summary>
        /// One camera is reported once a recording has been stopped, none before.
        /// </summary>
        public int getRecordCameraCount() {
            if (_mediumAvailable) {
                return 1;
            }
            else {
                return 0;
            }
        }

        /// <summary>
        /// Only the image count comes from the native side; lost frames, buffer status and sequence
        /// are reported as 0, and recordFinished is left as passed in.
        /// </summary>
        public string getRecordingState(int camera, ref long numberOfImages, ref long lostFrames, ref int bufferStatus, ref int currentSequence, ref bool recordFinished) {

            lostFrames = 0;
            bufferStatus = 0;
            currentSequence = 0;      
          
            getCurrentState(ref numberOfImages);
            return "Image count: " + numberOfImages.ToString();
        }

        /// <summary>
        /// Example with _backlash 100: a first batch of 50 frames with triggerOnFrame 31 gives
        /// lastFrame 30 and adds 50 - 30 = 20. Two more batches of 50 from the same camera bring it
        /// to 70 and then 120. The batch that passes 100 is still written, and then stop is raised.
        /// </summary>
        private void plugin_dataAvailable(object sender, DataAvailableArgs e) {
            lock (writeLock) {
                if (_disableDataWriter == false){
                    if (_triggerOnCameraID == -1) {
                        if (e.triggerOnFrame != 0) {
                            _triggerOnCameraID = e.cameraID;
                            int lastFrame = e.triggerOnFrame - 1;
                            // Only frames from the trigger frame onward count; the frames before
                            // it in this batch are left out.
                            _backlashCounter = _backlashCounter + e.frames - lastFrame;
                        }
                    }
                    else {
                        // After the trigger, batches from other cameras are still written but do
                        // not advance the counter.
                        if (_triggerOnCameraID == e.cameraID) {
                            _backlashCounter = _backlashCounter + e.frames;
                        }
                    }

                    //First Event if Trigger backLash is reached
                    if (_backlashCounter > _backlash) {
                        if (_triggerBacklashReached == false) {
                            _triggerBacklashReached = true; 
                        }
                    }

                    // The write comes before the stop checks, so the batch that crossed the
                    // backlash is stored too.
                    _writeDataResult = writeDataToRAM(e.data, e.frames, e.triggerOnFrame, e.cameraID);
                    if (_writeDataResult != 0) {
                        // A failed write disables the writer so later batches are dropped, and
                        // asks the module to stop.
                        _disableDataWriter = true;
                        stop.Invoke(null, new StopEventArgs(false));
                    }
                    //second eventcall, then the backlash frames are captured.
                    if (_triggerBacklashReached == true) {
                        _disableDataWriter = true;
                        stop.Invoke(null, new StopEventArgs(false));
                    }
                }
            }
        }




        #region xaml events

      

        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            // The static mode is shown on load, so a new control shows the last chosen mode, while
            // the size box always starts at 0.
            setRecordMode(_selectedRecordMode);
            setRamRecordSize(0);
        }

		private void UserControl_Unloaded(object sender, RoutedEventArgs e) {
            // Releasing the native buffer here means the recording can no longer be read, and a
            // new size must be entered before the next start.
            FreeMemory();
            _mediumAvailable = false;
            _recordRAMSize = 0;
            _setValues = true;
            RamrecordSizeTB.Text = _recordRAMSize.ToString();
            _setValues = false;
		}

        #endregion

        /// <summary>
        /// Block transfer is not offered: this returns false with zero sizes, and the other block
        /// members below return 0 or IntPtr.Zero.
        /// </summary>
        public bool isBlockTransferSupported(int camera, ref int blockSize, ref int numberOfBuffers) {
            blockSize = 0;
            numberOfBuffers = 0;
            return false;
        }

        public int startFrameBlockTransfer(int camera) {
            return 0;
        }

        public int stopFrameBlockTransfer(int camera) {
            return 0;
        }

        public int getFrameBlock(int camera, int bufferID, int sequence, Int64 startFrame, Int64 numberOfFrames) {
            return 0;
        }

        public IntPtr getFrameBlockResult(int camera, int bufferID, ref Int64 numberOfFrames, ref int result)
        {
            result = 0;
            return IntPtr.Zero;
        }

        public int abortBlockRequest(int camera) {
            return 0;
        }

        public int getFrameBlockInfo(int camera, int bufferID, int frame, ref double timeStampInMS, ref string ioValues) {
            return 0;
        }
        /// <summary>
        /// No info header or info control is provided; both come back null with zero heights.
        /// </summary>
        public int getInfoControl(DeviceInfoArgs args, ref System.Windows.Controls.UserControl infoHeader, ref int infoHeaderHeight, ref System.Windows.Controls.UserControl infoControl, ref int infoControlHeight) {
            infoHeader = null;
            infoControl = null;
            infoHeaderHeight = 0;
            infoControlHeight = 0;
            return 0;
        }

        #endregion

        /// <summary>
        /// If sender is not an Expander, the exception from the null result is caught and ignored.
        /// </summary>
        private void recordEXP_Expanded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender != null)
                {
                    (sender as Expander).BringIntoView();
                }
            }
            catch (Exception)
            {

            }
        }



    }
}
