/*
 * Reads a camera recording's metadata from an SD card through CubeSdCard, fills the public fields
 * and per-sequence lists, and then serves single frames. For each frame it decodes header bytes
 * into a tick count, an IO summary string and an optional IRIG-B time. readSDCard must run first,
 * because getFramePtr dereferences the reader it creates and createInfoControl displays the values
 * it stores. close sends the reader's close command and drops the reader. getInfoControl builds a
 * WPF info panel whose label widths track a header shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClassLibrarySD;
using System.Windows.Controls;
using PluginInterface;
using System.Windows;
using System.Windows.Data;


namespace SDCardImporter
{
    public class SDCardImporter
    {
        /// <summary>
        /// Created by readSDCard even when reading fails, and set to null by close.
        /// </summary>
        CubeSdCard CSD;
        public long numberOfImages;
        public int numberOfSequences;
        public int imageHeight;
        public int imageWidth;
        public int gain;
        public int framerate;
        public string cameraModel;
        public double timerBasis;
        public List<long> numberOfFramesInSequence;
        public List<long> triggerOnFrameInSequence;
        public List<long> triggerTickCountInSequence;
        public List<double> triggerTimeStampInSequence;
        /// <summary>
        /// Holds two entries per sequence, the absolute first and last frame, so sequence n is at
        /// indices 2n and 2n+1.
        /// </summary>
        public List<long> startAndEndFrameInSequence;
        public ImageFormats format;
        public bool _isIRIGBEnabled;
        /// <summary>
        /// Static, so every importer hands out the same header instance, and each panel's label
        /// widths bind to it.
        /// </summary>
        static InfoHeader _infoHeader = new InfoHeader();
        private InfoPanel _infoPanel;
        public SDCardImporter()
        {
            CSD = null;
            _infoPanel = null;
            numberOfImages = 0;
            numberOfSequences = 0;
            imageHeight = 0;
            imageWidth = 0;
            gain = 0;
            framerate = 0;
            cameraModel = "";
            timerBasis = 0.0;

            numberOfFramesInSequence = new List<long>();
            triggerOnFrameInSequence = new List<long>();
            triggerTimeStampInSequence = new List<double>();
            triggerTickCountInSequence = new List<long>();
            startAndEndFrameInSequence = new List<long>();
            format = new ImageFormats();
            _isIRIGBEnabled = false;
        }

        ~SDCardImporter()
        {
            numberOfFramesInSequence = null;

            triggerOnFrameInSequence = null;

            triggerTimeStampInSequence = null;

            triggerTickCountInSequence = null;
            
            startAndEndFrameInSequence = null;
            format = null;     
        }

        /// <summary>
        /// Sends the read-first-frame command; a positive result is taken as the image count, and
        /// anything else returns -1 with no fields filled.
        /// </summary>
        public int readSDCard()
        {
            CSD = new CubeSdCard();
            int ret = CSD.CubeSdCardReader(CubeSdCard.CubeSdCardReaderCommands.CUBESD_COMMAND_READ_FIRST_FRAME, 0, 1);
            if (ret > 0)
            {
                numberOfImages = ret;
                numberOfSequences = (int)CSD.NumberOfSequences;
                framerate = (int)CSD.FrameRate;
                imageWidth = (int)CSD.FrameWidth;
                imageHeight = (int)CSD.FrameHeight;

                // The AppTitle entry must hold a string; a missing entry casts to null and ToLower
                // would throw.
                string app = (string)Application.Current.Properties["AppTitle"];
                if (app.ToLower().Contains("hispec"))
                {
                    if (CSD.CubeType.ToLower().Contains("cube6"))
                        cameraModel = "HiSpec 2";
                    else
                        cameraModel = "HiSpec 5";
                }
                else
                    cameraModel = CSD.CubeType;
                timerBasis = CSD.AbsoluteTimerBasis_us;
                if (CSD.IrigBEnabled == 0)
                    _isIRIGBEnabled = false;
                else
                    _isIRIGBEnabled = true;

                // Sequences are laid out back to back: with 100 and 50 frames, the ranges are 0–99
                // and 100–149, and an absolute trigger at frame 120 is stored as 20 in the second
                // sequence.
                long startframe = 0;
                for (int seqNr = 0; seqNr < CSD.NumberOfSequences; seqNr++)
                {
                    startAndEndFrameInSequence.Add(startframe);
                    startAndEndFrameInSequence.Add(startframe + CSD.GetFrameCountInSequence(seqNr) - 1);
                    numberOfFramesInSequence.Add(CSD.GetFrameCountInSequence(seqNr));
                    triggerOnFrameInSequence.Add(CSD.GetTriggerFrameNrAbsInSequence(seqNr) - startframe);
                    // The reference time is divided by 1000 for the timestamp and divided by the
                    // timer basis, then truncated, for the tick count; a reftime of 5000 with
                    // basis 2.5 gives 5.0 and 2000.
                    triggerTimeStampInSequence.Add((CSD.GetReftimeInSequence(seqNr) / 1000.0));
                    triggerTickCountInSequence.Add((Int64)(CSD.GetReftimeInSequence(seqNr) / CSD.AbsoluteTimerBasis_us));

                    // the startframe of next stream should start after endframe + 1 of previous stream
                    startframe += CSD.GetFrameCountInSequence(seqNr);
                }

                // ColorMode 0 selects MONO12 and any other value selects MONO16; in both branches,
                // any nonzero CompressionMode turns on quad mode.
                if (CSD.ColorMode == 0)
                {
                    // Bayer 
                    format.format = ImageFormats.ImageType.MONO12;
                    if (CSD.CompressionMode == 0)
                        // No Compression
                        format.quadModeEnabled = false;
                    else
                        // Quad Mode Compression
                        format.quadModeEnabled = true;
                }
                else
                {
                    // Monochrome
                    format.format = ImageFormats.ImageType.MONO16;
                    if (CSD.CompressionMode == 0)
                        // No Compression
                        format.quadModeEnabled = false;
                    else
                        // Quad Mode Compression
                        format.quadModeEnabled = true;
                }

                return ret;
            }
            else
                return -1;
        }

        /// <summary>
        /// Safe to call repeatedly, because the close command is only sent while a reader exists.
        /// </summary>
        public void close()
        {
            if (CSD != null)
                CSD.CubeSdCardReader(CubeSdCard.CubeSdCardReaderCommands.CUBESD_COMMAND_CLOSE, 1, 1);
            CSD = null;
        }

        /// <summary>
        /// Passes iFrameNr + 1 to the reader's read-next-image command and returns the reader's
        /// FrameBuffer pointer; this method does not copy the pixel data.
        /// </summary>
        public unsafe IntPtr getFramePtr(long iFrameNr, ref Int64 tickCount, ref string ioValues)
        {
            unsafe
            {
                byte Input_Port_States = 0;
                byte Input_Line_State = 0;

                CSD.CubeSdCardReader(CubeSdCard.CubeSdCardReaderCommands.CUBESD_COMMAND_READ_NEXT_IMAGE, iFrameNr + 1, 1);
                tickCount = 0;
                // Builds the tick count from bytes 14 down to 8, with byte 14 most significant; if
                // only byte 9 is 0x01, the result is 256.
                for (int i = 14; i >= 8; i--)
                {
                    tickCount = (tickCount << 8) + ((byte*)CSD.FrameBuffer.ToPointer())[i];
                }
                // The port byte is inverted before bits 4–7 are read as D1–D4; a raw 0xE0 inverts
                // to 0x1F, giving D1=1 and D2–D4=0.
                Input_Port_States = *(((byte*)CSD.FrameBuffer.ToPointer()) + 7);
                //invert
                Input_Port_States = (byte)~Input_Port_States;
                // Byte 15 is printed as A1 with the format 000.0000, so a value of 5 shows as
                // 005.0000.
                Input_Line_State = *(((byte*)CSD.FrameBuffer.ToPointer()) + 15);

                int D1 = Input_Port_States & 0x10;
                if (D1 == 0x10)
                    D1 = 1;
                else
                    D1 = 0;
                int D2 = Input_Port_States & 0x20;
                if (D2 == 0x20)
                    D2 = 1;
                else
                    D2 = 0;
                int D3 = Input_Port_States & 0x40;
                if (D3 == 0x40)
                    D3 = 1;
                else
                    D3 = 0;
                int D4 = Input_Port_States & 0x80;
                if (D4 == 0x80)
                    D4 = 1;
                else
                    D4 = 0;
                ioValues = string.Format("IOs: D1:{0:d} D2:{1:d} D3:{2:d} D4:{3:d} A1:{4:000.0000}", D1, D2, D3, D4, Input_Line_State);
                // The IRIG-B time is appended only when the card header reported it enabled.
                if (_isIRIGBEnabled)
                    ioValues += " " + getIRIGBValue(CSD.FrameBuffer);
                return CSD.FrameBuffer;
            }
        }

        /// <summary>
        /// Creates the panel lazily on first call; the two heights are fixed at 51 and 26.
        /// </summary>
        public void getInfoControl(ref UserControl infoHeader, ref int infoHeaderHeight, ref UserControl infoControl, ref int infoControlHeight)
        {
            if (_infoPanel == null)
                createInfoControl();
            infoHeader = _infoHeader;
            infoControl = _infoPanel;
            infoHeaderHeight = 51;
            infoControlHeight = 26;
        }

        public void createInfoControl()
        {
            _infoPanel = new InfoPanel();
            _infoPanel.SequencesLB.Content = numberOfSequences;
            _infoPanel.FrameCountLB.Content = numberOfImages;
            // In quad mode, the displayed size is doubled; 640 x 480 shows as "1280 x 960(Q)".
            if (format.quadModeEnabled)
                _infoPanel.ImageSizeLB.Content = (imageWidth * 2) + " x " + (imageHeight * 2) + "(Q)";
            else
                _infoPanel.ImageSizeLB.Content = imageWidth + " x " + imageHeight;
            _infoPanel.FramerateLB.Content = framerate.ToString();
            _infoPanel.CameraModelLB.Content = cameraModel;

            // Binding each panel label's Width to the matching header label's ActualWidth keeps
            // the value columns aligned with the header columns.
            Binding bSequences = new Binding("ActualWidth");
            bSequences.Source = _infoHeader.SequencesLB;
            _infoPanel.SequencesLB.SetBinding(Label.WidthProperty, bSequences);
            Binding bFrameCount = new Binding("ActualWidth");
            bFrameCount.Source = _infoHeader.FrameCountLB;
            _infoPanel.FrameCountLB.SetBinding(Label.WidthProperty, bFrameCount);
            Binding bImageSize = new Binding("ActualWidth");
            bImageSize.Source = _infoHeader.ImageSizeLB;
            _infoPanel.ImageSizeLB.SetBinding(Label.WidthProperty, bImageSize);
            Binding bFrameRate = new Binding("ActualWidth");
            bFrameRate.Source = _infoHeader.FramerateLB;
            _infoPanel.FramerateLB.SetBinding(Label.WidthProperty, bFrameRate);
            Binding bCameraModel = new Binding("ActualWidth");
            bCameraModel.Source = _infoHeader.CameraModelLB;
            _infoPanel.CameraModelLB.SetBinding(Label.WidthProperty, bCameraModel);
        }

        /// <summary>
        /// Formats a byte as two BCD digits, clamping any nibble above 9 to 9; 0x37 gives "37" and
        /// 0x4C gives "49".
        /// </summary>
        private string strBCD2ASCII2(byte value)
        {
            int hi = (value >> 4) & 0xF;
            int lo = value & 0x0F;
            if (hi > 9)
                hi = 9;
            if (lo > 9)
                lo = 9;

            return hi.ToString() + lo.ToString();
        }

        /// <summary>
        /// Reads BCD bytes at fixed offsets; for byte 27 only its high nibble is used, shifted
        /// down. With bytes 27–31 = 0x10, 0x23, 0x12, 0x34, 0x56 and bytes 25–26 = 0x78, 0x90, the
        /// result is "0123 12:34:56.7890".
        /// </summary>
        private unsafe string getIRIGBValue(IntPtr data)
        {
            if (data != IntPtr.Zero)
            {
                return strBCD2ASCII2((byte)(*(((byte*)data.ToPointer()) + 27) >> 4)) +
                       strBCD2ASCII2(*(((byte*)data.ToPointer()) + 28)) + " " +
                       strBCD2ASCII2(*(((byte*)data.ToPointer()) + 29)) + ":" +
                       strBCD2ASCII2(*(((byte*)data.ToPointer()) + 30)) + ":" +
                       strBCD2ASCII2(*(((byte*)data.ToPointer()) + 31)) + "." +
                       strBCD2ASCII2(*(((byte*)data.ToPointer()) + 25)) +
                       strBCD2ASCII2(*(((byte*)data.ToPointer()) + 26));
            }
            // A zero pointer yields an empty string, so nothing but the separating space is
            // appended.
            return string.Empty;
        }
    }
}
