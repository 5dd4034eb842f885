using System.Windows.Controls;

namespace WpfControlLibrary
{
    /// <summary>
    /// Busy animation: an indeterminate progress bar that runs between Start and End.
    /// </summary>
    public class WaitingCtrl : UserControl
    {
        private ProgressBar _bar = new ProgressBar();

        public WaitingCtrl()
        {
            _bar.Height = 20;
            this.Content = _bar;
        }

        public void Start()
        {
            _bar.IsIndeterminate = true;
        }

        public void End()
        {
            _bar.IsIndeterminate = false;
        }
    }
}
