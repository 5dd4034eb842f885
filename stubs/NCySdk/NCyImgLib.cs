// Stand-in for the GigE SDK's NCyImgLib (image buffers and pixel conversion): it keeps the buffers its caller gives it and converts nothing, as the camera streams no images.
using System;
using NCyComLib;

namespace NCyImgLib
{
    public enum NCyPixelTypeID
    {
        PIXEL_TYPE_MONO8,
        PIXEL_TYPE_RAW8_GRBG,
        PIXEL_TYPE_RGB32
    }

    /// <summary>
    /// Memory given by the caller, which also frees it.
    /// </summary>
    public class NCyUserBuffer
    {
        private readonly IntPtr buffer;
        private readonly uint size;

        public NCyUserBuffer(IntPtr buffer, uint size)
        {
            this.buffer = buffer;
            this.size = size;
        }

        public IntPtr GetBuffer()
        {
            return buffer;
        }

        public uint GetBufferSize()
        {
            return size;
        }
    }

    public static class NCyPixelTypeFactory
    {
        public static NCyPixelConverter GetConverter(NCyPixelTypeID from, NCyPixelTypeID to)
        {
            return new NCyPixelConverter();
        }
    }

    /// <summary>
    /// The grabber streams no images, so there is nothing to convert.
    /// </summary>
    public class NCyPixelConverter
    {
        public NCyResult Convert(IntPtr source, uint sourceWidth, uint sourceHeight, IntPtr target, uint targetWidth, uint targetHeight, uint width, uint height, int options)
        {
            return NCyResult.NOT_SUPPORTED;
        }
    }
}
