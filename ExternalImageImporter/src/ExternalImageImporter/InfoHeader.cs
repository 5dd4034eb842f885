/*
 * WPF user control code-behind that only loads its markup when constructed.
 */
using System.Windows;
using System.Windows.Controls;



namespace ExternalImageImporter 
{
    public partial class InfoHeader : UserControl
    {        
        public InfoHeader()
        {
            InitializeComponent();
        }        
    }
}
