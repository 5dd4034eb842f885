/*
 * Declares the contract between a host and a recording module, and two structs that mirror native
 * memory for device and record metadata. Through the interface the host manages a list of camera
 * plugins, starts and stops recording, polls the recording state, and then opens a recorded medium
 * to read frames. Frames come back as raw pointers, either one at a time or in blocks. Values
 * besides the main result are returned through ref parameters, and WPF controls and events connect
 * the module to the host's interface.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;

using PluginInterface;

namespace RecordingModule
{
    public interface IRecordingInterface
    {
        void updateRecordTimeDepends(RecordTimeDependsArgs args);
        void updateUserInterface(DeviceInfoArgs args);

        #region Recording Devices

        int getMaximumAllowedNumberOfDevices();
        void addRecordingDevice(ICameraPlugin plugin);
        void removeRecordingDevice(ICameraPlugin plugin);
        int getRecordingDevicesCount();
        int getNumberOfActiveDevices();
        ICameraPlugin getRecordingDeviceAtPosition(int position);
        int getRecordingDeviceID(int position);
        void clearAllRecordDevices();
        
        /// <summary>
        /// The returned IntPtr carries no size or pixel format of its own; the trigger result and
        /// the IO text come back through the ref parameters.
        /// </summary>
        IntPtr getRecordPreviewImage(int camera, ref int triggerResult, ref string ioValues);

        // recording state interface
        int startRecording(List<int> errorDevices);
        void stopRecording(RecordStopMode mode);
        string getRecordingState(int camera, ref long numberOfImages, ref long lostFrames, ref int bufferStatus, ref int currentSequence, ref bool recordFinished);

        // playback state interface
        int openRecordMedium(List<string> filenames);
        int getLastRecordMedium(List<string> filenames);
        int closeRecordMedium();
        int deleteRecordMedium();
        /// <summary>
        /// The frame number is passed by value and selects frames relative to masterCamera when
        /// synchronize is set, whereas getSyncFramePtr takes frameNumber by ref plus an offset, so
        /// it can write back a different frame number than the one requested.
        /// </summary>
        IntPtr getFramePointer(long iFrameNr, ref int sequence, ref double timeStampInMS, ref string ioValues, int masterCamera, bool synchronize);
        IntPtr getSyncFramePtr(int camera, ref long frameNumber, long offset, ref int sequence, ref double timeStampInMS, ref string ioValues);

        int getRecordCameraCount();
        int getRecordInformation(int camera, ref RecordInformation recordInfo);
        int getRecordSequenceInformation(int camera, int sequence, ref long frameCount, ref long triggerOnFrame, ref double triggerTimestampInMS);
        /// <summary>
        /// Reports the block size and the number of buffers through its ref parameters; the block
        /// transfer members below are all keyed by camera, and most also by bufferID.
        /// </summary>
        bool isBlockTransferSupported(int camera, ref int blockSize, ref int numberOfBuffers);

        int startFrameBlockTransfer(int camera);
        int stopFrameBlockTransfer(int camera);
        int getFrameBlock(int camera, int bufferID, int sequence, long startFrame, long numberOfFrames);
        IntPtr getFrameBlockResult(int camera, int bufferID, ref long numberOfFrames, ref int result);
        int abortBlockRequest(int camera);
        int getFrameBlockInfo(int camera, int bufferID, int frame, ref double timeStampInMS, ref string ioValues);

        int updateAnnotation(int camera, string value);

        #endregion


        #region UI Options Controls

        /// <summary>
        /// Returns two controls together with their heights through ref parameters, so the host can
        /// size the header and the body separately.
        /// </summary>
        int getInfoControl(DeviceInfoArgs args, ref UserControl infoHeader, ref int infoHeaderHeight, ref UserControl infoControl, ref int infoControlHeight);

        #endregion


        void enableUserControl( bool value);
        UserControl getUserControl();

        /// <summary>
        /// Events the module raises toward the host; the event argument types are declared
        /// elsewhere in the plugin interface.
        /// </summary>
        event EventHandler<StopEventArgs> stop;
        event EventHandler<DisableArgs> disableUIControl;
        event EventHandler<EventArgs> invalidateCurrentRecordMedium;
        event EventHandler<ImageBLITZOnFile> showImageBLITZOnFile;
    }

    #region Type Definitions

    /// <summary>
    /// With sequential layout and ANSI charset, field order and types fix the byte layout seen by
    /// native code, so reordering, inserting or retyping a field shifts every later offset and
    /// corrupts marshalled data.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct DeviceInformationInterop
    {
        public int offsetX;
        public int offsetY;

        public int imageWidth;
        public int imageHeight;

        public int framerate;
        public int shuttertime;

        public int format;
        public int mode;

        public int ibOffsetX;
        public int ibOffsetY;

        public int ibWidth;
        public int ibHeight;

        public int irigAvailable;          // 0 or 1 -- IRIG interface available and supported (can be disabled for recording)
        public int mdiosAvailable;         // 0 or 1 -- MDIOS interface (4 Input/ one Output) available and supported (can be disabled for recording)

        public double bayerRed;         // bayer matrix
        public double bayerGreen;
        public double bayerBlue;
        public double gammaRed;         // gamma color correction
        public double gammaGreen;
        public double gammaBlue;

        public double analogConverterA; //AnalogConverter info^
        public double analogConverterB; //AnalogConverter info^

        /// <summary>
        /// ByValTStr stores the string inline as a fixed 100-character single-byte buffer; the
        /// marshaller truncates longer text and keeps room for the terminator, so at most 99
        /// characters survive.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
        public string analogConverterUnit;          //AnalogConverter info

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
        public string analogConverterFormat;        //AnalogConverter info

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
        public string cameraModel;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
        public string cameraManufacturer;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
        public string cameraName;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
        public string firmware;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
        public string serial;

    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct RecordInformationInterop
    {
        /// <summary>
        /// The device information is embedded by value at the start of this struct, so any layout
        /// change in DeviceInformationInterop moves every field that follows.
        /// </summary>
        public DeviceInformationInterop devInfo;
        /// <summary>
        /// C# long is always 64 bits, so these counts map to 64-bit native integers whatever the
        /// process bitness.
        /// </summary>
        public long recFrames;

        public long triggerOnFrame;
        public double triggerTimestampInMS;
        public ulong triggerTickCount;
        public double timerBasis_µs;

        public int recSequences;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
        public string startTime;

        /// <summary>
        /// Buffers here differ in size: 100 characters for the start time, 1024 for the information
        /// text and 512 for the file path, each including the terminator.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
        public string information;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public string filePath;

        public int maxInformationTextSize;
        public long recordSizeInMByte;
        public long triggerTickCountFrequency;

        public int burstCountModulo;  // is >=1 (just for informational purposes)

    }


    #endregion
}
