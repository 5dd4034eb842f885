/*
 * Code-behind for a WPF user control whose constructor only builds the visual tree declared in its
 * XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace SDCardImporter
{
    /// <summary>
    /// Interaction logic for InfoHeader.xaml
    /// </summary>
    public partial class InfoHeader : System.Windows.Controls.UserControl
    {
        public InfoHeader()
        {
            this.InitializeComponent();
        }
    }
}
