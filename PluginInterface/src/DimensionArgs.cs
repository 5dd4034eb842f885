using System;

namespace PluginInterface
{
    /// <summary>
    /// Class used for representing the size of the display control inside the OpenGLDisplay interface.
    /// </summary>
    public class DimensionArgs : EventArgs
    {
        /// <summary>
        /// Vertical offset.
        /// </summary>
        public int dxOff;
        /// <summary>
        /// Horizontal offset
        /// </summary>
        public int dyOff;
        /// <summary>
        /// display window width
        /// </summary>
        public int dwidth;
        /// <summary>
        /// display window height
        /// </summary>
        public int dheight;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="x">Vertical offset.</param>
        /// <param name="y">Horizontal offset</param>
        /// <param name="width">display window width</param>
        /// <param name="height">display window height</param> 
        public DimensionArgs(int x, int y, int width, int height)
        {
            // The constructor copies the values as given and does no clipping, so negative offsets
            // or zero sizes pass through unchanged.
            dxOff = x;
            dyOff = y;
            // The width and height describe the display window, not the sensor, so they can differ
            // from camWidth and camHeight in ROIArgs.
            dwidth = width;
            dheight = height;
        }
    }
}
