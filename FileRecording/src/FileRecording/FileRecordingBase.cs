using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using XMLHelper;
using PluginInterface;
using FileRecording;
using RecordingModule;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace FileRecording
{
    /// <summary>
    /// This class provides the standard FileRecording functionality based on the DllExport FileRecordingDll.
    /// </summary>
    public partial class FileRecordingBase : System.Windows.Controls.UserControl, RecordingModule.IRecordingInterface
    {
        // Events

        /// <summary>
        /// Stop event.
        /// Raised when recording finished.
        /// </summary>
        public event System.EventHandler<PluginInterface.StopEventArgs> stop;

        /// <summary>
        /// DisableUIControl event.
        /// Raised when user interface should be disabled.
        /// </summary>
        public event System.EventHandler<DisableArgs> disableUIControl;

        /// <summary>
        /// InvalidateCurrentRecordMedium event.
        /// Raised when record medium changed.
        /// </summary>
        public event EventHandler<EventArgs> invalidateCurrentRecordMedium;

        /// <summary>
        /// ShowImageBLITZOnFile event.
        /// Raised when user wants to read imageBLITZ frame from file.
        /// </summary>
        public event EventHandler<PluginInterface.ImageBLITZOnFile> showImageBLITZOnFile;

        #region DLLImports

        /// <summary>
        /// Sets the allowed working set size on this process
        /// </summary>
        /// <param name="size">working set size in byte. negative values will reset to default use of memory</param>
        /// <returns>0 on success</returns>
        [DllImport("FileRecordingDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int expSetWorkingSetSizeGlobally(long size);
        /// <summary>
        /// Gets the parameter of the desired record module
        /// </summary>
        /// <param name="recSize"></param>
        /// <param name="position"></param>
        /// <param name="licence"></param>
        /// <returns></returns>
        [DllImport("FileRecordingDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int expGetRecordParam(ref UInt32 recSize, Int32 position, string licence);
        /// <summary>
        /// Sets the file read format
        /// </summary>
        /// <param name="fileFormat"></param>
        /// <returns></returns>
        [DllImport("FileRecordingDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int expSetFileReadFormat(int fileFormat);
        [DllImport("FileRecordingDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int expOpenFile(string filename);
        [DllImport("FileRecordingDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int expCloseFile();
        [DllImport("FileRecordingDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int expGetOpenedFileCount();
        [DllImport("FileRecordingDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int expGetRecordedFileInfo(int file, int camera, ref RecordInformationInterop recInfo);
        [DllImport("FileRecordingDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int expUpdateFileInfo(int file, int camera, string infoText);
        [DllImport("FileRecordingDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int expGetRecordedCameraCount(int file);
        [DllImport("FileRecordingDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int expGetSequenceInfo(int file, int camera, int sequence, ref int numberOfFrames, ref int trigger, ref double triggerTimestampInMS);
        [DllImport("FileRecordingDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr expGetSynchronizedFramePtr(int file, int camera, ref long iFrameNr, long offset, ref int sequence, ref double timestamp, StringBuilder ioValues);
        [DllImport("FileRecordingDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr expGetFramePtr(int file, long iFrameNr, ref int sequence, ref double timestamp, StringBuilder ioValues, int masterCamera, bool synchronize);
        [DllImport("FileRecordingDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int expGetAvailableImageMarkers(int file, int camera, Int32 type, ref int numberOfMarkers);
        [DllImport("FileRecordingDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int expGetImageMarkerPosition(int file, int camera, Int32 type, int marker, ref long iFrameNr);
        #endregion DLLImports

        // Members
        private bool _lastRecordedFileOpened = false;
        private bool _fileOpened = false;
        private int _maxAnnotationSize = 0;
        private InfoHeader _fileInfoHeader = new InfoHeader();
        private Hashtable _fileInfoPanel = new Hashtable();

        private List<FileRecordingControl> _ctrl;                                                    // userControl
        private int _numberOfRecordModules;
        private int _numberOfConnectedDevices;
        private Dictionary<int, ICameraPlugin> _availableDeviceIDs = new Dictionary<int, ICameraPlugin>(); // all available cameras
        private Dictionary<int, int> _internalLink = new Dictionary<int, int>();                     // device mapping
        private List<string> _lastRecordedFiles = new List<string>();

        private long _maxAllocatedMemory = 0;
        private long _defaultMinProcessWorkingSetSize = 0;
        private long _defaultMaxProcessWorkingSetSize = 0;
        private int _numberOfStopEvents = 0;
        private bool _autoStartActive = false;

        private StringBuilder frameIO = new StringBuilder(256);
        
        /// <summary>
        /// FileRecordingBase constructor.
        /// </summary>
        /// <param name="recModule">RecordingModule object.</param>
        public FileRecordingBase(RecModule recModule)
        {
            InitializeComponent();

            // get the default process working size 
            _defaultMinProcessWorkingSetSize = Process.GetCurrentProcess().MinWorkingSet.ToInt64();
            _defaultMaxProcessWorkingSetSize = Process.GetCurrentProcess().MaxWorkingSet.ToInt64();

            _numberOfConnectedDevices = 0;

            // Reading configuration
            // Note: FileRecording has to be equal to FrameGrabber!!!
            bool debug = Convert.ToBoolean(Application.Current.Properties["DebugMode"]);
            _numberOfRecordModules = 0;
            _ctrl = new List<FileRecordingControl>();

            if ((int)Application.Current.Properties["OperationMode"] >= 1)
            {
                String path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\" + (String)Application.Current.Properties["AppTitle"] + "\\FFileCfg.xml";
                String directoryName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
                Uri appDirectory = new Uri(directoryName);
                bool status;
                bool numberOfGrabbersSpecified = false;
                string value = "";

                if (XMLHelper.XMLHelper.openDocument(path, XMLHelper.XMLHelper.OpenMethod.READ) == 0)
                {
                    if (XMLHelper.XMLHelper.getElement("FFile", "NumberOfGrabbers", ref value) == 0)
                    {
                        numberOfGrabbersSpecified = true;
                        try
                        {
                            _numberOfRecordModules = System.Convert.ToInt32(value);
                        }
                        catch (Exception)
                        {
                            // A NumberOfGrabbers value that cannot be parsed falls back to a
                            // single channel instead of failing.
                            _numberOfRecordModules = 1;
                        }
                    }
                    else
                    {
                        numberOfGrabbersSpecified = false;
                        _numberOfRecordModules = 1;
                    }
                }
                else
                {
                    // Without a readable configuration file no channel is created, so all later
                    // per-channel calls find no controls.
                    _numberOfRecordModules = 0;
                }

                //determine max required memory
                for (int i = 0; i < _numberOfRecordModules; i++)
                {
                    UInt32 recSize = 0;
                    UInt32 numberOfBuffers = 0;
                    UInt32 bufferSize = 0;
                    UInt32 grabberID = 0;
                    string directory = "";
                    status = true;

                    try
                    {
                        // check for valid licence
                        String licencePath = appDirectory.LocalPath + "\\licence.txt";
                        
                        // check if file exists
                        if (!File.Exists(licencePath))
                            throw new ArgumentException(licencePath + " not found");

                        // check for valid licence
                        int ok = 0;
                        ok = expGetRecordParam(ref recSize, i, licencePath);

                        // unvalid licence
                        if (ok != 0)
                            throw new ArgumentException(licencePath + " is invalid");

                        // The document is reopened on each pass because the licence call runs
                        // between reads; any failure skips only this channel and shows a message
                        // box.
                        ok = XMLHelper.XMLHelper.openDocument(path, XMLHelper.XMLHelper.OpenMethod.READ);
                        if (ok != 0)
                            throw new ArgumentException(path + " not found or is invalid");

                        String strBuffers = "";
                        String strBufferSize = "";
                        String strDirectory = "";
                        String strGrabberID = "";

                        // With a single channel and no NumberOfGrabbers entry, the unsuffixed keys
                        // such as "Buffers" are read; once NumberOfGrabbers is given, every
                        // channel, including the first, uses suffixed keys such as "Buffers0".
                        if (i == 0)
                        {
                            if (!numberOfGrabbersSpecified)
                            {
                                strBuffers = "Buffers";
                                strBufferSize = "BufferSize";
                                strDirectory = "Directory";
                                strGrabberID = "Grabber";
                            }
                            else
                            {
                                strBuffers = "Buffers" + i.ToString();
                                strBufferSize = "BufferSize" + i.ToString();
                                strDirectory = "Directory" + i.ToString();
                                strGrabberID = "Grabber" + i.ToString();
                            }
                        }
                        else
                        {
                            strBuffers = "Buffers" + i.ToString();
                            strBufferSize = "BufferSize" + i.ToString();
                            strDirectory = "Directory" + i.ToString();
                            strGrabberID = "Grabber" + i.ToString();
                        }

                        // check for valid number of buffers
                        ok = XMLHelper.XMLHelper.getElement("FFile", strBuffers, ref value);
                        if (ok != 0)
                            throw new ArgumentException(path + ", chapter FFile, Parameter " + strBuffers + " is missing");
                        numberOfBuffers = Convert.ToUInt32(value);

                        // check for valid buffer size
                        ok = XMLHelper.XMLHelper.getElement("FFile", strBufferSize, ref value);
                        if (ok != 0)
                            throw new ArgumentException(path + ", chapter FFile, Parameter " + strBufferSize + " is missing");
                        bufferSize = Convert.ToUInt32(value);

                        // check for default directory
                        ok = XMLHelper.XMLHelper.getElement("FFile", strDirectory, ref value);
                        if (ok != 0)
                            throw new ArgumentException(path + ", chapter FFile, Parameter " + strDirectory + " is missing");
                        directory = value;

                        // A grabber id is read only when several channels exist; with one channel
                        // grabberID stays 0 and the device is linked to control 0 without
                        // matching.
                        if (_numberOfRecordModules > 1)
                        {
                            // check for grabber id
                            ok = XMLHelper.XMLHelper.getElement("FFile", strGrabberID, ref value);
                            if (ok != 0)
                                throw new ArgumentException(path + ", chapter FFile, Parameter " + strGrabberID + " is missing");
                            grabberID = Convert.ToUInt32(value);
                        }

                        // Total buffer memory across all channels, used later to size the working
                        // set; for example 400 buffers of 4194304 bytes add 1677721600 bytes.
                        _maxAllocatedMemory += ((long)numberOfBuffers * bufferSize);
                    }
                    catch (Exception e)
                    {
                        status = false;
                        System.Windows.MessageBox.Show("Error: " + e.Message, "Error",
                            MessageBoxButton.OK, MessageBoxImage.Error);
                    }

                    // A control is created only for channels whose licence and settings all
                    // succeeded, so _ctrl may hold fewer entries than _numberOfRecordModules and
                    // its indices need not match the configured channel numbers.
                    if (status)
                    {
                        // create a new FileRecordingControl
                        FileRecordingControl ctrl = new FileRecordingControl(this, recModule, directory,
                            recSize, bufferSize, numberOfBuffers, debug, grabberID);
                        ctrl.disableUIControl += new EventHandler<RecordingModule.DisableArgs>(ctrl_disableUIControl);
                        ctrl.stop += new EventHandler<StopEventArgs>(ctrl_stop);
                        ctrl.invalidateCurrentRecordMedium += new EventHandler<EventArgs>(ctrl_invalidateCurrentRecordMedium);
                        mainGD.Children.Add(ctrl);
                        _ctrl.Add(ctrl);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the user interface active.
        /// </summary>
        /// <param name="value">true:enabled, false:disabled</param>
        public void enableUserControl(bool value)
        {
            mainGD.IsEnabled = value;
        }

        /// <summary>
        /// Gets the userControl.
        /// </summary>
        /// <returns>userControl object.</returns>
        public System.Windows.Controls.UserControl getUserControl()
        {
            return this;
        }

        /// <summary>
        /// InvalidateCurrentRecordMedium control event handler.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">EventArgs object.</param>
        void ctrl_invalidateCurrentRecordMedium(object sender, EventArgs e)
        {
            invalidateCurrentRecordMedium(sender, e);
        }

        /// <summary>
        /// Stop control event handler.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">StopEventArgs object.</param>
        void ctrl_stop(object sender, StopEventArgs e)
        {
            this._numberOfStopEvents++;

            // A restart request from any single channel is latched, so the combined stop event
            // asks for a restart if at least one channel did.
            if (e._restart)
                this._autoStartActive = true;

            // The aggregated stop event is raised only once every linked channel has reported;
            // _numberOfStopEvents is reset in startRecording, so counts never carry over between
            // runs.
            if (this._numberOfStopEvents == this._internalLink.Count)
            {
                // The event args of the last reporting channel are reused, with the restart flag
                // overwritten by the latched value from all channels.
                e._restart = this._autoStartActive;
                stop(sender, e);
            }
        }

        /// <summary>
        /// disableUIControl control event handler.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">DisableArgs object.</param>
        void ctrl_disableUIControl(object sender, DisableArgs e)
        {
            disableUIControl(sender, e);
        }

        /// <summary>
        /// Updates record time depends.
        /// </summary>
        /// <param name="args">RecordTimeDependsArgs object.</param>
        public void updateRecordTimeDepends(RecordTimeDependsArgs args)
        {
            if (_numberOfRecordModules == 1)
            {
                if (_ctrl.Count >= 1)
                {
                    _ctrl[0].updateRecordTimeDepends(args);
                }
            }
            else
            {
                for (int i = 0; i < _ctrl.Count; i++)
                {
                    if (_ctrl[i].getInternalID() == args.deviceID)
                    {
                        _ctrl[i].updateRecordTimeDepends(args);
                    }
                }
            }
        }

        /// <summary>
        /// Updates user interface.
        /// </summary>
        /// <param name="args">DeviceInfoArgs object.</param>
        public void updateUserInterface(DeviceInfoArgs args)
        {
            for (int i = 0; i < _ctrl.Count; i++)
            {
                _ctrl[i].Visibility = Visibility.Collapsed;
            }

            if (_numberOfRecordModules == 1)
            {
                if (_ctrl.Count >= 1)
                {
                    _ctrl[0].Visibility = Visibility.Visible;
                    _ctrl[0].InvalidateVisual();
                    return;
                }
            }
            else
            {
                for (int i = 0; i < _ctrl.Count; i++)
                {
                    if (_ctrl[i].getInternalID() == args.deviceID)
                    {
                        _ctrl[i].Visibility = Visibility.Visible;
                        _ctrl[i].InvalidateVisual();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the maximum allowed record channels.
        /// </summary>
        /// <returns>Number of record modules.</returns>
        public int getMaximumAllowedNumberOfDevices()
        {
            return _numberOfRecordModules;
        }

        /// <summary>
        /// Adds a new camera plugin to the record modules.
        /// </summary>
        /// <param name="plugin">CameraPlugin object.</param>
        public void addRecordingDevice(ICameraPlugin plugin)
        {
            try
            {
                if (_numberOfRecordModules <= 0)
                    return;

                if (1 == _numberOfRecordModules)
                {
                    // In single-channel mode position 0 is always mapped to control 0; a second
                    // add call throws on the duplicate key and is swallowed by the catch below.
                    _internalLink.Add(0, 0);
                    _ctrl[0].addRecordingDevice(plugin);
                    _numberOfConnectedDevices++;
                }
                else
                {
                    // get the grabberID
                    CameraInformation camInfo = new CameraInformation();
                    plugin.getCameraInformation(ref camInfo);

                    // find control
                    for (int i = 0; i < _ctrl.Count; i++)
                    {
                        // In multi-channel mode a device is linked only to the control whose
                        // internal id equals the camera's grabber serial; a device without a match
                        // is silently not added.
                        if (_ctrl[i].getInternalID() == Convert.ToUInt32(camInfo.m_serialGrabber))
                        {
                            // _internalLink maps a consecutive device position to the index of its
                            // control in _ctrl; all position-based methods go through this map.
                            _internalLink.Add(_numberOfConnectedDevices, i);
                            _ctrl[i].addRecordingDevice(plugin);
                            _numberOfConnectedDevices++;
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("{0} Exception caught.", e);
            }

        }

        /// <summary>
        /// Removes a camera plugin from the record module.
        /// </summary>
        /// <param name="plugin">CameraPlugin object.</param>
        public void removeRecordingDevice(ICameraPlugin plugin)
        {
        }

        /// <summary>
        /// Returns the number of devices.
        /// </summary>
        /// <returns>Number of requested record devices.</returns>
        public int getRecordingDevicesCount()
        {
            return _internalLink.Count;
        }

        /// <summary>
        /// Returns the number of active devices.
        /// </summary>
        /// <returns>Number of active record devices.</returns>
        public int getNumberOfActiveDevices()
        {
            return _internalLink.Count;
        }

        /// <summary>
        /// Returns the camera plugin of an record channel.
        /// </summary>
        /// <param name="position">Record module number.</param>
        /// <returns>Current used CameraPlugin of the selected record module.</returns>
        public ICameraPlugin getRecordingDeviceAtPosition(int position)
        {
            // Unknown positions yield null rather than throwing, so callers can probe positions
            // freely.
            if (!_internalLink.Keys.Contains(position))
            {
                return null;
            }
            return _ctrl[_internalLink[position]].getRecordingDevice();
        }

        /// <summary>
        /// Returns the associated camera plugin deviceID.
        /// </summary>
        /// <param name="position">Record module number.</param>
        /// <returns>deviceID of the used camera plugin.</returns>
        public int getRecordingDeviceID(int position)
        {
            if (!_internalLink.Keys.Contains(position))
            {
                return -1;
            }
            return _ctrl[_internalLink[position]].getRecordingDeviceID();
        }

        /// <summary>
        /// Removes all camera plugins from the record modules.
        /// </summary>
        public void clearAllRecordDevices()
        {
            // Each control is cleared once per linked position, so a control linked several times
            // is cleared several times.
            foreach (int position in _internalLink.Keys)
            {
                _ctrl[_internalLink[position]].clearAllRecordDevices();
            }

            _numberOfConnectedDevices = 0;
            _internalLink.Clear();
        }

        /// <summary>
        /// Returns a live record frame of the selected camera.
        /// </summary>
        /// <param name="camera">Number of record module.</param>
        /// <param name="triggerResult">TriggerResult.</param>
        /// <param name="ioValues">IO values of the image.</param>
        /// <returns>Pointer on image data.</returns>
        public IntPtr getRecordPreviewImage(int camera, ref int triggerResult, ref string ioValues)
        {
            if (!_internalLink.Keys.Contains(camera))
            {
                return IntPtr.Zero;
            }

            return _ctrl[_internalLink[camera]].getRecordPreviewImage(ref triggerResult, ref ioValues);
        }

        /// <summary>
        /// Starts record process for all record modules.
        /// </summary>
        /// <param name="errorDevices">List of record modules with errors. If starting fails -> no recording.</param>
        /// <returns>0 on success.</returns>
        public int startRecording(List<int> errorDevices)
        {
            _numberOfStopEvents = 0;
            _autoStartActive = false;

            if ((this._internalLink.Count > 1))
            {
                // try to increase the minimum and maximum working size
                if (expSetWorkingSetSizeGlobally(this._maxAllocatedMemory + (long)(500 * 1024 * 1024)) != 0)
                {
                    return -1;
                }
            }

            foreach (int position in _internalLink.Keys)
            {
                // Defragmentation runs on every channel before any initialization, so each channel
                // can claim as many buffers as possible before allocation starts.
                _ctrl[_internalLink[position]].runDefragmentation(true, true); // this ensures the most buffers possible
            }

            // One shared timestamp is handed to every channel so all recordings of this run carry
            // the same start time.
            DateTime startTimeStamp = DateTime.Now;

            foreach (int position in _internalLink.Keys)
            {
                // Channels that fail to initialize are recorded in errorDevices and skipped in the
                // start loop below; the remaining channels still record.
                if (_ctrl[_internalLink[position]].initializeRecording(startTimeStamp) != 0) //(start record in thread returns immediatly)
                {
                    errorDevices.Add(position);
                    continue;
                }
            }

            foreach (int position in _internalLink.Keys)
            {
                if (errorDevices.Contains(position))
                    continue;
                if (_ctrl[_internalLink[position]].startRecording() != 0) //(start record in thread returns immediatly)
                {
                    errorDevices.Add(position);
                    continue;
                }
            }

            // The method reports failure only when every active channel failed; partial failure
            // returns 0 with the failed positions listed in errorDevices.
            if (getNumberOfActiveDevices() == errorDevices.Count)
                return -1;

            return 0;
        }

        /// <summary>
        /// Stops record process for all record modules.
        /// </summary>
        /// <param name="mode">RecordStopMode.</param>
        public void stopRecording(RecordStopMode mode)
        {
            // Each channel is stopped on its own task so their stop calls run in parallel, and
            // WaitAll blocks until every one has finished.
            Task[] tasks = new Task[this._internalLink.Keys.Count];
            int cam = 0;
            foreach (int position in _internalLink.Keys)
            {
                // The control is copied into a local inside the loop so each lambda captures its
                // own channel rather than a shared loop variable.
                FileRecordingControl myCtrl = _ctrl[_internalLink[position]];
                tasks[cam] = Task.Factory.StartNew(() =>
                {
                    myCtrl.stopRecording(mode);
                });
                cam++;
            }
            Task.WaitAll(tasks);

            // reset the default allocated memory space
            if ((this._internalLink.Count > 1))
            {
                // Mirrors the raise in startRecording: a negative size resets the process to its
                // default memory use, and only when more than one channel was linked.
                expSetWorkingSetSizeGlobally(-1);
            }
        }

        /// <summary>
        /// Returns the recording state of the selected camera.
        /// </summary>
        /// <param name="camera">Number of record module.</param>
        /// <param name="numberOfImages">Number of recorded images.</param>
        /// <param name="lostFrames">Number of lost frames.</param>
        /// <param name="bufferStatus">Fill degree of memory buffer.</param>
        /// <param name="currentSequence">Current record sequence.</param>
        /// <param name="recordFinished">needed for GPSDaemon support.</param>
        /// <returns>State of the RecordState enumeration type as string.</returns>
        public string getRecordingState(int camera, ref long numberOfImages, ref long lostFrames, ref int bufferStatus, ref int currentSequence, ref bool recordFinished)
        {
            if (!_internalLink.ContainsKey(camera))
            {
                return "";
            }

            return _ctrl[_internalLink[camera]].getRecordingState(ref numberOfImages, ref lostFrames, ref bufferStatus, ref currentSequence, ref recordFinished);
        }

        /// <summary>
        /// Returns the filename of the recorded file.
        /// </summary>
        /// <param name="filenames">Filenames of the recorded files.</param>
        /// <returns>0 on success.</returns>
        public int getLastRecordMedium(List<string> filenames)
        {
            string filename = "";
            foreach (int position in _internalLink.Keys)
            {
                filename = "";
                _ctrl[_internalLink[position]].getLastRecordMedium(ref filename);
                filenames.Add(filename);
            }

            return 0;
        }

        /// <summary>
        /// Returns the RecordSettings infoControl.
        /// </summary>
        /// <param name="args">DeviceInfoArgs object.</param>
        /// <param name="infoHeader">Header userControl.</param>
        /// <param name="infoHeaderHeight">Height of header userControl.</param>
        /// <param name="infoControl">infoPanel userControl.</param>
        /// <param name="infoControlHeight">Height of infoPanel userControl.</param>
        /// <returns>0 on success.</returns>
        public int getInfoControl(DeviceInfoArgs args, ref System.Windows.Controls.UserControl infoHeader, ref int infoHeaderHeight, ref System.Windows.Controls.UserControl infoControl, ref int infoControlHeight)
        {
            if (_fileOpened)
            {
                infoHeaderHeight = 51;
                infoControlHeight = 26;
                infoHeader = _fileInfoHeader;
                createFileInfoControl(args.deviceNumber);

                if (_fileInfoPanel.Contains(args.deviceNumber))
                {
                    InfoPanel ctrl = (InfoPanel)_fileInfoPanel[args.deviceNumber];
                    infoControl = ctrl;
                }
            }
            else
            {
                // display live image UI
                if (_numberOfRecordModules == 1)
                {
                    if (_ctrl.Count >= 1)
                    {
                        _ctrl[0].getRecordSettingsInfoControl(ref infoHeader, ref infoHeaderHeight, ref infoControl, ref infoControlHeight);
                    }
                }
                else
                {
                    for (int i = 0; i < _ctrl.Count; i++)
                    {
                        if (_ctrl[i].getInternalID() == args.deviceID)
                        {
                            _ctrl[i].getRecordSettingsInfoControl(ref infoHeader, ref infoHeaderHeight, ref infoControl, ref infoControlHeight);
                        }
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Opens a record medium.
        /// </summary>
        /// <param name="filenames">Filenames.</param>
        /// <returns>0 on success.</returns>
        public int openRecordMedium(List<string> filenames)
        {
            _lastRecordedFileOpened = false;
            _fileOpened = false;
            _lastRecordedFiles.Clear();

            // open the last recorded file
            if (filenames.Count == 0)
            {
                try
                {
                    List<string> lastfilenames = new List<string>();
                    getLastRecordMedium(lastfilenames);
                    for (int i = 0; i < lastfilenames.Count; i++)
                    {
                        if (File.Exists(lastfilenames[i]))
                        {
                            filenames.Add(lastfilenames[i]);
                            _lastRecordedFiles.Add(lastfilenames[i]);
                        }
                    }
                }
                catch (Exception)
                {
                }

                if (filenames.Count == 0)
                    return 1;

                // This flag alone allows deleteRecordMedium to delete files, so deletion only ever
                // applies to the recording opened this way.
                _lastRecordedFileOpened = true;
            }

            _fileInfoPanel.Clear();

            try
            {
                // check fileformat
                int FILEFORMAT = this.getFileFormat(filenames);
                // All files must share one extension; a mix of .rec and .dat, or any other
                // extension, is rejected before any file is opened.
                if (FILEFORMAT < 0)
                {
                    return -1;
                }

                if (expSetFileReadFormat(FILEFORMAT) != 0)
                {
                    return -1;
                }

                // open the files
                int i = 0;
                while (i < filenames.Count)
                {
                    // Files that fail to open are dropped from the caller's list, so afterwards
                    // filenames holds only the files actually opened.
                    if (expOpenFile(filenames[i]) != 0)
                    {
                        filenames.RemoveAt(i);
                    }
                    else
                    {
                        i++;
                    }
                }

                if (filenames.Count == 0)
                    return -1;

                _fileOpened = true;
                return 0;
            }
            catch (Exception)
            {
                closeRecordMedium();
            }

            return -1;
        }

        /// <summary>
        /// Closes a record medium.
        /// </summary>
        /// <returns>0 on success.</returns>
        public int closeRecordMedium()
        {
            _fileOpened = false;
            return expCloseFile();
        }

        /// <summary>
        /// Deletes a record medium.
        /// </summary>
        /// <returns>0 on success.</returns>
        public int deleteRecordMedium()
        {
            // return if last recorded file is not opened
            if (!_lastRecordedFileOpened)
                return 0;

            try
            {
                // invalidate currentRecordMedium
                invalidateCurrentRecordMedium(null, EventArgs.Empty);

                // delete files
                for (int i = 0; i < _lastRecordedFiles.Count; i++)
                {
                    FileInfo f = new FileInfo(_lastRecordedFiles[i]);
                    // A missing file stops the loop and returns success, leaving later files in
                    // the list undeleted.
                    if (f.Exists == false)
                        return 0;
                    f.Delete();
                }

                for (int i = 0; i < _ctrl.Count; i++)
                {
                    _ctrl[i].updateRecordSpace();
                }
            }
            catch (Exception)
            {
                // Free record space is refreshed even when deletion throws, and the method still
                // returns 0.
                for (int i = 0; i < _ctrl.Count; i++)
                {
                    _ctrl[i].updateRecordSpace();
                }
                return 0;
            }

            return 0;
        }

        /// <summary>
        /// Returns an external image frame.
        /// </summary>
        /// <param name="iFrameNr">Number of frame.</param>
        /// <param name="sequence">Selected sequence.</param>
        /// <param name="timeStampInMS">Timestamp of the frame.</param>
        /// <param name="ioValues">IO values of the image.</param>
        /// <param name="masterCamera">Selected camera for synchronization.</param>
        /// <param name="synchronize">Synchronize cameras.</param>
        /// <returns>Pointer on image data.</returns>
        public IntPtr getFramePointer(Int64 iFrameNr, ref int sequence, ref double timeStampInMS, ref string ioValues, int masterCamera, bool synchronize)
        {
            // Negative frame numbers return a null pointer without calling into the DLL.
            if (iFrameNr < 0)
            {
                return IntPtr.Zero;
            }

            // masterCamera is passed as the file index and 0 as the camera, and frameIO is a
            // shared 256-character buffer, so ioValues is only read right after the call.
            IntPtr ptr = expGetFramePtr(masterCamera, iFrameNr, ref sequence, ref timeStampInMS, frameIO, 0, synchronize);
            ioValues = frameIO.ToString();

            return ptr;
        }

        /// <summary>
        /// Returns a synchronized image frame.
        /// </summary>
        /// <param name="camera">Number of the record module.</param>
        /// <param name="frameNumber">Current image number.</param>
        /// <param name="offset">Shifts synchronized images.</param>
        /// <param name="sequence">Current record sequence.</param>
        /// <param name="timeStampInMS">Timestamp of the frame.</param>
        /// <param name="ioValues">IO Values of the image.</param>
        /// <returns>Pointer of synchronized image.</returns>
        public IntPtr getSyncFramePtr(int camera, ref Int64 frameNumber, Int64 offset, ref int sequence, ref double timeStampInMS, ref string ioValues)
        {
            Int64 myFrameNumber = 0;
            // The synchronized frame number is produced by the DLL and returned through
            // frameNumber; the incoming value of frameNumber is not used.
            IntPtr ptr = expGetSynchronizedFramePtr(camera, 0, ref myFrameNumber, offset, ref sequence, ref timeStampInMS, frameIO);
            frameNumber = myFrameNumber;
            ioValues = frameIO.ToString();

            return ptr;
        }

        /// <summary>
        /// Returns the number of cameras of the record medium.
        /// </summary>
        /// <returns>Number of cameras of the record medium.</returns>
        public int getRecordCameraCount()
        {
            int numFiles = expGetOpenedFileCount();
            int numCameras = 0;
            // Cameras are summed across all opened files, so the result can exceed the number of
            // files.
            for (int i = 0; i < numFiles; ++i)
            {
                numCameras += expGetRecordedCameraCount(i);
            }

            return numCameras;
        }

        /// <summary>
        /// Returns the recorded record informations.
        /// </summary>
        /// <param name="camera">Number of record module.</param>
        /// <param name="recordInfo">RecordInformation object.</param>
        /// <returns>0 on success.</returns>
        public int getRecordInformation(int camera, ref RecordInformation recordInfo)
        {
            if (_lastRecordedFileOpened)
            {
                //sometimes after recording from FrameGrabberGui, xml file has been not read correctly, so it takes the position instead
                if (getRecordingDeviceID(camera) != -1)
                    recordInfo.pluginID = getRecordingDeviceID(camera);
                else
                    recordInfo.pluginID = camera;
            }
            else
            {
                recordInfo.pluginID = camera;
            }

            RecordInformationInterop recInfo = new RecordInformationInterop();
            expGetRecordedFileInfo(camera, 0, ref recInfo);

            recordInfo.source = recInfo.filePath;
            recordInfo.imageOffsetX = recInfo.devInfo.offsetX;
            recordInfo.imageOffsetY = recInfo.devInfo.offsetY;
            recordInfo.imageWidth = recInfo.devInfo.imageWidth;
            recordInfo.imageHeight = recInfo.devInfo.imageHeight;

            // ImageBLITZ counts as enabled when any of its four region values is non-zero; an
            // all-zero region leaves the flag untouched.
            if ((recInfo.devInfo.ibOffsetX != 0) || (recInfo.devInfo.ibOffsetY != 0) || (recInfo.devInfo.ibWidth != 0) || (recInfo.devInfo.ibHeight != 0))
            {
                recordInfo.imageBLITZ.enabled = true;
                recordInfo.imageBLITZ.offsetX = recInfo.devInfo.ibOffsetX;
                recordInfo.imageBLITZ.offsetY = recInfo.devInfo.ibOffsetY;
                recordInfo.imageBLITZ.sizeX = recInfo.devInfo.ibWidth;
                recordInfo.imageBLITZ.sizeY = recInfo.devInfo.ibHeight;
            }

            recordInfo.irigBEnabled = (recInfo.devInfo.irigAvailable == 1) ? true : false;
            recordInfo.mdiosEnabled = (recInfo.devInfo.mdiosAvailable == 1) ? true : false;
            recordInfo.triggerTickCountFrequency = recInfo.triggerTickCountFrequency;
            recordInfo.framerate = recInfo.devInfo.framerate;
            recordInfo.shuttertime = recInfo.devInfo.shuttertime;
            recordInfo.format.format = (ImageFormats.ImageType)recInfo.devInfo.format;

            if (recInfo.devInfo.mode == 0)
            {
                recordInfo.format.quadModeEnabled = false;
            }
            else
            {
                recordInfo.format.quadModeEnabled = true;
            }

            recordInfo.numberOfImages = recInfo.recFrames;
            recordInfo.triggerOnFrame = recInfo.triggerOnFrame;
            recordInfo.timeStampTrigger = recInfo.triggerTimestampInMS;
            recordInfo.triggerTickCount = recInfo.triggerTickCount;
            recordInfo.timerBasis = recInfo.timerBasis_µs;
            recordInfo.numberOfSequences = recInfo.recSequences;
            recordInfo.model = recInfo.devInfo.cameraModel;
            recordInfo.manufacturer = recInfo.devInfo.cameraManufacturer;
            recordInfo.cameraName = recInfo.devInfo.cameraName;
            recordInfo.recordStartTime = recInfo.startTime;
            recordInfo.serialnumber = recInfo.devInfo.serial;
            recordInfo.firmware = recInfo.devInfo.firmware;
            recordInfo.bayerInfo.bayerRed = recInfo.devInfo.bayerRed;
            recordInfo.bayerInfo.bayerGreen = recInfo.devInfo.bayerGreen;
            recordInfo.bayerInfo.bayerBlue = recInfo.devInfo.bayerBlue;
            recordInfo.gammaInfo.gammaRed = recInfo.devInfo.gammaRed;
            recordInfo.gammaInfo.gammaGreen = recInfo.devInfo.gammaGreen;
            recordInfo.gammaInfo.gammaBlue = recInfo.devInfo.gammaBlue;
            recordInfo.analogConverterInfo.m_IOsAvailable = true;
            recordInfo.analogConverterInfo.m_AnalogConverterA = recInfo.devInfo.analogConverterA;
            recordInfo.analogConverterInfo.m_AnalogConverterB = recInfo.devInfo.analogConverterB;
            recordInfo.analogConverterInfo.m_AnalogConverterUnit = recInfo.devInfo.analogConverterUnit;
            recordInfo.analogConverterInfo.m_AnalogConverterFormat = recInfo.devInfo.analogConverterFormat;
            recordInfo.information = recInfo.information;
            recordInfo.maxInformationSize = recInfo.maxInformationTextSize;
            recordInfo.recordSizeInMByte = recInfo.recordSizeInMByte;
            recordInfo.burstCountModulo = recInfo.burstCountModulo;

            // read markers
            int markerCount = 0;
            // Marker type 0 is read as selected markers and type 1 as trigger markers; both are
            // merged into one list and then sorted by frame position.
            expGetAvailableImageMarkers(camera, 0, 0, ref markerCount);
            if (markerCount > 0)
            {
                Int64 markerFrame = 0;
                for (int j = 0; j < markerCount; j++)
                {
                    expGetImageMarkerPosition(camera, 0, 0, j, ref markerFrame);
                    recordInfo.recordMarkers.Add(new RecordMarker(markerFrame, 0));
                }
            }
            expGetAvailableImageMarkers(camera, 0, 1, ref markerCount);
            if (markerCount > 0)
            {
                Int64 markerFrame = 0;
                for (int j = 0; j < markerCount; j++)
                {
                    expGetImageMarkerPosition(camera, 0, 1, j, ref markerFrame);
                    recordInfo.recordMarkers.Add(new RecordMarker(markerFrame, 1));
                }
            }

            recordInfo.recordMarkers.Sort(compareRecordMarkers);

            // Sequence ranges are built only for recordings with more than one sequence; for sizes
            // 100 and 50 the list becomes 0, 99, 100, 149.
            if (recInfo.recSequences > 1)
            {
                Int64 start = 0;
                Int64 end = 0;

                int result = 0;
                for (int i = 0; i < recInfo.recSequences; i++)
                {
                    Int64 mySize = 0;
                    Int64 myTrig = 0;
                    Double myTim = 0;
                    result = getRecordSequenceInformation(camera, i, ref mySize, ref myTrig, ref myTim);
                    // A failed sequence is skipped without advancing start or end, so later ranges
                    // shift down by the missing sequence's size.
                    if (result != 0)
                    {
                        // failure in sequence -> ignore!
                        continue;
                    }

                    end += mySize;

                    recordInfo.sequenceInfo.Add(new SequenceInfo(mySize, myTrig, myTim, 0));

                    recordInfo.startAndEndFrameInSequence.Add(start);
                    recordInfo.startAndEndFrameInSequence.Add(end - 1);

                    start += mySize;
                }
            }

            return 0;
        }

        /// <summary>
        /// Get information about a sequence.
        /// </summary>
        /// <param name="sequence">Number of sequence.</param>
        /// <param name="frameCount">Last frame number plus one.</param>
        /// <param name="triggerOnFrame">Frame with trigger event.</param>
        /// <param name="triggerTimestampInMS">Trigger timestamp in ms.</param>
        /// <returns>0 on success.</returns>
        public int getRecordSequenceInformation(int camera, int sequence, ref Int64 frameCount, ref Int64 triggerOnFrame, ref Double triggerTimestampInMS)
        {
            int nrOfFrames = 0;
            int trigger = 0;
            // The DLL reports counts as int; they are widened to Int64 for the interface.
            int com = expGetSequenceInfo(camera, 0, sequence, ref nrOfFrames, ref trigger, ref triggerTimestampInMS);
            frameCount = nrOfFrames;
            triggerOnFrame = trigger;
            return com;
        }

        /// <summary>
        /// Checks whether block transfer is supported
        /// </summary>
        /// <param name="camera">Number of record module</param>
        /// <returns>success</returns>
        public bool isBlockTransferSupported(int camera, ref int blockSize, ref int numberOfBuffers)
        {
            // Block transfer is not offered by this module; the block methods below return neutral
            // values.
            blockSize = 0;
            numberOfBuffers = 0;
            return false;
        }

        /// <summary>
        /// Starts the frame block transfer.
        /// </summary>
        /// <param name="camera">Number of record module.</param>
        /// <returns>0 on success.</returns>
        public int startFrameBlockTransfer(int camera)
        {
            return 0;
        }

        /// <summary>
        /// Stops the frame block transfer.
        /// </summary>
        /// <param name="camera">Number of record module.</param>
        /// <returns>0 on success.</returns>
        public int stopFrameBlockTransfer(int camera)
        {
            return 0;
        }

        /// <summary>
        /// Returns a memory block.
        /// </summary>
        /// <param name="camera">Number of record module.</param>
        /// <param name="bufferID">ID of memory buffer.</param>
        /// <param name="sequence">Current sequence.</param>
        /// <param name="startFrame">First frame in block.</param>
        /// <param name="numberOfFrames">Number of frames in block.</param>
        /// <returns>0 on success.</returns>
        public int getFrameBlock(int camera, int bufferID, int sequence, Int64 startFrame, Int64 numberOfFrames)
        {
            return 0;
        }

        /// <summary>
        /// Gets the result of an asynchronous block transfer.
        /// </summary>
        /// <param name="camera">Number of record module.</param>
        /// <param name="bufferID">ID of memory buffer.</param>
        /// <param name="numberOfFrames">Number of frames in block.</param>
        /// <param name="result">Result.</param>
        /// <returns>Pointer to block.</returns>
        public IntPtr getFrameBlockResult(int camera, int bufferID, ref Int64 numberOfFrames, ref int result)
        {
            result = 0;
            numberOfFrames = 0;
            IntPtr ptr = IntPtr.Zero;

            return ptr;
        }

        /// <summary>
        /// Aborts an block transfer.
        /// </summary>
        /// <param name="camera">Number of record module.</param>
        /// <returns>0 on success.</returns>
        public int abortBlockRequest(int camera)
        {
            return 0;
        }

        /// <summary>
        /// Gets information about a received block transfer asynchronously.
        /// </summary>
        /// <param name="camera">Number of record module.</param>
        /// <param name="bufferID">ID of memory buffer.</param>
        /// <param name="frame">Number of frame.</param>
        /// <param name="timeStampInMS">Timestamp of the frame.</param>
        /// <param name="ioValues">IO values of the image.</param>
        /// <returns>0 on success.</returns>
        public int getFrameBlockInfo(int camera, int bufferID, int frame, ref double timeStampInMS, ref string ioValues)
        {
            return 0;
        }

        /// <summary>
        /// Updates annotation of the file header.
        /// </summary>
        /// <param name="camera">Number of the record module.</param>
        /// <param name="value">New annotation.</param>
        /// <returns>0 on success.</returns>
        public int updateAnnotation(int camera, string value)
        {
            expUpdateFileInfo(camera, 0, value);
            return 0;
        }

        /// <summary>
        /// Creates a info control.
        /// </summary>
        /// <param name="camera">Number of record module.</param>
        private void createFileInfoControl(int camera)
        {
            // Info panels are cached per camera in _fileInfoPanel, which openRecordMedium clears
            // so a newly opened recording gets fresh panels.
            if (!_fileInfoPanel.Contains(camera))
            {
                // create                
                _fileInfoPanel.Add(camera, new InfoPanel(camera));
            }

            // Get InfoPanel
            InfoPanel ctrl = (InfoPanel)_fileInfoPanel[camera];

            if (ctrl == null)
            {
                return;
            }

            // Handlers are removed before being added so repeated calls for the same cached panel
            // never subscribe twice.
            ctrl.refreshFileAnnotationClicked -= new EventHandler<ValueArgs>(infoPanel_refreshFileAnnotationClicked);
            ctrl.updateFileAnnotationClicked -= new EventHandler<ValueArgs>(infoPanel_updateFileAnnotationClicked);
            ctrl.imageBLITZOnFileClicked -= new EventHandler<ImageBLITZOnFile>(infoPanel_imageBLITZOnFileClicked);
            ctrl.refreshFileAnnotationClicked += new EventHandler<ValueArgs>(infoPanel_refreshFileAnnotationClicked);
            ctrl.updateFileAnnotationClicked += new EventHandler<ValueArgs>(infoPanel_updateFileAnnotationClicked);
            ctrl.imageBLITZOnFileClicked += new EventHandler<ImageBLITZOnFile>(infoPanel_imageBLITZOnFileClicked);

            // get record information
            RecordInformation recInfo = new RecordInformation();
            getRecordInformation(camera, ref recInfo);
            ctrl.FileSizeLB.Content = recInfo.recordSizeInMByte.ToString() + " [MB]";
            ctrl.FrameCountLB.Content = recInfo.numberOfImages.ToString();

            string imageSizeStr = "";
            if (recInfo.format.quadModeEnabled)
            {
                // In quad mode width and height are both doubled for display; for example 640 x
                // 480 is shown as 1280 x 960 (Q).
                int predictWidth = recInfo.imageWidth * 2;
                imageSizeStr = predictWidth.ToString() + " x " + (recInfo.imageHeight * 2).ToString() + " (Q)";
            }
            else
            {
                imageSizeStr = recInfo.imageWidth.ToString() + " x " + recInfo.imageHeight.ToString();
            }
            ctrl.ImageSizeLB.Content = imageSizeStr;
            ctrl.ShutterLB.Content = (recInfo.shuttertime == 0) ? "Auto" : recInfo.shuttertime.ToString();
            ctrl.FramerateLB.Content = (recInfo.framerate == 0) ? "--" : recInfo.framerate.ToString();
            ctrl.RecordDateLB.Content = recInfo.recordStartTime.ToString();
            ctrl.CameraModelLB.Content = recInfo.model.Replace("MotionBLITZ", "");
            ctrl.CameraModelLB.ToolTip = recInfo.firmware.ToString() + " SN:" + recInfo.serialnumber.ToString();
            ctrl.CameraNameLB.Content = recInfo.cameraName;
            ctrl.CameraNameLB.ToolTip = recInfo.cameraName;
            ctrl.FileAnnotationTB.Text = recInfo.information.ToString();
            _maxAnnotationSize = recInfo.maxInformationSize;
            ctrl.FileAnnotationTB.MaxLength = recInfo.maxInformationSize;

            ctrl.AnnotationSP.Visibility = Visibility.Visible;
            ctrl.FileIDLB.Content = camera;

            // bind column sizes
            // bindings for infopanel (camera states)
            Binding _bindFileAcquisitionCountWidth = new Binding("ActualWidth");
            _bindFileAcquisitionCountWidth.Source = _fileInfoHeader.FileCountLB;
            ctrl.FrameCountLB.SetBinding(FrameworkElement.WidthProperty, _bindFileAcquisitionCountWidth);

            Binding _bindFileSizeWidth = new Binding("ActualWidth");
            _bindFileSizeWidth.Source = _fileInfoHeader.FileSizeLB;
            ctrl.FileSizeLB.SetBinding(FrameworkElement.WidthProperty, _bindFileSizeWidth);

            Binding _bindFileImageSizeWidth = new Binding("ActualWidth");
            _bindFileImageSizeWidth.Source = _fileInfoHeader.FileImageSizeLB;
            ctrl.ImageSizeLB.SetBinding(FrameworkElement.WidthProperty, _bindFileImageSizeWidth);

            Binding _bindFileShutterWidth = new Binding("ActualWidth");
            _bindFileShutterWidth.Source = _fileInfoHeader.FileShutterLB;
            ctrl.ShutterLB.SetBinding(FrameworkElement.WidthProperty, _bindFileShutterWidth);

            Binding _bindFileFramerateWidth = new Binding("ActualWidth");
            _bindFileFramerateWidth.Source = _fileInfoHeader.FileFramerateLB;
            ctrl.FramerateLB.SetBinding(FrameworkElement.WidthProperty, _bindFileFramerateWidth);

            Binding _bindFileRecordDateWidth = new Binding("ActualWidth");
            _bindFileRecordDateWidth.Source = _fileInfoHeader.FileRecordDateLB;
            ctrl.RecordDateLB.SetBinding(FrameworkElement.WidthProperty, _bindFileRecordDateWidth);

            Binding _bindFileCameraModelWidth = new Binding("ActualWidth");
            _bindFileCameraModelWidth.Source = _fileInfoHeader.FileCameraModelLB;
            ctrl.CameraModelLB.SetBinding(FrameworkElement.WidthProperty, _bindFileCameraModelWidth);

            Binding _bindFileCameraNameWidth = new Binding("ActualWidth");
            _bindFileCameraNameWidth.Source = _fileInfoHeader.FileCameraNameLB;
            ctrl.CameraNameLB.SetBinding(FrameworkElement.WidthProperty, _bindFileCameraNameWidth);

            Binding _bindFileCameraIDWidth = new Binding("ActualWidth");
            _bindFileCameraIDWidth.Source = _fileInfoHeader.FileIDLB;
            ctrl.FileIDLB.SetBinding(FrameworkElement.WidthProperty, _bindFileCameraIDWidth);

            Binding _bindFileAnnotationWidth = new Binding("ActualWidth");
            _bindFileAnnotationWidth.Source = _fileInfoHeader.FileAnnotationLB;
            ctrl.ReadFileAnnotationBtn.SetBinding(FrameworkElement.WidthProperty, _bindFileAnnotationWidth);

            Binding _bindFileIBlitzWidth = new Binding("ActualWidth");
            _bindFileIBlitzWidth.Source = _fileInfoHeader.FileImageBLITZLB;
            ctrl.ImageBLITZCB.SetBinding(FrameworkElement.WidthProperty, _bindFileIBlitzWidth);

            // The header's ImageBLITZ column is hidden first and shown again below if any cached
            // panel shows it.
            _fileInfoHeader.IBLITZSP.Visibility = Visibility.Collapsed;

            if (recInfo.imageBLITZ.enabled)
                ctrl.IBLITZSP.Visibility = Visibility.Visible;
            else
                ctrl.IBLITZSP.Visibility = Visibility.Collapsed;

            for (int i = 0; i < _fileInfoPanel.Count; i++)
            {
                // Panels are looked up with keys 0 to Count-1, which assumes camera numbers are
                // consecutive from 0.
                InfoPanel info = (InfoPanel)_fileInfoPanel[i];
                if (info.IBLITZSP.Visibility == Visibility.Visible)
                    _fileInfoHeader.IBLITZSP.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// ImageBLITZOnFileClicked event handler
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">ImageBLITZOnFile object</param>
        private void infoPanel_imageBLITZOnFileClicked(object sender, ImageBLITZOnFile e)
        {
            if (_fileInfoPanel.Contains(e._file))
            {
                showImageBLITZOnFile(null, e);
            }
        }

        /// <summary>
        /// UpdateFileAnnotationClicked event handler.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">ValueArgs object.</param>
        private void infoPanel_updateFileAnnotationClicked(object sender, ValueArgs e)
        {
            if (_fileInfoPanel.Contains((int)e._value))
            {
                // The user must confirm before the stored annotation is overwritten; answering No
                // leaves the file unchanged.
                MessageBoxResult dialog = MessageBox.Show((string)Application.Current.FindResource("Dict_RecordingMsgBox_OVERWRITE_FILE_ANNOTATION"), "", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (dialog == MessageBoxResult.No)
                {
                    return;
                }

                InfoPanel ctrl = (InfoPanel)_fileInfoPanel[(int)e._value];
                if (ctrl == null)
                {
                    return;
                }

                string tmp = ctrl.FileAnnotationTB.Text;

                // The annotation is cut to the maximum size reported by the file header before it
                // is written back; for example a limit of 10 keeps the first 10 characters.
                if (tmp.Length > _maxAnnotationSize)
                {
                    tmp = tmp.Substring(0, _maxAnnotationSize);
                }

                ctrl.FileAnnotationTB.Text = tmp;

                updateAnnotation((int)e._value, tmp);
            }
        }

        /// <summary>
        /// RefreshFileAnnotationClicked event handler.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">ValueArgs object.</param>
        private void infoPanel_refreshFileAnnotationClicked(object sender, ValueArgs e)
        {
            if (_fileInfoPanel.Contains((int)e._value))
            {
                RecordInformation recordInfo = new RecordInformation();
                getRecordInformation((int)e._value, ref recordInfo);

                InfoPanel ctrl = (InfoPanel)_fileInfoPanel[(int)e._value];
                if (ctrl == null)
                {
                    return;
                }

                // Refresh rereads the header from the file, discarding any unsaved edits in the
                // text box.
                ctrl.FileAnnotationTB.Text = recordInfo.information;
            }
        }

        /// <summary>
        /// Checks file format
        /// </summary>
        /// <param name="filenames">List of files</param>
        /// <returns>id of file format, -1 on error</returns>
        private int getFileFormat(List<string> filenames)
        {
            if (filenames.Count == 0)
                return -1;

            int ret = 0;

            if (filenames[0].ToLower().EndsWith(".rec"))
            {
                ret = 1;

                foreach (string filename in filenames)
                {
                    if (ret == 0)
                    {
                        if (!filename.ToLower().EndsWith(".dat"))
                            return -1;
                    }
                    else if (ret == 1)
                    {
                        if (!filename.ToLower().EndsWith(".rec"))
                            return -1;
                    }
                    else
                    {
                        return -1;
                    }
                }
            }
            else if (filenames[0].ToLower().EndsWith(".dat"))
            {
                ret = 0;

                foreach (string filename in filenames)
                {
                    if (ret == 0)
                    {
                        if (!filename.ToLower().EndsWith(".dat"))
                            return -1;
                    }
                    else if (ret == 1)
                    {
                        if (!filename.ToLower().EndsWith(".rec"))
                            return -1;
                    }
                    else
                    {
                        return -1;
                    }
                }
            }
            else
            {
                return -1;
            }

            return ret;
        }

        /// <summary>
        /// Compares record markers upon their position
        /// </summary>
        /// <param name="x">RecordMarker object</param>
        /// <param name="y">RecordMarker object</param>
        /// <returns><0 if x is position is smaller than y; 0 if both are same; >0 if x is position is bigger than y</returns>
        public int compareRecordMarkers(PluginInterface.RecordMarker x, PluginInterface.RecordMarker y)
        {
            // Orders markers by ascending frame position for List.Sort; equal positions compare as
            // 0, so their relative order after sorting is not fixed.
            if (x._position < y._position)
                return -1;
            else if (x._position == y._position)
                return 0;

            return 1;
        }

        /// <summary>
        /// Expanded event handler.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">RoutedEventArgs object.</param>
        private void recordEXP_Expanded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender != null)
                {
                    // Scrolling the expanded panel into view is best effort; any failure is
                    // ignored.
                    Expander exp = (Expander)sender;
                    exp.BringIntoView();
                }
            }
            catch (Exception) { }
        }
    }
}
