using System;
using System.Collections.Generic;

namespace PluginInterface
{
    // Gamma parameter, which are are defined by the considered export file type.
    #region GammaInfo

    /// <summary>
    /// Class containing gamma values for all three color channels.
    /// </summary>
    public class GammaInfo
    {  
       /// <summary>
       /// gamma adjust value for the red channel (1 = no adjust)
       /// </summary>
      public double gammaRed = 1;
      /// <summary>
      /// gamma adjust value for the green channel (1 = no adjust)
      /// </summary>
      public double gammaGreen = 1;
      /// <summary>
      /// gamma adjust value for the blue channel (1 = no adjust)
      /// </summary>
      public double gammaBlue = 1;

      /// <summary>
      /// constructor
      /// </summary>
      public GammaInfo()
      {
        // A gamma of 1 means no change, so a new object leaves the image as it is.
        gammaRed = 1;
        gammaGreen = 1;
        gammaBlue = 1;
      }

      /// <summary>
      /// constructor with gamma values.
      /// </summary>
      /// <param name="red">gamma adjust value for the red channel (1 = no adjust)</param>
      /// <param name="green">gamma adjust value for the green channel (1 = no adjust)</param>
      /// <param name="blue">gamma adjust value for the blue channel (1 = no adjust)</param>
      public GammaInfo(double red, double green, double blue)
      {
        gammaRed = red;
        gammaGreen = green;
        gammaBlue = blue;
      }
    };
    #endregion


    /// <summary>
    /// Class containing bayer factors for rgb images.
    /// </summary>
    public class BayerInfo
    {
        /// <summary>
        /// red bayer factor
        /// </summary>
        public double bayerRed = 1;
        /// <summary>
        /// green bayer factor
        /// </summary>
        public double bayerGreen = 1;
        /// <summary>
        /// blue bayer factor
        /// </summary>
        public double bayerBlue = 1;

        /// <summary>
        /// Constructor
        /// </summary>
        public BayerInfo()
        {
            // A factor of 1 on every channel leaves the colour balance unchanged.
            bayerRed = 1;
            bayerGreen = 1;
            bayerBlue = 1;
        }

        /// <summary>
        /// Constructor with initial values.
        /// </summary>
        /// <param name="red">red bayer factor</param>
        /// <param name="green">green bayer factor</param>
        /// <param name="blue">blue bayer factor</param>
        public BayerInfo(double red, double green, double blue)
        {
            bayerRed = red;
            bayerGreen = green;
            bayerBlue = blue;
        }
    };
   
      #region CameraINfoClass
    /// <summary>
    /// Class containing the information about a connected camera device.
    /// </summary>
    public class CameraInformation
    {
        /// <summary>
        /// serial number of the camera
        /// </summary>
        public string m_Serial;
        /// <summary>
        /// model id
        /// </summary>
        public string m_Model;
        /// <summary>
        /// manufacturer name
        /// </summary>
        public string m_Manufacturer;
        /// <summary>
        /// user defined camera name.
        /// </summary>
        public string m_userDefinedName;
        /// <summary>
        /// version of the camera
        /// </summary>
        public string m_CameraVersion;
        /// <summary>
        /// description of the available features
        /// </summary>
        public string m_AvailableFeatures;
        /// <summary>
        /// description of the data format
        /// </summary>
        public string m_DataFormat;
        /// <summary>
        /// ip address of the camera
        /// </summary>
        public string m_IPAdress;
        /// <summary>
        /// mac address of the camera
        /// </summary>
        public string m_MACAdress;
        /// <summary>
        /// ip address of the NIC connected to the camera
        /// </summary>
        public string m_IPAdressNIC;
        /// <summary>
        /// mac address of the NIC connected to the camera
        /// </summary>
        public string m_MACAdressNIC;
        /// <summary>
        /// GigE version
        /// </summary>
        public string m_GigEVersion;
        /// <summary>
        /// available memory of the camera
        /// </summary>
        public string m_AvailableRAM;
        /// <summary>
        /// if true, the recording restarts after it has ended.
        /// </summary>
        public bool m_restartRecordAfterEnd;
        /// <summary>
        /// if true, IRIG-B is available
        /// </summary>
        public bool m_irigAvailable;
        /// <summary>
        /// if true, MDIOS is available
        /// </summary>
        public bool m_mdiosAvailable;
        /// <summary>
        /// name of the used grabber
        /// </summary>
        public string m_usedGrabber;
        /// <summary>
        /// serial number of the grabber
        /// </summary>
        public uint m_serialGrabber;
        /// <summary>
        /// grabber card id
        /// </summary>
        public int m_cardID;
        /// <summary>
        /// analog converter settings
        /// </summary>
        public AnalogConverterInfo m_analogConverterInfo;

        /// <summary>
        /// Constructor. sets default values.
        /// </summary>
        public CameraInformation()
        {
            // A fresh converter is created so that every camera has its own scaling object, and
            // the field is never null after construction.
            m_analogConverterInfo = new AnalogConverterInfo();
            m_restartRecordAfterEnd = false;
            m_irigAvailable = false;
            m_mdiosAvailable = false;
            // All strings start empty rather than null, so callers can format them without a null
            // check.
            m_Serial = "";
            m_Model = "";
            m_Manufacturer = "";
            m_userDefinedName = "";
            m_CameraVersion = "";
            m_AvailableFeatures = "";
            m_DataFormat = "";
            m_IPAdress = "";
            m_MACAdress = "";
            m_IPAdressNIC = "";
            m_MACAdressNIC = "";
            m_GigEVersion = "";
            m_AvailableRAM = "";
            m_usedGrabber = "";
            m_serialGrabber = 0;
            m_cardID = 0;
        }

        /// <summary>
        /// copy constructor
        /// </summary>
        /// <param name="info">input object</param>
        public CameraInformation(CameraInformation info)
        {
            // The converter settings are deep copied, so changing the copy's scaling does not
            // affect the source. The strings are shared, which is harmless because strings are
            // immutable.
            m_analogConverterInfo = new AnalogConverterInfo(info.m_analogConverterInfo);
            m_restartRecordAfterEnd = info.m_restartRecordAfterEnd;
            m_irigAvailable = info.m_irigAvailable;
            m_mdiosAvailable = info.m_mdiosAvailable;
            m_Serial = info.m_Serial;
            m_Model = info.m_Model;
            m_Manufacturer = info.m_Manufacturer;
            m_userDefinedName = info.m_userDefinedName;
            m_CameraVersion = info.m_CameraVersion;
            m_AvailableFeatures = info.m_AvailableFeatures;
            m_DataFormat = info.m_DataFormat;
            m_IPAdress = info.m_IPAdress;
            m_MACAdress = info.m_MACAdress;
            m_IPAdressNIC = info.m_IPAdressNIC;
            m_MACAdressNIC = info.m_MACAdressNIC;
            m_GigEVersion = info.m_GigEVersion;
            m_AvailableRAM = info.m_AvailableRAM;
            m_usedGrabber = info.m_usedGrabber;
            // A NullReferenceException is thrown if info or its converter is null.
            m_serialGrabber = info.m_serialGrabber;
            m_cardID = info.m_cardID;
        }
    }

    /// <summary>
    /// Class containing analog converter information like units, formats and conversion factors (y= mx+b).
    /// </summary>
    public class AnalogConverterInfo
    {
        /// <summary>
        /// if true, the system supports analog i/os
        /// </summary>
        public bool m_IOsAvailable;
        /// <summary>
        /// gain value for the config m = m_AnalogConverterA/(1<<29). 
        /// </summary>
        public double m_AnalogConverterA;
        /// <summary>
        /// offset value
        /// </summary>
        public double m_AnalogConverterB;
        /// <summary>
        /// Unit string
        /// </summary>
        public string m_AnalogConverterUnit;
        /// <summary>
        /// Format string
        /// </summary>
        public string m_AnalogConverterFormat;

        /// <summary>
        /// Constructor. sets default values.
        /// </summary>
        public AnalogConverterInfo()
        {
            m_IOsAvailable = false;
            // A gain of 1 and an offset of 0 give y = x, so raw values pass through unchanged
            // until a plugin sets real factors.
            m_AnalogConverterA = 1.0;
            m_AnalogConverterB = 0.0;
            m_AnalogConverterUnit ="";
            // The default format string shows two integer and two decimal digits. For example,
            // 3.14159 is shown as 03.14.
            m_AnalogConverterFormat = "00.00";
        }

        /// <summary>
        /// copy constructor
        /// </summary>
        /// <param name="info"></param>
        public AnalogConverterInfo(AnalogConverterInfo info)
        {
            // All fields are value types or strings, so this copy fully separates the two objects.
            m_IOsAvailable = info.m_IOsAvailable;
            m_AnalogConverterA = info.m_AnalogConverterA;
            m_AnalogConverterB = info.m_AnalogConverterB;
            m_AnalogConverterUnit = info.m_AnalogConverterUnit;
            m_AnalogConverterFormat = info.m_AnalogConverterFormat;
        }
    }
    #endregion

    #region SequenceInfo

    /// <summary>
    /// Class containing all trigger dependend informations.
    /// </summary>
    public class SequenceInfo
    {
        /// <summary>
        /// total number of frames in the current sequence
        /// </summary>
        public long numberOfFramesInSequence;
        /// <summary>
        /// index of the frame which has caused the trigger event
        /// </summary>
        public long triggerOnFrameInSequence;
        /// <summary>
        /// absolute timestamp for the trigger moment
        /// </summary>
        public double triggerTimeStampInSequence;
        /// <summary>
        /// triggerTimestamp value given by the device
        /// </summary>
        public ulong triggerTickCountInSequence;

        /// <summary>
        /// Constructor which sets default values
        /// </summary>
        public SequenceInfo()
        {
            // Zero frames with a trigger at frame 0 stands for an empty sequence.
            numberOfFramesInSequence = 0;
            triggerOnFrameInSequence  = 0;
            triggerTimeStampInSequence = 0;
            triggerTickCountInSequence = 0;
        }
        /// <summary>
        /// Convenience constructor. sets values by initial parameters
        /// </summary>
        /// <param name="numberOfFrames">total number of frames in the current sequence</param>
        /// <param name="triggerOnFrame">index of the frame which has caused the trigger event</param>
        /// <param name="triggerTimeStamp">absolute timestamp for the trigger moment</param>
        /// <param name="triggerTickCount">triggerTimestamp value given by the device</param>
        public SequenceInfo(long numberOfFrames, long triggerOnFrame, double triggerTimeStamp, ulong triggerTickCount)
        {
            // The tick count stays in device units. The double timestamp is the value already
            // converted to time.
            numberOfFramesInSequence = numberOfFrames;
            triggerOnFrameInSequence  = triggerOnFrame;
            triggerTimeStampInSequence = triggerTimeStamp;
            triggerTickCountInSequence = triggerTickCount;
        }
    }
    #endregion

    /// <summary>
    /// class containig the informations of the frame trigger feature
    /// </summary>
    public class ImageBLITZInfo
    {
        /// <summary>
        /// enbled state of the frame trigger
        /// </summary>
        public bool enabled;
        /// <summary>
        /// width of the frame trigger
        /// </summary>
        public int sizeX;
        /// <summary>
        /// height of the frame trigger
        /// </summary>
        public int sizeY;
        /// <summary>
        /// horizontal offset of the frame trigger
        /// </summary>
        public int offsetX;
        /// <summary>
        /// vertical offset of the frame trigger
        /// </summary>
        public int offsetY;

        /// <summary>
        /// Constructor with default values
        /// </summary>
        public ImageBLITZInfo()
        {
            // A disabled trigger with zero size and offset means no trigger area is defined.
            enabled = false;
            sizeX = 0;
            sizeY = 0;
            offsetX = 0;
            offsetY = 0;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="enabled">enbled state of the frame trigger</param>
        /// <param name="xOff">horizontal offset of the frame trigger</param>
        /// <param name="yOff">vertical offset of the frame trigger</param>
        /// <param name="width">width of the frame trigger</param>
        /// <param name="height">height of the frame trigger</param>
        public ImageBLITZInfo(bool enabled, int xOff, int yOff, int width, int height)
        {
            this.enabled = enabled;
            // The width goes into sizeX and the height into sizeY, while the parameter order is
            // offsets first.
            sizeX = width;
            sizeY = height;
            offsetX = xOff;
            offsetY = yOff;
        }
    }

    #region ExportInformation

    /// <summary>
    /// Class containing all the informations cinfig the export information.
    /// This class is used by export plugins eg. for save recorded data as an avi file.
    /// </summary>
    public class ExportInformation
    {
        /// <summary>
        /// directory description
        /// </summary>
        public string exportDirectory;
        /// <summary>
        /// recommend export name ..)
        /// </summary>
        public string exportName;
        /// <summary>
        /// model id
        /// </summary>
        public string model;
        /// <summary>
        /// manufacturer name
        /// </summary>
        public string manufacturer;
        /// <summary>
        /// application name
        /// </summary>
        public string applicationName;
        /// <summary>
        /// user defined camera name.
        /// </summary>
        public string cameraName;
        /// <summary>
        /// start time of the record.
        /// </summary>
        public string recordStartTime;
        /// <summary>
        /// serrial number of the camera
        /// </summary>
        public string serialnumber;
        /// <summary>
        /// firmware description
        /// </summary>
        public string firmware;
        /// <summary>
        /// comment field for exporting.
        /// </summary>
        public string exportComment;
        /// <summary>
        /// height of the image in pixels
        /// </summary>
        public int sizeX;
        /// <summary>
        /// width of the image in pixels
        /// </summary>
        public int sizeY;
        /// <summary>
        /// vertical offset of the image inside the matrix
        /// </summary>
        public int offsetX;
        /// <summary>
        /// horiztonal offset of the image inside the matrix
        /// </summary>
        public int offsetY;
        /// <summary>
        /// modulo value for burst shutter mode.
        /// </summary>
        public int burstCountModulo;
        /// <summary>
        /// the padding size for the overall size calc
        /// </summary>
        public int stride;
        /// <summary>
        /// all raw format informations within an array.
        /// </summary>
        public ImageFormats format;
        /// <summary>
        /// export format eg. avi, darkness etc.
        /// </summary>
        public string exportFormat;
        /// <summary>
        /// annotation of the record
        /// </summary>
        public string recordAnnotation;
        /// <summary>
        /// framerate for the avi file
        /// </summary>
        public int frameRate;
        /// <summary>
        /// shutter time for the avi file
        /// </summary>
        public int shutterTime;
        /// <summary>
        /// total number of sequences
        /// </summary>
        public int numberOfSequences;
        /// <summary>
        /// information about the each sequences, which belongs to the current record.
        /// </summary>
        public List<SequenceInfo> sequenceInfo;
        /// <summary>
        /// time basis for the timtestamps, timestamps will be on absolute ms basis.
        /// </summary>
        public double timerBasis;
        /// <summary>
        /// bayer pattern settings
        /// </summary>
        public BayerInfo bayerInfo;
        /// <summary>
        /// gamma pattern settings.
        /// </summary>
        public GammaInfo gammaInfo;
        /// <summary>
        /// analog converter settings
        /// </summary>
        public AnalogConverterInfo analogConverterInfo;
        /// <summary>
        /// IRIG-B Settings for gige cam
        /// </summary>
        public bool irigBEnabled;
        /// <summary>
        /// MDIOS settings for gige cam
        /// </summary>
        public bool mdiosEnabled;
        /// <summary>
        /// vector with record markers
        /// </summary>
        public List<RecordMarker> recordMarkers;
        /// <summary>
        /// Image BLITZ feature for Phantom High Speed Cameras
        /// </summary>
        public ImageBLITZInfo imageBLITZ;
        /// <summary>
        /// source description
        /// </summary>
        public string source;

        /// <summary>
        /// This is the rate of triggerTickCountInSequence. Zero means no rate was supplied, so
        /// ticks cannot be turned into time by dividing by it.
        /// </summary>
        public long triggerTickCountFrequency;

        /// <summary>
        /// Constructor with default values.
        /// </summary>
        public ExportInformation()
        {
            // Every reference field is created here, so export plugins get no null lists or info
            // objects from a default instance.
            format = new ImageFormats();
            // The directory defaults to the drive root, and the export name stays empty until the
            // host sets it.
            exportDirectory = @"C:\";
            exportName = String.Empty;
            frameRate = 0;
            shutterTime = 0;
            stride = 0;
            numberOfSequences = 0;
            // A timer basis of 1 leaves timestamps unscaled.
            timerBasis = 1;
            exportComment = String.Empty;
            recordAnnotation = String.Empty;
            // Descriptive strings default to "Unknown" so that exported headers are never blank.
            // RecordInformation uses empty strings instead.
            model = "Unknown";
            manufacturer = "Unknown";
            cameraName = "Unknown";
            applicationName = "Unknown";
            recordStartTime = "Unknown";
            serialnumber = "Unknown";
            firmware = "Unknown";
            sequenceInfo = new List<SequenceInfo>();
            recordMarkers = new List<RecordMarker>();
            // Neutral colour factors apply, with 1 on every channel for both Bayer and gamma.
            bayerInfo = new BayerInfo(1, 1, 1);
            gammaInfo = new GammaInfo(1, 1, 1);
            analogConverterInfo = new AnalogConverterInfo();
            exportFormat = "";
            source = "";
            irigBEnabled = false;
            mdiosEnabled = false;
            imageBLITZ = new ImageBLITZInfo();
            // Zero means no tick frequency is known.
            triggerTickCountFrequency = 0;
            burstCountModulo = 0;
        }


    };

    #endregion

    /// <summary>
    /// Describes a record marker within  the image sequence.
    /// </summary>
    public class RecordMarker
    {
        /// <summary>
        /// Position in the sequence
        /// </summary>
        public long _position;
        /// <summary>
        /// type of the marker.
        /// </summary>
        public int _type;

        /// <summary>
        /// A marker at position 0 with type 0 is the default.
        /// </summary>
        public RecordMarker()
        {
            _position = 0;
            _type = 0;
        }

        /// <summary>
        /// The position is a long, so it can address very long sequences.
        /// </summary>
        public RecordMarker(long position, int type)
        {
            _position = position;
            _type = type;
        }
    }

    #region RecordInformation
    /// <summary>
    /// Class which contains the information of the current "file" or sequence inside the camera memory or data stream.
    /// </summary>
    public class RecordInformation
    {
        /// <summary>
        /// Current plugin ID
        /// </summary>
        public int pluginID = -1;
        /// <summary>
        /// total number of images in all sequences.
        /// </summary>
        public long numberOfImages;
        /// <summary>
        /// total number of sequences in the current file.
        /// </summary>
        public int numberOfSequences;
        /// <summary>
        /// index of the image, that has caused the trigger
        /// </summary>
        public long triggerOnFrame;
        /// <summary>
        /// timestmp when the trigger event ha occured
        /// </summary>
        public double timeStampTrigger;
        /// <summary>
        /// triggerTimestamp value given by the device
        /// </summary>
        public UInt64 triggerTickCount;
        /// <summary>
        /// time base of the timestamps
        /// </summary>
        public double timerBasis;

        /// <summary>
        /// vertical offset of the image
        /// </summary>
        public int imageOffsetX;
        /// <summary>
        /// horizotal offset of the image.
        /// </summary>
        public int imageOffsetY;
        /// <summary>
        /// height of the image sequence.
        /// </summary>
        public int imageHeight;
        /// <summary>
        /// width of the image sequence.
        /// </summary>
        public int imageWidth;
        /// <summary>
        /// framerate of the sequence.
        /// </summary>
        public int framerate;
        /// <summary>
        /// shutter time of the sequence.
        /// </summary>
        public int shuttertime;
        /// <summary>
        /// modulo value for burst mode.
        /// </summary>
        public int burstCountModulo;
        /// <summary>
        /// information of each sequence.
        /// </summary>
        public List<SequenceInfo> sequenceInfo;
       
        /// <summary>
        /// contians all available infomrations of the current raw file.
        /// </summary>
        public ImageFormats format;
        /// <summary>
        /// bayer pattern settings.
        /// </summary>
        public BayerInfo bayerInfo;
        /// <summary>
        /// gamma pattern setting
        /// </summary>
        public GammaInfo gammaInfo;
        /// <summary>
        /// model id
        /// </summary>
        public string model;
        /// <summary>
        /// manufacturer name
        /// </summary>
        public string manufacturer;
        /// <summary>
        /// user defined name of the camera
        /// </summary>
        public string cameraName;
        /// <summary>
        /// start time of the recording.
        /// </summary>
        public string recordStartTime;
        /// <summary>
        /// serrial number of the camera
        /// </summary>
        public string serialnumber;
        /// <summary>
        /// firmware string description
        /// </summary>
        public string firmware;
        /// <summary>
        /// source description string
        /// </summary>
        public string source = "";
        /// <summary>
        /// information before the connection process to an device causes an error.
        /// </summary>
        public string information;
        /// <summary>
        /// maximum information size that should be stored (Due to Small memory size in embedded system)
        /// </summary>
        public int maxInformationSize;
        /// <summary>
        /// total record size
        /// </summary>
        public Int64 recordSizeInMByte;
        /// <summary>
        /// contains all information of the analog ports.
        /// </summary>
        public AnalogConverterInfo analogConverterInfo;
        /// <summary>
        /// vector with the internal information about recordmarkers.
        /// </summary>
        public List<RecordMarker> recordMarkers;
        /// <summary>
        /// data for gige cams.
        /// </summary>
        public bool irigBEnabled;
        /// <summary>
        /// data for gige cams.
        /// </summary>
        public bool mdiosEnabled;
        /// <summary>
        /// everything about the image BLITZ feature for Phantom hgh Speed Cameras.
        /// </summary>
        public ImageBLITZInfo imageBLITZ;
        /// <summary>
        /// last trigger tick count value
        /// </summary>
        public Int64 triggerTickCountFrequency;
        /// <summary>
        /// total nuber of frames in a sequence up to the trigger point.
        /// </summary>
        public List<Int64> startAndEndFrameInSequence;

        /// <summary>
        /// Constructor which sets default value.
        /// </summary>
        public RecordInformation()
        {
            // All collections and sub-objects are created so that plugins can fill them in place
            // through the ref parameter of getRecordedFileInformation.
            bayerInfo = new BayerInfo(1, 1, 1);
            gammaInfo = new GammaInfo(1, 1, 1);
            format = new ImageFormats();
            sequenceInfo = new List<SequenceInfo>();
            // This list starts empty and carries no entries until a plugin adds them.
            startAndEndFrameInSequence = new List<long>();
            recordMarkers = new List<RecordMarker>();
            analogConverterInfo = new AnalogConverterInfo();
            // The information string is set twice, both times to an empty value.
            information = string.Empty;
            recordSizeInMByte = 0;
            irigBEnabled = false;
            mdiosEnabled = false;
            triggerTickCount = 0;
            imageBLITZ = new ImageBLITZInfo();
            source = "";
            model = "";
            manufacturer = "";
            cameraName = "";
            recordStartTime = "";
            serialnumber = "";
            firmware = "";
            information = "";
            triggerTickCountFrequency = 0;
            burstCountModulo = 0;
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~RecordInformation()
        {
            // The finalizer only drops references, which the collector would reclaim anyway. It
            // frees no unmanaged memory.
            bayerInfo = null;
            gammaInfo = null;
            format = null;
            sequenceInfo = null;
            startAndEndFrameInSequence = null;
            recordMarkers = null;
        }
    };
    #endregion
}
