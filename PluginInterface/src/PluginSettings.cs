namespace PluginInterface
{
    /// <summary>
    /// Class containing basic settings for the plugin.
    /// </summary>
    /// <remarks>the default value is set in the constructor. feel free to change them</remarks>
    public class PluginSettings
    {
        /// <summary>
        /// If true, the plugin should write debug informations in the application. If false no debug information should be written.
        /// </summary>
        public bool DebugMode;

        /// <summary>
        /// If true, the camera should start recording aand enter standby after startup.
        /// </summary>
        public bool PowerOnRecordingAndStandy;

        /// <summary>
        /// If true, the plugin should use a logarithm view with sliders .
        /// </summary>
        public bool UseLogSlider;

        /// <summary>
        /// if true, the user interaface should not show any warning messages.
        /// </summary>
        public bool DisableWarnings;

        /// <summary>
        /// Constructor. Sets default values.
        /// </summary>
        public PluginSettings()
        {
            // All four flags start false, so a plugin that never receives settings behaves as if
            // every option is off.
            DebugMode = false;
            PowerOnRecordingAndStandy = false;
            UseLogSlider = false;
            DisableWarnings = false;
        }
    };
}
