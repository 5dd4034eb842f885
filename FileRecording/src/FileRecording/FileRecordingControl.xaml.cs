using System.Windows;
using System.Windows.Controls;

namespace FileRecording
{
    /// <summary>
    /// Interaktionslogik für FileRecordingControl.xaml
    /// </summary>
    public partial class FileRecordingControl : UserControl
    {
    }
}
