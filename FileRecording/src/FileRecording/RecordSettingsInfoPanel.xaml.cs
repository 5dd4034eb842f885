using System.Windows.Controls;

namespace FileRecording
{
    /// <summary>
    /// One row with the record settings of a channel, under RecordSettingsInfoHeader. Its content
    /// is bound by FileRecordingControl to the control's own fields.
    /// </summary>
    public partial class RecordSettingsInfoPanel : UserControl
    {
        public RecordSettingsInfoPanel()
        {
            InitializeComponent();
        }
    }
}
