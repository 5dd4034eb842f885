namespace MotionBlitzWpf
{
    /// <summary>
    /// Values of the application property "OperationMode".
    /// </summary>
    public static class MBConstants
    {
        public enum SOFTWARE_MODI { CUBE = 0, LTR = 1, KIT = 2 }
    }

    /// <summary>
    /// Render arguments handed to CameraDisplay: setPicture offset, rotation and flip.
    /// </summary>
    public enum RenderTypes { UPDATE_FRAME = 0, NO_ROTATE = 0, NO_FLIP = 0 }
}
