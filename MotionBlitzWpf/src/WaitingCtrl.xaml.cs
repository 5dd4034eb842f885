/*
 * A waiting indicator whose Visibility doubles as its running state: it is hidden after
 * construction, startAnimation starts stateCtrl and shows it, and stopAnimation ends stateCtrl,
 * clears the label text and hides it again. isRunning only reports whether the control is visible,
 * so setting Visibility elsewhere changes its result too.
 */
using System.Windows;
using System.Windows.Controls;

namespace MotionBlitzWpf
{
    /// <summary>
    /// Interaction logic for WaitingControl.xaml
    /// </summary>
    public partial class WaitingCtrl : UserControl
    {
            public WaitingCtrl()
            {
                this.InitializeComponent();

                // Starts hidden, so isRunning returns false until startAnimation is called.
                this.Visibility = Visibility.Hidden;
            }

            public void startAnimation()
            {
                this.stateCtrl.Start();
                this.Visibility = Visibility.Visible;
            }

            public bool isRunning()
            {
                // Only Visible counts as running; both Hidden and Collapsed return false.
                if( this.Visibility == Visibility.Visible )
                {
                    return true;
                }

                return false;
            }

            /// <summary>
            /// The control's fixed size in pixels, as WaitingControl.xaml sets it.
            /// </summary>
            public int getWidth()
            {
                return 400;
            }

            public int getHeight()
            {
                return 100;
            }

            public void stopAnimation()
            {
                this.stateCtrl.End();

                // The text is cleared so the next startAnimation does not show the previous
                // message.
                this.setText("");

                this.Visibility = Visibility.Hidden;
            }

            public void setText( string text )
            {
                this.WaitingTextLB.Content = text;
            }
        
    }
}
