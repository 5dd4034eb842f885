namespace PluginInterface
{
    /// <summary>
    /// Class containing information about image types (color depth, picture pattern etc).
    /// </summary>
    public class ImageFormats
    {
        /// <summary>
        /// type of the image.
        /// </summary>
        public enum ImageType { MONO1 = 0, GRAY4 = 1, GRAY8 = 2, BAYER_GRBG = 3, BAYER_GBRG = 4, BAYER_RGGB = 5, BAYER_BGGR = 6, COLOR_RGB32 = 7, MONO12 = 9, MONO16 = 10, MONO12_PACKED = 11, RGB10_PACKED = 12, RGB12 = 13, BAYER12 = 14, BAYER_OVERLAY = 15, RGB24_PLANAR = 16, RGB24_OVERLAY = 17, HSV_OVERLAY = 18};
        /// <summary>
        /// if true, this image contains four lines for a single line ( 4pixel mode ).
        /// </summary>
        public bool quadModeEnabled;
        /// <summary>
        /// actuall image format.
        /// </summary>
        public ImageType format = ImageType.GRAY8;

        /// <summary>
        /// Constructor
        /// </summary>
        public ImageFormats()
        {
            // The default is 8-bit gray without quad mode.
            quadModeEnabled = false;
            format = ImageType.GRAY8;
        }

        /// <summary>
        /// copy constructor.
        /// </summary>
        /// <param name="formats">input object</param>
        public ImageFormats(ImageFormats formats)
        {
            // Only value fields are copied, so the copy is fully independent.
            quadModeEnabled = formats.quadModeEnabled;
            format = formats.format;
        }

        /// <summary>
        /// Returns the number of bits per pixel according to the member "format".
        /// </summary>
        /// <returns>number of bit per pixel.</returns>
        public int getBitsPerPixel()
        {
            // return bits per pixel.
            int bpp = 0;
            // An ImageType value that is not listed, such as a cast integer, falls through and
            // gives 0.
            switch (format)
            {
                case ImageType.MONO1:
                    bpp = 1;
                    break;
                case ImageType.GRAY4:
                    bpp = 4;
                    break;
                case ImageType.GRAY8:
                // All Bayer layouts store one 8-bit sample per pixel, so they share the GRAY8
                // width.
                case ImageType.BAYER_GRBG:
                case ImageType.BAYER_GBRG:
                case ImageType.BAYER_RGGB:
                case ImageType.BAYER_BGGR:
                    bpp = 8;
                    break;
                case ImageType.COLOR_RGB32:
                    // RGB32 uses 32 bits. A 640x480 frame takes 640 x 480 x 4 = 1228800 bytes.
                    bpp = 32;
                    break;
                case ImageType.MONO12_PACKED:
                    bpp = 12;
                    break;
                case ImageType.MONO12:
                case ImageType.MONO16:
                case ImageType.BAYER12:
                    bpp = 16;
                    break;
                case ImageType.BAYER_OVERLAY:
                case ImageType.RGB24_PLANAR:
                case ImageType.RGB24_OVERLAY:
                case ImageType.HSV_OVERLAY:
                    bpp = 24;
                    break;
                case ImageType.RGB10_PACKED:
                    bpp = 32;
                    break;
                case ImageType.RGB12:
                    bpp = 48;
                    break;
            }
            return bpp;
        }
    }
}
