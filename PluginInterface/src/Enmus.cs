using System.Windows.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Timers;

namespace PluginInterface
{
    /// <summary>
    /// camera status
    /// </summary>
    public enum CameraState { RECORDING=0, STOPPED=1, NOT_DEFINED=2};
    /// <summary>
    /// Load Mode
    /// </summary>
    public enum OpenFilesMode { NONE = 0, INTERNALFILE = 1, EXTERNALFILE = 2, SDCARD = 3 };

    /// <summary>
    /// bayer mode types
    /// </summary>
    public enum BAYER_MODE { BAYER_GBRG = 0, BAYER_BGGR, BAYER_GRBG, BAYER_RGGB, NONE }


    /// <summary>
    /// special set mode for the roi adjust feature.
    /// </summary>
    public enum ROISetMode { DEFAULT = 0, ROI_ADJUST_MODE=1 };

    /// <summary>
    /// ROIArgs.state of roiControlActivationState: cancel (stop), set (run), enter (start), centre.
    /// </summary>
    public enum ROICHANGEAGENTSTATE { CHANGE_AGENT_STOP = -1, CHANGE_AGENT_RUN = 0, CHANGE_AGENT_START = 1, CHANGE_AGENT_CENTER = 2 };

    /// <summary>
    /// Stopmode.
    /// </summary>
    public enum RecordStopMode { STOP = 0, STOP_BY_SOFTWARE_TRIGGER = 1, ABORT = 2 };
}
