/*
 * Writes timestamped log lines to a file, and handles the frame-rate fix checkbox and nearby mouse
 * events. FpsFixCBClick always runs on the dispatcher thread and records the checkbox state in
 * _fpsisFixed. When the box is unchecked, it syncs the frame-rate slider to the text box and
 * recalculates the slider maximum. While isFpsFix() holds, it raises the slider maximum to the
 * value getFramerateforMinResolution returns for 128 and 2. The checkbox's preview mouse-down
 * handler detaches the text box binding while the rate is not fixed.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;

namespace PeltaLor
{
    public partial class Control
    {
        private void WriteLogFileLine(params string[] list)
        {
            // Stays empty unless two or more arguments are given, so a single-argument call logs
            // to a file named after today's date.
            string strLogfilePath = "";
            try
            {
                string message;
                // With two or more arguments, the first is the path and the second the message,
                // and any extra arguments are ignored. An empty array throws at list[0] and ends
                // in the message box below.
                if (list.Length > 1)
                {
                    strLogfilePath = list[0];
                    message = list[1];

                }
                else
                {
                    message = list[0];
                }

                string strDate;

                DateTime now;


                now = DateTime.Now;
                // Slashes and backslashes in the culture's short date become dashes, so the date
                // can serve as a file name in the current directory.
                strDate = now.ToShortDateString().Replace("/", "-").Replace(@"\", "-") + ".log";

                {
                    if (strLogfilePath == "")
                    {
                        strLogfilePath = strDate;
                    }



                    // The file is opened in append mode on each call and closed right after the
                    // write, so it is not held open between calls.
                    System.IO.StreamWriter sw = new System.IO.StreamWriter(strLogfilePath, true,
                                                              Encoding.ASCII);
                    sw.Write(DateTime.Now.ToLongTimeString() + message + "\n");
                    sw.Close();


                }
            }
            catch (Exception e)
            {
                // Any failure, such as an unwritable path, is shown in a message box instead of
                // being rethrown.
                System.Windows.MessageBox.Show(
                        strLogfilePath + "  WriteLogFile. Error  .." + e.Message);
            }

        }
        private void FpsFixCB_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The value is read before the binding is cleared, so the displayed number can be
            // written back as plain text.
            long inorigfps = Convert.ToInt32(roifrmRateTB.Text);
            if (roifrmRateTBBinding == null)
                roifrmRateTBBinding = BindingOperations.GetBinding(roifrmRateTB, TextBox.TextProperty);
            // This runs only while the rate is not fixed. After clearing, the text box keeps its
            // value but no longer follows its binding source.
            if ((roifrmRateTBBinding != null) && (_fpsisFixed == 0))
            {
                BindingOperations.ClearBinding(roifrmRateTB, TextBox.TextProperty);
                roifrmRateTB.Text = inorigfps.ToString();
            }
            if (inorigfps >= frmRateSLD.Maximum)
                frmRateSLD.Maximum = getFramerateforMinResolution(128, 2);

        }
        public void FpsFixCBClick()
        {
            // Calls from other threads re-enter through Dispatcher.Invoke, which blocks until the
            // UI thread has run this method.
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {

                int inorigfps;
                if (fpsFixCB.IsChecked.Value)
                {
                    _fpsisFixed = 1;
                }
                else
                {
                    _fpsisFixed = 0;

                    inorigfps = Convert.ToInt32(roifrmRateTB.Text);
                    if (inorigfps != (int)roifrmRateSLD.Value)
                    {
                        roifrmRateSLD.Value = inorigfps;
                    }
                    getmaxFrameRateforSlider(Convert.ToInt32(widthTB.Text), Convert.ToInt32(heightTB.Text));

                }
                if (isFpsFix())
                {
                    inorigfps = Convert.ToInt32(roifrmRateTB.Text);
                    if ((inorigfps != (int)roifrmRateSLD.Value) || roifrmRateSLD.Maximum != getFramerateforMinResolution(128, 2))
                    {
                        // The flag is true only while these slider and text updates run, and it is
                        // reset to false before returning.
                        bfromcheckfixFps = true;
                        if (inorigfps != (int)roifrmRateSLD.Value)
                        {
                            bfromcheckfixFps = true;
                            change_roifrmRateTB(inorigfps);
                            setFramerateToTextBox(inorigfps);
                        }
                        // This step only ever raises the maximum and never lowers it.
                        if (roifrmRateSLD.Maximum < getFramerateforMinResolution(128, 2))
                        {
                            long ing = getFramerateforMinResolution(128, 2);
                            
                            roifrmRateSLD.Maximum = (double)ing;
                        }
                        bfromcheckfixFps = false;
                    }
                    return;
                }

            }
            else
            {
                this.Dispatcher.Invoke(new Action(FpsFixCBClick));

            }
        }
        private void fpsFixCB_Click(object sender, RoutedEventArgs e)
        {
            FpsFixCBClick();
        }

        private void roifrmRateTB_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            GetMaxResY((uint)Convert.ToInt32(roifrmRateTB.Text),
                       (uint)Convert.ToInt32(widthTB.Text),
                       (uint)Convert.ToInt32(heightTB.Text));

        }
        private void inkCanvas_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }
        private void heightTB_PreviewMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            System.Windows.Forms.Application.DoEvents();
            // Double-clicking the height box flips the current center-ROI state.
            if (isCenterRoiChecked())
                checkCenterRoi(false);
            else
                checkCenterRoi(true);
        }

    }
}
