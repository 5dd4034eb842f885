/*
 * Exports camera recordings as one .rec file through a native buffered-write library. init opens
 * the file and writes a fixed-size text header, addImage appends each frame's raw bytes, and close
 * closes the file. The header is a HEADER_SIZE block of key=value lines, each padded with spaces
 * and ended by CRLF to fill a 32-, 64- or 128-byte slot; it is built in unmanaged memory and
 * written in a single call. Calls must come in the order init, any number of addImage, then close,
 * because all three use the file ID that init stores in _fileID. The other members answer host
 * queries with fixed values or resource lookups.
 */
using System;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Diagnostics;
using System.Runtime.InteropServices;
using PluginInterface;

namespace RenviTo
{
    public partial class RenviTo : UserControl, IExportPlugin
    {
        /// <summary>
        /// Size of each write buffer passed to openFile: 0x00010000 is 65536 bytes.
        /// </summary>
        private const uint FASTFILE_BUFFERSIZE_CUBE = 0x00010000;
        /// <summary>
        /// Number of write buffers passed to openFile; with FASTFILE_BUFFERSIZE_CUBE this gives 512
        /// × 65536 = 33554432 bytes in total.
        /// </summary>
        private const uint FASTFILE_BUFFERS_CUBE = 512;

        /// <summary>
        /// Written into the header as the HeaderVersion value.
        /// </summary>
        private const string CURRENT_HEADER = "1.0004";
        /// <summary>
        /// Size of the whole header block, 0x00140000 = 1310720 bytes. init always writes the full
        /// block, so frame data starts at this byte offset, which matches the OffsetToFirstFrame
        /// value recorded in the header.
        /// </summary>
        private const int HEADER_SIZE = 0x00140000;

        /// <summary>
        /// Frame geometry copied from ExportInformation in init; _width and _height equal sizeX and
        /// sizeY.
        /// </summary>
        private int _width;
        private int _height;
        private int _stride;
        /// <summary>
        /// Divisor for _bufferSize. Nothing shown changes it, so it stays 1.
        /// </summary>
        private int _shrinkFactor = 1;
        private int _bufferSize;
        /// <summary>
        /// Handle returned by openFile in init and passed to every later write and to closeFile. A
        /// negative value means the open failed.
        /// </summary>
        private int _fileID;
        private string _directory = @"C:\";
        /// <summary>
        /// Stays IntPtr.Zero until setParentHandle is called.
        /// </summary>
        private IntPtr _windowHandle = IntPtr.Zero;

        private ImageFormats _type;

        /// <summary>
        /// Native write of size bytes from data to the file identified by ID. addImage treats a
        /// return of -10 as a condition to retry and passes every other value back to the host.
        /// </summary>
        [DllImport("FastWrite.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int write(int ID, IntPtr data, int size);

        /// <summary>
        /// Native close for the file ID that openFile returned; its result is what close returns.
        /// </summary>
        [DllImport("FastWrite.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int closeFile(int ID);

        /// <summary>
        /// Native open taking the buffer count and buffer size. init treats a negative result as
        /// failure.
        /// </summary>
        [DllImport("FastWrite.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int openFile(String filename, uint usedBuffers, uint usedBuffersize);
        public RenviTo()
        {
            // Builds the XAML-defined parts of this UserControl before any other setup.
            InitializeComponent();

            // _type receives its format in init.
            _type = new ImageFormats();
        }

        /// <summary>
        /// Does nothing; the output file is released only through close.
        /// </summary>
        public void Dispose()
        {
            return;
        }

        public void Initialize()
        {
            return;
        }

        /// <summary>
        /// Returns a new instance with default state instead of a copy of this one's fields, so
        /// each export gets its own file ID and header settings.
        /// </summary>
        public IExportPlugin copyPlugin()
        {
            return new RenviTo();
        }

        /// <summary>
        /// All frames of an export go into the one file opened in init instead of one file per
        /// image.
        /// </summary>
        public bool isContainerFormat()
        {
            return true;
        }

        public string getSupportedFormats()
        {
            // Returns the seven format names joined by commas with no spaces, for example
            // "BAYER12,RGB12,...,MONO16". init's ColorMode and BayerFilterStart branches depend on
            // which of these formats is active.
            return ImageFormats.ImageType.BAYER12.ToString() + "," + ImageFormats.ImageType.RGB12.ToString() + "," + ImageFormats.ImageType.MONO12_PACKED.ToString() + "," + ImageFormats.ImageType.RGB10_PACKED.ToString() + "," + ImageFormats.ImageType.MONO12.ToString() + "," + ImageFormats.ImageType.GRAY8.ToString() + "," + ImageFormats.ImageType.MONO16.ToString();
        }

        private byte[] StringToByteArray(string str)
        {
            // ISO-8859-1 gives one byte per character, so a line's string length equals its byte
            // count. This is why init can advance offset by dest.Length, and why the µ in
            // ShutterTime_µs takes one byte.
            System.Text.Encoding enc = System.Text.Encoding.GetEncoding("ISO-8859-1");
            return enc.GetBytes(str);
        }

        public bool isRAWFormat()
        {
            return true;
        }

        /// <summary>
        /// Returns 0 once the file is open and the header is written, and -1 if anything throws,
        /// including a failed open. The geometry and directory fields are assigned first, so they
        /// keep the new values even when init fails.
        /// </summary>
        public int init(ExportInformation info)
        {
            try
            {
                _type.format = info.format.format;
                _width = info.sizeX;
                _height = info.sizeY;
                _directory = info.exportDirectory;
                _stride = info.stride;

                //  Create File
                string dbg = "";
                // The path is built by joining the export directory, a backslash and exportName,
                // then adding the .rec extension.
                string fileName = _directory + "\\" + info.exportName + ".rec";
                dbg = "===> RenviTo.init, before openFile" + fileName;
                Trace.WriteLine(dbg);
                _fileID = openFile(fileName, FASTFILE_BUFFERS_CUBE, FASTFILE_BUFFERSIZE_CUBE);
                dbg = "===> RenviTo.init, after openFile, _fileID =" + _fileID.ToString();
                Trace.WriteLine(dbg);

                // A negative ID from openFile is turned into an exception so that the catch block
                // returns -1.
                if (_fileID < 0)
                {
                    throw new Exception();
                }

                //  Write Header
                IntPtr rawdb = Marshal.AllocCoTaskMem(HEADER_SIZE);
                // Byte position of the next header line inside rawdb. Each line adds its padded
                // length, which includes the CRLF.
                int offset = 0;
                string dest = null;
                int lengthOfText;

                // always aligned to 32 Byte blocks

                dest = "[RAWHEADER]";
                // Pads "[RAWHEADER]" (11 characters) to 30 with spaces and adds CRLF, making 32
                // bytes. It fills bytes 0–31, and offset then moves to 32 for FormatIdentifier.
                dest = dest.PadRight(30, ' ') + "\r\n";
                // Copies exactly 32 bytes from the encoded line to rawdb at offset, so the encoded
                // line must be at least 32 bytes long.
                Marshal.Copy(StringToByteArray(dest), 0, new IntPtr(rawdb.ToInt64() + offset), 32);
                offset += dest.Length;

                dest = "FormatIdentifier=MRAW";
                dest = dest.PadRight(30, ' ') + "\r\n";
                Marshal.Copy(StringToByteArray(dest), 0, new IntPtr(rawdb.ToInt64() + offset), 32);
                offset += dest.Length;


                dest = string.Format("{0}={1}", "HeaderVersion", CURRENT_HEADER);
                dest = dest.PadRight(30, ' ') + "\r\n";
                Marshal.Copy(StringToByteArray(dest), 0, new IntPtr(rawdb.ToInt64() + offset), 32);
                offset += dest.Length;

                // Writes the header size in decimal, "OffsetToFirstFrame=1310720". That is 26
                // characters, which still fits the 30-character line.
                dest = String.Format("{0}={1:d}", "OffsetToFirstFrame", HEADER_SIZE);
                dest = dest.PadRight(30, ' ') + "\r\n";
                Marshal.Copy(StringToByteArray(dest), 0, new IntPtr(rawdb.ToInt64() + offset), 32);
                offset += dest.Length;


                dest = string.Format("{0}={1}", "VendorId", info.manufacturer);
                dest = dest.PadRight(30, ' ') + "\r\n";
                Marshal.Copy(StringToByteArray(dest), 0, new IntPtr(rawdb.ToInt64() + offset), 32);
                offset += dest.Length;

                dest = string.Format("{0}={1}", "Firmware", info.firmware);
                // Firmware gets a wider line, padded to 62 characters plus CRLF to fill a 64-byte
                // slot. CameraType below uses the same width.
                dest = dest.PadRight(62, ' ') + "\r\n";
                Marshal.Copy(StringToByteArray(dest), 0, new IntPtr(rawdb.ToInt64() + offset), 64);
                offset += dest.Length;

                dest = string.Format("{0}={1}", "CameraType", info.model);
                dest = dest.PadRight(62, ' ') + "\r\n";
                Marshal.Copy(StringToByteArray(dest), 0, new IntPtr(rawdb.ToInt64() + offset), 64);
                offset += dest.Length;

                dest = string.Format("{0}={1}", "CameraSerialNumber", info.serialnumber);
                dest = dest.PadRight(30, ' ') + "\r\n";
                Marshal.Copy(StringToByteArray(dest), 0, new IntPtr(rawdb.ToInt64() + offset), 32);
                offset += dest.Length;

                // Only MONO16 is written as ColorMode 0. Every other format, GRAY8 and MONO12
                // included, is written as 1.
                int ColorMode = 0;
                if (info.format.format == ImageFormats.ImageType.MONO16)
                {
                    ColorMode = 0;
                }
                else
                {
                    ColorMode = 1;
                }
                dest = string.Format("{0}={1:d}", "ColorMode", ColorMode);
                dest = dest.PadRight(30, ' ') + "\r\n";
                Marshal.Copy(StringToByteArray(dest), 0, new IntPtr(rawdb.ToInt64() + offset), 32);
                offset += dest.Length;

                // quadMode
                int CameraMode = 0;
                // CameraMode is 1 only when quad mode is enabled and 0 in every other case.
                if (info.format.quadModeEnabled == true)
                {
                    CameraMode = 1;
                }
                dest = string.Format("{0}={1:d}", "CameraMode", CameraMode);
                dest = dest.PadRight(30, ' ') + "\r\n";
                Marshal.Copy(StringToByteArray(dest), 0, new IntPtr(rawdb.ToInt64() + offset), 32);
                offset += dest.Length;

                dest = string.Format("{0}={1:d}", "FrameTopInPixel", info.offsetY);
                dest = dest.PadRight(30, ' ') + "\r\n";
                Marshal.Copy(StringToByteArray(dest), 0, new IntPtr(rawdb.ToInt64() + offset), 32);
                offset += dest.Length;

                dest = string.Format("{0}={1:d}", "FrameLeftInPixel", info.offsetX);
                dest = dest.PadRight(30, ' ') + "\r\n";
                Marshal.Copy(StringToByteArray(dest), 0, new IntPtr(rawdb.ToInt64() + offset), 32);
                offset += dest.Length;

                dest = string.Format("{0}={1:d}", "FrameWidthInPixel", info.sizeX);
                dest = dest.PadRight(30, ' ') + "\r\n";
                Marshal.Copy(StringToByteArray(dest), 0, new IntPtr(rawdb.ToInt64() + offset), 32);
                offset += dest.Length;

                dest = string.Format("{0}={1:d}", "FrameHeightInPixel", info.sizeY);
                dest = dest.PadRight(30, ' ') + "\r\n";
                Marshal.Copy(StringToByteArray(dest), 0, new IntPtr(rawdb.ToInt64() + offset), 32);
                offset += dest.Length;

                dest = string.Format("{0}={1:d}", "BitsPerPixel", info.format.getBitsPerPixel());
                dest = dest.PadRight(30, ' ') + "\r\n";
                Marshal.Copy(StringToByteArray(dest), 0, new IntPtr(rawdb.ToInt64() + offset), 32);
                offset += dest.Length;

                dest = string.Format("{0}={1:d}", "BurstCountModulo", info.burstCountModulo);
                dest = dest.PadRight(30, ' ') + "\r\n";
                Marshal.Copy(StringToByteArray(dest), 0, new IntPtr(rawdb.ToInt64() + offset), 32);
                offset += dest.Length;

                int IBLITZXOff = 0;
                int IBLITZYOff = 0;
                int IBLITZWidth = 0;
                int IBLITZHeight = 0;

                // When imageBLITZ is disabled, all four IBLITZ lines below are still written, each
                // with the value 0.
                if (info.imageBLITZ.enabled == true)
                {
                    IBLITZXOff = info.imageBLITZ.offsetX;
                    IBLITZYOff = info.imageBLITZ.offsetY;
                    IBLITZWidth = info.imageBLITZ.sizeX;
                    IBLITZHeight = info.imageBLITZ.sizeY;
                }

                dest = string.Format("{0}={1:d}", "IBLITZxOff", IBLITZXOff);
                dest = dest.PadRight(30, ' ') + "\r\n";
                Marshal.Copy(StringToByteArray(dest), 0, new IntPtr(rawdb.ToInt64() + offset), 32);
                offset += dest.Length;

                dest = string.Format("{0}={1:d}", "IBLITZyOff", IBLITZYOff);
                dest = dest.PadRight(30, ' ') + "\r\n";
                Marshal.Copy(StringToByteArray(dest), 0, new IntPtr(rawdb.ToInt64() + offset), 32);
                offset += dest.Length;

                dest = string.Format("{0}={1:d}", "IBLITZWidth", IBLITZWidth);
                dest = dest.PadRight(30, ' ') + "\r\n";
                Marshal.Copy(StringToByteArray(dest), 0, new IntPtr(rawdb.ToInt64() + offset), 32);
                offset += dest.Length;

                dest = string.Format("{0}={1:d}", "IBLITZHeight", IBLITZHeight);
                dest = dest.PadRight(30, ' ') + "\r\n";
                Marshal.Copy(StringToByteArray(dest), 0, new IntPtr(rawdb.ToInt64() + offset), 32);
                offset += dest.Length;


                // BayerFilterStart depends on the format. MONO16 writes -1; MONO12_PACKED writes
                // 0, RGB10_PACKED 1, RGB12 2 and BAYER12 3. GRAY8 and MONO12 have ColorMode 1 but
                // match none of the inner branches, so their header has no BayerFilterStart line.
                if (ColorMode == 0)
                {
                    // mono
                    dest = string.Format("{0}={1:d}", "BayerFilterStart", -1);
                    dest = dest.PadRight(30, ' ') + "\r\n";
                    Marshal.Copy(StringToByteArray(dest), 0, new IntPtr(rawdb.ToInt64() + offset), 32);
                    offset += dest.Length;
                }
                else
                {
                    // color
                    if (info.format.format == ImageFormats.ImageType.MONO12_PACKED)
                    {
                        dest = string.Format("{0}={1:d}", "BayerFilterStart", 0);
                        dest = dest.PadRight(30, ' ') + "\r\n";
                        Marshal.Copy(StringToByteArray(dest), 0, new IntPtr(rawdb.ToInt64() + offset), 32);
                        offset += dest.Length;

                    }
                    else if (info.format.format == ImageFormats.ImageType.RGB10_PACKED)
                    {
                        dest = string.Format("{0}={1:d}", "BayerFilterStart", 1);
                        dest = dest.PadRight(30, ' ') + "\r\n";
                        Marshal.Copy(StringToByteArray(dest), 0, new IntPtr(rawdb.ToInt64() + offset), 32);
                        offset += dest.Length;

                    }
                    else if (info.format.format == ImageFormats.ImageType.RGB12)
                    {
                        dest = string.Format("{0}={1:d}", "BayerFilterStart", 2);
                        dest = dest.PadRight(30, ' ') + "\r\n";
                        Marshal.Copy(StringToByteArray(dest), 0, new IntPtr(rawdb.ToInt64() + offset), 32);
                        offset += dest.Length;

                    }
                    else if (info.format.format == ImageFormats.ImageType.BAYER12)
                    {
                        dest = string.Format("{0}={1:d}", "BayerFilterStart", 3);
                        dest = dest.PadRight(30, ' ') + "\r\n";
                        Marshal.Copy(StringToByteArray(dest), 0, new IntPtr(rawdb.ToInt64() + offset), 32);
                        offset += dest.Length;

                    }
                }

                // The {1:f} format writes the value in fixed-point with the current culture's
                // decimal separator. The other Bayer, gamma and analog lines that use :f are
                // formatted the same way.
                dest = string.Format("{0}={1:f}", "BayerFilterRed", info.bayerInfo.bayerRed);
                dest = dest.PadRight(30, ' ') + "\r\n";
                Marshal.Copy(StringToByteArray(dest), 0, new IntPtr(rawdb.ToInt64() + offset), 32);
                offset += dest.Length;

                dest = string.Format("{0}={1:f}", "BayerFilterGreen", info.bayerInfo.bayerGreen);
                dest = dest.PadRight(30, ' ') + "\r\n";
                Marshal.Copy(StringToByteArray(dest), 0, new IntPtr(rawdb.ToInt64() + offset), 32);
                offset += dest.Length;

                dest = string.Format("{0}={1:f}", "BayerFilterBlue", info.bayerInfo.bayerBlue);
                dest = dest.PadRight(30, ' ') + "\r\n";
                Marshal.Copy(StringToByteArray(dest), 0, new IntPtr(rawdb.ToInt64() + offset), 32);
                offset += dest.Length;

                dest = string.Format("{0}={1:f}", "GammaRed", info.gammaInfo.gammaRed);
                dest = dest.PadRight(30, ' ') + "\r\n";
                Marshal.Copy(StringToByteArray(dest), 0, new IntPtr(rawdb.ToInt64() + offset), 32);
                offset += dest.Length;
                dest = string.Format("{0}={1:f}", "GammaGreen", info.gammaInfo.gammaGreen);
                dest = dest.PadRight(30, ' ') + "\r\n";
                Marshal.Copy(StringToByteArray(dest), 0, new IntPtr(rawdb.ToInt64() + offset), 32);
                offset += dest.Length;
                dest = string.Format("{0}={1:f}", "GammaBlue", info.gammaInfo.gammaBlue);
                dest = dest.PadRight(30, ' ') + "\r\n";
                Marshal.Copy(StringToByteArray(dest), 0, new IntPtr(rawdb.ToInt64() + offset), 32);
                offset += dest.Length;

                // Writes the IRIG-B flag as the integer 1 or 0 instead of True or False.
                dest = string.Format("{0}={1:d}", "IrigBEnabled", info.irigBEnabled == true ? 1 : 0);
                dest = dest.PadRight(30, ' ') + "\r\n";
                Marshal.Copy(StringToByteArray(dest), 0, new IntPtr(rawdb.ToInt64() + offset), 32);
                offset += dest.Length;

                // The four Analog lines are written only when IOs are available. If they are not,
                // the lines that follow start 128 bytes earlier in the header.
                if (info.analogConverterInfo.m_IOsAvailable == true)
                {
                    dest = string.Format("{0}={1:f}", "AnalogA", info.analogConverterInfo.m_AnalogConverterA);
                    dest = dest.PadRight(30, ' ') + "\r\n";
                    Marshal.Copy(StringToByteArray(dest), 0, new IntPtr(rawdb.ToInt64() + offset), 32);
                    offset += dest.Length;
                    dest = string.Format("{0}={1:f}", "AnalogB", info.analogConverterInfo.m_AnalogConverterB);
                    dest = dest.PadRight(30, ' ') + "\r\n";
                    Marshal.Copy(StringToByteArray(dest), 0, new IntPtr(rawdb.ToInt64() + offset), 32);
                    offset += dest.Length;
                    dest = string.Format("{0}={1}", "AnalogU", info.analogConverterInfo.m_AnalogConverterUnit);
                    dest = dest.PadRight(30, ' ') + "\r\n";
                    Marshal.Copy(StringToByteArray(dest), 0, new IntPtr(rawdb.ToInt64() + offset), 32);
                    offset += dest.Length;
                    dest = string.Format("{0}={1}", "AnalogF", info.analogConverterInfo.m_AnalogConverterFormat);
                    dest = dest.PadRight(30, ' ') + "\r\n";
                    Marshal.Copy(StringToByteArray(dest), 0, new IntPtr(rawdb.ToInt64() + offset), 32);
                    offset += dest.Length;
                }

                dest = string.Format("{0}={1:d}", "FrameRate", info.frameRate);
                dest = dest.PadRight(30, ' ') + "\r\n";
                Marshal.Copy(StringToByteArray(dest), 0, new IntPtr(rawdb.ToInt64() + offset), 32);
                offset += dest.Length;

                dest = string.Format("{0}={1:d}", "ShutterTime_µs", info.shutterTime);
                dest = dest.PadRight(30, ' ') + "\r\n";
                Marshal.Copy(StringToByteArray(dest), 0, new IntPtr(rawdb.ToInt64() + offset), 32);
                offset += dest.Length;

                // The "0.########" format writes up to eight decimal places and no trailing zeros.
                // A long result is cut to 30 characters so that, with CRLF, the line stays within
                // its 32-byte slot.
                dest = string.Format("{0}={1:0.########}", "TimerBasis_µs", info.timerBasis);
                if (dest.Length > 30)
                {
                    dest = dest.Substring(0, 30);
                }
                dest = dest.PadRight(30, ' ') + "\r\n";
                Marshal.Copy(StringToByteArray(dest), 0, new IntPtr(rawdb.ToInt64() + offset), 32);
                offset += dest.Length;

                dest = string.Format("{0}={1}", "InfoText", info.exportComment);
                // "InfoText=" takes 9 of the 126 characters, leaving 117 for the comment inside
                // its 128-byte slot. A longer comment is cut at 126 characters.
                if (dest.Length > 126)
                {
                    dest = dest.Substring(0, 126);
                }
                dest = dest.PadRight(126, ' ') + "\r\n";
                Marshal.Copy(StringToByteArray(dest), 0, new IntPtr(rawdb.ToInt64() + offset), 128);
                offset += dest.Length;

                // recordStartTime is written using its default string form, padded into a 64-byte
                // slot.
                dest = string.Format("{0}={1}", "BaseTime", info.recordStartTime);
                dest = dest.PadRight(62, ' ') + "\r\n";
                Marshal.Copy(StringToByteArray(dest), 0, new IntPtr(rawdb.ToInt64() + offset), 64);
                offset += dest.Length;

                dest = string.Format("{0}={1:d}", "NumberOfSequences", info.numberOfSequences);
                dest = dest.PadRight(30, ' ') + "\r\n";
                Marshal.Copy(StringToByteArray(dest), 0, new IntPtr(rawdb.ToInt64() + offset), 32);
                offset += dest.Length;

                // always assume first frame of whole recording is frame ONE (not zero)
                long DeltaFrame = 1;
                // Reads sequenceInfo at indices 0 to numberOfSequences-1. If numberOfSequences is
                // zero or negative, no sequence lines are written.
                for (int ii = 0; ii < info.numberOfSequences; ii++)
                {
                    // The d2 format writes the sequence index as two digits (00, 01, …); index 100
                    // and above take three digits.
                    dest = string.Format("{0}{1:d2}={2:d}", "NumberofFrames_", ii, info.sequenceInfo[ii].numberOfFramesInSequence);
                    dest = dest.PadRight(30, ' ') + "\r\n";
                    Marshal.Copy(StringToByteArray(dest), 0, new IntPtr(rawdb.ToInt64() + offset), 32);
                    offset += dest.Length;

                    dest = string.Format("{0}{1:d2}={2:d}", "FirstFrameNumber_", ii, DeltaFrame);
                    dest = dest.PadRight(30, ' ') + "\r\n";
                    Marshal.Copy(StringToByteArray(dest), 0, new IntPtr(rawdb.ToInt64() + offset), 32);
                    offset += dest.Length;

                    // Advanced after FirstFrameNumber is written and before the next sequence, so
                    // each sequence starts where the one before it ended.
                    DeltaFrame += info.sequenceInfo[ii].numberOfFramesInSequence;

                    dest = string.Format("{0}{1:d2}={2:d}", "TriggerFrameNumber_", ii, info.sequenceInfo[ii].triggerOnFrameInSequence);
                    dest = dest.PadRight(30, ' ') + "\r\n";
                    Marshal.Copy(StringToByteArray(dest), 0, new IntPtr(rawdb.ToInt64() + offset), 32);
                    offset += dest.Length;

                    // The trigger timestamp is multiplied by 1000 before formatting and cut to 30
                    // characters, the same way as TimerBasis.
                    dest = string.Format("{0}{1:d2}={2:0.########}", "Reftime_", ii, info.sequenceInfo[ii].triggerTimeStampInSequence * 1000.0);
                    if (dest.Length > 30)
                    {
                        dest = dest.Substring(0, 30);
                    }
                    dest = dest.PadRight(30, ' ') + "\r\n";
                    Marshal.Copy(StringToByteArray(dest), 0, new IntPtr(rawdb.ToInt64() + offset), 32);
                    offset += dest.Length;
                }

                // Marks the end of the key=value lines. Bytes from here up to HEADER_SIZE are not
                // set by this method.
                dest = string.Format("End of header");
                dest = dest.PadRight(30, ' ') + "\r\n";
                Marshal.Copy(StringToByteArray(dest), 0, new IntPtr(rawdb.ToInt64() + offset), 32);
                offset += dest.Length;

                Trace.WriteLine("===> RenviTo.init, before write header");
                // Writes the whole HEADER_SIZE block, not just the bytes up to offset, so the
                // first frame lands at OffsetToFirstFrame. The return value of this write is not
                // checked.
                write(_fileID, rawdb, HEADER_SIZE);
                Trace.WriteLine("===> RenviTo.init, after write header");

                // Frees the header block only after the write call has returned.
                Marshal.FreeCoTaskMem(rawdb);

                // For a 1024 × 1024 frame with _shrinkFactor 1, this gives 1048576.
                _bufferSize = info.sizeX * info.sizeY / _shrinkFactor;

                return 0;
            }
            catch (Exception e)
            {
                return -1;
            }
        }

        /// <summary>
        /// Appends datasize raw bytes from data to the open file and returns the native result. It
        /// must be called between a successful init and close.
        /// </summary>
        public int addImage(IntPtr data, int datasize, ref string fileName)
        {
            int err = write(_fileID, data, datasize);
            // A result of -10 is retried every 200 ms until write returns some other value. This
            // loop has no limit, so the caller's thread stays blocked for as long as -10 keeps
            // coming back.
            if (err == -10)
            {
                do
                {
                    System.Threading.Thread.Sleep(200);
                    err = write(_fileID, data, datasize);
                } while (err == -10);

                return err;
            }
            return err;

        }

        /// <summary>
        /// Closes the file opened by init and returns the native result. Using the instance again
        /// needs a new init.
        /// </summary>
        public int close(bool displayImages)
        {
            int retVal = closeFile(_fileID);

            return retVal;
        }

        /// <summary>
        /// Stores the host window handle in _windowHandle.
        /// </summary>
        public void setParentHandle(IntPtr handle)
        {
            _windowHandle = handle;
        }

        public string getPluginType()
        {
            // Same string as the extension init gives the output file.
            return "rec";
        }

        /// <summary>
        /// Looks up both texts by key in the current WPF application's resources. FindResource
        /// throws if a key is missing.
        /// </summary>
        public string getPluginInfo(ref string extendendPluginInfo)
        {
            extendendPluginInfo = (string)System.Windows.Application.Current.FindResource("Dict_REC_Modi");
            return (string)System.Windows.Application.Current.FindResource("Dict_REC_Info");
        }

        /// <summary>
        /// Returns null; this plugin offers no user control.
        /// </summary>
        public UserControl getUserControl()
        {
            return null;
        }

        public bool optionsSet()
        {
            return true;
        }
    }
}
