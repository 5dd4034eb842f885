/*
 * WPF user control that serves as an IInfoPanel; construction loads its XAML layout, and its
 * highlight method has an empty body, so calls leave the panel unchanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ClassLibrarySD;
using PluginInterface;

namespace SDCardImporter
{
    /// <summary>
    /// Interaction logic for infoPanel.xaml
    /// </summary>
    public partial class InfoPanel : UserControl,IInfoPanel
    {
        public InfoPanel()
        {
            InitializeComponent();
        }

        public void highlight(Boolean highlight)
        {
        }


    }
}
