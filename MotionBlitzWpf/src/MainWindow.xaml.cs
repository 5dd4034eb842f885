/*
 * Sets up the application's main window: its fields hold the localized message texts, the current
 * program, playback and record state, the lists of plugins and display windows, the worker objects
 * and the settings objects. The constructor builds the XAML element tree and creates the two
 * external lists. It then reads an optional debug flag from the application properties, copies the
 * message texts out of the application's resources into the string fields, and finally creates an
 * AppSettings instance and hands it to loadApplicationSettings. Because the texts come from
 * Application.Current.FindResource, the language dictionary has to be in the application's
 * resources before the window is constructed. DoEvents is a static helper that lets the UI
 * dispatcher drain queued higher-priority work before the caller continues.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using DisplayWindow;
using PluginInterface;
using System.Threading;
using MotionBlitzWpf.ControlHeader;
using System.Windows.Media.Animation;
using ExternalImageImporter;
using System.Collections;
using Button=System.Windows.Controls.Button;
using Clipboard=System.Windows.Clipboard;
using DataObject=System.Windows.DataObject;
using KeyEventArgs=System.Windows.Input.KeyEventArgs;
using TextBox=System.Windows.Controls.TextBox;
using UserControl=System.Windows.Controls.UserControl;

using MotionBlitzWpf.Properties;

namespace MotionBlitzWpf
{
    /// <summary>
    ///     Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// 104857600 equals 100 × 1024 × 1024 bytes. As a public const, its value is copied into
        /// any referencing assembly at compile time, so those assemblies must be rebuilt if it
        /// changes.
        /// </summary>
        public const long MINIMUM_REQUIRED_EXPORT_SPACE = 104857600; // at least 100MB of free space is needed for video export
        /// <summary>
        /// These public string fields start empty and are only filled by the constructor's resource
        /// lookups. They are writable instance fields rather than constants, so they carry whatever
        /// texts the loaded dictionary holds. If a lookup throws, that field and every field looked
        /// up after it keep their initial value.
        /// </summary>
        public string NO_CAMERA_PLUGINS_FOUND = "";
        public string DELETE_CURRENT_RECORD_FILE = "";
        public string STOP_RECORD_MODE_BEFORE_CLOSING = "";
        public string STOP_RECORD_MODE_BEFORE_CLOSING_CUBE = "";
        public string SPAN_OF_TIME = "";
        public string NOT_AVAILABLE_FOR_IMAGE_TYPE = "";
        public string CANT_LOAD_CONFIGURATION = "";
        public string CANT_SAVE_CONFIGURATION = "";
        public string NO_IMAGES_AVAILABLE = "";
        public string NO_EXPORT_PLUGINS_AVAILABLE = "";
        public string REMOVE_ALL_IMAGE_MARKERS = "";
        public string EXPORT_DIRECTORY_NOT_AVAILABLE = "";
        public string EXPORT_DIRECTORY_NO_SPACE = "";
        public string RECORDMODE_NOT_AVAILABLE_FOR_CAMERA = "";
        public string NO_CAMERA_SELECTED_FOR_RECORDING = "";
        public string NUMBER_OF_ALLOWED_RECORD_DEVICES = "";
        public string NOT_ALL_DEVICES_STARTED_RECORDING = "";
        public string CANT_INIT_DISPLAY_WINDOW = "";
        public string CANT_START_LIVE_MODE = "";
        public string CANT_START_AUTOSAVE = "";
        public string AUTOSAVE_FINISHED = "";
        public string CANT_START_IMAGE_EXPORT = "";
        public string DESTROY_RECORDED_SEQUENCE = "";
        public string CANT_OPEN_MEDIUM = "";
        public string ADMIN_RIGHTS_NEEDED = "";
        public string CLOSE_CURRENT_RECORD_FILE = "";
        public string NO_FILES_SELECTED = "";
        public string CANT_OPEN_FILE = "";
        public string PLEASE_WAIT_STRING = "";
        public string CANT_OPEN_SD_CARD = "";
        public string CANT_OPEN_DNG = "";
        public string FILE_NOT_FOUND = "";
        public string ERROR_DURING_IMAGE_EXPORT = "";
        public string NOT_ALL_OPTIONS_SET = "";
        public string NOT_SUPPORTED_FOR_AVI = "";
        public string ERROR_LOADING_IMAGES_FROM_FILE = "";
        public string CAMERA_IS_IN_RECORD_MODE = "";
        public string CONNECTION_TO_DEVICE_LOST = "";
        public string EXPORT_LIST_EMPTY = "";
        public string EXPORT_INIT_FAILED = "";
        public string EXPORT_PLUGIN_INIT_FAILED = "";
        public string CANT_SAVE_FILE_TO_DISC = "";
        public string DELETE_EXPORTED_FILES = "";
        public string ERROR_STRING = "";
        public string INFO_STRING = "";
        public string WARNING_STRING = "";
        public string PLEASE_WAIT_UNTIL_RECORD_END = "";
        public string PLEASE_WAIT_READING_SD = "";
        public string PLEASE_WAIT_ABORT_RECORD = "";
        public string INITIALIZE_APP = "";
        public string CLOSE_APP = "";
        public string AUTOSAVEDIRECTORY_DOES_NOT_EXIST = "";
        public string AUTOSAVEDIRECTORY_IS_NOT_SELECTED = "";
        public string FILE_ID = "";
        public string SD_CARD = "";
        public string CANT_START_RECORDING = "";
        public string WARNING_RECORD_LOST_WHEN_SHUTDOWN = "";
        public string SUPPRESS_WARNING = "";

        /// <summary>
        /// The program mode starts at ProgramModes.STOP and stays there until other code switches
        /// it.
        /// </summary>
        private ProgramModes _progMode = ProgramModes.STOP;
        /// <summary>
        /// With no initializer this holds the enum value 0, that is NONE.
        /// </summary>
        private LASTRECORDMODE _lastRecordMode;
        /// <summary>
        /// Every list field that has an initializer starts empty but non-null, so callers can
        /// enumerate it without a null check.
        /// </summary>
        private List<ICameraPlugin> _autoSaveDevices = new List<ICameraPlugin>();
        private bool parallelDownload;
        private PluginInterface.OpenFilesMode _openedFileMode;
        private object _thisLock = new object();
        private object _connectionLostLock = new object();
        public double _playbackFactor = 1;
        private PlaybackModes _playbackMode = PlaybackModes.STOPPED;
        public string _currentSoftwareVersion = "";
        /// <summary>
        /// Each entry is itself a list of long values. The outer list starts with no inner lists,
        /// so code must check its Count before indexing into it.
        /// </summary>
        private List<List<long>> _editList = new List<List<long>>();

        /// <summary>
        /// Created at field initialization, so it is non-null from construction on, unlike
        /// _saveExceptions below, which has no initializer.
        /// </summary>
        public DisplayWindow.DisplayExceptions _currentExportSettings =
            new DisplayWindow.DisplayExceptions();

        private List<ICameraPlugin> _connectedDevices = new List<ICameraPlugin>(); // all connected plugins or devices
        public List<ICameraPlugin> _usedDevices = new List<ICameraPlugin>(); // only used for record
        /// <summary>
        /// This field and _externalRecordFiles have no initializer here. The constructor creates
        /// both right after InitializeComponent.
        /// </summary>
        public List<ExternalImageImporter.ExternalImageInfo> _externalImageInfoList;
        /// <summary>
        /// Starts true, unlike the other bool flags, which start false as the default value for
        /// bool.
        /// </summary>
        public bool _initializationRunningFlag = true;
        private bool _autoSaveRunningFlag;
        private bool _connectionToDeviceLostFlag;

        /// <summary>
        /// The display window lists start empty. Nothing in this constructor adds CameraDisplay
        /// instances to them.
        /// </summary>
        public List<DisplayWindow.CameraDisplay> _availableDisplayWnd =
            new List<DisplayWindow.CameraDisplay>();

        public List<DisplayWindow.CameraDisplay> _liveViewWnd = new List<DisplayWindow.CameraDisplay>();
        public List<DisplayWindow.CameraDisplay> _recordPrevWnd = new List<DisplayWindow.CameraDisplay>();
        public List<DisplayWindow.CameraDisplay> _playbackWnd = new List<DisplayWindow.CameraDisplay>();
        /// <summary>
        /// Hashtable is non-generic: keys and values are stored as object, so readers must cast.
        /// Reading a missing key through the indexer returns null rather than throwing.
        /// </summary>
        private Hashtable _playbackParams = new Hashtable();
        private int _playbackIndex;
        private double _currentPlaybackImage;
        /// <summary>
        /// No initializer and not set in the constructor, so this field is null until other code
        /// assigns it.
        /// </summary>
        public List<RecordInformation> _recInfo;
        private int _recordMasterStream;
        private int _infoPanelHeight;
        private bool _isSyncRecordModeActive;
        private List<ICameraPlugin> _lastRecordSourceDevices = new List<ICameraPlugin>();
        private bool _recordingIsRunningOnConnect;
        public bool _exportRunningFlag;

        // Member variables
        // threading
        private LiveImageWorker _liveThreadObject;
        private PreviewImageWorker _previewThreadObject;
        private PlaybackImageWorker _playbackThreadObject;
        private Thread _basicThread;
        public DorleDor.MBControl _camControl; // separate control dll
        private System.Windows.Window _externalControlWindow;
        private MBApplicationControl.MBAppControl _appControl; // separate app control
        private System.Windows.Window _externalAppWindow;

        /// <summary>
        /// No initializer and not set in the constructor, so this field is null until assigned
        /// elsewhere.
        /// </summary>
        public DisplayWindow.DisplayExceptions _saveExceptions;

        // application specific setting members variables handling
        public AppSettings _appSettings;

        private SaveWindow _saveWin;
        private List<string> _externalRecordFiles;
        private ICameraPlugin dynCamControl;
        private IExportPlugin _dynExportControl;
        public bool _connectionProcessRunningFlag;
        private bool _stopProcessRunningFlag;
        private bool _roiControlActivatedFlag;
        private bool _stopRecordRunningFlag;
        private bool _recordAbortedFlag;
        private bool _recordStoppedByKeyFlag;
        private bool _loadProfileRunningFlag;
        private bool _lastRecordedFileDisplayed;
        /// <summary>
        /// A non-generic Stack, so pushed items are stored as object. Calling Pop or Peek while it
        /// is empty throws InvalidOperationException.
        /// </summary>
        private Stack disableUserInterfaceStack = new Stack();
        public RecordingModule.RecModule _recModule;

        public InfoControl _infoControl;
        /// <summary>
        /// Both property hashtables are null after construction because nothing here creates them.
        /// </summary>
        private Hashtable _cameraDisplayPropertiesHash;
        private Hashtable _externalDisplayPropertiesHash;

        private DragCanvas _dragCanvas;
        public SDCardImporter.SDCardImporter _sdImporter;
        private bool _debugMode;
        /// <summary>
        /// Four native-sized integers, each zero at creation. The array length cannot change; only
        /// the elements can be replaced.
        /// </summary>
        private nint[] _extImagePtrList = new nint[4];

        /// <summary>
        /// Pumps the UI dispatcher by synchronously invoking an empty delegate at Background
        /// priority. Background is lower than input and render priority, so the dispatcher
        /// processes the queued work above that level before it reaches the delegate. Invoke
        /// returns only after that. Calling this from the UI thread therefore lets pending layout,
        /// rendering and input run in the middle of a long method.
        /// </summary>
        public static void DoEvents()
        {
            // Application.Current is null when no Application object exists. In that case the
            // method returns without pumping anything.
            if (Application.Current != null)
            {
                // Invoke blocks the caller until the delegate has run on the dispatcher thread.
                // The ThreadStart cast gives the anonymous method a concrete delegate type that
                // Invoke can accept.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate
                {
                    // The delegate does nothing; its only effect is the wait for it to be reached
                    // in the queue.
                    return;
                }));
            }
        }


        /// <summary>
        /// Constructor of MainWindow
        /// </summary>
        public MainWindow()
        {
            // The numbered Trace lines mark checkpoints through construction, so a trace listener
            // shows how far the constructor got before a failure.
            Trace.WriteLine("MainWindow (-1-)");
            // Builds the element tree from the XAML. It has to come before any code that touches
            // named elements of the window.
            InitializeComponent();
            _externalRecordFiles = new List<string>();
            _externalImageInfoList = new List<ExternalImageImporter.ExternalImageInfo>();


            // Trace.WriteLine only produces output when a trace listener is attached.
            Trace.WriteLine("MainWindow (-2-)");

            // The debug flag is optional. A missing key, a failed conversion or any other
            // exception all leave _debugMode false.
            try
            {
                if (Application.Current.Properties.Contains("DebugMode"))
                {
                    // Convert.ToBoolean accepts a bool, a string or a number. For example, the
                    // string "True" or "true" gives true, the integer 0 gives false, and a string
                    // such as "yes" throws FormatException, which lands in the catch below.
                    _debugMode = Convert.ToBoolean(Application.Current.Properties["DebugMode"]);
                }
                else
                {
                    _debugMode = false;
                }
            }
            catch (Exception ex)
            {
                // Falling back to false keeps a bad debug setting from stopping window
                // construction.
                _debugMode = false;
            }

            // load language dependend texts from resource which have been read during app start
            try
            {
                // Every lookup below uses FindResource, which throws if the key is missing. The
                // string cast throws if the resource is not a string. Either exception ends the
                // whole block at the first failure, so the order of these assignments decides
                // which texts still get loaded.
                Trace.WriteLine("MainWindow (-2.0-)");
                NO_CAMERA_PLUGINS_FOUND =
                    (string)Application.Current.FindResource("Dict_MainMsgBox_NO_CAMERA_PLUGINS_FOUND");
                DELETE_CURRENT_RECORD_FILE =
                    (string)Application.Current.FindResource("Dict_MainMsgBox_DELETE_CURRENT_RECORD_FILE");
                STOP_RECORD_MODE_BEFORE_CLOSING =
                    (string)
                    Application.Current.FindResource("Dict_MainMsgBox_STOP_RECORD_MODE_BEFORE_CLOSING");
                STOP_RECORD_MODE_BEFORE_CLOSING_CUBE =
                    (string)
                    Application.Current.FindResource("Dict_MainMsgBox_STOP_RECORD_MODE_BEFORE_CLOSING_CUBE");
                SPAN_OF_TIME = (string)Application.Current.FindResource("Dict_MainMsgBox_SPAN_OF_TIME");
                NOT_AVAILABLE_FOR_IMAGE_TYPE =
                    (string)Application.Current.FindResource("Dict_MainMsgBox_NOT_AVAILABLE_FOR_IMAGE_TYPE");
                CANT_LOAD_CONFIGURATION =
                    (string)Application.Current.FindResource("Dict_MainMsgBox_CANT_LOAD_CONFIGURATION");
                CANT_SAVE_CONFIGURATION =
                    (string)Application.Current.FindResource("Dict_MainMsgBox_CANT_SAVE_CONFIGURATION");
                NO_IMAGES_AVAILABLE = (string)Application.Current.FindResource("Dict_MainMsgBox_NO_IMAGES_AVAILABLE");
                NO_EXPORT_PLUGINS_AVAILABLE =
                    (string)
                    Application.Current.FindResource("Dict_MainMsgBox_NO_EXPORT_PLUGINS_AVAILABLE");
                REMOVE_ALL_IMAGE_MARKERS =
                    (string)Application.Current.FindResource("Dict_MainMsgBox_REMOVE_ALL_IMAGE_MARKERS");
                EXPORT_DIRECTORY_NOT_AVAILABLE =
                    (string)
                    Application.Current.FindResource("Dict_MainMsgBox_EXPORT_DIRECTORY_NOT_AVAILABLE");
                // The resource key here does not match the field name. When renaming keys in the
                // dictionary, check the literal, not the field.
                EXPORT_DIRECTORY_NO_SPACE =
                    (string)
                    Application.Current.FindResource(
                    "Dict_MainMsgBox_NO_SPACE_AVAILABLE_ON_EXPORT_DIRECTORY");
                RECORDMODE_NOT_AVAILABLE_FOR_CAMERA =
                    (string)
                    Application.Current.FindResource("Dict_MainMsgBox_RECORDMODE_NOT_AVAILABLE_FOR_CAMERA");
                NO_CAMERA_SELECTED_FOR_RECORDING =
                    (string)
                    Application.Current.FindResource("Dict_MainMsgBox_NO_CAMERA_SELECTED_FOR_RECORDING");
                NUMBER_OF_ALLOWED_RECORD_DEVICES =
                    (string)
                    Application.Current.FindResource("Dict_MainMsgBox_NUMBER_OF_ALLOWED_RECORD_DEVICES");
                CANT_INIT_DISPLAY_WINDOW =
                    (string)Application.Current.FindResource("Dict_MainMsgBox_CANT_INIT_DISPLAY_WINDOW");
                CANT_START_LIVE_MODE =
                    (string)Application.Current.FindResource("Dict_MainMsgBox_CANT_START_LIVE_MODE");
                CANT_START_AUTOSAVE =
                    (string)Application.Current.FindResource("Dict_MainMsgBox_CANT_START_AUTOSAVE");
                AUTOSAVE_FINISHED = (string)Application.Current.FindResource("Dict_MainMsgBox_AUTOSAVE_FINISHED");
                CANT_START_IMAGE_EXPORT =
                    (string)Application.Current.FindResource("Dict_MainMsgBox_CANT_START_IMAGE_EXPORT");
                DESTROY_RECORDED_SEQUENCE =
                    (string)Application.Current.FindResource("Dict_MainMsgBox_DESTROY_RECORDED_SEQUENCE");
                CANT_OPEN_MEDIUM = (string)Application.Current.FindResource("Dict_MainMsgBox_CANT_OPEN_MEDIUM");
                ADMIN_RIGHTS_NEEDED = (string)Application.Current.FindResource("Dict_MainMsgBox_ADMIN_RIGHTS_NEEDED");
                CLOSE_CURRENT_RECORD_FILE =
                    (string)Application.Current.FindResource("Dict_MainMsgBox_CLOSE_CURRENT_RECORD_FILE");
                NO_FILES_SELECTED = (string)Application.Current.FindResource("Dict_MainMsgBox_NO_FILES_SELECTED");
                CANT_OPEN_FILE = (string)Application.Current.FindResource("Dict_MainMsgBox_CANT_OPEN_FILE");
                PLEASE_WAIT_STRING =
                    (string)Application.Current.FindResource("Dict_MainMsgBox_PLEASE_WAIT_STRING");
                CANT_OPEN_SD_CARD = (string)Application.Current.FindResource("Dict_MainMsgBox_CANT_OPEN_SD_CARD");
                CANT_OPEN_DNG = (string)Application.Current.FindResource("Dict_MainMsgBox_CANT_OPEN_DNG");
                FILE_NOT_FOUND = (string)Application.Current.FindResource("Dict_MainMsgBox_FILE_NOT_FOUND");
                ERROR_DURING_IMAGE_EXPORT =
                    (string)Application.Current.FindResource("Dict_MainMsgBox_ERROR_DURING_IMAGE_EXPORT");
                NOT_ALL_OPTIONS_SET =
                    (string)Application.Current.FindResource("Dict_MainMsgBox_NOT_ALL_OPTIONS_SET");
                Trace.WriteLine("MainWindow (-2.1-)");
                NOT_SUPPORTED_FOR_AVI =
                    (string)Application.Current.FindResource("Dict_MainMsgBox_NOT_SUPPORTED_FOR_AVI");
                ERROR_LOADING_IMAGES_FROM_FILE =
                    (string)Application.Current.FindResource("Dict_MainMsgBox_ERROR_LOADING_IMAGES_FROM_FILE");
                CAMERA_IS_IN_RECORD_MODE =
                    (string)Application.Current.FindResource("Dict_MainMsgBox_CAMERA_IS_IN_RECORD_MODE");
                CONNECTION_TO_DEVICE_LOST =
                    (string)Application.Current.FindResource("Dict_MainMsgBox_CONNECTION_TO_DEVICE_LOST");
                EXPORT_LIST_EMPTY = (string)Application.Current.FindResource("Dict_MainMsgBox_EXPORT_LIST_EMPTY");
                EXPORT_INIT_FAILED =
                    (string)Application.Current.FindResource("Dict_MainMsgBox_EXPORT_INIT_FAILED");
                EXPORT_PLUGIN_INIT_FAILED =
                    (string)Application.Current.FindResource("Dict_MainMsgBox_EXPORT_PLUGIN_INIT_FAILED");
                CANT_SAVE_FILE_TO_DISC =
                    (string)Application.Current.FindResource("Dict_MainMsgBox_CANT_SAVE_FILE_TO_DISC");
                DELETE_EXPORTED_FILES =
                    (string)Application.Current.FindResource("Dict_MainMsgBox_DELETE_EXPORTED_FILES");
                // The message box captions load from Dict_MsgBox keys rather than Dict_MainMsgBox
                // keys. ERROR_STRING is assigned this late in the block, so a failure in any
                // earlier lookup leaves the caption used by the catch below at its initial value.
                ERROR_STRING = (string)Application.Current.FindResource("Dict_MsgBoxError");
                INFO_STRING = (string)Application.Current.FindResource("Dict_MsgBoxInfo");
                WARNING_STRING = (string)Application.Current.FindResource("Dict_MsgBoxWarning");
                // Texts with the Dict_MainMsg_ prefix (without Box) are a separate group of keys
                // from the message box texts above.
                PLEASE_WAIT_UNTIL_RECORD_END =
                    (string)Application.Current.FindResource("Dict_MainMsg_PLEASE_WAIT_UNTIL_RECORD_END");
                PLEASE_WAIT_READING_SD =
                    (string)Application.Current.FindResource("Dict_MainMsg_PLEASE_WAIT_READING_SD");
                PLEASE_WAIT_ABORT_RECORD =
                    (string)
                    Application.Current.FindResource("Dict_MainMsg_PLEASE_WAIT_ABORT_RECORD");
                INITIALIZE_APP = (string)Application.Current.FindResource("Dict_MainMsg_INITIALIZE_APP");
                CLOSE_APP = (string)Application.Current.FindResource("Dict_MainMsg_CLOSE_APP");
                // Both autosave directory texts are stored under CANT_START_RECORDING keys, while
                // their field names speak of the autosave directory.
                AUTOSAVEDIRECTORY_DOES_NOT_EXIST =
                    (string)
                    Application.Current.FindResource(
                        "Dict_MainMsgBox_CANT_START_RECORDING_AUTOSAVE_DOES_NOT_EXIST");
                AUTOSAVEDIRECTORY_IS_NOT_SELECTED =
                    (string)
                    Application.Current.FindResource(
                        "Dict_MainMsgBox_CANT_START_RECORDING_NO_AUTOSAVE_DIRECTORY_SELECTED");
                // The spacing after the casts differs from the other lines but does not change
                // behaviour.
                FILE_ID = (string) Application.Current.FindResource("Dict_MainMsg_FILE_ID");
                SD_CARD = (string) Application.Current.FindResource("Dict_MainMsg_SD_CARD");
                CANT_START_RECORDING = (string) Application.Current.FindResource("Dict_MainMsgBox_CANT_START_RECORDING");
                WARNING_RECORD_LOST_WHEN_SHUTDOWN =
                    (string)
                    Application.Current.FindResource(
                        "Dict_MainMsgBox_WARNING_RECORD_LOST_WHEN_SHUTDOWN");
                SUPPRESS_WARNING =
                    (string)Application.Current.FindResource("Dict_MainMsgBox_SUPPRESS_WARNING");
                Trace.WriteLine("MainWindow (-2.2-)");
            }
            catch (Exception ex)
            {
                // Shows the exception text of the first failing lookup. Fields assigned before
                // that failure keep their loaded texts.
                MessageBox.Show(ex.Message, ERROR_STRING, MessageBoxButton.OK, MessageBoxImage.Hand);
                // Returning here ends the constructor before the settings step, so _appSettings
                // keeps its default of null and loadApplicationSettings is never called for this
                // window.
                return;
            }

            // Settings are created only after the texts load, so any message that
            // loadApplicationSettings shows can use the localized strings.
            _appSettings = new AppSettings();

            // Passing by ref lets loadApplicationSettings replace the _appSettings instance
            // itself, not just change its properties.
            loadApplicationSettings(ref _appSettings);

            // Reaching this trace line means both the text loading and the settings call returned
            // without an exception escaping the constructor.
            Trace.WriteLine("MainWindow (-2.3-)");
        }
    }
}
