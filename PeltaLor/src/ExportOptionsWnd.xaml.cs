using System.Windows;

namespace PeltaLor
{
    /// <summary>
    /// Dialog that hosts the option control of the selected export plug-in (formatOptionsBtn_Click).
    /// </summary>
    public partial class ExportOptionsWnd : Window
    {
        public ExportOptionsWnd()
        {
            InitializeComponent();
        }
    }
}
