using System;
using System.Linq;

namespace PluginInterface
{
    /// <summary>
    /// Event arguments class, which holds cuurently aquired data from the camera.
    /// </summary>
    public class DataAvailableArgs : EventArgs
    {
        /// <summary>
        /// Id of the camera how sends the message
        /// </summary>
        public int cameraID;
        /// <summary>
        /// unmanaged pointer indicating the image data buffer.
        /// </summary>
        public IntPtr data;
        /// <summary>
        /// number of frames in the current buffer
        /// </summary>
        public int frames;
        /// <summary>
        /// index of the frame that caused a trigger.
        /// </summary>
        public int triggerOnFrame;
        /// <summary>
        /// overall size in bytes of the buffer indicated by the unmanaged pointer
        /// </summary>
        public int size;
        /// <summary>
        /// number of bits per pixel.
        /// </summary>
        public int bpp;
        /// <summary>
        /// number of lost buffers by any kind of error.
        /// </summary>
        public int errors;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="_data">unmanaged pointer indicating the image data buffer.</param>
        /// <param name="_size">overall size in bytes of the buffer indicated by the unmanaged pointer</param>
        /// <param name="_frames">number of frames in the current buffer</param>
        /// <param name="_triggerOnFrame">index of the frame that caused a trigger.</param>
        /// <param name="_bpp">number of bits per pixel.</param>
         /// <param name="_errors">number of lost buffers by any kind of error.</param>
        public DataAvailableArgs(int _cameraID, IntPtr _data, int _size, int _frames, int _triggerOnFrame, int _bpp, int _errors)
        {
           
            // The id lets the host route the buffer when several cameras raise the same event.
            cameraID = _cameraID;
            // Only the pointer is stored and the buffer is not copied, so the memory must stay
            // valid while handlers run.
            data = _data;
            // The size is the whole buffer. With 10 frames of 1024x1024 at 8 bpp, size is 10 x
            // 1048576 = 10485760 bytes.
            frames = _frames;
            triggerOnFrame = _triggerOnFrame;
            errors = _errors;
            size = _size;
            bpp = _bpp;
        }
    }
}
