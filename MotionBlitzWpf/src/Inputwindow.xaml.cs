/*
 * Prompts for one line of text: the caller sets title and prompt, shows the window, then reads
 * what the apply button stored through getEnteredText.
 */
using System.Windows;
using System.Windows.Controls;


namespace MotionBlitzWpf
{
    /// <summary>
    /// Interaktionslogik für Inputwindow.xaml
    /// </summary>
    public partial class InputWindow : Window
    {
        private string inputText = "";
        public InputWindow()
        {
            InitializeComponent();
        }
        public void setTitle(string title, string text)
        {
            this.Title = title;
            textLB.Content = text;
        }

        private void applyBtn_Click(object sender, RoutedEventArgs e)
        {
            inputText = licenceTB.Text;
            licenceTB.Clear();
            // Hide rather than Close keeps this instance reusable, and the box is already cleared
            // for the next prompt.
            Hide();
        }
        public string getEnteredText()
        {
            return inputText;
        }
    }
}
