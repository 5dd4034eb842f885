using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Animation;

using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;
using System.Windows.Markup;
using System.Windows.Media.Effects;
using System.Security;
using System.Security.Permissions;
using System.Timers;
using System.ComponentModel.Design.Serialization;

namespace Display 
{
    /// <summary>
    /// HistogramModeargs taken into the arguments when an array with histogram data arrives.
    /// </summary>
    public class HistogramModeArgs : EventArgs
    {
        /// <summary>
        /// Enum for defining if histogram should be shown as a line or area.
        /// </summary>
        public enum ModeSelection { Line, Histogram };
        /// <summary>
        /// Filled by the constructor; handlers read the chosen mode from this field.
        /// </summary>
        public ModeSelection selection;

        public HistogramModeArgs(ModeSelection selectionParam)
        {
            selection = selectionParam;
        }
    }
    /// <summary>
    /// Interaction logic for HistogramWnd.xaml
    /// </summary>
    public partial class HistogramWnd : System.Windows.Window
    {        
        /// <summary>
        /// Eventhandler for transfering which histogram mode is selected.
        /// </summary>
        public event EventHandler<HistogramModeArgs> histogramModeChanged;

        /// <summary>
        /// Constructor.
        /// </summary>
        public HistogramWnd()
        {
            InitializeComponent();
            // Setting IsChecked from code does not raise Click, so no histogramModeChanged is sent
            // for this default and the host has to start in Line mode on its own.
            LineModeRB.IsChecked = true; // Sets Line Mode as default.
        }

        /// <summary>
        /// Event method for LineModeRB when clicking on the radio button.
        /// Raises event histogramModeChanged and sends which mode is selected.
        /// </summary>
        /// <param name="sender">RadioButton</param>
        /// <param name="e">EventArgs</param>
        private void LineModeRB_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Create HistogramModeArgs object and notify subscriber about the change.
                HistogramModeArgs histArgs = new HistogramModeArgs(HistogramModeArgs.ModeSelection.Line);
                // Handlers always receive null as sender and must take the mode from the args
                // alone. Click fires on every click, even on a button that is already checked, so
                // the same mode can arrive several times in a row.
                histogramModeChanged(null, histArgs);
            }
            catch (Exception)
            { }

        }

        /// <summary>
        /// Event method for HistogramModeRB when clicking on the radio button.
        /// Raises event histogramModeChanged and sends which mode is selected.
        /// </summary>
        /// <param name="sender">RadioButton</param>
        /// <param name="e">EventArgs</param>
        private void HistogramModeRB_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Create HistogramModeArgs object and notify subscriber about the change.
                HistogramModeArgs histArgs = new HistogramModeArgs(HistogramModeArgs.ModeSelection.Histogram);
                // As with Line: null sender, and clicking an already checked button sends
                // Histogram again.
                histogramModeChanged(null, histArgs);
            }
            catch (Exception)
            { }
        }

    }
}
