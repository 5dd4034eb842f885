using System;

namespace PluginInterface
{
    /// <summary>
    /// This class is raised when the frame trigger box is shown or hidden. The maximum size limits
    /// how large that box may be.
    /// </summary>
    public class ImageBLITZArgs : EventArgs
    {
        /// <summary>
        /// active state of the trigger.
        /// </summary>
        public bool _active;

        /// <summary>
        /// maximum image size in pixels
        /// </summary>
        public int _maxSize;
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="activated">active state of the trigger.</param>
        /// <param name="maxSizeInPixels">maximum image size in pixels</param>
        public ImageBLITZArgs(bool activated, int maxSizeInPixels)
        {
            _active = activated;
            _maxSize = maxSizeInPixels;
        }
    }

    /// <summary>
    /// This class enables or disables the trigger feature for the file selected by _file.
    /// </summary>
    public class ImageBLITZOnFile : EventArgs
    {
        public bool _enable;
        public int _file;
        /// <summary>
        /// Constructor
        /// </summary>
        public ImageBLITZOnFile(bool enable, int file)
        {
            _enable = enable;
            _file = file;
        }
    }
}
