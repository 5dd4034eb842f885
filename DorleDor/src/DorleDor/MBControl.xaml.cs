/*
 * Lists cameras in cameraLV as CameraItem entries, connects them through PluginServices, and hosts
 * each connected camera's plugin control and the record control. The list methods check
 * Dispatcher.Thread and re-invoke themselves synchronously on the UI thread, so the finder thread
 * started by startDeviceFinder can call them. While connectCamera runs, _pauseHandle is reset to
 * hold the finder back. A connect creates a plugin instance under the lowest free id and stores it
 * on the item; a non-null plugin marks the camera as connected throughout the class. Most user
 * actions are passed on as events rather than handled here. saveStartupConfiguration and
 * loadStartupConfiguration keep the connected cameras in an XML file under AppDataPath between
 * runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using PluginInterface;
using MotionBlitzWpf;

namespace DorleDor
{
    /// <summary>
    /// The camera control panel of the main window: lists the cameras the device finder reports,
    /// connects the selected one through its camera plugin, hosts the plugin's control and the
    /// record control, and holds the display options.
    /// </summary>
    public partial class MBControl : UserControl
    {
        /// <summary>
        /// Docked is the place the main window starts the panel in, the left column. HIDDEN is the
        /// closed panel, which the open button on the drag canvas brings back.
        /// </summary>
        public enum DockState { HIDDEN, LEFT, RIGHT, EXTERNAL, Docked = LEFT }
        /// <summary>
        /// Only stored and reported here; setCurrentWindowState also shows maxMinBtn for every
        /// state but DOCKED.
        /// </summary>
        public enum WindowState { DOCKED, MINIMIZED, MAXIMIZED }

        /// <summary>
        /// Raised by the dockingStateProperty setter only when the value actually changes, with the
        /// old and new states.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<DockState> DockStateChanged;
        /// <summary>
        /// Raised when the header gets a left-button press; the receiver does the moving.
        /// </summary>
        public event EventHandler<EventArgs> moveWindow;
        public event EventHandler<EventArgs> maxMinButtonClicked;
        public event EventHandler<EventArgs> cameraSelectionChanged;
        public event EventHandler<EventArgs> cameraDisconnected;
        public event EventHandler<EventArgs> closeExternalFiles;
        public event EventHandler<EventArgs> InfoParamChanged;
        /// <summary>
        /// Carries the slider's double value as it is, with no rounding.
        /// </summary>
        public event EventHandler<ValueArgs> changedPlaybackSpeed;
        public event EventHandler<ValueArgs> changedLiveSpeed;
        public event EventHandler<ValueArgs> BayerInterpolationChanged;
        public event EventHandler<ConnectionArgs> cameraConnected;
        public event EventHandler<ProfileArgs> profileLoadSaveHandler;
        public event EventHandler<BooleanArgs> connectionProcessRunning;
        public event EventHandler<BooleanArgs> startLiveViewOnConnectClicked;
        public event EventHandler<BooleanArgs> loadLastCameraConfigurationClicked;
        public event EventHandler<BooleanArgs> displayInfoLineClicked;
        public event EventHandler<BooleanArgs> showCameraInfoPanelClicked;
        public event EventHandler<BooleanArgs> useLogarithmicSliderClicked;

        // texts for the device finder's message
        public string ERROR_STRING = "";
        /// <summary>
        /// Filled from the resource dictionary in the constructor; it stays empty if that lookup or
        /// any lookup before it throws.
        /// </summary>
        public string WRONG_COMMUNICATION_DLL_ERROR = "";
        string NO_PLUGIN_FOR_CAMERA = "";
        string CANT_CREATE_PLUGIN_INSTANCE = "";
        string CANT_CONNECT_CAMERA = "";
        string CONNECTED_STRING = "";

        /// <summary>
        /// The device finder waits on this handle before each search. It is reset while a camera
        /// is connected, so no search runs beside a connection.
        /// </summary>
        public ManualResetEvent _pauseHandle = new ManualResetEvent(true);

        /// <summary>
        /// Root element for both the write and the read of cameraCfg.xml. If this changes, older
        /// files give an empty Count, and loadStartupConfiguration then connects nothing.
        /// </summary>
        const string STARTUP_ROOT = "StartupConfiguration";

        /// <summary>
        /// Bit i of the info line settings is shown by check box i; the main window's info line
        /// reads the same bits.
        /// </summary>
        static readonly string[] INFO_LINE_KEYS = {
            "Dict_CamCtrl_InfoLine_StartTime",          // 0x01
            "Dict_CamCtrl_InfoLine_Timestamp",          // 0x02
            "Dict_CamCtrl_InfoLine_FrameNumber",        // 0x04
            "Dict_CamCtrl_InfoLine_Model",              // 0x08
            "Dict_CamCtrl_InfoLine_Manufacturer",       // 0x10
            "Dict_CamCtrl_InfoLine_Resolution",         // 0x20
            "Dict_CamCtrl_InfoLine_Framerate",          // 0x40
            "Dict_CamCtrl_InfoLine_Shutter",            // 0x80
            "Dict_CamCtrl_InfoLine_IO",                 // 0x100
            "Dict_CamCtrl_InfoLine_IOField1",           // 0x200
            "Dict_CamCtrl_InfoLine_SoftwareVersion",    // 0x400
            "Dict_CamCtrl_InfoLine_IOField3",           // 0x800
            "Dict_CamCtrl_InfoLine_Name",               // 0x1000
            "Dict_CamCtrl_InfoLine_IOField4" };         // 0x2000

        /// <summary>
        /// A listed camera: what the finder reported, whether the last search found it (detected:
        /// whether any search did), and its plugin and control once connected.
        /// </summary>
        class CameraItem
        {
            /// <summary>
            /// Exactly one of gige and cl is set on every item created here; updateItemText,
            /// connectCamera and the save code take the cl branch whenever gige is null.
            /// </summary>
            public DeviceInfoGIGE gige;
            public DeviceInfoCL cl;
            /// <summary>
            /// setDefaultListState clears this, the Add methods set it again, and checkListState
            /// drops unconnected items still left false.
            /// </summary>
            public bool found;
            /// <summary>
            /// Passed to a GigE plugin's connectCamera. Items read from the start-up file keep
            /// false until a search reports them.
            /// </summary>
            public bool detected;
            /// <summary>
            /// Non-null means connected. connectCamera, checkListState, updateItemText and the id
            /// lookups all use it as that flag.
            /// </summary>
            public ICameraPlugin plugin;
            public UIElement control;
            /// <summary>
            /// Cached display text, compared in updateItemText so the list is only refreshed on a
            /// change.
            /// </summary>
            public string text = "";

            public override string ToString()
            {
                // The ListView shows items through ToString, so this text is what the user sees.
                return text;
            }
        }

        private PluginServices _pluginServices = new PluginServices();
        /// <summary>
        /// Replaced by startDeviceFinder only when no worker exists or the current one reports it
        /// is not running.
        /// </summary>
        private CameraFinderWorker _finderWorker;
        /// <summary>
        /// Starts HIDDEN rather than Docked, so the first assignment of LEFT is a change and raises
        /// DockStateChanged.
        /// </summary>
        private DockState _dockState = DockState.HIDDEN;
        /// <summary>
        /// Holds only LEFT or RIGHT. dockBtn returns an external panel to this side.
        /// </summary>
        private DockState _lastDockSide = DockState.LEFT;
        private WindowState _windowState = WindowState.DOCKED;
        /// <summary>
        /// Bit mask of the info line entries; each check box click sets or clears the one bit held
        /// in its Tag.
        /// </summary>
        private uint _infoLineSettings = 0;
        /// <summary>
        /// Set by connectCamera and used once by loadLastConfiguration, which clears it again.
        /// </summary>
        private string _lastConfigurationFile;

        public MBControl()
        {
            InitializeComponent();

            // One check box per key, with the key's bit in Tag: i = 3 gives 0x08, the Model entry.
            for (int i = 0; i < INFO_LINE_KEYS.Length; i++)
            {
                CheckBox cb = new CheckBox();
                // The cast comes before the shift, so Tag holds a boxed uint. The later
                // (uint)cb.Tag unboxing needs exactly that type and would throw on a boxed int.
                cb.Tag = (uint)1 << i;
                cb.Click += new RoutedEventHandler(infoLineItemCB_Click);
                infoLineCB.Items.Add(cb);
            }

            // A missing text leaves this and the following texts empty.
            try
            {
                ERROR_STRING = (string)Application.Current.FindResource("Dict_MsgBoxError");
                WRONG_COMMUNICATION_DLL_ERROR = (string)Application.Current.FindResource("Dict_CamCtrlMsgBox_WRONG_COMMUNICATION_DLL_ERROR");
                NO_PLUGIN_FOR_CAMERA = (string)Application.Current.FindResource("Dict_CamCtrlMsgBox_NO_PLUGIN_FOR_CAMERA");
                CANT_CREATE_PLUGIN_INSTANCE = (string)Application.Current.FindResource("Dict_CamCtrlMsgBox_CANT_CREATE_PLUGIN_INSTANCE");
                CANT_CONNECT_CAMERA = (string)Application.Current.FindResource("Dict_CamCtrlMsgBox_CANT_CONNECT_CAMERA");
                CONNECTED_STRING = (string)Application.Current.FindResource("Dict_CamCtrl_Connected");
                titleLB.Content = (string)Application.Current.FindResource("Dict_CamCtrl_Title");
                connectBtn.Content = (string)Application.Current.FindResource("Dict_CamCtrl_Connect");
                disconnectBtn.Content = (string)Application.Current.FindResource("Dict_CamCtrl_Disconnect");
                loadProfileBtn.Content = (string)Application.Current.FindResource("Dict_CamCtrl_LoadProfile");
                saveProfileBtn.Content = (string)Application.Current.FindResource("Dict_CamCtrl_SaveProfile");
                startLiveViewCB.Content = (string)Application.Current.FindResource("Dict_CamCtrl_StartLiveViewOnConnect");
                loadLastConfigCB.Content = (string)Application.Current.FindResource("Dict_CamCtrl_LoadLastConfiguration");
                displayInfoLineCB.Content = (string)Application.Current.FindResource("Dict_CamCtrl_DisplayInfoLine");
                infoLineLB.Content = (string)Application.Current.FindResource("Dict_CamCtrl_InfoLine");
                showInfoPanelCB.Content = (string)Application.Current.FindResource("Dict_CamCtrl_ShowCameraInfoPanel");
                logSliderCB.Content = (string)Application.Current.FindResource("Dict_CamCtrl_UseLogarithmicSlider");
                liveSpeedLB.Content = (string)Application.Current.FindResource("Dict_CamCtrl_LiveSpeed");
                playbackSpeedLB.Content = (string)Application.Current.FindResource("Dict_CamCtrl_PlaybackSpeed");
                bayerLB.Content = (string)Application.Current.FindResource("Dict_CamCtrl_BayerInterpolation");
                bayerMode0CBI.Content = (string)Application.Current.FindResource("Dict_CamCtrl_BayerMode0");
                bayerMode1CBI.Content = (string)Application.Current.FindResource("Dict_CamCtrl_BayerMode1");
                bayerMode2CBI.Content = (string)Application.Current.FindResource("Dict_CamCtrl_BayerMode2");
                languageLB.Content = (string)Application.Current.FindResource("Dict_CamCtrl_Language");
                // Labels the check boxes created above; this runs only if every earlier lookup
                // succeeded.
                for (int i = 0; i < INFO_LINE_KEYS.Length; i++)
                {
                    ((CheckBox)infoLineCB.Items[i]).Content = (string)Application.Current.FindResource(INFO_LINE_KEYS[i]);
                }
            }
            catch (Exception) { }
        }

        #region dock and window state

        public DockState dockingStateProperty
        {
            get
            {
                return _dockState;
            }
            set
            {
                // Setting the current value again is ignored, so no event is raised for a
                // non-change.
                if (value == _dockState)
                    return;

                DockState oldValue = _dockState;
                _dockState = value;
                // HIDDEN and EXTERNAL are not recorded, so _lastDockSide always names a real side.
                if (value == DockState.LEFT || value == DockState.RIGHT)
                {
                    _lastDockSide = value;
                }
                // Raised after the fields are updated, so handlers that read dockingStateProperty
                // see the new state.
                if (DockStateChanged != null) DockStateChanged(this, new RoutedPropertyChangedEventArgs<DockState>(oldValue, value));
            }
        }

        /// <summary>
        /// true: the panel is docked and its button takes it out into a window, the side button
        /// moves it to the other side; false: the button docks it again on the side it came from.
        /// </summary>
        public void setDockIcon(bool docked)
        {
            dockBtn.Content = docked ? "⇱" : "⇲";
            // The side button exists only while docked; in the other states dockSideBtn_Click
            // would send the panel to LEFT.
            dockSideBtn.Visibility = docked ? Visibility.Visible : Visibility.Collapsed;
        }

        public WindowState getCurrentWindowState()
        {
            return _windowState;
        }

        public void setCurrentWindowState(WindowState state)
        {
            _windowState = state;
            // maxMinBtn is hidden while docked and shown for MINIMIZED and MAXIMIZED.
            maxMinBtn.Visibility = (state == WindowState.DOCKED) ? Visibility.Collapsed : Visibility.Visible;
        }

        private void dockBtn_Click(object sender, RoutedEventArgs e)
        {
            // Any state other than EXTERNAL goes out to EXTERNAL, HIDDEN included. EXTERNAL goes
            // back to the last side: LEFT → EXTERNAL → LEFT.
            dockingStateProperty = (_dockState != DockState.EXTERNAL) ? DockState.EXTERNAL : _lastDockSide;
        }

        private void dockSideBtn_Click(object sender, RoutedEventArgs e)
        {
            // LEFT becomes RIGHT; every other state, RIGHT included, becomes LEFT.
            dockingStateProperty = (_dockState == DockState.LEFT) ? DockState.RIGHT : DockState.LEFT;
        }

        private void hideBtn_Click(object sender, RoutedEventArgs e)
        {
            // _lastDockSide is left as it is, so a later dockBtn click from EXTERNAL still returns
            // to the same side.
            dockingStateProperty = DockState.HIDDEN;
        }

        private void maxMinBtn_Click(object sender, RoutedEventArgs e)
        {
            if (maxMinButtonClicked != null) maxMinButtonClicked(this, EventArgs.Empty);
        }

        private void headerGD_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (moveWindow != null) moveWindow(this, EventArgs.Empty);
        }

        #endregion

        #region plugins and device finder

        /// <summary>
        /// Returns 0 when at least one camera plugin was found in the folder, else -1.
        /// </summary>
        public int findAllAvailablePlugins(string path)
        {
            // Fails both when FindPlugins reports an error (non-zero) and when it succeeds but
            // registers no plugin.
            if (_pluginServices.FindPlugins(path) != 0 || _pluginServices._availablePluginsHash.Count == 0)
            {
                return -1;
            }
            return 0;
        }

        public void startDeviceFinder()
        {
            // Allows only one running worker; a new one is made only after the old one reports it
            // has stopped.
            if (_finderWorker != null && _finderWorker.isRunning())
                return;

            _finderWorker = new CameraFinderWorker(this);
            Thread finderThread = new Thread(new ThreadStart(_finderWorker.DoWork));
            // A background thread does not keep the process alive once the UI has closed.
            finderThread.IsBackground = true;
            finderThread.Start();
        }

        /// <summary>
        /// Does not wait for the thread: it may be waiting for the UI thread to take its results.
        /// </summary>
        public void stopDeviceFinder()
        {
            if (_finderWorker != null)
            {
                _finderWorker.requestStop();
                // Setting the handle wakes a worker that is blocked on it during a connect, so it
                // can see the stop request.
                _pauseHandle.Set();
            }
        }

        public void deleteAllPluginInstances()
        {
            _pluginServices.deleteAllPluginInstances();
        }

        public void deletePluginInstances(int pluginId)
        {
            _pluginServices.deletePluginInstance(pluginId);
        }

        public void setDefaultListState()
        {
            // Invoke is synchronous, so the calling thread waits until the UI thread has finished
            // the update.
            if (Dispatcher.Thread != Thread.CurrentThread)
            {
                Dispatcher.Invoke(new Action(setDefaultListState));
                return;
            }

            // The first of three steps per search: clear found here, let the Add calls set it
            // again, then checkListState removes the rest.
            foreach (CameraItem item in cameraLV.Items)
            {
                item.found = false;
            }
        }

        public void AddGIGECameraToList(DeviceInfoGIGE camera)
        {
            if (Dispatcher.Thread != Thread.CurrentThread)
            {
                Dispatcher.Invoke(new Action<DeviceInfoGIGE>(AddGIGECameraToList), camera);
                return;
            }

            foreach (CameraItem item in cameraLV.Items)
            {
                // GigE cameras are matched by camera MAC address, so a camera with a new IP stays
                // the same list entry.
                if (item.gige != null && item.gige.macCAM == camera.macCAM)
                {
                    // a connected camera keeps the data it was connected with
                    if (item.plugin == null) item.gige = camera;
                    // Recomputes the text, for example after a new IP address or user name arrives
                    // for an unconnected camera.
                    updateItemText(item);
                    item.found = true;
                    item.detected = true;
                    return;
                }
            }
            // A camera not yet listed becomes a new entry that is marked found and detected.
            CameraItem newItem = new CameraItem();
            newItem.gige = camera;
            newItem.found = true;
            newItem.detected = true;
            addItem(newItem);
        }

        public void AddCLCameraToList(DeviceInfoCL camera)
        {
            if (Dispatcher.Thread != Thread.CurrentThread)
            {
                Dispatcher.Invoke(new Action<DeviceInfoCL>(AddCLCameraToList), camera);
                return;
            }

            foreach (CameraItem item in cameraLV.Items)
            {
                // Camera Link cameras are matched by the card and port pair.
                if (item.cl != null && item.cl.cardID == camera.cardID && item.cl.portID == camera.portID)
                {
                    if (item.plugin == null) item.cl = camera;
                    updateItemText(item);
                    item.found = true;
                    item.detected = true;
                    return;
                }
            }
            CameraItem newItem = new CameraItem();
            newItem.cl = camera;
            newItem.found = true;
            newItem.detected = true;
            addItem(newItem);
        }

        /// <summary>
        /// Removes the cameras the last search did not find, unless they are connected.
        /// </summary>
        public void checkListState()
        {
            if (Dispatcher.Thread != Thread.CurrentThread)
            {
                Dispatcher.Invoke(new Action(checkListState));
                return;
            }

            List<CameraItem> lost = new List<CameraItem>();
            foreach (CameraItem item in cameraLV.Items)
            {
                // Connected cameras stay listed even when the search missed them.
                if (!item.found && item.plugin == null) lost.Add(item);
            }
            // Removal happens in a second loop because Items cannot change while it is being
            // enumerated.
            foreach (CameraItem item in lost)
            {
                cameraLV.Items.Remove(item);
            }
        }

        private void addItem(CameraItem item)
        {
            // Added before the text is built; the new item's empty text differs from the computed
            // one, so updateItemText refreshes the list.
            cameraLV.Items.Add(item);
            updateItemText(item);
        }

        private void updateItemText(CameraItem item)
        {
            string text;
            // GigE text is "modelCAM userDefName (ipCAM)"; Camera Link text is "modelCAM
            // (cardID/portID)", for example "(0/1)" for card 0, port 1.
            if (item.gige != null)
                text = item.gige.modelCAM + " " + item.gige.userDefName + " (" + item.gige.ipCAM + ")";
            else
                text = item.cl.modelCAM + " (" + item.cl.cardID + "/" + item.cl.portID + ")";
            // The connected marker is part of the text, so setting or clearing plugin followed by
            // updateItemText changes what is shown.
            if (item.plugin != null)
                text = text + " " + CONNECTED_STRING;
            // each search hands the listed cameras in again; the list is redrawn only for a change
            if (text == item.text)
                return;
            item.text = text;
            // The ListView does not re-read ToString by itself, so it is refreshed explicitly.
            cameraLV.Items.Refresh();
        }

        /// <summary>
        /// Connects a listed camera: PluginServices creates an instance of the plugin registered
        /// for its model, the plugin connects and initialises, and the main window gets it with
        /// cameraConnected. A camera no search has found (one from the start-up configuration) is
        /// connected with isValid false.
        /// </summary>
        private void connectCamera(CameraItem item, bool loadConfiguration, bool lastCamera)
        {
            // An item that is already connected is ignored.
            if (item.plugin != null)
                return;

            // Selected first, so cameraLV_SelectionChanged and getCurrentPlugin already refer to
            // this camera while the connect runs.
            cameraLV.SelectedItem = item;
            if (closeExternalFiles != null) closeExternalFiles(this, EventArgs.Empty);
            if (connectionProcessRunning != null) connectionProcessRunning(this, new BooleanArgs(true));
            // Pauses the finder. The finally block sets the handle again on every return path,
            // including the error returns.
            _pauseHandle.Reset();
            try
            {
                // Passed by ref, so whatever value isPluginAvailable leaves in model is the one
                // used for the instance and the messages.
                string model = (item.gige != null) ? item.gige.modelCAM : item.cl.modelCAM;
                if (!_pluginServices.isPluginAvailable(ref model))
                {
                    MessageBox.Show(NO_PLUGIN_FOR_CAMERA + " " + model, ERROR_STRING, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                int pluginId = 0;
                // Takes the lowest unused id: with ids 0 and 2 in use, the new instance gets 1.
                while (_pluginServices.getPluginFromID(pluginId) != null)
                {
                    pluginId++;
                }
                // A non-zero return means no instance was created.
                if (_pluginServices.createPluginInstance(pluginId, model) != 0)
                {
                    MessageBox.Show(CANT_CREATE_PLUGIN_INSTANCE + " " + model, ERROR_STRING, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                ICameraPlugin plugin = _pluginServices.getPluginFromID(pluginId);

                // 1 means the camera is connected while it records
                int ret;
                // GigE passes MAC, IP, NIC MAC and the detected flag; Camera Link passes card and
                // port.
                if (item.gige != null)
                    ret = plugin.connectCamera(item.gige.macCAM, item.gige.ipCAM, item.gige.macNIC, item.detected);
                else
                    ret = plugin.connectCamera(item.cl.cardID, item.cl.portID);
                // Any negative result deletes the new instance. Only -1 shows a message here.
                if (ret < 0)
                {
                    _pluginServices.deletePluginInstance(pluginId);
                    // the plugin itself tells why it returns -2
                    if (ret == -1) MessageBox.Show(CANT_CONNECT_CAMERA + " " + model, ERROR_STRING, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                // Initialize runs only after a successful connect.
                plugin.Initialize();

                // Stored before cameraConnected is raised, so the host's handlers find the plugin
                // through getCurrentPlugin.
                item.plugin = plugin;
                updateItemText(item);
                // loaded by loadLastConfiguration; a camera found recording keeps its settings
                _lastConfigurationFile = (loadConfiguration && ret != 1) ? getConfigurationFile(item) : null;
                // lastCamera is passed on so the host can tell the final camera of a start-up
                // batch from the others.
                if (cameraConnected != null) cameraConnected(this, new ConnectionArgs(plugin, (ret == 1) ? ConnectionArgs.Mode.RECORDING : ConnectionArgs.Mode.STOPPED, lastCamera));
            }
            finally
            {
                // Runs on every path, so connectionProcessRunning(true) is always followed by
                // false.
                _pauseHandle.Set();
                if (connectionProcessRunning != null) connectionProcessRunning(this, new BooleanArgs(false));
            }
        }

        /// <summary>
        /// Loads the last configuration of the camera being connected as the plugin's start-up
        /// profile, when its connect asked for it. The host calls it from cameraConnected once it
        /// has joined the plugin's events, before it picks the start mode.
        /// </summary>
        public void loadLastConfiguration(ICameraPlugin plugin)
        {
            // Loaded as the start-up profile (second argument true), and only if the file exists.
            if (_lastConfigurationFile != null && File.Exists(_lastConfigurationFile))
                plugin.loadConfiguration(_lastConfigurationFile, true);
            // Cleared in every case, so a configuration is offered to one plugin at most.
            _lastConfigurationFile = null;
        }

        private void connectBtn_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected the click does nothing.
            CameraItem item = cameraLV.SelectedItem as CameraItem;
            if (item != null)
            {
                // A manual connect is a single camera, so lastCamera is true.
                connectCamera(item, loadLastConfigCB.IsChecked == true, true);
            }
        }

        /// <summary>
        /// cameraDisconnected is raised while the plugin is still the current one, since the main
        /// window reads it then.
        /// </summary>
        private void disconnectBtn_Click(object sender, RoutedEventArgs e)
        {
            CameraItem item = cameraLV.SelectedItem as CameraItem;
            // Does nothing if no camera is selected or the selected camera is not connected.
            if (item == null || item.plugin == null)
                return;

            if (cameraDisconnected != null) cameraDisconnected(this, EventArgs.Empty);

            ICameraPlugin plugin = item.plugin;
            // The item is cleared before the plugin is disconnected, and the instance is then
            // deleted under the plugin's own id.
            item.plugin = null;
            item.control = null;
            cameraControlHost.Content = null;
            updateItemText(item);
            plugin.disconnectCamera();
            _pluginServices.deletePluginInstance(plugin.getPluginID());
        }

        /// <summary>
        /// Marks the camera as no longer connected; the main window deletes the plugin instance.
        /// </summary>
        public void connectionToDeviceLost(int pluginId)
        {
            // Only the first item with this plugin id is updated.
            foreach (CameraItem item in cameraLV.Items)
            {
                if (item.plugin != null && item.plugin.getPluginID() == pluginId)
                {
                    // The host is cleared only if it is showing this camera's control, so another
                    // camera's control stays.
                    if (cameraControlHost.Content == item.control)
                        cameraControlHost.Content = null;
                    item.plugin = null;
                    item.control = null;
                    updateItemText(item);
                    return;
                }
            }
        }

        #endregion

        #region camera list and hosted controls

        private void cameraLV_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CameraItem item = cameraLV.SelectedItem as CameraItem;
            // An unconnected item has no control, so the host goes empty.
            cameraControlHost.Content = (item != null) ? item.control : null;
            if (cameraSelectionChanged != null) cameraSelectionChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Items that are not connected are skipped; an unknown id leaves the selection as it is.
        /// </summary>
        public void setCameraListViewItemSelected(int pluginId)
        {
            foreach (CameraItem item in cameraLV.Items)
            {
                if (item.plugin != null && item.plugin.getPluginID() == pluginId)
                {
                    cameraLV.SelectedItem = item;
                    return;
                }
            }
        }

        public bool isCameraListViewItemSelected(int pluginId)
        {
            CameraItem item = cameraLV.SelectedItem as CameraItem;
            // False when nothing is selected or the selected camera is not connected.
            return (item != null && item.plugin != null && item.plugin.getPluginID() == pluginId);
        }

        /// <summary>
        /// The plugin of the selected camera, or null when it is not connected.
        /// </summary>
        public ICameraPlugin getCurrentPlugin()
        {
            CameraItem item = cameraLV.SelectedItem as CameraItem;
            // Returns null when nothing is selected.
            return (item != null) ? item.plugin : null;
        }

        /// <summary>
        /// Shows the control of the selected camera's plugin; it is shown again whenever that
        /// camera is selected.
        /// </summary>
        public void addCameraControl(UIElement control)
        {
            CameraItem item = cameraLV.SelectedItem as CameraItem;
            // With nothing selected, the control is shown but not stored, so it is not shown again
            // on a later selection.
            if (item != null) item.control = control;
            cameraControlHost.Content = control;
        }

        public void removeSelectedCameraControl()
        {
            CameraItem item = cameraLV.SelectedItem as CameraItem;
            // The host is cleared even when no item is selected.
            if (item != null) item.control = null;
            cameraControlHost.Content = null;
        }

        public void addRecordControl(UserControl control)
        {
            recordControlHost.Content = control;
        }

        public void removeRecordControl()
        {
            recordControlHost.Content = null;
        }

        #endregion

        #region user interface state

        public void disableControl(bool disable)
        {
            // Disables the whole panel, including the docking buttons.
            IsEnabled = !disable;
        }

        /// <summary>
        /// Locks the panel while a plugin sends settings to its camera; disconnecting may stay
        /// possible. The plugin's control locks its own settings, keeping what it needs (an abort).
        /// </summary>
        public void disableUserInterface(bool allowDisconnect)
        {
            setUserInterfaceState(false, allowDisconnect);
        }

        /// <summary>
        /// While the ROI is set in the selected plugin's control, no other camera can be chosen,
        /// connected or disconnected.
        /// </summary>
        public void roiControlModeSelected()
        {
            setUserInterfaceState(false, false);
        }

        public void stopModeSelected()
        {
            setUserInterfaceState(true, true);
        }

        private void setUserInterfaceState(bool settings, bool disconnect)
        {
            // The first flag covers the list, connect button, record host and options; disconnect
            // has its own flag. stopModeSelected re-enables all of them.
            cameraLV.IsEnabled = settings;
            connectBtn.IsEnabled = settings;
            recordControlHost.IsEnabled = settings;
            optionsSP.IsEnabled = settings;
            disconnectBtn.IsEnabled = disconnect;
        }

        #endregion

        #region options

        public void initializeStartLiveViewOnConnect(bool value)
        {
            startLiveViewCB.IsChecked = value;
        }

        public void initializeLoadLastCameraConfigurationOnConnect(bool value)
        {
            loadLastConfigCB.IsChecked = value;
        }

        public void initializeDisplayInfoLine(bool value)
        {
            displayInfoLineCB.IsChecked = value;
        }

        public void setCameraInfoPanelActive(bool value)
        {
            showInfoPanelCB.IsChecked = value;
        }

        public void setLogarithmicSlider(bool value)
        {
            logSliderCB.IsChecked = value;
        }

        public void setInfoLineSettings(uint value)
        {
            // Setting IsChecked does not raise Click, so this raises no InfoParamChanged. Example:
            // 0x0A checks Timestamp (0x02) and Model (0x08).
            _infoLineSettings = value;
            foreach (CheckBox cb in infoLineCB.Items)
            {
                cb.IsChecked = (value & (uint)cb.Tag) != 0;
            }
        }

        public uint getInfoLineSettings()
        {
            return _infoLineSettings;
        }

        public void enableInfoLineCB(bool value)
        {
            infoLineCB.IsEnabled = value;
        }

        public void setPlaybackSpeed(int value)
        {
            // A changed Value raises ValueChanged, so changedPlaybackSpeed also fires when this is
            // called from code.
            playbackSpeedSL.Value = value;
        }

        public void setLiveSpeed(int value)
        {
            liveSpeedSL.Value = value;
        }

        public void setBayerInterpolationMode(int value)
        {
            // SelectionChanged fires for a new index, so BayerInterpolationChanged also goes out
            // when this is called from code.
            bayerCB.SelectedIndex = value;
        }

        public void setAvailableLanguages(string[] languages, string selectedLanguage)
        {
            // The list is cleared first, so if selectedLanguage is not in languages, nothing is
            // selected and getSelectedLanguage returns null.
            languageCB.Items.Clear();
            foreach (string language in languages)
            {
                languageCB.Items.Add(language);
            }
            languageCB.SelectedItem = selectedLanguage;
        }

        public string getSelectedLanguage()
        {
            return languageCB.SelectedItem as string;
        }

        private void startLiveViewCB_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked == true maps an indeterminate (null) state to false.
            if (startLiveViewOnConnectClicked != null) startLiveViewOnConnectClicked(this, new BooleanArgs(startLiveViewCB.IsChecked == true));
        }

        private void loadLastConfigCB_Click(object sender, RoutedEventArgs e)
        {
            if (loadLastCameraConfigurationClicked != null) loadLastCameraConfigurationClicked(this, new BooleanArgs(loadLastConfigCB.IsChecked == true));
        }

        private void displayInfoLineCB_Click(object sender, RoutedEventArgs e)
        {
            if (displayInfoLineClicked != null) displayInfoLineClicked(this, new BooleanArgs(displayInfoLineCB.IsChecked == true));
        }

        private void showInfoPanelCB_Click(object sender, RoutedEventArgs e)
        {
            if (showCameraInfoPanelClicked != null) showCameraInfoPanelClicked(this, new BooleanArgs(showInfoPanelCB.IsChecked == true));
        }

        private void logSliderCB_Click(object sender, RoutedEventArgs e)
        {
            if (useLogarithmicSliderClicked != null) useLogarithmicSliderClicked(this, new BooleanArgs(logSliderCB.IsChecked == true));
        }

        private void infoLineItemCB_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cb = (CheckBox)sender;
            // Example: checking the 0x04 box when the mask is 0x0A gives 0x0E; unchecking it gives
            // 0x0A again.
            if (cb.IsChecked == true)
                _infoLineSettings |= (uint)cb.Tag;
            else
                _infoLineSettings &= ~(uint)cb.Tag;
            if (InfoParamChanged != null) InfoParamChanged(this, EventArgs.Empty);
        }

        private void liveSpeedSL_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (changedLiveSpeed != null) changedLiveSpeed(this, new ValueArgs(e.NewValue));
        }

        private void playbackSpeedSL_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (changedPlaybackSpeed != null) changedPlaybackSpeed(this, new ValueArgs(e.NewValue));
        }

        private void bayerCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The index is passed as it is, so it is -1 when nothing is selected.
            if (BayerInterpolationChanged != null) BayerInterpolationChanged(this, new ValueArgs(bayerCB.SelectedIndex));
        }

        #endregion

        #region profiles and start-up configuration

        private void loadProfileBtn_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = "XML (*.xml)|*.xml";
            // The event is raised only if the dialog was confirmed; true in ProfileArgs means
            // load.
            if (dialog.ShowDialog() == true && profileLoadSaveHandler != null)
            {
                profileLoadSaveHandler(this, new ProfileArgs(dialog.FileName, true));
            }
        }

        private void saveProfileBtn_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
            dialog.Filter = "XML (*.xml)|*.xml";
            if (dialog.ShowDialog() == true && profileLoadSaveHandler != null)
            {
                // false in ProfileArgs means save.
                profileLoadSaveHandler(this, new ProfileArgs(dialog.FileName, false));
            }
        }

        private string getStartupFile()
        {
            // AppDataPath must be set in the application properties before any save or load.
            return Path.Combine((string)Application.Current.Properties["AppDataPath"], "cameraCfg.xml");
        }

        /// <summary>
        /// The last configuration of a camera, written by saveStartupConfiguration.
        /// </summary>
        private string getConfigurationFile(CameraItem item)
        {
            // Colons in the MAC address become dashes, since ':' is not allowed in Windows file
            // names. Camera Link card 0, port 1 gives camera_CL0_1.xml.
            string name;
            if (item.gige != null)
                name = "camera_" + item.gige.macCAM.Replace(':', '-') + ".xml";
            else
                name = "camera_CL" + item.cl.cardID + "_" + item.cl.portID + ".xml";
            return Path.Combine((string)Application.Current.Properties["AppDataPath"], name);
        }

        /// <summary>
        /// Saves the configuration of each connected camera and the list of connected cameras,
        /// which loadStartupConfiguration connects at the next start.
        /// </summary>
        public void saveStartupConfiguration()
        {
            List<CameraItem> connected = new List<CameraItem>();
            foreach (CameraItem item in cameraLV.Items)
            {
                if (item.plugin != null)
                {
                    // before the list is written: the plugins use the same XMLHelper document
                    item.plugin.saveConfiguration(getConfigurationFile(item));
                    // Only cameras with a plugin are written, in list order, so Camera0 is the
                    // first connected camera in the list.
                    connected.Add(item);
                }
            }

            XMLHelper.XMLHelper.openDocument(getStartupFile(), XMLHelper.XMLHelper.OpenMethod.WRITE_NEW);
            // Count comes first, and the entries follow as Camera0 … Camera(Count-1), which is
            // what the reader loops over.
            XMLHelper.XMLHelper.writeElement(STARTUP_ROOT, "Count", connected.Count.ToString());
            for (int i = 0; i < connected.Count; i++)
            {
                string camera = "Camera" + i;
                if (connected[i].gige != null)
                {
                    XMLHelper.XMLHelper.writeElement(STARTUP_ROOT, camera, "Type", DEVICE_TYPE.GIGE.ToString());
                    XMLHelper.XMLHelper.writeElement(STARTUP_ROOT, camera, "Model", connected[i].gige.modelCAM);
                    XMLHelper.XMLHelper.writeElement(STARTUP_ROOT, camera, "MacCAM", connected[i].gige.macCAM);
                    XMLHelper.XMLHelper.writeElement(STARTUP_ROOT, camera, "IpCAM", connected[i].gige.ipCAM);
                    XMLHelper.XMLHelper.writeElement(STARTUP_ROOT, camera, "MacNIC", connected[i].gige.macNIC);
                }
                else
                {
                    XMLHelper.XMLHelper.writeElement(STARTUP_ROOT, camera, "Type", DEVICE_TYPE.CL.ToString());
                    XMLHelper.XMLHelper.writeElement(STARTUP_ROOT, camera, "Model", connected[i].cl.modelCAM);
                    XMLHelper.XMLHelper.writeElement(STARTUP_ROOT, camera, "CardID", connected[i].cl.cardID.ToString());
                    XMLHelper.XMLHelper.writeElement(STARTUP_ROOT, camera, "PortID", connected[i].cl.portID.ToString());
                }
            }
            // Saved to the same path it was opened with.
            XMLHelper.XMLHelper.saveDocument(getStartupFile());
        }

        /// <summary>
        /// Connects the cameras saved by saveStartupConfiguration, each with its last
        /// configuration when loadConfiguration is set. A missing or unreadable file connects
        /// nothing.
        /// </summary>
        public void loadStartupConfiguration(bool loadConfiguration)
        {
            List<CameraItem> cameras = new List<CameraItem>();
            // all entries are read before connecting: the plugins use the same XMLHelper document
            if (XMLHelper.XMLHelper.openDocument(getStartupFile(), XMLHelper.XMLHelper.OpenMethod.READ) != 0)
                return;
            try
            {
                // A missing Count reads as "", and Convert.ToInt32("") throws FormatException, so
                // the catch below connects nothing.
                int count = Convert.ToInt32(readStartupValue(null, "Count"));
                for (int i = 0; i < count; i++)
                {
                    string camera = "Camera" + i;
                    CameraItem item = new CameraItem();
                    // Any type other than GIGE is read as Camera Link.
                    if (readStartupValue(camera, "Type") == DEVICE_TYPE.GIGE.ToString())
                    {
                        item.gige = new DeviceInfoGIGE();
                        item.gige.modelCAM = readStartupValue(camera, "Model");
                        item.gige.macCAM = readStartupValue(camera, "MacCAM");
                        item.gige.ipCAM = readStartupValue(camera, "IpCAM");
                        item.gige.macNIC = readStartupValue(camera, "MacNIC");
                    }
                    else
                    {
                        item.cl = new DeviceInfoCL();
                        item.cl.modelCAM = readStartupValue(camera, "Model");
                        item.cl.cardID = Convert.ToInt32(readStartupValue(camera, "CardID"));
                        item.cl.portID = Convert.ToInt32(readStartupValue(camera, "PortID"));
                    }
                    cameras.Add(item);
                }
            }
            catch (Exception)
            {
                // One bad entry discards the whole list, including the entries read before it.
                return;
            }

            // Example: with three cameras, only index 2 is connected with lastCamera true.
            for (int i = 0; i < cameras.Count; i++)
            {
                // Listed with found and detected false. If the connect fails, the entry stays
                // until the next checkListState removes it.
                addItem(cameras[i]);
                connectCamera(cameras[i], loadConfiguration, i == cameras.Count - 1);
            }
        }

        private string readStartupValue(string camera, string element)
        {
            // If the element is not read, the empty default is returned.
            string value = "";
            if (camera == null)
                XMLHelper.XMLHelper.getElement(STARTUP_ROOT, element, ref value);
            else
                XMLHelper.XMLHelper.getElement(STARTUP_ROOT, camera, element, ref value);
            return value;
        }

        #endregion

        /// <summary>
        /// The button on the drag canvas that opens the closed panel again, on the side it shows.
        /// </summary>
        public class OpenBtn : Button
        {
            public enum POSITION { LEFT, RIGHT }

            public event EventHandler<EventArgs> openLeftClicked;
            public event EventHandler<EventArgs> openRightClicked;

            private POSITION _position = POSITION.LEFT;

            public OpenBtn()
            {
                // Fixed size of 20 by 100 units.
                Width = 20;
                Height = 100;
                Click += new RoutedEventHandler(OpenBtn_Click);
            }

            public void enableControl(POSITION position)
            {
                _position = position;
                // LEFT shows ">", RIGHT shows "<".
                Content = (position == POSITION.LEFT) ? ">" : "<";
                Visibility = Visibility.Visible;
            }

            /// <summary>
            /// Hidden, not collapsed, so the canvas can still place it by its size.
            /// </summary>
            public void disableControl()
            {
                // The position is kept, so enableControl decides it again on the next show.
                Visibility = Visibility.Hidden;
            }

            public POSITION getPosition()
            {
                return _position;
            }

            public bool isAvailable()
            {
                // False after disableControl and in any other state that is not Visible.
                return Visibility == Visibility.Visible;
            }

            private void OpenBtn_Click(object sender, RoutedEventArgs e)
            {
                // Which event is raised depends on the position last given to enableControl, not
                // on where the button sits.
                if (_position == POSITION.LEFT)
                {
                    if (openLeftClicked != null) openLeftClicked(this, EventArgs.Empty);
                }
                else
                {
                    if (openRightClicked != null) openRightClicked(this, EventArgs.Empty);
                }
            }
        }
    }
}
