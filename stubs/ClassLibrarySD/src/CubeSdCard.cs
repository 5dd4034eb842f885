// Stand-in for ClassLibrarySD.CubeSdCard, the camera maker's SD card reader library, which can't be had: it reads one card holding one recording of three sequences.
using System;
using System.Runtime.InteropServices;

namespace ClassLibrarySD
{
    /// <summary>
    /// Reads recordings from a camera's SD card. Only the members SDCardImporter calls are here.
    /// The card holds one recording of three sequences of 100, 200 and 300 frames, 640 x 480
    /// pixels of 16 bits at 1000 fps, recorded one after another and each triggered at its middle
    /// frame; the timer counts microseconds from the first frame.
    /// </summary>
    public class CubeSdCard
    {
        public enum CubeSdCardReaderCommands { CUBESD_COMMAND_READ_FIRST_FRAME, CUBESD_COMMAND_READ_NEXT_IMAGE, CUBESD_COMMAND_CLOSE };

        public int NumberOfSequences { get; private set; }
        public int FrameRate { get; private set; }
        public int FrameWidth { get; private set; }
        public int FrameHeight { get; private set; }
        public string CubeType { get; private set; }
        public double AbsoluteTimerBasis_us { get; private set; }
        public int IrigBEnabled { get; private set; }
        public int ColorMode { get; private set; }
        public int CompressionMode { get; private set; }
        public IntPtr FrameBuffer { get; private set; }

        private short[] pixels;

        public CubeSdCard()
        {
            CubeType = "";
        }

        private long ticksPerFrame { get { return (long)(1000000 / FrameRate / AbsoluteTimerBasis_us); } }

        /// <summary>
        /// READ_FIRST_FRAME describes the card, reads frame 1 and returns the total frame count;
        /// READ_NEXT_IMAGE reads frame number frame (counted from 1) into FrameBuffer; CLOSE frees
        /// the buffer. A negative value means the command failed.
        /// </summary>
        public int CubeSdCardReader(CubeSdCardReaderCommands command, long frame, int n)
        {
            switch (command)
            {
                case CubeSdCardReaderCommands.CUBESD_COMMAND_READ_FIRST_FRAME:
                    NumberOfSequences = 3;
                    FrameRate = 1000;
                    FrameWidth = 640;
                    FrameHeight = 480;
                    CubeType = "CUBE7";
                    AbsoluteTimerBasis_us = 1.0;
                    IrigBEnabled = 1;
                    ColorMode = 1;
                    CompressionMode = 0;
                    if (FrameBuffer == IntPtr.Zero)
                    {
                        pixels = new short[FrameWidth * FrameHeight];
                        FrameBuffer = Marshal.AllocHGlobal(pixels.Length * 2);
                    }
                    readImage(1);
                    return (int)getSequenceStart(NumberOfSequences);
                case CubeSdCardReaderCommands.CUBESD_COMMAND_READ_NEXT_IMAGE:
                    if (FrameBuffer == IntPtr.Zero || frame < 1 || frame > getSequenceStart(NumberOfSequences))
                        return -1;
                    readImage(frame);
                    return 1;
                default:
                    Marshal.FreeHGlobal(FrameBuffer);
                    FrameBuffer = IntPtr.Zero;
                    return 0;
            }
        }

        public long GetFrameCountInSequence(int sequence)
        {
            return 100 * (sequence + 1);
        }

        /// <summary>
        /// The trigger frame, counted from 1 over the whole recording.
        /// </summary>
        public long GetTriggerFrameNrAbsInSequence(int sequence)
        {
            return getSequenceStart(sequence) + GetFrameCountInSequence(sequence) / 2;
        }

        /// <summary>
        /// Reference time of the sequence's trigger in microseconds.
        /// </summary>
        public double GetReftimeInSequence(int sequence)
        {
            return (GetTriggerFrameNrAbsInSequence(sequence) - 1) * ticksPerFrame * AbsoluteTimerBasis_us;
        }

        /// <summary>
        /// Frames before the sequence, so the sequence's first frame counted from 0.
        /// </summary>
        private long getSequenceStart(int sequence)
        {
            return 50 * sequence * (sequence + 1);
        }

        /// <summary>
        /// Diagonal stripes that move one pixel a frame, with the frame header in the first 32
        /// bytes: input ports D1 to D4 (bits 4 to 7 of byte 7, inverted) count the frames, bytes 8
        /// to 14 hold the tick count, byte 15 the analog input and bytes 25 to 31 the IRIG-B time
        /// in BCD (1/100 s, 1/10000 s, day hundreds, day, hours, minutes, seconds) from day 1.
        /// </summary>
        private void readImage(long frame)
        {
            long index = frame - 1;
            for (int y = 0; y < FrameHeight; y++)
                for (int x = 0; x < FrameWidth; x++)
                    pixels[y * FrameWidth + x] = (short)(((x + y + index) % 256) << 8);
            Marshal.Copy(pixels, 0, FrameBuffer, pixels.Length);

            long tick = index * ticksPerFrame;
            long time_us = (long)(tick * AbsoluteTimerBasis_us);
            long seconds = time_us / 1000000;
            long day = 1 + seconds / 86400;
            byte[] header = new byte[32];
            header[7] = (byte)~((index % 16) << 4);
            for (int i = 0; i < 7; i++)
                header[8 + i] = (byte)(tick >> (8 * i));
            header[15] = (byte)index;
            header[25] = bcd(time_us % 1000000 / 10000);
            header[26] = bcd(time_us % 10000 / 100);
            header[27] = (byte)((day / 100) << 4);
            header[28] = bcd(day % 100);
            header[29] = bcd(seconds / 3600 % 24);
            header[30] = bcd(seconds / 60 % 60);
            header[31] = bcd(seconds % 60);
            Marshal.Copy(header, 0, FrameBuffer, header.Length);
        }

        private static byte bcd(long value)
        {
            return (byte)(((value / 10) << 4) | (value % 10));
        }
    }
}
