// Stand-in for the GigE SDK's NCyImgLib (image buffers and pixel conversion).
using System;
using System.Runtime.InteropServices;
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
        /// <summary>
        /// Returns null for a pair the stand-in can't convert; only GRBG Bayer RAW8 to RGB32 is known.
        /// </summary>
        public static NCyPixelConverter GetConverter(NCyPixelTypeID from, NCyPixelTypeID to)
        {
            if (from == NCyPixelTypeID.PIXEL_TYPE_RAW8_GRBG && to == NCyPixelTypeID.PIXEL_TYPE_RGB32)
                return new NCyPixelConverter();
            return null;
        }
    }

    /// <summary>
    /// GRBG Bayer RAW8 to RGB32 (B, G, R, 255 per pixel); each 2 x 2 Bayer cell gives its colours
    /// to its four pixels.
    /// </summary>
    public class NCyPixelConverter
    {
        public NCyResult Convert(IntPtr source, uint sourceWidth, uint sourceHeight, IntPtr target, uint targetWidth, uint targetHeight, uint width, uint height, int options)
        {
            if (width > sourceWidth || height > sourceHeight || width > targetWidth || height > targetHeight)
                return NCyResult.NOT_SUPPORTED;

            for (uint y = 0; y < height; y++)
            {
                uint green = (y & ~1u) * sourceWidth;
                uint blue = Math.Min((y & ~1u) + 1, sourceHeight - 1) * sourceWidth;
                for (uint x = 0; x < width; x++)
                {
                    uint cell = x & ~1u;
                    uint pixel = (y * targetWidth + x) * 4;
                    Marshal.WriteByte(target, (int)pixel, Marshal.ReadByte(source, (int)(blue + cell)));
                    Marshal.WriteByte(target, (int)pixel + 1, Marshal.ReadByte(source, (int)(green + cell)));
                    Marshal.WriteByte(target, (int)pixel + 2, Marshal.ReadByte(source, (int)(green + Math.Min(cell + 1, sourceWidth - 1))));
                    Marshal.WriteByte(target, (int)pixel + 3, 255);
                }
            }
            return NCyResult.OK;
        }
    }
}
