// Stand-in for the GigE SDK's NCyDispLib (native display window): it opens no window, so IsOpened stays false and a display loop ends at once.
using System;
using NCyComLib;
using NCyImgLib;

namespace NCyDispLib
{
    public class NCyDisplayEx
    {
        /// <summary>
        /// Lets the window system place the window.
        /// </summary>
        public const int DefaultPosition = -1;

        public NCyResult Open(IntPtr parentWindow, int x, int y, ushort width, ushort height)
        {
            return NCyResult.NOT_SUPPORTED;
        }

        public NCyResult SetWindowTitle(string title)
        {
            return NCyResult.NOT_SUPPORTED;
        }

        public bool IsOpened()
        {
            return false;
        }

        public NCyResult Display(IntPtr image, uint size, ushort width, ushort height, NCyPixelTypeID pixelType)
        {
            return NCyResult.NOT_SUPPORTED;
        }

        public NCyResult Close()
        {
            return NCyResult.OK;
        }
    }
}
