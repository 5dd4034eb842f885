using System;
using System.Windows.Threading;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Timers;


namespace PluginInterface
{
    /// <summary>
    /// Interface class for camera plugins, which will communicate with the acutal camera. for detailed intormation see LuC Plugin Writers guide.
    /// </summary>
    public interface ICameraPlugin
    {
        #region plugin UI

        /// <summary>
        /// gets the user control whose content shows advanced plugin options
        /// </summary>
        /// <returns>the user control of the plugin (containing submenu entries)</returns>
        UserControl getUserControl();
        /// <summary>
        /// returns the instance of the connect user control which is displayed in the live mode. 
        /// </summary>
        /// <param name="infoHeader">Header letter of live mode user control.</param>
        /// <param name="infoHeaderHeight">Header controls the height of the label</param>
        /// <param name="infoControl">instance of the user control itself</param>
        /// <param name="infoControlHeight">height of the content user control.</param>
        void getInfoControl(ref UserControl infoHeader, ref int infoHeaderHeight, ref UserControl infoControl, ref int infoControlHeight);

        /// <summary>
        /// settter for plugin id
        /// </summary>
        /// <param name="ID">a unique ID for the plugin instance.</param>
        /// <returns>unique ID for the camera plugin.</returns>
        void setPluginID(int ID);

        /// <summary>
        /// getter for plugin id
        /// </summary>
        /// <returns>unique ID for the camera plugin.</returns>
        int getPluginID();

        /// <summary>
        /// Sets the plugin settings structure.
        /// </summary>
        /// <param name="settings">plugin settings struct.</param>
        void setPluginSettings(PluginSettings settings);

        /// <summary>
        /// Sets the bayer information.
        /// </summary>
        /// <param name="red">bayer factor for the red channel.</param>
        /// <param name="green">bayer factor for the green channel.</param>
        /// <param name="blue">bayer factor for the blue channel.</param>
        void setBayerInformation(double red, double green, double blue);

        /// <summary>
        /// getter for bayer informations.
        /// </summary>
        /// <param name="red">bayer factor for the red channel.</param>
        /// <param name="green">bayer factor for the green channel.</param>
        /// <param name="blue">bayer factor for the blue channel.</param>
        void getBayerInformation(ref double red, ref double green, ref double blue);

        /// <summary>
        /// Sets the gamma information.
        /// </summary>
        /// <param name="red">gamma factor for the red channel.</param>
        /// <param name="green">gamma factor for the green channel.</param>
        /// <param name="blue">gamma factor for the blue channel.</param>
        void setGammaInformation(double red, double green, double blue);

        /// <summary>
        /// getterr for gamma informations.
        /// </summary>
        /// <param name="red">gamma factor for the red channel.</param>
        /// <param name="green">gamma factor for the green channel.</param>
        /// <param name="blue">gamma factor for the blue channel.</param>
        void getGammaInformation(ref double red, ref double green, ref double blue);

        #endregion plugin UI

        #region camera settings

        /// <summary>
        /// Getter for the camera information.
        /// </summary>
        /// <param name="info">Object with camera information.</param>
        /// <returns>Camera Name.</returns>
        string getCameraInformation(ref CameraInformation info);

        /// <summary>
        /// sets the user defined name.
        /// </summary>
        /// <param name="name">new user defined name.</param>
        /// <returns>0: OK, -1: not available</returns>
        int setUserDefinedName(string name);

        #endregion camera settings

        #region generic functions

        /// <summary>
        /// Initialization function, which should be used for initializing hardware specific data and not this constructor.
        /// This construvtor is called before the property page and the controls will be registred. That's why the properties inside
        /// the initialize() function may not be available.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Class deconstructor in case of dispose event.
        /// </summary>
        void Dispose();

        /// <summary>
        /// en-/disables the plugin user control. this function is called when the user controls should be en- or disabled.
        /// </summary>
        /// <param name="value">en/disable the custom user control.</param>
        void EnableUserControl(bool value);

        #endregion generic functions

        #region connection func

        /// <summary>
        /// Connects the camera specified via a NIC connected to gige cam. using this function, the intermal searching algorythm will be used.
        /// known issue is, in systems without dhcp server, cameras will be disconnected soon because of no network
        /// activities.
        /// </summary>
        /// <param name="macAdress">The mac adress of the camera that should be connected.</param>
        /// <param name="ipAdress">The IPAdress of the camera that should be connected.</param>
        /// <param name="macAddressNIC">The mac adress of the NIC coinnected to the camera (inside the controlling PC)</param>
        /// <param name="isValid">if true, this plugin is available in the list of detected cards in the system</param>
        /// <returns>0 if no errors occured or set isconnected() is true.</returns>
        int connectCamera(string macAdress, string ipAdress, string macAddressNIC, bool isValid);



        /// <summary>
        /// Connects the specified via grabber card connected to gige cam.
        /// </summary>
        /// <param name="cardID">The grabber card id.</param>
        /// <param name="portID">The port on the grabber card.</param>
        /// <returns>0 if no errors occured or set isconnected() is true.</returns>
        int connectCamera(int cardID, int portID);

        /// <summary>
        /// Will disconnect the plugin from the camera.
        /// </summary>
        /// <returns>0 if no errors occured.</returns>
        int disconnectCamera();

        /// <summary>
        /// Returns the current state of connection of the plugin instance to the respective camera.
        /// </summary>
        /// <returns>true if the plugin system is connected with the camera over GigE interface. false if not.</returns>
        bool isConnected();

        #endregion connection func

        #region acquisition parameters

        /// <summary>
        /// Gets the current acquisition settings of the camera.
        /// </summary>
        /// <param name="frameRate">framerate in fps that the camera is currently set to.</param>
        /// <param name="shutterTime">shuttertime of the camera in microseconds that the camera is currently set to.</param>
        void getAcquisitionSettings(ref int frameRate, ref int shutterTime);

        /// <summary>
        /// gets the image parameters of the camera. These parameters define the size and location of the visible region within the usable sensor pixels.
        /// </summary>
        /// <param name="offsetX">offset of the top left pixel in the upper left corner of the visible image in X direction.</param>
        /// <param name="offsetY">offset of the top left pixel in the upper left corner of the visible image in X direction.</param>
        /// <param name="width">returns the width of the visible region in pixels.</param>
        /// <param name="height">returns the height of the visible region in pixels.</param>
        void getROI(ref int offsetX, ref int offsetY, ref int width, ref int height);

        /// <summary>
        /// sets the image parameters of the camera. These parameters define the size and location of the visible region within the usable sensor pixels.
        /// </summary>
        /// <param name="offsetX">offset of the top left pixel in the upper left corner of the visible image in X direction.</param>
        /// <param name="offsetY">offset of the top left pixel in the upper left corner of the visible image in X direction.</param>
        /// <param name="width">returns the width of the visible region in pixels.</param>
        /// <param name="height">returns the height of the visible region in pixels.</param>
        /// <param name="mode">enables an additional roi adjust feature. depends on cam device.</param>
        void setROI(ref int offsetX, ref int offsetY, ref int width, ref int height, ROISetMode mode);

        /// <summary>
        /// returns the currently format of the incoming image data
        /// </summary>
        /// <param name="formats">data mode of current images( 12bit-rggb is 16bit etc.).</param>
        void getDataType(ref ImageFormats formats);

        /// <summary>
        /// Sets the position of the selected frame trigger inside the display. This event will be called when the
        /// plugin requests an internal change during a scrolling (deligated by the main app.)
        /// </summary>
        /// <param name="top">top offset (pixel) from behind</param>
        /// <param name="left">left offset (pixel) from left</param>
        /// <param name="width">width of the trigger.</param>
        /// <param name="height">height of the trigger.</param>
        void setFrameTriggerPosition(ref int top, ref int left, ref int width, ref int height);

        /// <summary>
        /// gets the position of the selected frame trigger inside the display.
        /// </summary>
        /// <param name="top">top offset (pixel) from behind</param>
        /// <param name="left">left offset (pixel) from left</param>
        /// <param name="width">width of the trigger.</param>
        /// <param name="height">height of the trigger.</param>
        void getFrameTriggerPosition(ref int top, ref int left, ref int width, ref int height);

        /// <summary>
        /// gettter for state of the frame trigger control. Call this function, if you need to show current frame trigger.
        /// </summary>
        /// <returns>the current state of the frame trigger.</returns>
        bool isFrameTriggerActivated(ref int maxSize);

        /// <summary>
        /// setter for roi control position. This function will only be called if the mainwindow of the core application
        /// was scrolled and the display device returned a success information on window size change. 
        /// </summary>
        /// <param name="offsetX">left offset of the control positionin pixel.</param>
        /// <param name="offsetY">top offset of the control position in pixel.</param>
        /// <param name="width">width of the control.</param>
        /// <param name="height">height of the control.</param>
        void setRoiControlPosition(ref int offsetX, ref int offsetY, ref int width, ref int height);

        /// <summary>
        /// gets the roi mode.
        /// </summary>
        /// <returns>true, if the roi mode is activated.</returns>
        bool isRoiControlActive();

        #endregion acquistion parameters

        #region operation modes

        /// <summary>
        /// Starts the live mode, which will call the frame grabber and will start data aquisition.
        /// </summary>
        /// <returns>0 if no errors occured.</returns>
        int startLiveMode();

        /// <summary>
        /// Stops the live mode, which will stop the aquisition engine and will stop the grabcard data processing.
        /// </summary>
        /// <returns>0 if no errors occured.</returns>
        int stopLiveMode();

        /// <summary>
        /// Gets preview information of the currently displayed live image.
        /// </summary>
        /// <param name="functionResult">specifies a general function result. -1 if an error occured with the packet, 0 if no errors occured.</param>
        /// <param name="triggerResult">specifies a state in case of a trigger.</param>
        /// <param name="ioSettings">io Settings if this is stuypp by user</param>
        /// <returns>unmanaged image pointer to live image.</returns>
        IntPtr getLiveImage(ref int functionResult, ref int triggerResult, ref string ioSettings);

        /// <summary>
        /// Starts the data transmission from the camera to the data aquisition PC.
        /// </summary>
        /// <returns>0 if no errors occured</returns>
        int startRecordMode();

        /// <summary>
        /// stops the data transmission from the camera to the data aquisition PC.
        /// </summary>
        /// <param name="mode">specifies wether recording should stoped or aborted.</param>
        /// <returns>0 if no errors occured.</returns>
        int stopRecordMode(RecordStopMode mode);

        /// <summary>
        /// Gets preview information of the currently displayed image. Mostly stored in the internal buffer of the camera.
        /// </summary>
        /// <param name="triggerResult">Description in case of a dtrigger situation.</param>
        /// <param name="ioValues">io inforamtions</param>
        /// <returns>An unmanaged pointer to the current preview pictue.</returns>
        IntPtr getRecordPreviewImage(ref int triggerResult, ref string ioValues);

        /// <summary>
        /// Gets aquisition information about the current state of the recording.
        /// </summary>
        /// <param name="numberOfImages">number of images that are already in the camera.</param>
        /// <param name="lostFrames">number of lost frames by any means of error.</param>
        /// <param name="bufferStatus">0 if buffer is up to date, 1 if buffers have been changed since last function call.</param>

        void getRecordingState(ref long numberOfImages, ref long lostFrames, ref int bufferStatus, ref int currentSequence);

        /// <summary>
        /// Returns if the recording is available in such a way, that any record mode other than save to PC can be used.
        /// </summary>
        /// <returns>true if any other record mode than save to PC is available.</returns>
        bool isRecordModeAvailable();

        /// <summary>
        /// gets the specific camera information about the last record.
        /// </summary>
        /// <param name="recordInfo">record information of the last record.</param>
        /// <returns>if there is a connection error, -1 will be returend.</returns>
        int getRecordedFileInformation(ref RecordInformation recordInfo);

        /// <summary>
        /// Returns the information about a specific sequence of the current file.
        /// </summary>
        /// <param name="sequence">specific sequence that is to be retrieved.</param>
        /// <param name="frameCount">number of frames in this sequence.</param>
        /// <param name="triggerOnFrame">index of the trigger frame..</param>
        /// <param name="triggerTimestampInMS">absolute timestamp of the trigger</param>
        /// <returns>-1 if error with packets occured, 0 if no error occured</returns>
        int getRecordedSequenceInformation(int sequence,ref long frameCount,ref long triggerOnFrame, ref double triggerTimestampInMS);

        /// <summary>
        /// Checks if any recorded sequence is available. If this is true , the plugin could deliver images.
        /// Else this won't make sence.
        /// </summary>
        /// <returns>true if any record data is available, false if not</returns>
        bool recordedSequenceAvailable();

        /// <summary>
        /// if true,the plugin has internal resources, which could be stored on a hard disk or any alternative backing member. e.g.: computer memory for zoom by partial download.
        /// </summary>
        /// <returns></returns>
        bool internalRecordStorageAvailable();

        /// <summary>
        /// resources for setting up a autosave.
        /// </summary>
        /// <param name="active">true if automatic saveing is enabled.</param>
        /// <param name="directory">directory for file.</param>
        /// <param name="format">export format (e.g. avi)</param>
        /// <param name="framesBeforeTrigger">frames before trigger.</param>
        /// <param name="framesAfterTrigger">frames after trigger.</param>
        /// <returns></returns>
        int getAutoSaveState(ref bool active, ref string directory, ref string format, ref long framesBeforeTrigger, ref long framesAfterTrigger);

        #endregion operation modes

        #region file load unload

        /// <summary>
        /// Checks of this plugin harbors the capability of performing a data transfer based on blocks of frames and not just single or all frames.
        /// </summary>
        /// <param name="maxNumberOfFrames">The maximum number of of frames that can be transfered at once maximum.</param>
        /// <param name="numberOfBuffers">If double buffering should be performed, the number of buffers is returnd as 2. If single buffering is
        /// supported, retunr 1.</param>
        /// <returns>true if supported. false if not.</returns>
        bool supportsBlockTransfer(ref int maxNumberOfFrames, ref int numberOfBuffers);

        /// <summary>
        /// start to transfer the recorded frames from plugin to the host application interpreting result requests
        /// </summary>
        /// <returns></returns>
        int startBlockTransferMode();

        /// <summary>
        /// Requests a number of frames starting from a speciifc starting point
        /// that has to be delivered via a separated thread principle based on the knowledge of hte number of frames that
        /// are available that are defined by the values the method getRecordedSequenceInformation(int sequence, ref long frameCount, ref long triggerOnFrame) delivers.
        /// </summary>
        /// <param name="bufferID">has to be set in the allocation according to the number the  method supportsBlockTransfer(ref int maxNumberOfFrames, ref int numberOfBuffers) delivers.</param>
        /// <param name="startFrame">The start frame .</param>
        /// <param name="numberOfFrames">The number of frames that are supposed to be delivered in the block.</param>
        /// <returns>The state if this could be performed. -1 if error. 0 if ok.</returns>
        int getRecordedFrameBlock(int bufferID, int sequence, long startFrame, long numberOfFrames);

        /// <summary>
        /// Returns a pointer to the requested block.
        /// </summary>
        /// <param name="bufferID">has to be set in the allocation according to the number the  method supportsBlockTransfer(ref int maxNumberOfFrames, ref int numberOfBuffers) delivers.</param>
        /// <param name="numberOfFrames">return number of frames actually store in this buffer</param>
        /// <param name="result">Return parameter with the result of the request. If negative, the thread is completed and stopped.</param>
        /// <returns>The unmanaged memory pointer that points to the start of a consecutive memory block filled with frames that are to be rendered.</returns>
        IntPtr getRecordedFrameBlockResult(int bufferID, ref long numberOfFrames, ref int result);

        /// <summary>
        /// Requests additional information about the image defined via "int frame".
        /// </summary>
        /// <param name="frame">The desired frame.</param>
        /// <param name="timeStampInMS">the timestamp in milliseconds.</param>
        /// <param name="ioValues">io values that are assigned if needed.</param>
        /// <returns>result state of the request.</returns>
        int getRecordedFrameBlockInfo(int bufferID, int frame, ref double timeStampInMS, ref string ioValues);

        /// <summary>
        /// shuts down the block transfer mode.
        /// </summary>
        /// <returns></returns>
        int stopBlockTransferMode();

        /// <summary>
        /// aborts any running block request from a separated thread.
        /// </summary>
        /// <returns>error or no error state</returns>
        int abortBlockRequest();

        /// <summary>
        /// Gets information about a specific frame of the file. The frame index is relative to the last sequence index. It doesn't require a function call to the function
        /// getRecordedSequenceInformation(sequence, ref ,..., ...).
        /// </summary>
        /// <param name="frame">the actual frame.</param>
        /// <param name="sequence">the sequence in which this frame can be found.</param>
        /// <param name="timeStampInMS">the timestamp in milliseconds</param>
        /// <param name="ioValues">io values if needed.</param>
        /// <returns>image data (pointer to memory location.)</returns>
        IntPtr getRecordedFrame(long frame, ref int sequence, ref double timeStampInMS, ref string ioValues);

        #endregion file load unload

        #region configuration

        /// <summary>
        /// saves the current camera configuration.
        /// </summary>
        /// <param name="fileName">filename of the configuration.</param>
        /// <returns>-1 if error, 0 if no problems occured.</returns>
        int saveConfiguration(string fileName);

        /// <summary>
        /// loads the current camera configuration.
        /// </summary>
        /// <param name="fileName">filename of the configuration.</param>
        /// <returns> -1 if error, 0 if no problems occured.</returns>
        int loadConfiguration(string fileName, bool isStartupProfile);

        #endregion configuration

        #region helper functions

        /// <summary>
        /// Checks if the camera needs to wait until a live mode is finished. This should be disabled normally.
        /// </summary>
        /// <returns>If this returns true, it is not allowed to disconnect while in record mode.</returns>
        bool supportsDisconnectWhileRecording();

        #endregion helper functions

        #region events

        /// <summary>
        /// event that is to be called when the plugin changes the size of its display window.
        /// this event could be fired by plugin side and axe the user by pressing fit button.
        /// This function has to be able to receive and send event arguments of type DimensionArgs.
        /// </summary>
        event EventHandler<DimensionArgs> roiControlSizeChanged;

        /// <summary>
        /// Event will be fired if the rois control should be activated or inactivated.
        /// This function has to be able to receive and send event arguments of type ROIArgs.
        /// </summary>
        event EventHandler<ROIArgs> roiControlActivationState;

        /// <summary>
        /// event to be raised when the frame trigger box should show up in the display window.
        /// This function has to be able to receive and send event arguments of type ImageBLITZArgs.
        /// </summary>
        event EventHandler<ImageBLITZArgs> frameTriggerActivated;

        /// <summary>
        /// event to be raised when a trigger event could be detected by the camera plugin (only in certain ioConfig mode).
        /// </summary>
        event EventHandler<EventArgs> triggerOccured;

        /// <summary>
        /// event to be raised when the plugin has the image data and should provide this to its global host.
        /// Either preview or standard image modes are supported by this event.
        /// This function has to be able to receive and send event arguments of type DataAvailableArgs.
        /// </summary>
        event EventHandler<DataAvailableArgs> dataAvailable;

        /// <summary>
        /// Used when the recording is stopped and the camera is released.
        /// </summary>
        event EventHandler<EventArgs> recordingStopped;

        /// <summary>
        /// Event will be fired when the recording has been started.
        /// </summary>
        event EventHandler<EventArgs> recordingStarted;

        /// <summary>
        /// event to be raised when the plugin has changed its internal storage settings and the current recorded sequence
        /// should be deleted or opened again, if this plugin supports working with internal files.
        /// This function has to be able to receive and send event arguments of type InvalidationArgs.
        /// </summary>
        event EventHandler<InvalidationArgs> internalStorageInvalidate;

        /// <summary>
        /// event to be raised when the plugin wants to disable the high-level gui e.g. the record mode buttons or the export controls.
        /// This function has to be able to receive and send event arguments of type DisableUIArgs.
        /// </summary>
        event EventHandler<DisableUIArgs> disableUserInterface;

        /// <summary>
        /// Event will be fired when the connection of the device stopped, e.g. because of wrong ip address or crashed usb bus.
        /// </summary>
        event EventHandler<EventArgs> connectionToDeviceLost;

        /// <summary>
        /// Event which will be raised if the camera modifies the framerate time or the framesize. This means that all
        /// time or size depends values must be modified. The event arguments class contains the
        /// new values of these both properties.
        /// </summary>
        event EventHandler<RecordTimeDependsArgs> recordDependsChanged;

        /// <summary>
        /// event to be raised when the camera updates some record stop specific informations.
        /// This function has to be able to receive and send event arguments of type StringArgs.
        /// </summary>
        event EventHandler<StringArgs> updateRecordStopInformation;

        /// <summary>
        /// Event will be raised when the camera has been selected by the user interface.
        /// </summary>
        event EventHandler<ValueArgs> cameraSelected;

        /// <summary>
        /// event will be raised when the plugin needs to stop any operation in the user UI, this could be play,
        /// replay, live mode.
        /// </summary>
        event EventHandler<AppModeArgs> stopSelectedMode;

        /// <summary>
        /// event will be raised when the plugin needs to start any operation in the user UI, this could be play,
        /// replay, live mode.
        /// </summary>
        event EventHandler<AppModeArgs> startSelectedMode;

        #endregion events

    };
}
