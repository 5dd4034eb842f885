/*
 * Declares one part of the partial Control class, a WPF UserControl that implements ICameraPlugin.
 * It holds compile-time constants and the instance fields that any part of the class can read and
 * write. It also holds private events and native-callback delegate fields, a timer, an update
 * thread and a background worker. The static extern methods bind to exported C functions of one
 * native DLL and follow a shared pattern: inputs go by value, outputs come back through ref
 * parameters the DLL writes, and the int ID is the last argument in all but expGetUsedCameraType.
 * Most imports return an int, while a few return void, a long or an IntPtr.
 */
namespace PeltaLor
{
    using PluginInterface;
    using SliderRangeControl;
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Timers;
    using System.Windows;
    using System.Windows.Automation.Peers;
    using System.Windows.Automation.Provider;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Media.Animation;
    using Label = System.Windows.Controls.Label;
    using Timer = System.Timers.Timer;
    using UserControl = System.Windows.Controls.UserControl;


    public partial class Control : System.Windows.Controls.UserControl, ICameraPlugin
	{
        #region internalDefines
        /// <summary>
        /// Private constants are substituted into each use when the class is compiled, so their
        /// values cannot change at run time and editing one takes effect only after a rebuild.
        /// </summary>
        private const int _shutterOffset = 500;

        /// <summary>
        /// The per-variant constants below come in pairs that only partly agree. Cube7 and Mini2
        /// share 463 and 83. Cube6 and Mini1 share the controller value 464 but differ in the FPGA
        /// value, 312 against 242. A change for one variant therefore belongs in that variant's own
        /// constant.
        /// </summary>
        private const int _requiredGEVVersion = 166;
        private const int _requiredControllerVersionCube7 = 463;
        private const int _requiredControllerVersionMini2 = 463;
        private const int _requiredControllerVersionCube6 = 464;
        private const int _requiredControllerVersionMini1 = 464;
        /// <summary>
        /// The Cube8 entries here and in the FPGA group are 0. Any comparison of the form reported
        /// &gt;= required against them is met by every non-negative reported value.
        /// </summary>
        private const int _requiredControllerVersionCube8 = 0;

        private const int _requiredFPGAVersionCube7 = 83;
        private const int _requiredFPGAVersionMini2 = 83;
        private const int _requiredFPGAVersionCube6 = 312;
        private const int _requiredFPGAVersionMini1 = 242;
        private const int _requiredFPGAVersionCube8 = 0;

		/// <summary>
		/// Every import in this file names this constant. The runtime loads the library lazily on
		/// the first call to any import, so a missing file shows up as a DllNotFoundException at
		/// that call, not at startup. An export whose name differs from the declared method raises
		/// EntryPointNotFoundException in the same way.
		/// </summary>
		private const string _dllName = "LanravanCbDll.dll";
        // Tic Time ns
        private const double TIMER_BASIS = 51.52;
        /// <summary>
        /// Declared as an int, so it compares directly with the int that expGetTemperature writes
        /// through its ref parameter, with no conversion.
        /// </summary>
        private const int _temperatureThreshold = 65;

        private const int _lowLightAndRoiControlFramerate = 10;
        private const int _decimationModeDelay = 1000;

        /// <summary>
        /// A field initializer, so CUBES is in place before any constructor body runs and stays the
        /// value until something assigns another member.
        /// </summary>
        private SUPPORTEDCAMERAS _cameraType = SUPPORTEDCAMERAS.CUBES;

        private const int MAX_FPS_CUBE6L = 1000;

        #endregion internalDefines

        private ObnoBex.InfoPanel infoPanel;

        // switched when parameter gets changed inside the plugin by WPF
        public int _pluginID;

        private bool _isMiniCamera;
        private bool _disableWarnings;  // true : No Messageboxes are shown
        private bool _allowPowerOnAndStandby;

        private double _analogInputB = 0.0;
		#region attributes
		private bool _connected = false;							// connection status
        /// <summary>
        /// Fields declared without an initializer, such as this one, start at the CLR default:
        /// false for bool, 0 for numbers and null for references and arrays.
        /// </summary>
        private bool _roiControlModeActive;
        private bool _connectionToDeviceLost;

        private bool _connectedWhileRecording = false;					// some changed to recording page enabled but not immediate set
        private bool _stopRecordRunningFlag = false;

		private bool _colorCamera = false;							// true if a color camera is connected
		private bool _maxShutterActive = false;						// true if the camera has CXP interface and frame rate is fixed by cxp connection

        private bool _maxShutterStateBeforeLowLight = false;	// save state used to enable/disable lowLight Mode
		private int _currentMultipleSlopeMode = 0;					// current MultipleSlope     enum (True == on)
        private int _currentDualSlopeValue = 0;						// current dual slope value  time
		private int _currentRoiFrameRate = 0;						// frame rate in ROI mode
        /// <summary>
        /// Starts at 2000, while the other counters here start at 0. It is the value seen before
        /// anything reads the device or assigns it.
        /// </summary>
        private int _currentFrameRate = 2000;						// current frame rate
		private int _currentShuttertime = 0;						// current exposure time
		private int _usedShuttertime = 0;							// used exposure in low light mode
		private int _lowLightShuttertime = 0;						// used exposure in low light mode
        private int _currentBlacklevel = 0;							// current  (us)
		private int _currentBurstCount = 0;							// current image burst
		private int _currentTrailerCounter = 0;						// current image trailers
		/// <summary>
		/// Stored as a double, the same type that expGetGainRaw reports and expSetGainRaw takes, so
		/// a value can pass between them without rounding to a whole number.
		/// </summary>
		private double _currentDigitalGain = 0.0;					// current  Digital Gain


		private int _recordFrameRate = 0;							// record frame rate
		private int _recordShuttertime = 0;							// record ShutterTime
		private int _recordTrailerCount = 0;						// record Trailer frames count
		private int _currentNumberOfRecordSequences = 0;			// Current number of record sequences
		private int _currentSelectedStreamSequence = 0;				// Current selected record sequence (e.g. for autosave)
		private int _currentRecordSequence = 0;						// Current record sequence
        private int _maxRecordFrames = 0;							// max record frames info
		private int _maxTrailerCounter = 0;							// max trailer counter
		/// <summary>
		/// A 64-bit count, as wide as the return value of expGetCurrentNumberOfImages and the
		/// frameCount output of expGetRecordInfo. A count above int.MaxValue (2,147,483,647) fits
		/// here without truncation.
		/// </summary>
		private long _currentRecordedFrames = 0;					// current frame count


		/// <summary>
		/// Unsigned 32-bit, so the largest value it holds is 4,294,967,295. Because C# arithmetic
		/// is unchecked by default, subtracting below zero wraps to a large number instead of going
		/// negative.
		/// </summary>
		private uint _exportDirectorySize = 0;						// size of export directory on harddisk
		private int _exportNumberOfImages = 0;						// number of images to export
		private int _exportSize = 0;								// Scales the width and height of the recorded image
		private int _exportImagesStart = 0;							// Save images from start
		private int _exportTriggerOnFrame = 0;						// export trigger position
		private int _exportImagesEnd = 0;							// Save images until end
		/// <summary>
		/// Both autosave bounds are 64-bit, matching the long startFrame and numberOfFrames
		/// arguments of expGetRecordedFrameBlock, so they can be passed there without a cast.
		/// </summary>
		private long _autosaveStartFrame = 0;						// Autosave start frame
		private long _autosaveEndFrame = 0;							// Autosave end frame


        private int _currentSelectionStart = 0;
        private int _currentSelectionEnd = 0;
        private int _currentTriggerPosition = 0;

        /// <summary>
        /// Starts as RECORDWHILETRIGGER. The matching native setting is exchanged as a plain bool
        /// through expGetSingleSettingRecordWhileTrigger and expSetSingleSettingRecordWhileTrigger.
        /// </summary>
        private SingleRecordMode _singleRecordMode = SingleRecordMode.RECORDWHILETRIGGER;
		private bool _isRecordStartAtPowerOnAvailable = false;				// switch for disable dataformat pixeltype changes on GUI

		private bool _multisequenceModeAvailable = false;					// switch for available multisequence
		private bool _frameTriggerAvailable = false;						// switch for available image blitz
		private bool _standbyModeAvailable = false;							// switch for available remote standby
        private bool _sdAvailable = false;									// switch is SD-card in camera
        private bool _viewTemperature = false;								// Show temperature
        private bool _autoSaveActive = false;                               // autosafe activ


        private bool _decimationModeActive;
        private bool _decimationModeAvailable;

        private bool _frameTriggerActivated = false;

        private int _triggerTop = 0;
        private int _triggerLeft = 0;
        private int _fpsisFixed;
        private bool bfromcheckfixFps;

        private bool _isIRIGBAvailable = false;
        private bool _isIRIGBEnabled = false;
        private bool _logarithmicShutter = false;
        private bool _setValues = true;
        private int _offsetX;
        private int _offsetY;
        private int _imageWidth;
        private int _imageHeight;
        private long _valueFpsEingabe;

        private int _availableInternalRAM = 0;// max record frames info


        private int _RequestMode;

        private bool _disableUserInterfaceFlag;
        private bool _lockFlag = false;
        /// <summary>
        /// Null until assigned. In WPF a Binding cannot be changed once it has been used, so a
        /// different binding needs a new Binding object, not edits to this one.
        /// </summary>
        private Binding roifrmRateTBBinding = null;
        private bool _roiControlOnTop;
        private bool _externalSyncActiveDuringROIAdjust;



        private bool myDebugMode = false;
		#endregion attributes

		/// <summary>
		/// Has no access modifier, so it is private like the explicitly marked fields around it.
		/// The same applies to _animation below.
		/// </summary>
		bool _recordAvailable = false;								// switch to mask the record button

        private bool _sdExportAborted = false;						// flag for aborting sd export


		// DataProvider
        private event EventHandler<ImageBLITZArgs> BLITZImageAcquired;
        /// <summary>
        /// These events are private, so only code inside Control can attach handlers or raise them.
        /// Each event is null until a handler is attached, so it must be raised with a null check
        /// such as ROIChanged?.Invoke(this, args). That pattern reads the delegate once, so a
        /// handler removed on another thread between the check and the call causes no failure.
        /// </summary>
        private event EventHandler<ROIArgs> ROIChanged;
        private event EventHandler<DimensionArgs> ROIDimensionsChanged;
        private event EventHandler<EventArgs> RecordModeStateChanged;
        private event EventHandler<DataAvailableArgs> DataAvailable;
        private event EventHandler<EventArgs> StateChanged;
        private event EventHandler<InvalidationArgs> InvalidationReceived;
        private event EventHandler<DisableUIArgs> DisableUIChanged;
        private event EventHandler<StringArgs> FilenameChanged;
		private event EventHandler<EventArgs> ROIModeStateChanged;
		private event EventHandler<EventArgs> WebcamChanged;
		private event EventHandler<RecordTimeDependsArgs> RecordTimeDependsChanged;
		private event EventHandler<ValueArgs> ExportNDrivePercentReady;
		private event EventHandler<AppModeArgs> OperationModeChanged;
		private event EventHandler<AppModeArgs> RecordOperationModeChanged;

		/// <summary>
		/// The DLL keeps only a function pointer made from a delegate, and that pointer does not
		/// keep the delegate alive. A delegate handed to expSetDataAvailableCallback or
		/// expSetChangedCallback has to stay referenced, as fields like these can keep it, for as
		/// long as the DLL may call back. Otherwise the garbage collector may reclaim it and the
		/// next callback fails.
		/// </summary>
		private DataAvailableDelegate dataAvailableCallback = null;
		private StateChangedDelegate stateChangedCallback = null;
		/// <summary>
		/// Timer to check if connection to the camera got lost.
		/// </summary>
		private System.Timers.Timer _checkStateTimer;

		/// <summary>
		/// UpdateWorker is used for updating preview pictures
		/// </summary>
		private UpdateWorker _updateWorker;

		/// <summary>
		/// Thread that updates preview pictures
		/// </summary>
		private Thread _updateThread;

        /// <summary>
        /// DoWork runs on a thread-pool thread. ProgressChanged and RunWorkerCompleted are raised
        /// through the SynchronizationContext that was current at RunWorkerAsync, which is the WPF
        /// UI thread when the worker is started from there.
        /// </summary>
        private BackgroundWorker _flashWriteWorker;

        /// <summary>
        /// A Stopwatch reads a monotonic high-resolution counter, so clock adjustments do not
        /// affect it. Elapsed keeps adding up across Stop and Start until Reset or Restart is
        /// called.
        /// </summary>
        private Stopwatch _flashWriteWatch;

        /// <summary>
        /// While a WPF animation holds a property, which by default continues after it ends because
        /// the fill behavior is HoldEnd, the animated value outranks local assignments. Setting
        /// that property in code then appears to do nothing until the animation is removed.
        /// </summary>
        DoubleAnimation _animation;


        // used to frameblock thread througout the plugin 
        private byte[] masterIBLITZ;
        private int[] framesIBLITZ;

        #region callback functions
        /// <summary>
        /// The parameter type is MulticastDelegate, so the compiler accepts any delegate. The
        /// marshaler turns it into a native function pointer, and the delegate's parameters and
        /// calling convention must match what the DLL calls. Keeping them in line is the caller's
        /// responsibility.
        /// </summary>
        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expSetChangedCallback(MulticastDelegate callback, int ID);

        /// <summary>
        /// Follows the same rule as expSetChangedCallback: the delegate passed must match the
        /// native callback signature and stay alive while registered.
        /// </summary>
        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expSetDataAvailableCallback(MulticastDelegate callback, int ID);
        // Start the live signal out of the CostumGrabber	
        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expStartLiveMode(int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expStopLiveMode(int ID);

        /// <summary>
        /// A C# bool parameter is marshaled by default as a 4-byte Win32 BOOL (0 or nonzero), so
        /// the native function must take a 32-bit integer here, not a 1-byte C++ bool. The same
        /// holds for every bool and ref bool parameter in this file.
        /// </summary>
        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expPauseLiveMode(bool pause, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expStartRecordMode(int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expStopRecordMode(int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expAbortRecording(int ID);

        /// <summary>
        /// Although this is a setter, the value goes by ref, so the DLL gets a pointer and can
        /// write back into the variable. A caller that needs the requested width afterwards should
        /// keep a copy. expSetHeight and the offset setters below work the same way.
        /// </summary>
        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expSetWidth(ref int width, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expSetHeight(ref int height, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expGetWidth(ref int width, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expGetHeight(ref int height, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expGetOffset(ref int offsetX, ref int offsetY, int ID);

        /// <summary>
        /// The offsets are set one axis per call, while expGetOffset returns both at once. The two
        /// setters are separate calls, so the camera can be between them with only one axis
        /// changed.
        /// </summary>
        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expSetOffsetX(ref int offsetX, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expSetOffsetY(ref int offsetY, int ID);

        /// <summary>
        /// One call returns the range and the current value. The three ref ints are positional, so
        /// swapping min and max at a call site still compiles and silently exchanges them. The
        /// frame-rate, black-level, trailer and slope getters use the same min, max, value order.
        /// </summary>
        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expGetExposureTime(ref int min, ref int max, ref int value, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expSetExposureTime(int value, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expGetFrameRate(ref int min, ref int max, ref int value, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expSetFrameRate(int value, int ID);

        /// <summary>
        /// Gain uses doubles throughout, so the native side must read and write 8-byte doubles. The
        /// range and value are not rounded to integers as with exposure and frame rate.
        /// </summary>
        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expGetGainRaw(ref double min, ref double max, ref double value, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expSetGainRaw(double value, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expGetBlacklevel(ref int min, ref int max, ref int value, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expSetBlacklevel(int value, int ID);


        /// <summary>
        /// Returns void, so unlike most imports there is no status code to check. A C# long is
        /// always 64-bit, while a C long on Windows is 32-bit, so the native frameCount and
        /// triggerOnFrame must be explicit 64-bit integers for the stack layout to match.
        /// </summary>
        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void expGetRecordInfo(ref int offsetX, ref int offsetY, ref int sizeX,
                                 ref int sizeY, ref long frameCount, ref long triggerOnFrame,
                                 ref int state, int ID);

        /// <summary>
        /// The arguments are positional with top before left, the reverse of the x-then-y order in
        /// expGetOffset. Passing (x, y) by habit places the window transposed. expGetFrameTrigger
        /// returns its values in this same order.
        /// </summary>
        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expSetFrameTrigger(int top, int left, int width, int height, int pixelChange, int grayDiff, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expGetFrameTrigger(ref int top, ref int left, ref int width, ref int height, ref int pixelChange, ref int grayDiff, int ID);

        /// <summary>
        /// The DLL writes a 4-byte BOOL into the variable, and any nonzero value reads back as
        /// true.
        /// </summary>
        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expIsFrameTriggerEnabled(ref bool value, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expEnableFrameTrigger(bool value, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expEnableTriggerWindow(bool value, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expUpdateTriggerValues(int pixelChange, int grayDiff, int ID);

        /// <summary>
        /// The returned IntPtr points to native memory that the garbage collector neither moves nor
        /// frees. It should be tested against IntPtr.Zero before use and then read with
        /// Marshal.Copy or unsafe code, and its contents stay valid only while the DLL keeps that
        /// buffer. The byte outputs are single bytes, so the native parameters must be 8-bit.
        /// </summary>
        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr expGetSingleImage(ref int functionResult, ref int triggerResult, ref byte digitalIO, ref byte analogIO, int ID);

        /// <summary>
        /// Returns the count directly as a 64-bit value, with no separate status code, unlike the
        /// ref-based getters.
        /// </summary>
        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern long expGetCurrentNumberOfImages(int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr expGetPreviewImage(ref byte digitalIO, ref byte analogIO, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expDisconnectGrabber(int ID);

        /// <summary>
        /// Strings in DllImport default to ANSI marshaling, so each is converted to a
        /// null-terminated single-byte string. Characters outside the ANSI code page do not survive
        /// that conversion. The bool isValid follows the 4-byte BOOL rule.
        /// </summary>
        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expConnectGrabber(string macAddress, string ipAddress, bool isValid, CONNECTIONPARAMS conParam, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expInitializeGrabber(CONNECTIONPARAMS conParam, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expGetTrailerCounter(ref int min, ref int max, ref int value, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expSetTrailerCounter(int value, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expGetMaxFramesPerSequence(ref int value, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expGetTemperature(ref int value, int ID);

        /// <summary>
        /// The frame index is a 64-bit long and the timestamp comes back as a 64-bit value. Like
        /// the other IntPtr returns, the pointer refers to memory the DLL owns.
        /// </summary>
        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr expGetFramePointer(long frame, ref long timestamp, ref byte digitalIO, ref byte analogIO, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr expGetRecordInfoFramePointer(ref int recWidth, ref int recHeight, ref int recMode, ref int recSequences, int ID);

        /// <summary>
        /// open Windows for setting GEV-Params
        /// </summary>
        /// <param name="ID">ID</param>
        /// <returns></returns>
        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expShowGEVParams(int ID);
        /// <summary>
        /// open Windows for setting Stream-Params
        /// </summary>
        /// <param name="ID">ID</param>
        /// <returns></returns>
        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expShowStreamParams(int ID);

        /// <summary>
        /// Writes the sequence count through a ref int and returns a status code, while
        /// expGetNumberOfAllRecordedFrames below returns void and writes its count only through the
        /// ref.
        /// </summary>
        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expGetNumberOfRecordSequences(ref int value, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void expGetNumberOfAllRecordedFrames(ref int frameCount, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expSetNumberOfRecordSequences(int value, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expGetCurrentNumberOfFramesInSequence(ref int value, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expSetCurrentStreamSequence(int value, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expSetColorInformation(double bayerRed, double bayerGreen, double bayerBlue, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expGetColorInformation(ref bool isColor, ref double bayerRed, ref double bayerGreen, ref double bayerBlue, int ID);

        //Single Option
        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expGetSingleSettingRecordWhileTrigger(ref bool recordWhileTrigger, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expSetSingleSettingRecordWhileTrigger(bool recordWhileTrigger, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expGetSingleSettingRecordBurstCnt(ref int min, ref int max, ref int recordBurstCnt, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expSetSingleSettingRecordBurstCnt(int recordBurstCnt, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expSetUserDefinedName(String name, int ID);

        /// <summary>
        /// Declared unsafe, so the project must allow unsafe code. The caller passes a buffer and
        /// its size in bytes through bufferLength, which the DLL can overwrite because it is a ref.
        /// A managed buffer must stay pinned, for example with a fixed statement, for the whole
        /// call.
        /// </summary>
        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int expGetParam(string name, [In, Out] void* buffer, ref int bufferLength, int ID);

        //Write Data to digital I/O for frame tirgger
        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int expWriteData([In] byte* buffer, int count, int ID);

        /// <summary>
        /// The buffer pointer here and in expWriteData must stay fixed for the duration of the
        /// call. expWriteData takes its count by value, while this read takes it by ref, so the DLL
        /// can change it.
        /// </summary>
        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int expReadData([In, Out] byte* buffer, ref int count, int ID);
        // state functions
        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expIsTrailerRecordingActive(ref bool state, int ID);

        /// <summary>
        /// Each state query returns its answer through a ref bool and keeps the int return for the
        /// call's own status. The flag should be read only after checking that status.
        /// </summary>
        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expIsStateIdle(ref bool state, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expIsStateFlashWrite(ref bool state, int ID);
        // recordmode
        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expGetRecordMode(ref int value, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expSetRecordMode(int value, int ID);

        //controller
        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expGetCurrentRecordingSequence(ref int value, int ID);

        /// <summary>
        /// Dual and triple slope values use the same min, max, value getter shape and a
        /// single-value setter. The active mode is a separate int exchanged through
        /// expGetMultipleSlopeMode and expSetMultipleSlopeMode.
        /// </summary>
        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expGetMultipleSlopeDual(ref int min, ref int max, ref int value, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expSetMultipleSlopeDual(int value, int ID);


        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expGetMultipleSlopeTriple(ref int min, ref int max, ref int value, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expSetMultipleSlopeTriple(int value, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expGetMultipleSlopeMode(ref int value, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expSetMultipleSlopeMode(int value, int ID);

        /// <summary>
        /// These availability queries each report one capability as a bool through a ref parameter.
        /// Fields such as _multisequenceModeAvailable, _frameTriggerAvailable and _isIRIGBAvailable
        /// have the matching type for holding the results.
        /// </summary>
        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expIsMultiSequenceModeAvailable(ref bool value, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expIsImageBlitzAvailable(ref bool value, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expIsIRIGBAvailable(ref bool value, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expGetIRIGBState(ref bool value, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expSetIRIGBState(bool value, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expIsRecordAtPowerOnAvailable(ref bool value, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expGetRecordAtPowerState(ref bool value, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expSetRecordAtPowerState(bool value, int ID);


        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expEnableRecordStandby(bool value, int ID);


        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expIsRecordStandbyEnabled(ref bool value, int ID);


        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expEnableExternalTrigger(bool value, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expIsExternalTriggerEnabled(ref bool value, int ID);

        /// <summary>
        /// Polarity and sync-out settings travel as plain ints, so the meaning of each value is set
        /// by the DLL. The getter and setter of each pair exchange the same int.
        /// </summary>
        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expSetExternalTriggerPolarity(int value, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expGetExternalTriggerPolarity(ref int value, int ID);


        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expEnableSyncIn(bool value, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expIsSyncInEnabled(ref bool value, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expSetSyncInPolarity(int value, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expGetSyncInPolarity(ref int value, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expSetSyncOut(int mode, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expGetSyncOut(ref int mode, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expSetSyncARMPolarity(int value, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expGetSyncARMPolarity(ref int value, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expEnableDecimationMode(bool value, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expIsDecimationModeEnabled(ref bool value, int ID);

        /// <summary>
        /// Reports the width and height of the last recording separately from the live expGetWidth
        /// and expGetHeight, so the two can differ after the live size is changed.
        /// </summary>
        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expGetLastRecordDimensions(ref int width, ref int height, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expSetPackageSize(int value, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expGetPackageSize(ref int value, int ID);

        /// <summary>
        /// The parameter name goes as an ANSI string, like the other string arguments, and its
        /// value as an int. The getter writes the value back through a ref.
        /// </summary>
        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expSetStreamParam(string name, int value, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expGetStreamParam(string name, ref int value, int ID);


        /// <summary>
        /// Writes a frame count through its ref parameter. It is an int, while the block request
        /// and result calls below use 64-bit counts.
        /// </summary>
        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expGetFrameBlockSize(ref int maxNumberOfFrames, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expStartFrameBlockTransfer(int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expStopFrameBlockTransfer(int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expAbortCurrentFrameBlockRequest(int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expStartPlaybackMode(int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expStopPlaybackMode(int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expSaveUserSet(int ID);

        /// <summary>
        /// Unlike every other import, the ID comes second here, ahead of the two size outputs.
        /// Marshaling is purely positional, so this order must match the native signature exactly.
        /// </summary>
        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expGetUsedCameraType(ref bool isMini, int ID, ref int maxWith, ref int maxHeight);

        /// <summary>
        /// Requests a block of frames into the slot named by bufferID.
        /// expGetRecordedFrameBlockResult is then used with the same bufferID to obtain the
        /// pointer, the frame count actually delivered and a result code. A start frame and count
        /// are given as 64-bit values.
        /// </summary>
        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expGetRecordedFrameBlock(int bufferID, int sequence, long startFrame, long numberOfFrames, int ID);

        /// <summary>
        /// The numberOfFrames written here can be smaller than the number requested, so code
        /// reading the block should use this value rather than the request size.
        /// </summary>
        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr expGetRecordedFrameBlockResult(int bufferID, ref long numberOfFrames, ref int result, int ID);

        /// <summary>
        /// The frame index here is an int, unlike the long frame arguments elsewhere, so an index
        /// passed to this call must fit in 32 bits.
        /// </summary>
        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr expGetRecordedFrameBlockInfo(int bufferID, int frame, ref long timestamp, ref byte digitalIO, ref byte analogIO, int ID);
        //flash writer
        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expIsFlashCardAvailable(ref bool value, int ID);

        /// <summary>
        /// Starting and stopping the flash write are separate calls. expIsStateFlashWrite reports
        /// through a ref bool whether a write is in progress.
        /// </summary>
        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expStartWriteToFlash(int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expStopWriteToFlash(int ID);

        /// <summary>
        /// Sets whether a flash write follows the end of recording.
        /// expIsFlashWriteAfterRecordStopEnabled reads the same setting back as a 4-byte BOOL.
        /// </summary>
        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expEnableFlashWriteAfterRecordStop(bool value, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expIsFlashWriteAfterRecordStopEnabled(ref bool value, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expGetOutputDatarate(ref int value, int ID);

        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expSetOutputDatarate(int value, int ID);

        //internalData
        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expSetCustomInformation(uint value, int ID);

        /// <summary>
        /// The value is an unsigned 32-bit integer, so the native side must use a 32-bit unsigned
        /// type. Values above int.MaxValue come through without turning negative.
        /// </summary>
        [DllImport(_dllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int expGetCustomInformation(ref uint value, int ID);
        #endregion
    }
}
