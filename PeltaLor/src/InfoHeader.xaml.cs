using System.Windows.Controls;

namespace ObnoBex
{
    /// <summary>
    /// Column titles of the plug-in's info row, in the same order as InfoPanel's fields. One
    /// header is shared by all plug-in instances.
    /// </summary>
    public partial class InfoHeader : UserControl
    {
        public InfoHeader()
        {
            InitializeComponent();
        }
    }
}
