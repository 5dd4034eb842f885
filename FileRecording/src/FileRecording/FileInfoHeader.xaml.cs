using System.Windows.Controls;

namespace FileRecording
{
    /// <summary>
    /// Column titles of the file-info rows (InfoPanel); each row binds its cell widths to these
    /// labels.
    /// </summary>
    public partial class InfoHeader : UserControl
    {
        public InfoHeader()
        {
            InitializeComponent();
        }
    }
}
