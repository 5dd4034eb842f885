using System.Windows.Controls;

namespace FileRecording
{
    /// <summary>
    /// 视频记录设置信息头控件
    /// </summary>
    public partial class RecordSettingsInfoHeader : UserControl
    {
        public RecordSettingsInfoHeader()
        {
            // Loads the XAML with the four column titles.
            InitializeComponent();
        }
    }
}
