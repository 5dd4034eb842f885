namespace Display
{
    /// <summary>
    /// Rotation of the displayed image, numbered as CameraDisplay's quarter-turn index that
    /// DisplayPanel.turnImage receives: 1 = right (clockwise), -1 = left, 2 = upside down.
    /// </summary>
    public enum DisplayType
    {
        Rotate270 = -1,
        Default = 0,
        Rotate90 = 1,
        Rotate180 = 2
    }

    /// <summary>
    /// Direction of a coordinate conversion between the caller's unrotated frame (external) and
    /// the rotated display (internal).
    /// </summary>
    public enum ConvMode
    {
        EXTERNAL_L_TO_INTERNAL = 0,
        INTERNAL_L_TO_EXTERNAL = 1
    }
}
