namespace DisplayWindow.evlavio.tech.ImageProcessing
{
    /// <summary>
    /// Colour conversion modes, numbered as the ColorModeCB index that _currentColorMode holds.
    /// The default mode uses colour table 0.
    /// </summary>
    public enum colorConvertMode
    {
        convertDefault = 0
    }
}
