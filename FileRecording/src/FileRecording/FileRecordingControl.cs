/*
 * Configures and runs one recording channel that writes camera frames into .dat files through the
 * native FileRecordingDll, inside a WPF control. The constructor loads this channel's entries from
 * RecCfg.xml and caps the record size by free disk space. Linked sliders and text boxes let the
 * user set the file size in MB, frames or time, and the post-trigger (trailer) frames in frames,
 * time or percent. Calls run in this order: addRecordingDevice, initializeRecording (builds the
 * file name and device description and opens the native record), startRecording, then
 * stopRecording or stopCurrentRecording. Meanwhile plugin_dataAvailable writes each data block,
 * counts trailer frames after a trigger and raises stop. UI state is only touched on the
 * dispatcher thread, which the many Dispatcher.Invoke wrappers enforce, and _setValues keeps
 * programmatic control changes from re-entering the change handlers.
 */
using System;
using System.Linq;
using PluginInterface;
using System.IO;
using System.Runtime.InteropServices;
using XMLHelper;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using RecordingModule;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Threading;
using FileRemoveDialog;

namespace FileRecording
{
    /// <summary>
    /// Interaktionslogik für FileRecordingControl.xaml
    /// </summary>
    public partial class FileRecordingControl : UserControl
    {
        #region DLLImport

        /// <summary>
        /// Opens a record context in the native library and returns the ID that every later call
        /// taking an ID parameter must receive; initializeRecording keeps it in _recordID.
        /// </summary>
        [DllImport("FileRecordingDll.dll", CallingConvention = CallingConvention.Cdecl)]
        unsafe public static extern int expOpenRecordFile(int fileFormat);

        /// <summary>
        /// Hands the native record the camera description that initializeRecording builds from the
        /// device before the file is initialized.
        /// </summary>
        [DllImport("FileRecordingDll.dll", CallingConvention = CallingConvention.Cdecl)]
        unsafe public static extern int expAddDevice(RecordingModule.DeviceInformationInterop info, int ID);

        /// <summary>
        /// Creates the record file with its size in MB, the record mode as 0 or 1, the formatted
        /// start time, the buffer settings and the annotation; a nonzero result makes
        /// initializeRecording show the no-memory message and fail.
        /// </summary>
        [DllImport("FileRecordingDll.dll", CallingConvention = CallingConvention.Cdecl)]
        unsafe public static extern int expInitRecordFile(String filename, UInt32 recordsize, int recordMode, String startTime, UInt32 usedBuffers, UInt32 usedBuffersize, String annotation, int ID);

        /// <summary>
        /// Writes one block of frames from a raw pointer; plugin_dataAvailable always passes 0 for
        /// sequence and camera and treats a result of -1 as the end of the recording.
        /// </summary>
        [DllImport("FileRecordingDll.dll", CallingConvention = CallingConvention.Cdecl)]
        unsafe public static extern int expWriteData(IntPtr data, int size, int numberOfImages, int triggerOnFrame, int bpp, int sequence, int cam, int ID);

        /// <summary>
        /// Closes the native record for the ID; called from stopCurrentRecording and when the
        /// device fails to start.
        /// </summary>
        [DllImport("FileRecordingDll.dll", CallingConvention = CallingConvention.Cdecl)]
        unsafe public static extern int expCloseRecordFile (int ID);

        [DllImport("FileRecordingDll.dll", CallingConvention = CallingConvention.Cdecl)]
        unsafe public static extern int expCleanUp(int ID);

        /// <summary>
        /// Fills buffer state, lost frames and recorded frames for camera 0 of the record;
        /// getRecordingState passes its own ref parameters straight through.
        /// </summary>
        [DllImport("FileRecordingDll.dll", CallingConvention = CallingConvention.Cdecl)]
        unsafe public static extern int expGetCurrentState(ref int bufferState, ref long lostFrames, ref long frames, int cam, int ID);

        [DllImport("FileRecordingDll.dll", CallingConvention = CallingConvention.Cdecl)]
        unsafe public static extern int expGetOpenedFileCount();

        /// <summary>
        /// Fills information about one opened file, indexed from 0 up to expGetOpenedFileCount() -
        /// 1; recordFileBtn_Click reads only filePath from it.
        /// </summary>
        [DllImport("FileRecordingDll.dll", CallingConvention = CallingConvention.Cdecl)]
        unsafe public static extern int expGetRecordedFileInfo(int file, int camera, ref RecordingModule.RecordInformationInterop recInfo);

        /// <summary>
        /// Win32 call that fills the caller-available, total and total-free byte counts for the
        /// volume holding the directory; GetFreeDiskSpace uses the total and total-free values.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern long GetDiskFreeSpaceEx(string lpDirectoryName, out long lpFreeBytesAvailableToCaller, out long lpTotalNumberOfBytes, out long lpTotalNumberOfFreeBytes);

        #endregion //DLLImport

        #region Strings from Resource

        /// <summary>
        /// Localized texts, filled from application resources in the constructor. They stay empty
        /// if a lookup fails, and because all lookups share one try block, a missing key also
        /// leaves every later string empty and the help tooltip unset.
        /// </summary>
        String TRAILERFRAMES = "";
        String TRIGGEREVENTS = "";
        String TRIGGERDETECTED = "";
        String ERRORS = "";
        String RECORDEDFRAMES = "";
        String FILEANDFOLDERBROWSERTITLE = "";
        String CANTSETSELECTEDPATH = "";
        String CANTSTARTRECORDINGRECORDLIMITREACHED = "";
        String MESSAGEBOXWARNING = "";
        String RECORDDIRECTORYDOESNOTEXIST = "";
        String MESSAGEBOXERROR = "";
        String WRONGINPUTFORMAT = "";
        String INVALIDDRIVE = "";
        String CANTSTARTRECORDMODENOMEMORY = "";
        String CANTSTARTRECORDMODE = "";
        String CANTSTOPRECORDMODE = "";
        String CANTCLOSERECORDEDFILE = "";
        String RECORDFINISHED = "";
        String CANTSETVALUE = "";
        String INVALIDFRAMECHARACTER = "";

        #endregion // Strings from Resource

        #region Members

        private const uint KIT_RECORDSIZE_MB = 2048;

        /// <summary>
        /// Numeric values are what expInitRecordFile receives and what is saved as RecordMode; they
        /// match recordModeCB indexes 0 and 1.
        /// </summary>
        public enum SelectedRecordMode
        {
            RING = 0,
            UNTIL_END = 1
        }

        /// <summary>
        /// NONE while blocks are still being written; RECORD_FINISHED once the writer reported its
        /// end or the trailer was complete, after which getRecordingState reports the record as
        /// finished.
        /// </summary>
        enum StopEvent
        {
            NONE = 0,
            RECORD_FINISHED = 1
        }

        /// <summary>
        /// Static, so every instance returns the same header object from
        /// getRecordSettingsInfoControl, and the column widths of each instance's panel bind to the
        /// same header labels.
        /// </summary>
        private static RecordSettingsInfoHeader _settingsInfoHeader = new RecordSettingsInfoHeader();

        /// <summary>
        /// All three events are raised with a null sender. stop is raised on a thread-pool task
        /// from the data handler, and invalidateCurrentRecordMedium is raised when the folder
        /// dialog asks to close the opened file.
        /// </summary>
        public event EventHandler<RecordingModule.DisableArgs> disableUIControl;
        public event EventHandler<PluginInterface.StopEventArgs> stop;
        public event EventHandler<EventArgs> invalidateCurrentRecordMedium;


        /// <summary>
        /// Plugin ID of the device used by the last successful initializeRecording; -1 before that
        /// and after a failed start.
        /// </summary>
        private int _lastRecordedPluginID = -1;

        /// <summary>
        /// Serializes plugin_dataAvailable calls so the trailer counter, the block trimming and the
        /// native write stay consistent per block.
        /// </summary>
        private object writeLock = new object();
        private ICameraPlugin _recordDevice;
        private CameraInformation _recordDeviceInformation;
        /// <summary>
        /// Result of the last expWriteData call; -1 ends the recording.
        /// </summary>
        private int _writeDataResult = 0;

        /// <summary>
        /// _recordDirectory is where files are written and must lie under _fixedDirectory, the
        /// export root; otherwise the constructor and the folder dialog fall back to the root.
        /// _lastRecordFile holds the full path opened by the last successful initializeRecording,
        /// or empty.
        /// </summary>
        private String _recordDirectory = "";
        private String _fixedDirectory = "";
        private String _lastRecordFile = "";

        /// <summary>
        /// _disableDataWriter makes the data handler drop every block until the next
        /// initializeRecording. _setValues is true while code sets controls, so value-changed
        /// handlers ignore those events. _triggerActive selects the status text once a trigger was
        /// seen.
        /// </summary>
        private bool _disableDataWriter = false;
        private bool _setValues = true;
        private bool _triggerActive = false;

        private FileRecordingBase _recBase;
        private RecModule _recordModule;


        private RecordingModule.InfoWindow _infoWnd = null;

        /// <summary>
        /// _recordFileSize is the file size in MB that is passed to the native init and saved.
        /// Frame rate is in frames per second, frame size in bytes, and _currentRecordFrames is the
        /// file size converted to whole frames.
        /// </summary>
        private uint _recordFileSize = 0;
        private int _currentUsedFrameRate = 0;
        private int _currentUsedFrameSize = 0;
        private Int64 _currentRecordFrames = 0;

        /// <summary>
        /// Trailer frame count read from the settings file, applied by updateRecordTimeDepends on
        /// the first connect, once the frame size has given the trigger slider a real range.
        /// </summary>
        private Int64 _storedBacklashValue = 0;

        /// <summary>
        /// _backlash is the trailer length in frames and follows triggerSLD. _backlashCounter
        /// counts frames written since the trigger; it stays -1 before any trigger, so it cannot
        /// reach the non-negative _backlash. _triggerBacklashReached latches once the trailer is
        /// complete.
        /// </summary>
        private Int64 _backlash = 0;
        private Int64 _backlashCounter = -1;
        private bool _triggerBacklashReached = false;


        /// <summary>
        /// _writtenData is the number of bytes handed to the writer since initializeRecording.
        /// _maxRecordSize is the cap, in MB, on used space of the whole drive. _lostFramesCnt is
        /// the error count reported with the last block.
        /// </summary>
        private Int64 _writtenData = 0;
        private Int64 _maxRecordSize = 0;
        private int _lostFramesCnt = 0;

        /// <summary>
        /// _autostartEnabled is copied from the camera information at init and cleared by STOP or
        /// ABORT. _recordingRunning is true from a successful start until stopCurrentRecording.
        /// </summary>
        private bool _autostartEnabled = false;
        private bool _recordingRunning = false;

        /// <summary>
        /// Mirror the three view check boxes and are saved on exit.
        /// </summary>
        private bool _showFrameEnabled = false;
        private bool _showTimeEnabled = false;
        private bool _showPercentEnabled = false;

        /// <summary>
        /// Camera whose trigger is being counted; -1 until a trigger is seen in the current
        /// recording.
        /// </summary>
        private int _triggerOnCameraID = -1;

        /// <summary>
        /// Trigger events counted while autostart is on. _maxFramesEnabled is true when the file
        /// size equals all available space, so updateRecordSpace keeps following the available
        /// size.
        /// </summary>
        private int _numberOfTriggerEvents = 0;
        private bool _maxFramesEnabled = false;

        public SelectedRecordMode _selectedRecordMode;
        private bool _debugMode = false;

        /// <summary>
        /// _recordLimit is in units of 1024 MB and is at least 1 after construction.
        /// _autoCreateFolderOnRecord adds a dated subfolder for each recording.
        /// </summary>
        private uint _recordLimit = 0;
        private bool _autoCreateFolderOnRecord = true;

        /// <summary>
        /// The software flag makes the next data block mark the trigger. The hardware flag is set
        /// when the trailer completes with autostart, and it keeps the trigger count from being
        /// reset.
        /// </summary>
        private bool _stoppedBySoftwareTrigger = false;
        private bool _stoppedByHardwareTrigger = false;
        private ListBox _debugListBox = null;

        /// <summary>
        /// _initFile is RecCfg.xml in the AppDataPath folder. _saveChildName is "ID" plus the
        /// internal ID, e.g. ID 2 gives "ID2", so several channels keep separate entries in one
        /// file.
        /// </summary>
        private String _initFile = "";
        private String _saveChildName = "";

        private int _recordID;
        private uint _internalID;

        /// <summary>
        /// Buffer count and buffer size, passed unchanged to expInitRecordFile.
        /// </summary>
        private uint _numberOfBuffers;
        private uint _bufferSize;

        private StopEvent _currentStopEvent = StopEvent.NONE;

        private RecordSettingsInfoPanel _settingsInfoPanel = null;


        #endregion Members

        #region Construction

        /// <summary>
        /// Steps run in a fixed order: resources, field setup, InitializeComponent, the size limits
        /// from disk space, the settings file, and then applying the loaded values, which needs
        /// both the controls and the slider range.
        /// </summary>
        public FileRecordingControl(FileRecordingBase recBase, RecModule recModule, String exportDirectory, uint recLimit, uint buffersize, uint numberofBuffers, bool debugMode, uint ID)
        {

            #region Resources
            // FindResource throws when a key is missing; the empty catch keeps the control usable
            // with empty texts.
            try
            {
                TRAILERFRAMES = (String)Application.Current.FindResource("Dict_FileRecording_TrailerFrames");
                TRIGGEREVENTS = (String)Application.Current.FindResource("Dict_FileRecording_TriggerEvents");
                TRIGGERDETECTED = (String)Application.Current.FindResource("Dict_FileRecording_TriggerDetected");
                ERRORS = (String)Application.Current.FindResource("Dict_FileRecording_Errors");
                RECORDEDFRAMES = (String)Application.Current.FindResource("Dict_FileRecording_RecordedFrames");
                FILEANDFOLDERBROWSERTITLE = (String)Application.Current.FindResource("Dict_FileandFolderBrowser_Title");
                CANTSETSELECTEDPATH = (String)Application.Current.FindResource("Dict_RecordingMsgBox_CANT_SET_SELECTED_PATH");
                CANTSTARTRECORDINGRECORDLIMITREACHED = (String)Application.Current.FindResource("Dict_RecordingMsgBox_CANT_START_RECORDING_RECORD_LIMIT_REACHED");
                MESSAGEBOXWARNING = (String)Application.Current.FindResource("Dict_MsgBoxWarning");
                RECORDDIRECTORYDOESNOTEXIST = (String)Application.Current.FindResource("Dict_RecordingMsgBox_RECORD_DIRECTORY_DOES_NOT_EXIST");
                MESSAGEBOXERROR = (String)Application.Current.FindResource("Dict_MsgBoxError");
                WRONGINPUTFORMAT = (String)Application.Current.FindResource("Dict_RecordingMsgBox_WRONG_INPUT_FORMAT");
                INVALIDDRIVE = (String)Application.Current.FindResource("Dict_RecordingMsgBox_INVALID_DRIVE");
                CANTSTARTRECORDMODENOMEMORY = (String)Application.Current.FindResource("Dict_RecordingMsgBox_CANT_START_RECORD_MODE_NO_MEMORY");
                CANTSTARTRECORDMODE = (String)Application.Current.FindResource("Dict_RecordingMsgBox_CANT_START_RECORD_MODE");
                CANTSTOPRECORDMODE = (String)Application.Current.FindResource("Dict_RecordingMsgBox_CANT_STOP_RECORD_MODE");
                CANTCLOSERECORDEDFILE = (String)Application.Current.FindResource("Dict_RecordingMsgBox_CANT_CLOSE_RECORDED_FILE");
                RECORDFINISHED = (String)Application.Current.FindResource("Dict_FileRecording_RecordFinished");
                CANTSETVALUE = (String)Application.Current.FindResource("Dict_RecordingMsgBox_CANT_SET_VALUE");
                INVALIDFRAMECHARACTER = (String)Application.Current.FindResource("Dict_RecordingMsgBox_INVALID_FILENAME_CHARACTER");

                String directory = (String)Application.Current.FindResource("Dict_FileRecording_Help_Directory");
                String recordName = (String)Application.Current.FindResource("Dict_FileRecording_Help_RecordName");
                String availableSize = (String)Application.Current.FindResource("Dict_FileRecording_Help_AvailableSize");
                String optimize = (String)Application.Current.FindResource("Dict_FileRecording_Help_Optimize");
                String annotation = (String)Application.Current.FindResource("Dict_FileRecording_Help_Annotation");
                String recordModeHelp = (String)Application.Current.FindResource("Dict_FileRecording_Help_RecordMode");
                String recordSizeHelp = (String)Application.Current.FindResource("Dict_FileRecording_Help_RecordSize");
                String triggerSettings = (String)Application.Current.FindResource("Dict_FileRecording_Help_TriggerSettings");
                CustomToolTip infoToolTip = new CustomToolTip((String)Application.Current.FindResource("Dict_FileRecording_Help"), 120, 500);
                infoToolTip.AddContent((String)Application.Current.FindResource("Dict_FileRecording_Help_DirectoryName"), directory);
                infoToolTip.AddContent((String)Application.Current.FindResource("Dict_FileRecording_Help_RecordNameName"), recordName);
                infoToolTip.AddContent((String)Application.Current.FindResource("Dict_FileRecording_Help_AvailableSizeName"), availableSize);
                infoToolTip.AddContent((String)Application.Current.FindResource("Dict_FileRecording_Help_OptimizeName"), optimize);
                infoToolTip.AddContent((String)Application.Current.FindResource("Dict_FileRecording_Help_AnnotationName"), annotation);
                infoToolTip.AddContent((String)Application.Current.FindResource("Dict_FileRecording_Help_RecordModeName"), recordModeHelp);
                infoToolTip.AddContent((String)Application.Current.FindResource("Dict_FileRecording_Help_RecordSizeName"), recordSizeHelp);
                infoToolTip.AddContent((String)Application.Current.FindResource("Dict_FileRecording_Help_TriggerSettingsName"), triggerSettings);
                recBase.recordToolTip.ToolTip = infoToolTip;
            }
            catch (System.Exception)
            {
            }
            #endregion

            

            _numberOfBuffers = numberofBuffers;
            if (_numberOfBuffers < 0)
                _numberOfBuffers = 0;

            _bufferSize = buffersize;
            if (_bufferSize < 0)
                _bufferSize = 0;

            // Internal ID distinguishes channels in the settings file and is returned by
            // getInternalID.
            _internalID = ID;
            _saveChildName = "ID" + _internalID;
            
            _recordLimit = recLimit;
            _recordID = 0;
            _recordingRunning = false;
            _autostartEnabled = false;
            _stoppedBySoftwareTrigger = false;
            _stoppedByHardwareTrigger = false;
            // InitializeComponent can raise the XAML-wired change handlers while controls are
            // built; _setValues makes them ignore those events.
            _setValues = true;
            InitializeComponent();
            _setValues = false;

            _recBase = recBase;
            _recordModule = recModule;
            _debugMode = debugMode;

            // Puts _selectedRecordMode and the combo into a known state before the settings are
            // read; the stored mode is applied further down.
            setRecordMode(SelectedRecordMode.RING);

            try
            {
                // Limit is raised to at least 1 and converted to MB, e.g. recLimit 4 gives
                // _maxRecordSize 4096 MB, which GetFreeDiskSpace then uses as a byte cap.
                if (_recordLimit < 1)
                    _recordLimit = 1;
                _maxRecordSize = _recordLimit * 1024;

                _fixedDirectory = exportDirectory;
                // Result is in MB, or 0 when the drive is missing, the cap is exceeded or less
                // than 500 MB remains.
                Int64 availableRecordSize = GetFreeDiskSpace(_fixedDirectory);
                if (availableRecordSize <= 0)
                {
                    // With no usable space the slider is fixed at 0..0, so the saved RecordSize
                    // later falls back to 0.
                    setRecordSizeLimit(0, 0, 0);
                    _recordFileSize = 0;
                }
                else
                {
                    // Range 500 MB up to the available size, with the slider at its maximum, so a
                    // channel without saved settings uses the whole available space.
                    setRecordSizeLimit(500, availableRecordSize, availableRecordSize);
                    _recordFileSize = (uint)availableRecordSize;
                }
            }
            catch (Exception)
            {
            }

            // Defaults used when the file or a key is missing: full slider size, ring mode, the
            // export root and no views (frames view is forced on below).
            Int64 recordSize = (Int64)recordSizeSLD.Maximum;
            Int64 recordMode = 0;
            String recordDirectory = _fixedDirectory;
            bool showFrameEnabled = false;
            bool showTimeEnabled = false;
            bool showPercentEnabled = false;
            _initFile = (String)Application.Current.Properties["AppDataPath"] + "\\RecCfg.xml";



            #region Load xml-File

            // Without a settings file every value keeps its default.
            if (File.Exists(_initFile))
            {
                XMLHelper.XMLHelper.OpenMethod openMethod = XMLHelper.XMLHelper.OpenMethod.READ;

                // openDocument returns 0 on success. Each key is read in its own try, so a missing
                // or malformed entry resets only that value.
                if (XMLHelper.XMLHelper.openDocument(_initFile, openMethod) == 0)
                {
                    String value = "";
                    try
                    {
                        // A nonzero result from getElement is turned into an exception so the
                        // catch applies that key's default.
                        if (XMLHelper.XMLHelper.getElement("RecSettings", _saveChildName, "RecordSize", ref value) != 0)
                            throw new ArgumentException();
                        recordSize = Convert.ToInt64(value);
                        // Stored size outside the current slider range falls back to the maximum,
                        // e.g. stored 5000 MB with 1048 available gives 1048.
                        if (recordSize < recordSizeSLD.Minimum || recordSize > recordSizeSLD.Maximum)
                            recordSize = (Int64)recordSizeSLD.Maximum;
                    }
                    catch (Exception)
                    {
                        recordSize = (Int64)recordSizeSLD.Maximum;
                    }
                    try
                    {
                        if (XMLHelper.XMLHelper.getElement("RecSettings", _saveChildName, "RecordMode", ref value) != 0)
                            throw new ArgumentException();
                        recordMode = Convert.ToInt64(value);
                        // Only 0 (ring) and 1 (until end) are accepted; anything else becomes
                        // ring.
                        if ((recordMode < 0) || (recordMode > 1))
                            recordMode = 0;
                    }
                    catch (Exception)
                    {
                        recordMode = 0;
                    }
                    try
                    {
                        if (XMLHelper.XMLHelper.getElement("RecSettings", _saveChildName, "RecordTrailer", ref value) != 0)
                            throw new ArgumentException();
                        // Negative trailer counts become 0; the real upper bound is enforced later
                        // by the trigger slider.
                        _storedBacklashValue = Convert.ToInt64(value);
                        if (_storedBacklashValue < 0)
                            _storedBacklashValue = 0;
                    }
                    catch (Exception)
                    {
                        _storedBacklashValue = 0;
                    }
                    try
                    {
                        if (XMLHelper.XMLHelper.getElement("RecSettings", _saveChildName, "LastRecordDirectory", ref value) != 0)
                            throw new ArgumentException();
                        // Stored directory is checked below for existence and for lying under the
                        // export root.
                        recordDirectory = value;
                    }
                    catch (Exception)
                    {
                        recordDirectory = _fixedDirectory;
                    }
                    try
                    {
                        if (XMLHelper.XMLHelper.getElement("RecSettings", _saveChildName, "FrameViewEnabled", ref value) != 0)
                            throw new ArgumentException();
                        showFrameEnabled = Convert.ToBoolean(value);
                    }
                    catch (Exception)
                    {
                        showFrameEnabled = false;
                    }
                    try
                    {
                        if (XMLHelper.XMLHelper.getElement("RecSettings", _saveChildName, "TimeViewEnabled", ref value) != 0)
                            throw new ArgumentException();
                        showTimeEnabled = Convert.ToBoolean(value);
                    }
                    catch (Exception)
                    {
                        showTimeEnabled = false;
                    }
                    try
                    {
                        if (XMLHelper.XMLHelper.getElement("RecSettings", _saveChildName, "PercentViewEnabled", ref value) != 0)
                            throw new ArgumentException();
                        showPercentEnabled = Convert.ToBoolean(value);
                    }
                    catch (Exception)
                    {
                        showPercentEnabled = false;
                    }

                    // At least one of frames, time or percent must show, so frames is switched on
                    // when all three are off.
                    if ((showFrameEnabled == false) && (showTimeEnabled == false) && (showPercentEnabled == false))
                        showFrameEnabled = true;

                    try
                    {
                        if (XMLHelper.XMLHelper.getElement("RecSettings", _saveChildName, "AutoCreateFolderOnRecord", ref value) != 0)
                            throw new ArgumentException();
                        _autoCreateFolderOnRecord = Convert.ToBoolean(value);
                    }
                    catch (Exception)
                    {
                        _autoCreateFolderOnRecord = true;
                    }
                }
            }

            // check recordDir
            if ((Directory.Exists(recordDirectory) == false) || (recordDirectory.StartsWith(_fixedDirectory) == false))
                recordDirectory = _fixedDirectory;

            // Text box, tooltip and _recordDirectory are set together.
            setRecordDirectory(recordDirectory);

            // setRecordSize clamps again to the slider range and sets _recordFileSize.
            setRecordSize((uint)recordSize);
            initializeRecordView(showFrameEnabled, showTimeEnabled, showPercentEnabled);
            
            // setRecordMode suppresses the combo handler, so trailer visibility is set here: ring
            // shows the trailer settings, until-end hides them.
            if (recordMode == 0)
            {
                setRecordMode(FileRecordingControl.SelectedRecordMode.RING);
                enableTrailerSettings(true);
            }
            else
            {
                setRecordMode(FileRecordingControl.SelectedRecordMode.UNTIL_END);
                enableTrailerSettings(false);
            }
            #endregion // Load xml-File

            // Debug panel shows only in debug mode; initializeRecording adds a list box there for
            // each recording.
            if (_debugMode == true)
                debugOptionsSP.Visibility = Visibility.Visible;
            else
                debugOptionsSP.Visibility = Visibility.Collapsed;

            // .NET runs no finalizers when the process ends, so the settings are saved at exit.
            Application.Current.Exit += delegate { saveSettings(); };
        }

        /// <summary>
        /// Settings are saved when the program ends. Each channel updates its own entries in the
        /// file from the current fields, and failures are ignored.
        /// </summary>
        private void saveSettings()
        {
            //XML Operations
            try
            {
                // Open Document
                XMLHelper.XMLHelper.openDocument(_initFile, XMLHelper.XMLHelper.OpenMethod.WRITE);

                // RecordSize
                XMLHelper.XMLHelper.writeElement("RecSettings", _saveChildName, "RecordSize", _recordFileSize.ToString());

                // RecordMode                
                XMLHelper.XMLHelper.writeElement("RecSettings", _saveChildName, "RecordMode", ((int)_selectedRecordMode).ToString());

                // RecordTrailer
                XMLHelper.XMLHelper.writeElement("RecSettings", _saveChildName, "RecordTrailer", _backlash.ToString());

                // LastRecordDirectory
                XMLHelper.XMLHelper.writeElement("RecSettings", _saveChildName, "LastRecordDirectory", _recordDirectory);

                // FrameViewEnabled
                XMLHelper.XMLHelper.writeElement("RecSettings", _saveChildName, "FrameViewEnabled", _showFrameEnabled.ToString());

                // TimeViewEnabled
                XMLHelper.XMLHelper.writeElement("RecSettings", _saveChildName, "TimeViewEnabled", _showTimeEnabled.ToString());

                // PercentViewEnabled
                XMLHelper.XMLHelper.writeElement("RecSettings", _saveChildName, "PercentViewEnabled", _showPercentEnabled.ToString());

                // AutoFolderEnabled
                XMLHelper.XMLHelper.writeElement("RecSettings", _saveChildName, "AutoCreateFolderOnRecord", _autoCreateFolderOnRecord.ToString());

                // Store document
                XMLHelper.XMLHelper.saveDocument(_initFile);
            }
            catch (Exception)
            {
            }
        }

        #endregion Construction

#region Public Methods

        /// <summary>
        /// Builds the summary panel and binds it to this control: column widths follow the shared
        /// header labels, the ring and single labels follow the combo index through the converters,
        /// and the size, time and post-trigger texts follow the text boxes, so the panel updates
        /// live.
        /// </summary>
        private void createRecordSettingsInfoControl()
        {
            _settingsInfoPanel = new RecordSettingsInfoPanel();
            
            Binding infoRecordModeBinding = new Binding("ActualWidth");
            infoRecordModeBinding.Source = _settingsInfoHeader.RecordModeLB;
            _settingsInfoPanel.RecordModeGD.SetBinding(FrameworkElement.WidthProperty, infoRecordModeBinding);

            // SelectedIndex drives visibility through the two converters, so one of the two mode
            // labels is visible at a time as the combo changes.
            Binding infoRingBinding = new Binding("SelectedIndex");
            infoRingBinding.Source = this.recordModeCB; 
            infoRingBinding.Converter = new RingVisibilityConverter();
            _settingsInfoPanel.RingLB.SetBinding(UIElement.VisibilityProperty, infoRingBinding);

            Binding infoSingleBinding = new Binding("SelectedIndex");
            infoSingleBinding.Source = this.recordModeCB;
            infoSingleBinding.Converter = new SingleVisibilityConverter();
            _settingsInfoPanel.SingleLB.SetBinding(UIElement.VisibilityProperty, infoSingleBinding);

            Binding infoRecordSizeWidthBinding = new Binding("ActualWidth");
            infoRecordSizeWidthBinding.Source = _settingsInfoHeader.RecordSizeLB;
            _settingsInfoPanel.RecordSizeLB.SetBinding(FrameworkElement.WidthProperty, infoRecordSizeWidthBinding);

            // Content is bound to the Text of the frames box, not the MB slider, so the panel
            // shows the size in frames.
            Binding infoRecordSizeContentBinding = new Binding("Text");
            infoRecordSizeContentBinding.Source = this.recordSizeInFramesTB;
            _settingsInfoPanel.RecordSizeLB.SetBinding(ContentControl.ContentProperty, infoRecordSizeContentBinding);

            Binding infoRecordTimeWidthBinding = new Binding("ActualWidth");
            infoRecordTimeWidthBinding.Source = _settingsInfoHeader.RecordTimeLB;
            _settingsInfoPanel.RecordTimeLB.SetBinding(FrameworkElement.WidthProperty, infoRecordTimeWidthBinding);

            Binding infoRecordTimeContentBinding = new Binding("Text");
            infoRecordTimeContentBinding.Source = this.recordTimeTB;
            _settingsInfoPanel.RecordTimeLB.SetBinding(ContentControl.ContentProperty, infoRecordTimeContentBinding);

            Binding infoRecordPostFramesWidthBinding = new Binding("ActualWidth");
            infoRecordPostFramesWidthBinding.Source = _settingsInfoHeader.RecordPostFramesLB;
            _settingsInfoPanel.RecordPostFramesLB.SetBinding(FrameworkElement.WidthProperty, infoRecordPostFramesWidthBinding);
        
            Binding infoRecordPostFramesContentBinding = new Binding("Text");
            infoRecordPostFramesContentBinding.Source = this.postTriggerTB;
            _settingsInfoPanel.RecordPostFramesLB.SetBinding(ContentControl.ContentProperty, infoRecordPostFramesContentBinding);
        }

        /// <summary>
        /// Panel is created on first request and then reused. Heights are fixed at 51 for the
        /// header and 26 for the panel, and the result is always 0.
        /// </summary>
        public int getRecordSettingsInfoControl(ref UserControl infoHeader, ref int infoHeaderHeight, ref UserControl infoControl, ref int infoControlHeight)
        {
            if (_settingsInfoPanel == null)
            {
                createRecordSettingsInfoControl();
            }
            infoHeader = _settingsInfoHeader;
            infoControl = _settingsInfoPanel;
            infoHeaderHeight = 51;
            infoControlHeight = 26;
            return 0;
        }

        public uint getInternalID()
        {
            return _internalID;
        }

        
        /// <summary>
        /// Called when the camera's frame rate or frame size changes; from another thread it waits
        /// on the dispatcher through Invoke. The slider update runs first so the stored trailer is
        /// clamped to the new frame range.
        /// </summary>
        public void updateRecordTimeDepends(RecordTimeDependsArgs args)
        {
            if (Dispatcher.Thread == Thread.CurrentThread)
            {
                _currentUsedFrameRate = args.framerate;
                _currentUsedFrameSize = args.framesize;

                // update
                updateTriggerSlider();

                // Stored trailer is applied only on the first connect; later changes keep the
                // current slider value.
                if (args.firstConnect == true)
                    setTriggerBacklash(_storedBacklashValue);

                // Frame and time labels depend on the frame size and frame rate stored above.
                updateRecordFramesLabel();
                updateRecordTimeLabel();
            }
            else
                Dispatcher.Invoke(DispatcherPriority.Normal, new updateRecordTimeDependsDelegate(updateRecordTimeDepends), args);
        }


        private delegate void updateRecordTimeDependsDelegate(RecordTimeDependsArgs args);


        public void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Sets the combo index with _setValues raised, so recordModeCB_SelectionChanged does not
        /// run and trailer visibility is left to the caller.
        /// </summary>
        public void setRecordMode(SelectedRecordMode mode)
        {
            _setValues = true;
            _selectedRecordMode = mode;
            switch (mode)
            {
                case SelectedRecordMode.RING:
                    recordModeCB.SelectedIndex = 0;
                    break;
                case SelectedRecordMode.UNTIL_END:
                    recordModeCB.SelectedIndex = 1;
                    break;
            }
            _setValues = false;
        }


        /// <summary>
        /// Returns the usable record size in MB for the drive holding the path. The cap applies to
        /// used space of the whole drive, not only to recordings, and at least 100 MB is left free.
        /// </summary>
        public long GetFreeDiskSpace(string drive)
        {
            // Empty path gives 0 with no message.
            if (drive == string.Empty)
                return 0;

            // Only the drive root is checked, so a missing subfolder on an existing drive still
            // returns a size.
            String directoryName = System.IO.Path.GetPathRoot(drive);
            if (Directory.Exists(directoryName) == false)
            {
                // Shows an error naming the missing root and returns 0.
                MessageBox.Show(INVALIDDRIVE + directoryName, MESSAGEBOXERROR, MessageBoxButton.OK, MessageBoxImage.Hand);
                return 0;
            }

            long availableBytes;
            long totalBytes;
            long freeBytes;
            GetDiskFreeSpaceEx(directoryName, out availableBytes, out totalBytes, out freeBytes);

            // Used space counts every file on the drive, e.g. total 10000 MB with 9000 MB free
            // gives 1000 MB used.
            long fixedUsedDiskSpace = totalBytes - freeBytes; // Used disk space of the drive
            long maxBytesToUse = _maxRecordSize * 1024 * 1024;
            // Drive already holds more than the cap allows, e.g. 9400 MB used with a 2048 MB cap,
            // so nothing is available.
            if (fixedUsedDiskSpace > maxBytesToUse)
                return 0;

            long freeMByte = (freeBytes / 1024) / 1024;
            // Remaining room under the cap, e.g. cap 2048 MB with 1000 MB used gives 1048 MB.
            long availableRecordSizeMByte = (maxBytesToUse - fixedUsedDiskSpace) / 1024 / 1024;


            Trace.WriteLine("========> freeBytes (MB) = " + freeMByte.ToString());

            Trace.WriteLine("========> _maxRecordSize (MB)  = " + _maxRecordSize.ToString() + ", availableRecordSize_0 (MB) = " + availableRecordSizeMByte.ToString());

            // Keeps 100 MB of the drive free, e.g. cap 2048, total 1500, free 700: used 800, room
            // 1248, and since 1348 exceeds 700 the result becomes 600.
            if ((availableRecordSizeMByte + 100) > freeMByte)
                availableRecordSizeMByte = freeMByte - 100;

            Trace.WriteLine("========> availableRecordSize_1 (MB) = " + availableRecordSizeMByte.ToString());


            // Less than 500 MB counts as no space, matching the slider minimum of 500 used by the
            // callers.
            if (availableRecordSizeMByte < 500)
                return 0;
            return availableRecordSizeMByte;
        }


        /// <summary>
        /// Sets the MB slider range and value without triggering recordSizeSLD_ValueChanged, so
        /// callers must set _recordFileSize themselves. Value is assigned last so it is coerced
        /// into the new range, and the labels are refreshed from it.
        /// </summary>
        public void setRecordSizeLimit(double min, double max, double value)
        {
            if (Dispatcher.Thread == Thread.CurrentThread)
            {
                _setValues = true;
                recordSizeSLD.Maximum = max;
                recordSizeSLD.Minimum = min;
                recordSizeSLD.Value = value;
                // Available label shows the maximum in MB.
                availableSizeLB.Content = max.ToString();

                updateRecordFramesLabel();
                updateRecordTimeLabel();
                updateTriggerSlider();
                _setValues = false;
            }
            else
                Dispatcher.Invoke(DispatcherPriority.Normal, new setRecordSizeLimitDelegate(setRecordSizeLimit), min, new Object[] { max, value });
        }
        private delegate void setRecordSizeLimitDelegate(double min, double max, double value);

        /// <summary>
        /// Shows or hides the trailer controls and resets the trailer to 0 in both cases.
        /// </summary>
        public void enableTrailerSettings(bool enable)
        {
            if (Dispatcher.Thread == Thread.CurrentThread)
            {
                // setTriggerBacklash does nothing while the trigger slider range is 0..0, e.g.
                // before a frame size is known.
                setTriggerBacklash(0);

                if (enable == true)
                {
                    trailerSettingsGD.Visibility = Visibility.Visible;
                }
                else
                {
                    trailerSettingsGD.Visibility = Visibility.Collapsed;
                }
            }
            else
                Dispatcher.Invoke(DispatcherPriority.Normal, new enableTrailerSettingsDelegate(enableTrailerSettings), enable);
        }
        private delegate void enableTrailerSettingsDelegate(bool enable);


        /// <summary>
        /// Text is cut to its first 1024 characters before it reaches expInitRecordFile.
        /// </summary>
        public string getRecordAnnotation()
        {
            if (Dispatcher.Thread == Thread.CurrentThread)
            {
                String annotation = recordAnnotationTB.Text;
                if (annotation.Length > 1024)
                    annotation = annotation.Substring(0, 1024);
                return annotation;
            }
            else
                return (string)Dispatcher.Invoke(DispatcherPriority.Normal, new getRecordAnnotationDelegate(getRecordAnnotation));
        }
        private delegate String getRecordAnnotationDelegate();

        /// <summary>
        /// Clamps to the slider range, e.g. slider 500..1048 and value 2000 give 1048, then sets
        /// slider and _recordFileSize together with _setValues raised.
        /// </summary>
        public void setRecordSize(uint value)
        {
            _setValues = true;
            if (value < recordSizeSLD.Minimum)
                value = (uint)recordSizeSLD.Minimum;
            if (value > recordSizeSLD.Maximum)
                value = (uint)recordSizeSLD.Maximum;

            recordSizeSLD.Value = value;
            _recordFileSize = value;
            _setValues = false;
        }

        /// <summary>
        /// Updates field, text and tooltip together; validation is up to the callers.
        /// </summary>
        public void setRecordDirectory(String value)
        {
            _setValues = true;
            _recordDirectory = value;
            recordFileTB.Text = value;
            recordFileTB.ToolTip = value;
            _setValues = false;
        }
#endregion Public Methods

#region Event Handlers

        /// <summary>
        /// Opens the folder dialog under the export root. Any failure or empty selection shows an
        /// error and falls back to the root, after which the available size is recomputed for the
        /// chosen folder.
        /// </summary>
        public void recordFileBtn_Click(object sender, RoutedEventArgs e)
        {

            String dir = String.Empty;

            try
            {

                // Find opened recording file
                String openedFile = "";
                // Of the files the native library reports as open, the last one under the export
                // root is passed to the dialog as the currently opened file.
                int maxFileCount = expGetOpenedFileCount();
                int i;
                RecordInformationInterop info;
                for (i = 0; i < maxFileCount; i++ )
                {
                    info = new RecordInformationInterop();
                    expGetRecordedFileInfo(i, 0, ref info);
                    if (info.filePath.StartsWith(_fixedDirectory))
                    {
                        openedFile = info.filePath;
                    }
                }
                FileRemoveDialogWnd dlg = new FileRemoveDialogWnd();
                // Dialog receives the title, the export root as base, the .dat extension, the
                // current directory, the opened file and the auto-folder setting; the folder and
                // auto-folder choice are read back after it closes.
                dlg.initializeDialog(FILEANDFOLDERBROWSERTITLE, _fixedDirectory, ".dat", true, _recordDirectory, openedFile, _autoCreateFolderOnRecord);

                dlg.Topmost = true;
                dlg.Owner = Application.Current.MainWindow;
                dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // Dialog can request that the opened file be closed; the request is forwarded as
                // invalidateCurrentRecordMedium.
                dlg.closeCurrentOpenedFile += new EventHandler<EventArgs>(dlg_closeCurrentOpenedFile);
                dlg.ShowDialog();
                dir = dlg.getCurrentSelectedDirectory();
                _autoCreateFolderOnRecord = dlg.isAutoFolderEnabled();

            }
            catch (Exception)
            {
                dir = String.Empty;
            }

            // Empty result covers both a cancelled dialog and an exception above.
            if (dir == String.Empty)
            {
                MessageBox.Show(CANTSETSELECTEDPATH, MESSAGEBOXERROR, MessageBoxButton.OK, MessageBoxImage.Hand);
                _recordDirectory = _fixedDirectory;
            }
            else
            {
                _recordDirectory = dir;
            }
            // Runs after _recordDirectory has been assigned, since updateRecordSpace measures that
            // directory's drive.
            updateRecordSpace();
            setRecordDirectory(_recordDirectory);
            // Clears the red error background that recordFileNotSelected(true) may have set.
            recordFileNotSelected(false);
        }

        /// <summary>
        /// Forwards the dialog's request to close the opened file to whoever handles
        /// invalidateCurrentRecordMedium.
        /// </summary>
        void dlg_closeCurrentOpenedFile(object sender, EventArgs e)
        {
            invalidateCurrentRecordMedium(null, EventArgs.Empty);
        }

        

        /// <summary>
        /// Only user changes reach the body; programmatic changes run with _setValues raised and
        /// set _recordFileSize directly.
        /// </summary>
        public void recordSizeSLD_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_setValues == false)
            {
                _recordFileSize = (uint)e.NewValue;
                updateRecordFramesLabel();
                updateRecordTimeLabel();
                updateTriggerSlider();
            }
        }

        /// <summary>
        /// One wheel notch moves the size by 1 MB, down decreases and up increases, clamped to the
        /// slider range; the value change then goes through recordSizeSLD_ValueChanged.
        /// </summary>
        public void recordSizeSLD_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            double value = recordSizeSLD.Value;
            if (e.Delta < 0)
            {
                value -= 1;
                if (value < recordSizeSLD.Minimum)
                    value = recordSizeSLD.Minimum;
                recordSizeSLD.Value = value;
            }
            else
            {
                value += 1;
                if (value > recordSizeSLD.Maximum)
                    value = recordSizeSLD.Maximum;
                recordSizeSLD.Value = value;
            }
        }

        

        /// <summary>
        /// User change of the mode: index 0 is ring with trailer settings, index 1 is until-end
        /// without them; other indexes leave the mode unchanged.
        /// </summary>
        public void recordModeCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_setValues == false)
            {
                uint index = Convert.ToUInt32(recordModeCB.SelectedIndex);


                switch (index)
                {
                    case 0:
                        _selectedRecordMode = SelectedRecordMode.RING;
                        enableTrailerSettings(true);
                        break;
                    case 1:
                        _selectedRecordMode = SelectedRecordMode.UNTIL_END;
                        enableTrailerSettings(false);
                        break;
                    default:
                        return;
                }
            }
        }

        /// <summary>
        /// Error state expands the recording section and colors the path red; false restores white.
        /// </summary>
        public void recordFileNotSelected(bool error)
        {
            if (error == true)
            {
                _recBase.recordEXP.IsExpanded = true;
                recordFileTB.Background = Brushes.Red;
            }
            else
            {
                recordFileTB.Background = Brushes.White;
            }

        }

#endregion Event Handlers

#region IRecordingDevice Methods

        /// <summary>
        /// Fixed value 4, while this control keeps only one device at a time.
        /// </summary>
        public int getMaximumAllowedNumberOfDevices()
        {
            return 4;
        }

        /// <summary>
        /// Replaces the single device and subscribes to its data; stopCurrentRecording
        /// unsubscribes, so each recording needs a fresh call before initializeRecording.
        /// </summary>
        public void addRecordingDevice(ICameraPlugin plugin)
        {
            _recordDevice = plugin;
            plugin.dataAvailable += new EventHandler<DataAvailableArgs>(plugin_dataAvailable);
        }
        public void removeRecordingDevice(ICameraPlugin plugin)
        {
        }

        /// <summary>
        /// Count is fixed at 1, matching the single _recordDevice.
        /// </summary>
        public int getRecordingDevicesCount()
        {
            return 1;
        }

        public int getNumberOfActiveDevices()
        {
            return 1;
        }
        public ICameraPlugin getRecordingDevice()
        {
            return _recordDevice;
        }

        /// <summary>
        /// Delegates compare by target and method, so the newly created delegate removes the
        /// earlier subscription of plugin_dataAvailable.
        /// </summary>
        public void clearAllRecordDevices()
        {
            _recordDevice.dataAvailable -= new EventHandler<DataAvailableArgs>(plugin_dataAvailable);
        }


        /// <summary>
        /// Prepares a recording: resets trigger state, rechecks disk space, builds the file path,
        /// opens the native record, describes the device and initializes the file. Returns 0 on
        /// success or -1 after showing a message; startRecording relies on the _recordID set here.
        /// </summary>
        public int initializeRecording(DateTime recordStartTime)
        {

            _currentStopEvent = StopEvent.NONE;
            _stoppedBySoftwareTrigger = false;
            _stoppedByHardwareTrigger = false;
            _triggerActive = false;

            _lastRecordFile = "";
            _lastRecordedPluginID = -1;

            // Each recording gets a new debug list box appended to the panel.
            if (_debugMode == true)
            {
                _debugListBox = new ListBox();
                debugListBoxPanel.Children.Add(_debugListBox);
            }

            _writtenData = 0;
            _lostFramesCnt = 0;

            // Check available space - might recording data become huge 
            Int64 availableRecordSize = GetFreeDiskSpace(_recordDirectory);
            // Space may have shrunk since the slider was set, e.g. by other files; with none left
            // the size becomes 0 and the start is refused below.
            if (availableRecordSize <= 0)
            {
                setRecordSizeLimit(0, 0, 0);
                _recordFileSize = 0;
            }

            // Normally in maxFramesEnabled state, but during recording the user has already 
            // deleted a file
            if (_recordFileSize > availableRecordSize)
            {
                // Shrinks the size to what is available, e.g. 1200 MB requested with 1048
                // available gives 1048.
                _recordFileSize = (uint)availableRecordSize;
                setRecordSizeLimit(500, availableRecordSize, _recordFileSize);
            }

            // Size equal to the available space marks max-frames state, so later updateRecordSpace
            // calls follow the available size.
            if (_recordFileSize == availableRecordSize)
                setMaxFramesState(true);
            else
                setMaxFramesState(false);

            // Size 0 means no usable space; recording is refused with a warning.
            if (_recordFileSize == 0)
            {
                MessageBox.Show(CANTSTARTRECORDINGRECORDLIMITREACHED, MESSAGEBOXWARNING, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return -1;
            }

            String date = "yyyyMMdd";
            String time = "HH:mm:ss";
            // Culture en-US uses a 12-hour clock with AM/PM, others 24 hours.
            if (System.Threading.Thread.CurrentThread.CurrentCulture.ToString() == "en-US")
                time = "hh:mm:ss tt";
            else
                time = "HH:mm:ss";
            // Stamp is "yyyyMMdd_" plus time; after cleanup, 14:05:09 gives 140509, and in en-US
            // "02:05:09 PM" gives "020509 PM".
            String filenameInternal = recordStartTime.ToString(date) + "_" + recordStartTime.ToString(time);

            // Avoid invalid file path
            checkFileNameForInvalidChars(ref filenameInternal);

            // Record directory must still exist; it is not created here.
            DirectoryInfo dir = new DirectoryInfo(_recordDirectory);
            if (dir.Exists == false)
            {
                MessageBox.Show(RECORDDIRECTORYDOESNOTEXIST, MESSAGEBOXERROR, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return -1;
            }
            String dirString = _recordDirectory;
            if (_recordDirectory.EndsWith(@"\") == false)
                dirString = dirString + @"\";


            String subDir = "";
            // Path ends with a backslash, so GetParent returns the record directory itself and
            // subDir is its own folder name, e.g. D:\Export\run1\ gives run1; a drive root gives
            // null and no prefix.
            dir = Directory.GetParent(dirString);
            if(dir != null)
                subDir = dir.Name;

            // Non-empty record name replaces the folder name as file prefix.
            String recordName = getRecordName();
            if (recordName != String.Empty)
                subDir = recordName;


            // Check directory
            String fullPath = String.Empty;
            if (_recordDirectory.EndsWith(@"\") == true)
                fullPath = _recordDirectory;
            else
                fullPath = _recordDirectory + @"\";
            // Auto folder adds a subfolder named yyyy_MM_dd after today's date; CreateDirectory
            // does nothing if it already exists.
            if (_autoCreateFolderOnRecord == true)
            {
                String currentDate = DateTime.Now.ToString("yyyy_MM_dd");
                checkFileNameForInvalidChars(ref currentDate);

                fullPath = fullPath + currentDate + @"\";
                Directory.CreateDirectory(fullPath);
            }

            // Result, e.g. D:\Export\run1\<yyyy_MM_dd>\run1_<yyyyMMdd>_140509.dat, or the stamp
            // alone when there is no prefix.
            String filename = "";
            if (subDir == String.Empty)
                filename = fullPath + filenameInternal + ".dat";
            else
                filename = fullPath + subDir + "_" + filenameInternal + ".dat";



            // init data writer
            int format = 0;
            int err = 0;


            // Format 0 is passed to the native open, and the returned ID is used by all later
            // native calls for this recording.
            _recordID = expOpenRecordFile(format);
            err = expCleanUp(_recordID);


            // Writer state is reset before the device can deliver data: writing is on, no trailer
            // reached, no trigger camera and no counted trailer frames.
            _disableDataWriter = false;
            _triggerBacklashReached = false;

            _backlashCounter = -1;
            _triggerOnCameraID = -1;



            int offsetX = 0;
            int offsetY = 0;
            int roiWidth = 0;
            int roiHeight = 0;

            // ROI of the device becomes the image offset and size in the file description.
            _recordDevice.getROI(ref offsetX, ref offsetY, ref roiWidth, ref roiHeight);

            int ibOffsetX = 0;
            int ibOffsetY = 0;
            int ibWidth = 0;
            int ibHeight = 0;
            int triggerExisting = 0;
            // Frame-trigger area is queried only when the device reports the trigger as active;
            // otherwise its four values stay 0.
            if (_recordDevice.isFrameTriggerActivated(ref triggerExisting))
                _recordDevice.getFrameTriggerPosition(ref ibOffsetY, ref ibOffsetX, ref ibWidth, ref ibHeight);

            ImageFormats imgFormat = new ImageFormats();
            _recordDevice.getDataType(ref imgFormat);
            // Quad mode is passed to the native side as 1 or 0.
            int quadMode = imgFormat.quadModeEnabled ? 1 : 0;

            double rGain = 0.0;
            double gGain = 0.0;
            double bGain = 0.0;
            _recordDevice.getBayerInformation(ref rGain, ref gGain, ref bGain);

            double rGamma = 0.0;
            double gGamma = 0.0;
            double bGamma = 0.0;
            _recordDevice.getGammaInformation(ref rGamma, ref gGamma, ref bGamma);

            int frameRate = 0;
            int shutterTime = 0;
            _recordDevice.getAcquisitionSettings(ref frameRate, ref shutterTime);

            _recordDeviceInformation = new CameraInformation();
            _recordDevice.getCameraInformation(ref _recordDeviceInformation);
            // Autostart setting comes from the camera for each recording, so earlier STOP or ABORT
            // calls do not carry over.
            _autostartEnabled = _recordDeviceInformation.m_restartRecordAfterEnd;


            // Native struct is filled field by field; booleans become 1 or 0.
            RecordingModule.DeviceInformationInterop infoInterop = new RecordingModule.DeviceInformationInterop();

            infoInterop.offsetX = offsetX;
            infoInterop.offsetY = offsetY;
            infoInterop.imageWidth = roiWidth;
            infoInterop.imageHeight = roiHeight;

            infoInterop.ibOffsetX = ibOffsetX;
            infoInterop.ibOffsetY = ibOffsetY;
            infoInterop.ibWidth = ibWidth;
            infoInterop.ibHeight = ibHeight;

            infoInterop.irigAvailable = _recordDeviceInformation.m_irigAvailable ? 1 : 0;
            infoInterop.mdiosAvailable = _recordDeviceInformation.m_mdiosAvailable ? 1 : 0;

            infoInterop.framerate = frameRate;
            infoInterop.shuttertime = shutterTime;

            infoInterop.format = (int)imgFormat.format;
            infoInterop.mode = quadMode;

            infoInterop.bayerRed = rGain;
            infoInterop.bayerGreen = gGain;
            infoInterop.bayerBlue = bGain;

            infoInterop.gammaRed = rGamma;
            infoInterop.gammaGreen = gGamma;
            infoInterop.gammaBlue = bGamma;

            infoInterop.cameraModel = _recordDeviceInformation.m_Model;
            infoInterop.cameraManufacturer = _recordDeviceInformation.m_Manufacturer;
            infoInterop.cameraName = _recordDeviceInformation.m_userDefinedName;
            infoInterop.firmware = _recordDeviceInformation.m_CameraVersion;
            infoInterop.serial = _recordDeviceInformation.m_Serial;

            infoInterop.analogConverterA = _recordDeviceInformation.m_analogConverterInfo.m_AnalogConverterA;
            infoInterop.analogConverterB = _recordDeviceInformation.m_analogConverterInfo.m_AnalogConverterB;
            infoInterop.analogConverterUnit = _recordDeviceInformation.m_analogConverterInfo.m_AnalogConverterUnit;
            infoInterop.analogConverterFormat = _recordDeviceInformation.m_analogConverterInfo.m_AnalogConverterFormat;


            // Device must be added before expInitRecordFile creates the file.
            err = expAddDevice(infoInterop, _recordID);


            // Create RecordInfo
            String annotation = getRecordAnnotation();
            // General date/time format "G" of the current culture.
            String startTime = String.Format("{0:G}", recordStartTime);
            // Size in MB, mode as 0 or 1 and the buffer settings go to the native side; failure is
            // reported as out of memory.
            err = expInitRecordFile(filename, _recordFileSize, (int)_selectedRecordMode, startTime,_numberOfBuffers, _bufferSize, annotation, _recordID);
            if (err != 0)
            {
                MessageBox.Show(CANTSTARTRECORDMODENOMEMORY, MESSAGEBOXERROR, MessageBoxButton.OK, MessageBoxImage.Hand);
                return -1;
            }
            // File and plugin ID are recorded only after a successful init, so getLastRecordMedium
            // stays empty after a failure.
            _lastRecordFile = filename;

            _lastRecordedPluginID = _recordDevice.getPluginID();
            return 0;
        }

        /// <summary>
        /// Must follow a successful initializeRecording. If the device fails to start, the native
        /// record is closed, the last file is forgotten and the error code is shown with the title;
        /// on success the running flag enables preview, state queries and stopping.
        /// </summary>
        public int startRecording()
        {
            int errorCode = 0;
            if ((errorCode = _recordDevice.startRecordMode()) != 0)
            {
                _lastRecordFile = "";
                _lastRecordedPluginID = -1;
                expCloseRecordFile(_recordID);
                MessageBox.Show(CANTSTARTRECORDMODE, MESSAGEBOXERROR + " " + errorCode.ToString(), MessageBoxButton.OK, MessageBoxImage.Hand);
                return -1;
            }
            _recordingRunning = true;
            return 0;
        }

        /// <summary>
        /// Removes every character that is invalid in file names, then also dot, question mark,
        /// colon, asterisk and both slashes; e.g. "14:05:09" becomes "140509" and "a.b" becomes
        /// "ab".
        /// </summary>
        private void checkFileNameForInvalidChars(ref String name)
        {
            if (name.IndexOfAny(Path.GetInvalidFileNameChars()) != -1)
            {
                // Runs only when at least one invalid character is present; the fixed replacements
                // below run in every case.
                for (int i = 0; i < Path.GetInvalidFileNameChars().Count(); i++)
                {
                    name = name.Replace(Path.GetInvalidFileNameChars()[i].ToString(), "");
                }
            }
            name = name.Replace(".", "");
            name = name.Replace("?", "");
            name = name.Replace(":", "");
            name = name.Replace("*", "");
            name = name.Replace(@"\", "");
            name = name.Replace("/", "");
        }

        /// <summary>
        /// Preview comes from the device only while recording; otherwise IntPtr.Zero.
        /// </summary>
        public IntPtr getRecordPreviewImage(ref int triggerResult, ref string ioValues)
        {
            if (_recordingRunning == true)
                return _recordDevice.getRecordPreviewImage(ref triggerResult, ref ioValues);
            else
                return IntPtr.Zero;
        }

        /// <summary>
        /// Plugin ID from the last successful initializeRecording, or -1.
        /// </summary>
        public int getRecordingDeviceID()
        {
            return _lastRecordedPluginID;
        }

        /// <summary>
        /// A software trigger only marks the stop, once per recording. The real stop comes from the
        /// data handler after the trailer frames. Only STOP and ABORT stop at once and turn off
        /// autostart.
        /// </summary>
        public void stopRecording(RecordStopMode mode)
        {
            // Second software trigger in the same recording returns here with no effect.
            if (mode == RecordStopMode.STOP_BY_SOFTWARE_TRIGGER)
            {
                if (_stoppedBySoftwareTrigger)
                    return;
                _stoppedBySoftwareTrigger = true;
                if (_autostartEnabled)
                    _numberOfTriggerEvents++;
            }
            // Trigger count is reset whenever neither stop flag is set, e.g. a STOP without any
            // earlier trigger.
            if (_stoppedByHardwareTrigger == false && _stoppedBySoftwareTrigger == false)
                _numberOfTriggerEvents = 0;

            // Other modes only update the flags and counters; the recording goes on until the data
            // handler ends it.
            if (mode == RecordStopMode.STOP || mode == RecordStopMode.ABORT)
            {
                _autostartEnabled = false;
                stopCurrentRecording(mode);
            }
        }

        /// <summary>
        /// Ends a running recording: device first, then the native file, then the data
        /// subscription, then the size limits are recomputed because the new file used disk space.
        /// Device and close errors are shown, but cleanup goes on.
        /// </summary>
        public void stopCurrentRecording(RecordStopMode mode)
        {

            // Flag is cleared first, so a second call, e.g. from both stop paths, returns at once.
            if (_recordingRunning == false)
                return;
            _recordingRunning = false;


            int errorCode = _recordDevice.stopRecordMode(mode);

            if (errorCode != 0)
                MessageBox.Show(CANTSTOPRECORDMODE, MESSAGEBOXERROR + " " + errorCode.ToString(), MessageBoxButton.OK, MessageBoxImage.Hand);


            int res = expCloseRecordFile(_recordID);
            if (res != 0)
            {
                MessageBox.Show(CANTCLOSERECORDEDFILE, MESSAGEBOXERROR, MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            // Removes the data subscription, so the next recording needs addRecordingDevice again.
            clearAllRecordDevices();


            // Check available space - might recording data become huge 
            Int64 availableRecordSize = GetFreeDiskSpace(_recordDirectory);
            // Under 500 MB left counts as none: limits go to 0..0 and the next start is refused.
            if (availableRecordSize <= 0)
            {
                setRecordSizeLimit(0, 0, 0);
                _recordFileSize = 0;
                return;
            }

            // Normally in maxFramesEnabled state, but during recording the user has already 
            // deleted a file
            if (_recordFileSize > availableRecordSize)
            {
                // File size shrinks to the new available space, e.g. 1048 MB before and 548 MB
                // after a 500 MB recording gives 548; otherwise the size is kept within the new
                // range.
                setRecordSizeLimit(500, availableRecordSize, availableRecordSize);
                _recordFileSize = (uint)availableRecordSize;
            }
            else
                setRecordSizeLimit(500, availableRecordSize, _recordFileSize);
        }

        /// <summary>
        /// Returns 14 bytes read from byte offset 8 of the file, or null for an empty path. Bytes
        /// past the end of a shorter file stay 0.
        /// </summary>
        public static byte[] ReadFileSignature(string filePath)
        {
            if (filePath == String.Empty)
                return null;

            byte[] signature;
            // Opening is outside the try, so a missing file throws to the caller; once open, the
            // finally closes the stream.
            FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);


            try
            {
                int count = 14;
                signature = new byte[count];
                int totalBytes = 0;
                int bytesRead;
                fs.Seek(8, SeekOrigin.Begin);

                // Read can return fewer bytes than asked, so it loops until the buffer is full or
                // the file ends.
                while ((bytesRead = fs.Read(signature, totalBytes, count - totalBytes)) > 0)
                {
                    totalBytes += bytesRead;
                }
            }
            finally
            {
                fs.Close();
            }
            return signature;
        }

        /// <summary>
        /// Returns the path of the last initialized file, empty when none; the result is always 0.
        /// </summary>
        public int getLastRecordMedium(ref String filename)
        {
            filename = _lastRecordFile;
            return 0;
        }

        /// <summary>
        /// Fills the counters and returns the status text. While stopped, the counters are zero and
        /// the buffer state 99. recordFinished is only ever set to true here, so a caller's earlier
        /// value stays otherwise.
        /// </summary>
        public String getRecordingState(ref Int64 numberOfImages, ref Int64 lostFrames, ref int bufferStatus, ref int currentSequence, ref bool recordFinished)
        {
            String value = "";

            if (_recordingRunning == false)
            {
                numberOfImages = 0;
                lostFrames = 0;
                bufferStatus = 99;
                currentSequence = 0;
                value = RECORDEDFRAMES + ": " + numberOfImages.ToString();

                if (_autostartEnabled)
                    value = value + " " + TRIGGEREVENTS + ": " + _numberOfTriggerEvents.ToString();

                return value;
            }

            // Native counts go straight into the ref parameters; the image count may be replaced
            // below.
            expGetCurrentState(ref bufferStatus, ref lostFrames, ref numberOfImages, 0, _recordID);

            // While still writing, the image count is taken from the device, e.g. stamp count 1000
            // with 3 lost frames gives 997; after the finish the native count is kept.
            if (_currentStopEvent == StopEvent.NONE)
            {
                // Frames written to the device
                Int64 stampCnt = 0;
                Int64 streamedBytes = 0;
                int minRecordSequence = 0;
                int maxRecordSequence = 0;
                _recordDevice.getRecordingState(ref stampCnt, ref streamedBytes, ref minRecordSequence, ref maxRecordSequence);
                
                numberOfImages = stampCnt - lostFrames;
            }

            // Buffer state shows 99 until the first block has been written.
            if (_writtenData == 0)
                bufferStatus = 99;

            if (_debugMode == true)
            {
                // Debug view splits the written bytes by the file size, e.g. 1000 MB file and 2500
                // MB written gives pass index 2 with 500 MB, 50%, into that pass.
                Int64 fileSizeInBytes = _recordFileSize * 1024L * 1024L;
                Int64 percentMPT = _writtenData % fileSizeInBytes;
                Int64 currentIndexMPT = _writtenData / fileSizeInBytes;
                updateDebugListBox(currentIndexMPT, fileSizeInBytes, percentMPT, bufferStatus, _lostFramesCnt);
            }

            String lostframes = "";
            if (lostFrames > 0)
                lostframes = ", " + ERRORS + ": " + lostFrames.ToString();

            // After a trigger, the running text adds the trailer frames counted so far; once
            // finished, both branches give the finished text.
            if (_triggerActive == true)
            {
                if (_currentStopEvent == StopEvent.NONE)
                {
                    value = RECORDEDFRAMES + ": " + numberOfImages.ToString() + lostframes + " " + TRIGGERDETECTED + " " + TRAILERFRAMES + ": " + _backlashCounter;
                }
                else
                {
                    value = RECORDFINISHED + "  " + RECORDEDFRAMES + ": " + numberOfImages.ToString() + lostframes;
                    recordFinished = true;
                }
            }
            else
            {
                if (_currentStopEvent == StopEvent.NONE)
                {
                    value = RECORDEDFRAMES + ": " + numberOfImages.ToString() + lostframes;
                }
                else
                {
                    value = RECORDFINISHED + "  " + RECORDEDFRAMES + ": " + numberOfImages.ToString() + lostframes;
                    recordFinished = true;
                }
            }

            // Trigger count is appended only with autostart, in every state.
            if (_autostartEnabled)
                value = value + " " + TRIGGEREVENTS + ": " + _numberOfTriggerEvents.ToString();

            return value;
        }

        /// <summary>
        /// Debug row state: minBufferState is the lowest buffer state of the current pass and
        /// currentMinBufferPosition the written amount where it occurred; both reset when a new row
        /// starts.
        /// </summary>
        int minBufferState = 99;
        String currentMinBufferPosition = String.Empty;
        String currentPercent = String.Empty;
        String currentWrittenData = string.Empty;
        String currentBufferState = String.Empty;
        /// <summary>
        /// Fill debuglistbox
        /// </summary>
        /// <param name="currentIndex"></param>
        /// <param name="fileSizeInBytes"></param>
        /// <param name="writtenData"></param>
        /// <param name="bufferStatus"></param>
        /// <param name="lostFrames"></param>
        public void updateDebugListBox(Int64 currentIndex, Int64 fileSizeInBytes, Int64 writtenData, int bufferStatus, int lostFrames)
        {
            // Rows are indexed by pass; a higher index appends a row, resets the minimum and
            // scrolls to it, and the row text is then rewritten on each call.
            if (Dispatcher.Thread == Thread.CurrentThread)
            {
                // Check whether new entry has to be added
                if (_debugListBox != null)
                {
                    if (_debugListBox.Items.Count < currentIndex + 1)
                    {
                        minBufferState = 99;
                        _debugListBox.Items.Add(new ListViewItem());
                        _debugListBox.ScrollIntoView(_debugListBox.Items[(int)currentIndex]);
                    }

                    MissedFramesLB.Content = lostFrames.ToString();
                    // Percent and MB of the current pass, e.g. 500 MB of a 1000 MB file gives
                    // "50%" and "500 MByte".
                    currentPercent = String.Format("{0:00}%", writtenData / (double)fileSizeInBytes * 100);
                    currentWrittenData = String.Format("{0:00} MByte", (writtenData / 1024.0) / 1024.0);
                    currentBufferState = bufferStatus.ToString();

                    // Equal values also update the position, so the latest spot of the minimum is
                    // shown.
                    if (bufferStatus <= minBufferState)
                    {
                        minBufferState = bufferStatus;
                        currentMinBufferPosition = currentWrittenData;
                    }
                    _debugListBox.Items[(int)currentIndex] = currentIndex.ToString() + "  " + currentPercent + "  " + currentWrittenData + "  Buffer " + currentBufferState + "  Min " + minBufferState.ToString() + " @ " + currentMinBufferPosition;
                }
            }
            else
                Dispatcher.Invoke(DispatcherPriority.Normal, new updateDebugListBoxDelegate(updateDebugListBox), currentIndex, new Object[] { fileSizeInBytes, writtenData, bufferStatus, lostFrames });

        }

        private delegate void updateDebugListBoxDelegate(Int64 currentIndex, Int64 fileSizeInBytes, Int64 writtenData, int bufferStatus, int lostFrames);

        /// <summary>
        /// Button clears the debug panel through clearDebugList.
        /// </summary>
        private void DebugBtn_Click(object sender, RoutedEventArgs e)
        {
            clearDebugList();
        }

        /// <summary>
        /// Clear debug listbox
        /// </summary>
        public void clearDebugList()
        {
            // Removes every debug list box from the panel; the next initializeRecording adds a new
            // one.
            if (Dispatcher.Thread == Thread.CurrentThread)
            {
                debugListBoxPanel.Children.Clear();
            }
            else
                Dispatcher.Invoke(DispatcherPriority.Normal, new clearDebugListDelegate(clearDebugList));
        }
        private delegate void clearDebugListDelegate();


         /// <summary>
         /// Raw record name text; initializeRecording uses it as the file prefix when it is not
         /// empty.
         /// </summary>
         public string getRecordName()
        {
            if (Dispatcher.Thread == Thread.CurrentThread)
            {
                return recordNameTB.Text;
            }
            else
                return (string)Dispatcher.Invoke(DispatcherPriority.Normal, new getRecordNameDelegate(getRecordName));
        }
        private delegate String getRecordNameDelegate();

        #endregion IRecordingDevice Methods

#region Recording Members


        /// <summary>
        /// Event handler for new frame grabbed, writes the images to the record file
        /// </summary>
        /// <param name="sender">sending plugin</param>
        /// <param name="e">imageheader and image pointer</param>
        private void plugin_dataAvailable(object sender, DataAvailableArgs e)
        {
            // Runs on the plugin's data thread for each delivered block. The lock keeps blocks
            // from interleaving while the trailer is counted, the block is trimmed and written.
            lock (writeLock)
            {
                // Error count is stored even for blocks that are dropped.
                _lostFramesCnt = e.errors;

                // Empty blocks are ignored, which also keeps the per-frame size division below
                // from dividing by zero.
                if (e.frames == 0)
                    return;

                if (_disableDataWriter == false)
                {
                    // manual trigger
                    if (_stoppedBySoftwareTrigger == true && _triggerOnCameraID == -1)
                    {
                        // Software trigger is placed on the last frame of the first block after
                        // stopRecording, and the trailer count starts at 0 from there.
                        _triggerActive = true;
                        _triggerOnCameraID = e.cameraID;
                        _backlashCounter = 0;
                        e.triggerOnFrame = (int)e.frames;
                    }
                    else
                    {
                        // hardware trigger
                        if (_triggerOnCameraID == -1)
                        {
                            // First block with a trigger frame fixes the trigger camera; frames
                            // after the trigger already count, e.g. 10 frames with trigger on
                            // frame 7 gives 3.
                            if (e.triggerOnFrame != 0) // trigger frames
                            {
                                _triggerOnCameraID = e.cameraID;

                                _backlashCounter = e.frames - e.triggerOnFrame;
                                if (_backlashCounter < 0)
                                    _backlashCounter = 0;

                                _triggerActive = true;

                                // Hardware triggers are counted here; software triggers are
                                // counted in stopRecording.
                                _numberOfTriggerEvents++;
                            }
                        }
                        else
                        {
                            // Later blocks from the trigger camera add to the trailer count;
                            // trigger marks from other cameras are cleared so the file keeps a
                            // single trigger.
                            if (_triggerOnCameraID == e.cameraID)
                                _backlashCounter = _backlashCounter + e.frames;
                            else
                                e.triggerOnFrame = 0;
                        }
                    }

                    // Backlash - write end trigger frames if needed
                    if (_backlashCounter >= _backlash && _triggerBacklashReached == false)
                    {
                        // Excess frames beyond the trailer are cut from the end of the block, e.g.
                        // trailer 100, count 105 after a 10-frame block gives diff 5, so 5 frames
                        // are written.
                        int diff = (int)(_backlashCounter - _backlash);
                        if (diff > 0)
                        {
                            int cutSize = 0;
                            int cutFrames = 0;
                            // Frames in a block are assumed equal in size, e.g. 40960 bytes over
                            // 10 frames gives 4096, so 5 kept frames are 20480 bytes.
                            int frameSize = e.size / e.frames;
                            cutSize = (e.frames - diff) * frameSize;
                            cutFrames = e.frames - diff;
                            // When diff is not smaller than the block, e.g. count 0 with trailer
                            // 0, the block is written whole.
                            if (cutSize > 0 && cutFrames > 0)
                            {
                                e.frames = cutFrames;
                                e.size = cutSize;
                            }
                        }
                        // Latches after the first block that reaches the trailer, so trimming and
                        // stopping happen once.
                        _triggerBacklashReached = true;
                    }


                    // Sequence and camera are passed as 0, the native IDs being zero based.
                    _writeDataResult = expWriteData(e.data, e.size, e.frames, e.triggerOnFrame, e.bpp, 0, 0, _recordID); // Zero based IDs

                    // Writer reports the end of the file: writing stops and stop is raised on a
                    // thread-pool task, so this callback and its lock do not wait for the handler.
                    if (_writeDataResult == -1)
                    {
                        _disableDataWriter = true;
                        _currentStopEvent = StopEvent.RECORD_FINISHED;
                        if (_debugMode == true && _selectedRecordMode == SelectedRecordMode.UNTIL_END)
                            Task.Run(() => stop(null, new PluginInterface.StopEventArgs(true)));
                        else
                            Task.Run(() => stop(null, new PluginInterface.StopEventArgs(false)));
                    }

                    // Trailer complete ends the recording; with autostart the hardware flag is set
                    // and stop receives true, otherwise false.
                    if (_triggerBacklashReached == true)
                    {
                        _currentStopEvent = StopEvent.RECORD_FINISHED;
                        _disableDataWriter = true;
                        if (_autostartEnabled)
                        {
                            _stoppedByHardwareTrigger = true;
                            Task.Run(() => stop(null, new PluginInterface.StopEventArgs(true)));
                        }
                        else
                            Task.Run(() => stop(null, new PluginInterface.StopEventArgs(false)));
                    }

                    // Counts the bytes of every block passed to the writer, including a trimmed or
                    // final block.
                    _writtenData = _writtenData + e.size;
                }
            }
        }


#endregion Recording Members

#region InternalNETMethods

        /// <summary>
        /// Enter converts typed frames to whole MB, e.g. 3000 frames of 500000 bytes give 1430 MB,
        /// clamped to the slider range. Invalid text uses the maximum.
        /// </summary>
        private void recordSizeInFramesTB_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                Int64 mByte = 0;
                Int64 frames = 0;
                try
                {
                    frames = Convert.ToInt64(recordSizeInFramesTB.Text);
                    mByte = (frames * _currentUsedFrameSize) / (1024 * 1024);
                }
                catch (Exception)
                {
                    mByte = (Int64)recordSizeSLD.Maximum;
                }

                Int64 finalvalue = mByte;

                Int64 minValue = (Int64)recordSizeSLD.Minimum;
                Int64 maxValue = (Int64)recordSizeSLD.Maximum;
                if (finalvalue > maxValue)
                    finalvalue = maxValue;
                else if (finalvalue < minValue)
                    finalvalue = minValue;

                // Slider change goes through recordSizeSLD_ValueChanged, which also updates
                // _recordFileSize; the frame label is then rounded to whole frames of that MB
                // size.
                recordSizeSLD.Value = finalvalue;
                updateRecordFramesLabel();
                updateTriggerSlider();
            }
        }

        /// <summary>
        /// Enter applies typed MB clamped to the slider range and writes the clamped value back;
        /// invalid text restores the slider value and shows an error.
        /// </summary>
        private void recordSizeTB_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                int finalvalue;
                try
                {
                    finalvalue = Convert.ToInt32(recordSizeTB.Text);
                    int minValue = (int)recordSizeSLD.Minimum;
                    int maxValue = (int)recordSizeSLD.Maximum;
                    if (finalvalue > maxValue)
                        finalvalue = maxValue;
                    else if (finalvalue < minValue)
                        finalvalue = minValue;
                    recordSizeSLD.Value = finalvalue;
                    recordSizeTB.Text = finalvalue.ToString();
                }
                catch
                {
                    recordSizeTB.Text = recordSizeSLD.Value.ToString();
                    MessageBox.Show(CANTSETVALUE, MESSAGEBOXERROR, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        /// <summary>
        /// Converts the MB size to frames rounded up, e.g. 1000 MB with 3000000-byte frames gives
        /// 349.5, shown as 350; does nothing while the frame size is 0.
        /// </summary>
        private void updateRecordFramesLabel()
        {

            if (Dispatcher.Thread == Thread.CurrentThread)
            {
                Int64 byteSize = (Int64)recordSizeSLD.Value;
                byteSize = byteSize * 1024 * 1024; // in byte
                if (_currentUsedFrameSize == 0)
                    return;
                Int64 frameCount = byteSize / _currentUsedFrameSize;
                if (byteSize % _currentUsedFrameSize != 0)
                    frameCount++;
                _currentRecordFrames = frameCount;
                recordSizeInFramesTB.Text = frameCount.ToString();
            }
            else
                Dispatcher.Invoke(DispatcherPriority.Normal, new updateRecordFramesLabelDelegate(updateRecordFramesLabel));
        }
        private delegate void updateRecordFramesLabelDelegate();

        /// <summary>
        /// Returns the frame count from the last label or slider update, read on the dispatcher
        /// thread.
        /// </summary>
        private Int64 getCurrentRecordFrames()
        {
            if (Dispatcher.Thread == Thread.CurrentThread)
                return _currentRecordFrames;
            else
                return (Int64)Dispatcher.Invoke(DispatcherPriority.Normal, new getCurrentRecordFramesDelegate(getCurrentRecordFrames));
        }
        private delegate Int64 getCurrentRecordFramesDelegate();


        /// <summary>
        /// Record time is frames over frame rate, rounded to whole seconds with Math.Round's
        /// default round-to-even, e.g. 350 frames at 100 fps gives 3.5, shown as 00:00:04; 3725 s
        /// gives 01:02:05.
        /// </summary>
        private void updateRecordTimeLabel()
        {
            if (Dispatcher.Thread == Thread.CurrentThread)
            {
                Int64 byteSize = (Int64)recordSizeSLD.Value;
                byteSize = byteSize * 1024 * 1024; // in byte
                if (_currentUsedFrameSize == 0)
                    return;
                Int64 frameCount = byteSize / _currentUsedFrameSize;
                if (byteSize % _currentUsedFrameSize != 0)
                    frameCount++;
                Int64 secondCount = (Int64)Math.Round((double)frameCount / (double)_currentUsedFrameRate, 0);

                Int64 hour = secondCount / 3600; //1h = 3600s
                Int64 min = (secondCount % 3600) / 60; //1min = 60s
                Int64 sec = (Int64)((secondCount % 3600) % 60);

                recordTimeTB.Text = String.Format("{0:00}:{1:00}:{2:00}", hour, min, sec);
            }
            else
                Dispatcher.Invoke(DispatcherPriority.Normal, new updateRecordTimeLabelDelegate(updateRecordTimeLabel));
        }
        private delegate void updateRecordTimeLabelDelegate();

        /// <summary>
        /// Button runs defragmentation with the status window and disabled controls.
        /// </summary>
        private void defragBtn_Click(object sender, RoutedEventArgs e)
        {
            runDefragmentation(true, true);
        }

        /// <summary>
        /// True creates and shows a new info window, false closes and forgets the current one.
        /// </summary>
        private void displayInfoWindow(bool value)
        {
            if (Dispatcher.Thread == Thread.CurrentThread)
            {
                if (value == true)
                {
                    _infoWnd = new InfoWindow();
                    _infoWnd.display();
                }
                else
                {
                    if (_infoWnd != null)
                    {
                        _infoWnd.close();
                        _infoWnd = null;
                    }
                }
            }
            else
                Dispatcher.Invoke(DispatcherPriority.Normal, new displayInfoWindowDelegate(displayInfoWindow), value);
        }
        private delegate void displayInfoWindowDelegate(bool value);

        /// <summary>
        /// Disables the app and camera controls if requested, runs defrag on a worker task and
        /// re-enables them. The method returns only when the task is done, calling
        /// RecModule.DoEvents while waiting.
        /// </summary>
        public void runDefragmentation(bool displayStatusWindow, bool disableControls)
        {
            
            if (disableUIControl != null)
            {
                if (disableControls == true)
                {
                    disableUIControl(null, new DisableArgs(DisableArgs.SELECTED_CONTROL.APPCONTROL, false));
                    disableUIControl(null, new DisableArgs(DisableArgs.SELECTED_CONTROL.CAMERACONTROL, false));
                }
            }

            if (displayStatusWindow == true)
                displayInfoWindow(true);


            // Defrag runs only when the cap exceeds 32768 MB, i.e. recLimit above 32; otherwise
            // the window just opens and closes.
            if (_maxRecordSize > 32768)
            {
                Task task = Task.Factory.StartNew(() => this.defragment());
                while (task.IsCompleted == false)
                    RecModule.DoEvents();
            }

            if (displayStatusWindow == true)
                displayInfoWindow(false);
            
            if (disableUIControl != null)
            {
                if (disableControls == true)
                {
                    disableUIControl(null, new DisableArgs(DisableArgs.SELECTED_CONTROL.APPCONTROL, true));
                    disableUIControl(null, new DisableArgs(DisableArgs.SELECTED_CONTROL.CAMERACONTROL, true));
                }
            }
        }

        /// <summary>
        /// Runs the Windows defrag tool with /x on the export root and writes the time plus the
        /// tool's output to defrag.txt in the app data folder, replacing the earlier file. Errors
        /// are ignored.
        /// </summary>
        private void defragment()
        {
            try
            {

                Process p = new Process();
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.FileName = "defrag";

                
                // Trailing backslash is trimmed before quoting, e.g. D:\Export\ becomes
                // "D:\Export" /x.
                p.StartInfo.Arguments = "\"" + _fixedDirectory.TrimEnd('\\') + "\" /x";
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.Start();
                // Standard output is read to its end before waiting, so a full pipe cannot stall
                // the tool. The output is written to defrag.txt in the app data folder.
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                StreamWriter sw = File.CreateText(((String)Application.Current.Properties["AppDataPath"] + "\\defrag.txt"));
                sw.WriteLine(DateTime.Now);
                sw.Write(output);
                sw.Close();

            }
            catch (Exception)
            {
                
            }
        }

        #region Slider

        /// <summary>
        /// Rebuilds the trigger slider from the MB size: range 0 to frames - 1, with the trailer
        /// clamped into it. Does nothing while the frame size is 0.
        /// </summary>
        private void updateTriggerSlider()
        {
            if (Dispatcher.Thread == Thread.CurrentThread)
            {
                Int64 byteSize = (Int64)recordSizeSLD.Value;
                byteSize = byteSize * 1024 * 1024; // in byte
                if (_currentUsedFrameSize == 0)
                    return;
                Int64 frameCount = byteSize / _currentUsedFrameSize;
                if (byteSize % _currentUsedFrameSize != 0)
                    frameCount++;
                _currentRecordFrames = frameCount;

                // Trailer can be at most one frame less than the file, so at least one pre-trigger
                // frame remains, e.g. 350 frames give a maximum of 349.
                frameCount = frameCount - 1;
                if (frameCount < 0)
                    frameCount = 0;
                triggerSLD.Minimum = 0;
                triggerSLD.Maximum = (Int64)frameCount;
                Int64 restFrames = (Int64)triggerSLD.Maximum - _backlash;
                if (restFrames < 0)
                    restFrames = 0;

                // Slider coerces the value into its range, and _backlash is read back so it holds
                // the clamped count, e.g. trailer 500 with 350 frames gives 349 and 1 pre-trigger
                // frame.
                triggerSLD.Value = _backlash;
                _backlash = (Int64)triggerSLD.Value;

                preTriggerTB.Text = (_currentRecordFrames - (Int64)triggerSLD.Value).ToString();
                postTriggerTB.Text = _backlash.ToString();

                updateTriggerTimeLabel();
                updateTriggerPercentLabel();
            }
            else
                Dispatcher.Invoke(DispatcherPriority.Normal, new updateTriggerSliderDelegate(updateTriggerSlider));
        }
        private delegate void updateTriggerSliderDelegate();

        /// <summary>
        /// Wheel up reduces the trailer by one frame and wheel down raises it, clamped to the
        /// slider range.
        /// </summary>
        private void triggerSLD_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            double value = triggerSLD.Value;
            if (e.Delta > 0)
            {
                value -= 1;
                if (value < triggerSLD.Minimum)
                    value = triggerSLD.Minimum;
                triggerSLD.Value = value;
                _backlash = (Int64)value;
            }
            else
            {
                value += 1;
                if (value > triggerSLD.Maximum)
                    value = triggerSLD.Maximum;
                triggerSLD.Value = value;
                _backlash = (Int64)value;
            }
        }

        /// <summary>
        /// Clamps the trailer into the slider range and applies it; a 0..0 range, e.g. before a
        /// frame size is known or with a one-frame file, leaves slider and _backlash unchanged.
        /// </summary>
        public void setTriggerBacklash(Int64 value)
        {
            if (Dispatcher.Thread == Thread.CurrentThread)
            {
                Int64 minValue = (Int64)triggerSLD.Minimum;
                Int64 maxValue = (Int64)triggerSLD.Maximum;

                if (minValue == 0 && maxValue == 0)
                    return;

                if (value > maxValue)
                    value = maxValue;
                else if (value < minValue)
                    value = minValue;

                triggerSLD.Value = value;
                _backlash = value;

                updateTriggerTimeLabel();
                updateTriggerPercentLabel();
            }
            else
                Dispatcher.Invoke(DispatcherPriority.Normal, new setTriggerBacklashDelegate(setTriggerBacklash), value);
        }
        private delegate void setTriggerBacklashDelegate(Int64 value);

        /// <summary>
        /// Reads the trailer frames from the slider on the dispatcher thread.
        /// </summary>
        public Int64 getTriggerBacklash()
        {
            if (Dispatcher.Thread == Thread.CurrentThread)
                return (Int64)triggerSLD.Value;
            else
                return (Int64)Dispatcher.Invoke(DispatcherPriority.Normal, new getTriggerBacklashDelegate(getTriggerBacklash));
        }
        private delegate Int64 getTriggerBacklashDelegate();



        /// <summary>
        /// Pre-trigger time is (frames - trailer) / fps and post-trigger time is trailer / fps,
        /// rounded to even, e.g. 350 frames, trailer 100 at 100 fps gives 2.5 -&gt; 00:00:02 and
        /// 00:00:01.
        /// </summary>
        private void updateTriggerTimeLabel()
        {
            if (Dispatcher.Thread == Thread.CurrentThread)
            {
                if (_currentUsedFrameSize == 0)
                    return;

                Int64 secondCountPre = (Int64)Math.Round((double)(_currentRecordFrames - (Int64)triggerSLD.Value) / (double)_currentUsedFrameRate, 0);
                Int64 secondCountPost = (Int64)Math.Round((double)triggerSLD.Value / (double)_currentUsedFrameRate, 0);

                // -- PostTrigger TimeSettings
                Int64 hour = secondCountPost / 3600; //1h = 3600s
                Int64 min = (secondCountPost % 3600) / 60; //1min = 60s
                Int64 sec = (Int64)((secondCountPost % 3600) % 60);

                postTimeTB.Text = String.Format("{0:00}:{1:00}:{2:00}", hour, min, sec);

                // -- PreTrigger TimeSettings
                hour = secondCountPre / 3600; //1h = 3600s
                min = (secondCountPre % 3600) / 60; //1min = 60s
                sec = (Int64)((secondCountPre % 3600) % 60);

                preTimeTB.Text = String.Format("{0:00}:{1:00}:{2:00}", hour, min, sec);
            }
            else
                Dispatcher.Invoke(DispatcherPriority.Normal, new updateTriggerTimeLabelDelegate(updateTriggerTimeLabel));
        }
        private delegate void updateTriggerTimeLabelDelegate();

        /// <summary>
        /// Percents of the file before and after the trigger, e.g. 350 frames with trailer 100
        /// gives 71.4 -&gt; "071" and 28.6 -&gt; "029"; skipped when there are no frames.
        /// </summary>
        private void updateTriggerPercentLabel()
        {
            if (Dispatcher.Thread == Thread.CurrentThread)
            {
                if (_currentRecordFrames == 0)
                    return;

                prePercentTB.Text = String.Format("{0:000}", (double)(_currentRecordFrames - (Int64)triggerSLD.Value) / (double)_currentRecordFrames * 100);
                postPercentTB.Text = String.Format("{0:000}", ((double)(Int64)triggerSLD.Value / (double)_currentRecordFrames) * 100);
            }
            else
                Dispatcher.Invoke(DispatcherPriority.Normal, new updateTriggerPercentLabelDelegate(updateTriggerPercentLabel));
        }
        private delegate void updateTriggerPercentLabelDelegate();


        /// <summary>
        /// Every trailer input ends by setting the slider value, and this handler then updates the
        /// pre and post texts, the time and percent labels and _backlash; it runs for programmatic
        /// changes too.
        /// </summary>
        private void triggerSLD_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {

            preTriggerTB.Text = (_currentRecordFrames - (Int64)triggerSLD.Value).ToString();
            postTriggerTB.Text = ((Int64)triggerSLD.Value).ToString();

            _backlash = (Int64)triggerSLD.Value;
            
            updateTriggerTimeLabel();
            updateTriggerPercentLabel();
        }
        #endregion Slider


        /// <summary>
        /// Button rechecks free space for the current directory.
        /// </summary>
        private void refreshBtn_Click(object sender, RoutedEventArgs e)
        {
            updateRecordSpace();
        }

        /// <summary>
        /// Recomputes the size range from free space: with none, limits become 0..0. In max-frames
        /// state the size follows the available amount; otherwise it shrinks only when too large or
        /// 0, e.g. 800 MB stays when 1048 is available.
        /// </summary>
        public void updateRecordSpace()
        {
            // Check available space - might recording data become huge 
            Int64 availableRecordSize = GetFreeDiskSpace(_recordDirectory);
            if (availableRecordSize <= 0)
            {
                setRecordSizeLimit(0, 0, 0);
                _recordFileSize = 0;
                return;
            }

            if (isMaxFramesEnabled() == true)
            {
                _recordFileSize = (uint)availableRecordSize;
            }
            else
            {
                // Normally in maxFramesEnabled state, but during recording the user has already 
                // deleted a file, or after
                if ((_recordFileSize > availableRecordSize) || (_recordFileSize == 0))
                {
                    _recordFileSize = (uint)availableRecordSize;
                }
            }
            // Minimum 500 MB matches the threshold GetFreeDiskSpace uses.
            setRecordSizeLimit(500, availableRecordSize, _recordFileSize);
        }

        /// <summary>
        /// Enter applies typed trailer frames clamped to the slider range; the slider handler
        /// updates the rest.
        /// </summary>
        public void postTriggerTB_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                try
                {
                    Int64 finalvalue = Convert.ToInt64(postTriggerTB.Text);
                    Int64 minValue = (Int64)triggerSLD.Minimum;
                    Int64 maxValue = (Int64)triggerSLD.Maximum;
                    if (finalvalue > maxValue)
                        finalvalue = maxValue;
                    else if (finalvalue < minValue)
                        finalvalue = minValue;
                    triggerSLD.Value = finalvalue;
                }
                catch (Exception)
                {
                    postTriggerTB.Text = triggerSLD.Value.ToString();
                    MessageBox.Show(WRONGINPUTFORMAT, MESSAGEBOXERROR, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        /// <summary>
        /// Enter takes typed pre-trigger frames, clamped to 1..frames, and sets the trailer to the
        /// rest, e.g. 350 frames with 400 typed gives trailer 0, with 0 typed gives 349.
        /// </summary>
        private void preTriggerTB_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                try
                {
                    Int64 finalvalue = Convert.ToInt64(preTriggerTB.Text);
                    Int64 minValue = 1;
                    Int64 maxValue = _currentRecordFrames;
                    if (finalvalue > maxValue)
                        finalvalue = maxValue;
                    else if (finalvalue < minValue)
                        finalvalue = minValue;
                    triggerSLD.Value = (_currentRecordFrames - finalvalue);
                }
                catch (Exception)
                {
                    preTriggerTB.Text = (_currentRecordFrames - (Int64)triggerSLD.Value).ToString();
                    MessageBox.Show(WRONGINPUTFORMAT, MESSAGEBOXERROR, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        /// <summary>
        /// Enter parses HH:MM:SS as trailer time, clamps it to 0..floor(frames / fps) seconds and
        /// converts it to frames, e.g. 00:01:30 at 100 fps gives 9000 frames, then clamps to the
        /// slider.
        /// </summary>
        private void postTimeTB_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                try
                {
                    String value = postTimeTB.Text;

                    String[] subTimeParts = value.Split(':');
                    if (subTimeParts.Count() != 3)
                        throw new ArgumentException();

                    Int64 hour = Convert.ToInt64(subTimeParts[0]);
                    Int64 min = Convert.ToInt64(subTimeParts[1]);
                    Int64 sec = Convert.ToInt64(subTimeParts[2]);

                    // Maximum seconds are truncated, e.g. 20050 frames at 100 fps gives 200 s.
                    Int64 maxSeconds = (Int64)((double)_currentRecordFrames / (double)_currentUsedFrameRate);

                    Int64 secondCount = (hour * 3600) + (min * 60) + sec;
                    if (secondCount < 0)
                        secondCount = 0;
                    if (secondCount > maxSeconds)
                        secondCount = maxSeconds;

                    Int64 frameCount = secondCount * _currentUsedFrameRate;

                    Int64 finalvalue = frameCount;
                    Int64 minValue = (Int64)triggerSLD.Minimum;
                    Int64 maxValue = (Int64)triggerSLD.Maximum;
                    if (finalvalue > maxValue)
                        finalvalue = maxValue;
                    else if (finalvalue < minValue)
                        finalvalue = minValue;
                    triggerSLD.Value = finalvalue;
                }
                catch (Exception)
                {
                    updateTriggerTimeLabel();
                    MessageBox.Show(WRONGINPUTFORMAT, MESSAGEBOXERROR, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        /// <summary>
        /// Same parsing for pre-trigger time; the frames are clamped to 1..frames and the trailer
        /// becomes the rest, e.g. 00:00:50 at 100 fps with 20000 frames gives trailer 15000.
        /// </summary>
        private void preTimeTB_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                try
                {
                    String value = preTimeTB.Text;

                    String[] subTimeParts = value.Split(':');
                    if (subTimeParts.Count() != 3)
                        throw new ArgumentException();

                    Int64 hour = Convert.ToInt64(subTimeParts[0]);
                    Int64 min = Convert.ToInt64(subTimeParts[1]);
                    Int64 sec = Convert.ToInt64(subTimeParts[2]);

                    Int64 maxSeconds = (Int64)((double)_currentRecordFrames / (double)_currentUsedFrameRate);

                    Int64 secondCount = (hour * 3600) + (min * 60) + sec;
                    if (secondCount < 0)
                        secondCount = 0;
                    if (secondCount > maxSeconds)
                        secondCount = maxSeconds;

                    Int64 frameCount = secondCount * _currentUsedFrameRate;

                    Int64 finalvalue = frameCount;
                    Int64 minValue = 1;
                    Int64 maxValue = _currentRecordFrames;
                    if (finalvalue > maxValue)
                        finalvalue = maxValue;
                    else if (finalvalue < minValue)
                        finalvalue = minValue;
                    triggerSLD.Value = (_currentRecordFrames - finalvalue);
                }
                catch (Exception)
                {
                    updateTriggerTimeLabel();
                    MessageBox.Show(WRONGINPUTFORMAT, MESSAGEBOXERROR, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        /// <summary>
        /// Enter takes a trailer percent, clamped to 0..100, and converts it to frames truncated,
        /// e.g. 29% of 350 is 101.5, giving 101; 100% gives 350, which the slider range cuts to
        /// 349.
        /// </summary>
        private void postPercentTB_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                try
                {
                    Int64 finalvalue = Convert.ToInt64(postPercentTB.Text);

                    // Constrain value between 0 and 100 values in percent for proper calculation:
                    if (finalvalue > 100)
                        finalvalue = 100;
                    if (finalvalue < 0)
                        finalvalue = 0;

                    finalvalue = (Int64)((double)_currentRecordFrames / 100 * finalvalue);

                    Int64 minValue = (Int64)triggerSLD.Minimum;
                    Int64 maxValue = (Int64)triggerSLD.Maximum;
                    if (finalvalue > maxValue)
                        finalvalue = maxValue;
                    else if (finalvalue < minValue)
                        finalvalue = minValue;

                    triggerSLD.Value = finalvalue;
                }
                catch (Exception)
                {
                    updateTriggerPercentLabel();
                    MessageBox.Show(WRONGINPUTFORMAT, MESSAGEBOXERROR, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }


        /// <summary>
        /// Pre-trigger percent is converted the same way with a minimum of 1 frame and the trailer
        /// is the rest, e.g. 71% of 350 gives 248 pre and 102 trailer frames, and 0% gives 1 and
        /// 349.
        /// </summary>
        private void prePercentTB_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                try
                {

                    Int64 finalvalue = Convert.ToInt64(prePercentTB.Text);

                    // Constrain value between 0 and 100 values in percent for proper calculation:
                    if (finalvalue > 100)
                        finalvalue = 100;
                    if (finalvalue < 0)
                        finalvalue = 0;

                    finalvalue = (Int64)((double)_currentRecordFrames / 100 * finalvalue);

                    Int64 minValue = 1;
                    Int64 maxValue = _currentRecordFrames;
                    if (finalvalue > maxValue)
                        finalvalue = maxValue;
                    else if (finalvalue < minValue)
                        finalvalue = minValue;
                    triggerSLD.Value = (_currentRecordFrames - finalvalue);
                }
                catch (Exception)
                {
                    updateTriggerPercentLabel();
                    MessageBox.Show(WRONGINPUTFORMAT, MESSAGEBOXERROR, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }



        /// <summary>
        /// Reads the frames check box on the dispatcher thread.
        /// </summary>
        private bool isShowFramesEnabled()
        {
            if (Dispatcher.Thread == Thread.CurrentThread)
            {
                return ShowFramesCB.IsChecked.Value;
            }
            else
                return (bool)Dispatcher.Invoke(DispatcherPriority.Normal, new isShowFramesEnabledDelegate(isShowFramesEnabled));
        }
        private delegate bool isShowFramesEnabledDelegate();


        /// <summary>
        /// Set checkbox states
        /// </summary>
        /// <param name="showFrames"></param>
        /// <param name="showTime"></param>
        /// <param name="showPercent"></param>
        private void initializeRecordView(bool showFrames, bool showTime, bool showPercent)
        {

            // Sets the three check boxes and their fields from the loaded settings and shows or
            // hides each pre/post text box pair to match.
            if (Dispatcher.Thread == Thread.CurrentThread)
            {
                ShowFramesCB.IsChecked = showFrames;
                _showFrameEnabled = showFrames;

                ShowTimeCB.IsChecked = showTime;
                _showTimeEnabled = showTime;

                ShowPercentCB.IsChecked = showPercent;
                _showPercentEnabled = showPercent;

                if (ShowFramesCB.IsChecked == true)
                {
                    preTriggerTB.Visibility = Visibility.Visible;
                    postTriggerTB.Visibility = Visibility.Visible;
                }
                else
                {
                    preTriggerTB.Visibility = Visibility.Collapsed;
                    postTriggerTB.Visibility = Visibility.Collapsed;
                }

                if (ShowTimeCB.IsChecked == true)
                {
                    preTimeTB.Visibility = Visibility.Visible;
                    postTimeTB.Visibility = Visibility.Visible;
                }
                else
                {
                    preTimeTB.Visibility = Visibility.Collapsed;
                    postTimeTB.Visibility = Visibility.Collapsed;
                }

                if (ShowPercentCB.IsChecked == true)
                {
                    prePercentTB.Visibility = Visibility.Visible;
                    postPercentTB.Visibility = Visibility.Visible;
                }
                else
                {
                    prePercentTB.Visibility = Visibility.Collapsed;
                    postPercentTB.Visibility = Visibility.Collapsed;
                }
                // Turns the frames view back on if all three were off.
                checkCurrentSelectionStatus();
            }
            else
                Dispatcher.Invoke(DispatcherPriority.Normal, new initializeRecordViewDelegate(initializeRecordView), showFrames, new Object[] { showTime, showPercent });
        }
        private delegate void initializeRecordViewDelegate(bool showFrames, bool showTime, bool showPercent);
        


        /// <summary>
        /// Each view check box shows or hides its pre/post pair and updates its field, which is
        /// saved on exit; the last unchecked box is forced back by checkCurrentSelectionStatus.
        /// </summary>
        private void ShowFramesCB_Click(object sender, RoutedEventArgs e)
        {
            if (ShowFramesCB.IsChecked == true)
            {
                preTriggerTB.Visibility = Visibility.Visible;
                postTriggerTB.Visibility = Visibility.Visible;
                _showFrameEnabled = true;
            }
            else
            {
                preTriggerTB.Visibility = Visibility.Collapsed;
                postTriggerTB.Visibility = Visibility.Collapsed;
                _showFrameEnabled = false;
            }
            checkCurrentSelectionStatus();
        }
        private void ShowTimeCB_Click(object sender, RoutedEventArgs e)
        {
            if (ShowTimeCB.IsChecked == true)
            {
                preTimeTB.Visibility = Visibility.Visible;
                postTimeTB.Visibility = Visibility.Visible;
                _showTimeEnabled = true;
            }
            else
            {

                preTimeTB.Visibility = Visibility.Collapsed;
                postTimeTB.Visibility = Visibility.Collapsed;
                _showTimeEnabled = false;
            }
            checkCurrentSelectionStatus();
        }
        private void ShowPercentCB_Click(object sender, RoutedEventArgs e)
        {
            if (ShowPercentCB.IsChecked == true)
            {
                prePercentTB.Visibility = Visibility.Visible;
                postPercentTB.Visibility = Visibility.Visible;
                _showPercentEnabled = true;
            }
            else
            {

                prePercentTB.Visibility = Visibility.Collapsed;
                postPercentTB.Visibility = Visibility.Collapsed;
                _showPercentEnabled = false;
            }
            checkCurrentSelectionStatus();
        }

        /// <summary>
        /// At least one option has to be selected
        /// </summary>
        private void checkCurrentSelectionStatus()
        {

            // Checks the frames box and shows its two text boxes when all three views are off, so
            // at least one trigger input is always visible.
            if (ShowPercentCB.IsChecked == false && ShowTimeCB.IsChecked == false && ShowFramesCB.IsChecked == false)
            {
                ShowFramesCB.IsChecked = true;
                preTriggerTB.Visibility = Visibility.Visible;
                postTriggerTB.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Enter converts HH:MM:SS to frames at the current rate and then to whole MB, e.g.
        /// 00:00:10 at 100 fps with 3000000-byte frames gives 1000 frames, 2861 MB, clamped to the
        /// slider range.
        /// </summary>
        private void recordTimeTB_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                try
                {
                    String value = recordTimeTB.Text;

                    String[] subTimeParts = value.Split(':');
                    if (subTimeParts.Count() != 3)
                        throw new ArgumentException();

                    Int64 hour = Convert.ToInt64(subTimeParts[0]);
                    Int64 min = Convert.ToInt64(subTimeParts[1]);
                    Int64 sec = Convert.ToInt64(subTimeParts[2]);

                    Int64 secondCount = (hour * 3600) + (min * 60) + sec;

                    Int64 frameCount = secondCount * _currentUsedFrameRate;

                    // mbyte
                    Int64 finalvalue = (frameCount * (Int64)_currentUsedFrameSize) / 1024 / 1024;
                    Int64 minValue = (Int64)recordSizeSLD.Minimum;
                    Int64 maxValue = (Int64)recordSizeSLD.Maximum;
                    if (finalvalue > maxValue)
                        finalvalue = maxValue;
                    else if (finalvalue < minValue)
                        finalvalue = minValue;
                    recordSizeSLD.Value = finalvalue;
                    updateRecordTimeLabel();
                    updateRecordFramesLabel();
                    updateTriggerSlider();
                }
                catch (Exception)
                {
                    // On bad input the time text is rebuilt from the current frame count and an
                    // error shows the expected format.
                    Int64 secondCount = (Int64)Math.Round((double)_currentRecordFrames / (double)_currentUsedFrameRate, 0);

                    Int64 hour = secondCount / 3600; //1h = 3600s
                    Int64 min = (secondCount % 3600) / 60; //1min = 60s
                    Int64 sec = (Int64)((secondCount % 3600) % 60);

                    recordTimeTB.Text = String.Format("{0:00}:{1:00}:{2:00}", hour, min, sec);
                    MessageBox.Show(WRONGINPUTFORMAT + " Format: HH:MM:SS", MESSAGEBOXERROR, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        private void annotationClearBtn_Click(object sender, RoutedEventArgs e)
        {
            recordAnnotationTB.Clear();    
        }

        /// <summary>
        /// Edit box only changes visibility; the annotation text is kept while hidden.
        /// </summary>
        private void annotationEditCB_Click(object sender, RoutedEventArgs e)
        {
            if (annotationEditCB.IsChecked == true)
                recordAnnotationTB.Visibility = Visibility.Visible;
            else
                recordAnnotationTB.Visibility = Visibility.Collapsed;
        }



        /// <summary>
        /// Each change with invalid file-name characters shows an error and removes them. The Text
        /// assignment raises this handler again, but the cleaned text passes the check.
        /// </summary>
        private void recordNameTB_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (recordNameTB.Text.IndexOfAny(Path.GetInvalidFileNameChars()) != -1)
            {
                MessageBox.Show(INVALIDFRAMECHARACTER, MESSAGEBOXERROR, MessageBoxButton.OK, MessageBoxImage.Hand);
                String tmpRecordName = recordNameTB.Text;
                for (int i = 0; i < Path.GetInvalidFileNameChars().Count(); i++)
                {
                    tmpRecordName = tmpRecordName.Replace(Path.GetInvalidFileNameChars()[i].ToString(), "");
                }
                recordNameTB.Text = tmpRecordName;
                // Caret moves to the end after the text is replaced.
                recordNameTB.CaretIndex = recordNameTB.Text.Length;
            }
            
        }

        /// <summary>
        /// Groups digits in threes with dots by building the string in reverse and reversing it
        /// back, e.g. 1234567 becomes "765.432.1" and then "1.234.567".
        /// </summary>
        private String convertToDotString(Int64 number)
        {
            String result = ""; int cnt = 0;
            for (int i = number.ToString().Count() - 1; i >= 0; i--)
            {
                result = result + number.ToString().ElementAt(i); cnt++;
                if (cnt % 3 == 0)
                    result = result + ".";
            }
            char[] array = result.ToCharArray();
            Array.Reverse(array);
            return new string(array);
        }

        /// <summary>
        /// Sets the max-frames flag on the dispatcher thread; initializeRecording sets it and
        /// updateRecordSpace reads it.
        /// </summary>
        private void setMaxFramesState(bool state)
        {
            if (Dispatcher.Thread == Thread.CurrentThread)
            {
                _maxFramesEnabled = state;
            }
            else
                Dispatcher.Invoke(DispatcherPriority.Normal, new setMaxFramesStateDelegate(setMaxFramesState), state);
        }
        private delegate void setMaxFramesStateDelegate(bool state);

        /// <summary>
        /// Reads the max-frames flag on the dispatcher thread.
        /// </summary>
        private bool isMaxFramesEnabled()
        {
            if (Dispatcher.Thread == Thread.CurrentThread)
            {
                return _maxFramesEnabled;
            }
            else
                return (bool)Dispatcher.Invoke(DispatcherPriority.Normal, new isMaxFramesEnabledDelegate(isMaxFramesEnabled));
        }
        private delegate bool isMaxFramesEnabledDelegate();


#endregion InternalNETMethods

    }//END class
} //END namespace FileRecording
