// Stand-in for ClassLibrarySD.CubeSdCard, the camera maker's SD card reader library, which can't be had: it behaves as the library does when no card is in the reader.
using System;

namespace ClassLibrarySD
{
    /// <summary>
    /// Reads recordings from a camera's SD card. Only the members SDCardImporter calls are here.
    /// No card reader is reached from this stand-in, so reading the first frame fails and no
    /// recording is described.
    /// </summary>
    public class CubeSdCard
    {
        public enum CubeSdCardReaderCommands { CUBESD_COMMAND_READ_FIRST_FRAME, CUBESD_COMMAND_READ_NEXT_IMAGE, CUBESD_COMMAND_CLOSE };

        public int NumberOfSequences { get; }
        public int FrameRate { get; }
        public int FrameWidth { get; }
        public int FrameHeight { get; }
        public string CubeType { get; }
        public double AbsoluteTimerBasis_us { get; }
        public int IrigBEnabled { get; }
        public int ColorMode { get; }
        public int CompressionMode { get; }
        public IntPtr FrameBuffer { get; }

        public CubeSdCard()
        {
            CubeType = "";
            FrameBuffer = IntPtr.Zero;
        }

        /// <summary>
        /// READ_FIRST_FRAME returns the total frame count of the card, READ_NEXT_IMAGE reads frame
        /// number frame (counted from 1) into FrameBuffer, CLOSE releases the reader. A negative
        /// value means the command failed: with no card in the reader every read fails.
        /// </summary>
        public int CubeSdCardReader(CubeSdCardReaderCommands command, long frame, int n)
        {
            if (command == CubeSdCardReaderCommands.CUBESD_COMMAND_CLOSE)
            {
                return 0;
            }
            return -1;
        }

        public long GetFrameCountInSequence(int sequence)
        {
            return 0;
        }

        public long GetTriggerFrameNrAbsInSequence(int sequence)
        {
            return 0;
        }

        /// <summary>
        /// Reference time of the sequence's trigger in microseconds.
        /// </summary>
        public double GetReftimeInSequence(int sequence)
        {
            return 0;
        }
    }
}
