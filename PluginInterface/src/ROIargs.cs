using System;

namespace PluginInterface
{
    /// <summary>
    /// Arguments class used when the user wants to activate the roi mode.
    /// </summary>
    public class ROIArgs : EventArgs
    {
        /// <summary>
        /// State of the roi (true : active, false : inactive)
        /// </summary>
        public int state;
        /// <summary>
        /// Vertical Offset of the selected ROI
        /// </summary>
        public int roiXOff;
        /// <summary>
        /// Horizontal Offset of the selected ROI
        /// </summary>
        public int roiYOff;
        /// <summary>
        /// Width of the selected ROI
        /// </summary>
        public int roiWidth;
        /// <summary>
        /// Height of the selected ROI
        /// </summary>
        public int roiHeight;
        /// <summary>
        /// Width of the camera matrix
        /// </summary>
        public int camWidth;
        /// <summary>
        /// Height of the camera matrix
        /// </summary>
        public int camHeight;
        /// <summary>
        /// Showing centered ROI Controls.
        /// </summary>
        public bool showCentered;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="roiState">Initial ROI State ( true : active, false : inacticve )</param>
        /// <param name="roix">Vertical Offset of the selected ROI</param>
        /// <param name="roiy">Horizontal Offset of the selected ROI</param>
        /// <param name="roiwidth">Width of the selected ROI</param>
        /// <param name="roiheight">Height of the selected ROI</param>
        /// <param name="width">Width of the camera matrix</param>
        /// <param name="height">Height of the camera matrix</param>
        public ROIArgs(int roiState, int roix, int roiy, int roiwidth, int roiheight, int width, int height, bool showCentered)
        {
            // No check is made that the ROI lies inside the camera matrix, so roiXOff + roiWidth
            // may exceed camWidth unless the sender keeps to that rule.
            roiXOff = roix;
            roiYOff = roiy;
            roiWidth = roiwidth;
            roiHeight = roiheight;
            // The state is an int even though it is documented as true or false, so receivers
            // should treat any nonzero value as active.
            state = roiState;
            // The camera matrix size is sent with the ROI so that the receiver can scale or limit
            // the ROI controls without asking the plugin again.
            camWidth = width;
            camHeight = height;
            this.showCentered = showCentered;
        }
    }
}
