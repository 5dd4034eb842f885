using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using PrireTro.SerialCommunication;

namespace FennoVex
{
    /// <summary>
    /// Interaction logic for ConsoleWindow.xaml
    /// </summary>
    public partial class ConsoleWindow : Window
    {
        #region Private Members
        /// <summary>
        /// Serial link that commands are written to and answers read from; it is replaced through
        /// SetCommClass.
        /// </summary>
        private SerialGigE comClass;
        /// <summary>
        /// Set only when the owner is a MainWindow, and used to place this window beside it.
        /// </summary>
        private MainWindow mainWindow;
        /// <summary>
        /// History of every command echoed on Enter, in order and with duplicates, whether or not
        /// the link was connected; Up and Down walk through it.
        /// </summary>
        private List<string> sentCommands;
        /// <summary>
        /// Position in sentCommands of the command currently recalled into the input line.
        /// </summary>
        private int listIndex;
        /// <summary>
        /// True right after Enter or after Down ran past the newest command, so the next Up starts
        /// again from the newest command.
        /// </summary>
        private bool recentEnter;
        private Point currentLocation;
        #endregion

        #region Public Events
        /// <summary>
        /// Raised when a write sends nothing, after which the window disables itself.
        /// </summary>
        public event EventHandler<RoutedEventArgs> ConnectionLost;
        #endregion

        #region Constructor
        public ConsoleWindow(SerialGigE comClass)
        {
            // SetCommClass may lock the console, so the controls must exist first.
            InitializeComponent();
            sentCommands = new List<string>();
            SetCommClass(comClass);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Turns off the command box and shows the message in upper case while locked; unlocking
        /// hides it again. message must not be null because ToUpper is called on it.
        /// </summary>
        public void LockConsole(bool setLocked, string message)
        {
            txb_Commands.IsEnabled = !setLocked;
            txbl_Message.Text = message.ToUpper();
            if (setLocked)
                txbl_Message.Visibility = Visibility.Visible;
            else
                txbl_Message.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Locks the console when the new link is not connected but never unlocks it; a caller does
        /// that with LockConsole(false, ...).
        /// </summary>
        public void SetCommClass(SerialGigE comClass)
        {
            this.comClass = comClass;
            if (comClass.IsConnected == false)
                LockConsole(true, "not connected!");
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Places this window to the right of the owner with a 5 pixel gap, then writes the first
        /// prompt.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (Owner != null && Owner is MainWindow)
            {
                this.mainWindow = Owner as MainWindow;
                double screenOverspread = 0;
                // If the pair would run past the virtual screen, screenOverspread becomes the
                // negative shift needed, e.g. screen 1920, owner Left 1000 and Width 800, console
                // Width 400: 1000+800+400+5 = 2205, so shift -285.
                if (mainWindow.Left + mainWindow.Width + this.Width + 5 > SystemParameters.VirtualScreenWidth)
                {
                    //Move whole set of windows to left
                    screenOverspread = SystemParameters.VirtualScreenWidth - (mainWindow.Left + mainWindow.Width + this.Width + 5);
                }
                // With the example, 1000 >= -285, so the owner moves to 715 and this window to
                // 715+800+5 = 1520, ending at 1920. With no overflow the shift is 0 and only this
                // window is placed.
                if (mainWindow.Left >= screenOverspread)
                {
                    //Correct mainwindow location
                    mainWindow.Left += screenOverspread;
                    //Change console window location
                    this.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
                    this.Left = mainWindow.Left + mainWindow.Width + 5;
                }
            }
            currentLocation = new Point(this.Left, this.Top);
            txb_Commands.Focus();
            // Every input line starts with the three-character prompt ">> "; the key handling
            // below counts on that prefix.
            txb_Commands.AppendText("Enter commands like for example :v\r\n>> ");
            // Moves the caret past the prompt so typing starts in the editable part.
            txb_Commands.SelectionStart = txb_Commands.Text.Length;
        }

        private void ClearButton_Clicked(object sender, RoutedEventArgs e)
        {
            // Clear stays disabled until the next Enter turns it back on.
            btn_Clear.IsEnabled = false;
            txb_Commands.Text = string.Empty;
            txb_Commands.Focus();
            txb_Commands.AppendText("Enter commands like for example :v\r\n>> ");
            txb_Commands.SelectionStart = txb_Commands.Text.Length;
        }

        private void CloseButton_Clicked(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Removes the user's text after the prompt on the last line, keeping "&gt;&gt; ". For
        /// example a last line "&gt;&gt; :v" has length 5, so 5 - 3 = 2 characters are cut from the
        /// end. The last line must be at least three characters long.
        /// </summary>
        private void clearLastLine()
        {
            txb_Commands.Text = txb_Commands.Text.Substring(0, txb_Commands.Text.Length - 
                (txb_Commands.GetLineText(txb_Commands.LineCount - 1).Length - 3));
            txb_Commands.SelectionStart = txb_Commands.Text.Length;
        }

        /// <summary>
        /// Keeps the text box acting as a console: only the text after the last prompt can be
        /// edited, Up and Down recall history, and Enter sends the input line.
        /// </summary>
        private void txb_Commands_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                // All four keys are handled here, so the text box never scrolls or moves the caret
                // with them.
                case Key.PageUp:
                case Key.PageDown:
                case Key.Up:
                case Key.Down:
                    if (sentCommands.Count > 0)
                    {
                        bool isEmpty = false;
                        // After Enter the first Up shows the newest command without stepping back,
                        // and Down does nothing.
                        if (recentEnter)
                        {
                            listIndex = sentCommands.Count - 1;
                            if (e.Key == Key.PageDown || e.Key == Key.Down)
                            {
                                e.Handled = true;
                                return;
                            }
                        }
                        else
                        {
                            // Walks the history, stopping at the oldest entry. Down from the
                            // newest entry leaves the line empty, e.g. with [":a", ":b"] at index
                            // 1, Down clears the line and the next Up shows ":b" again.
                            if (e.Key == Key.PageDown || e.Key == Key.Down)
                            {
                                if (listIndex < sentCommands.Count - 1)
                                    listIndex++;
                                else
                                    isEmpty = true;
                            }
                            else if(listIndex > 0)
                                listIndex--;
                        }
                        recentEnter = false;
                        clearLastLine();
                        if (!isEmpty)
                        {
                            txb_Commands.AppendText(sentCommands[listIndex]);
                            // Selects the recalled command so that typing replaces it and Enter
                            // sends it.
                            txb_Commands.SelectionStart = txb_Commands.Text.Length - sentCommands[listIndex].Length;
                            txb_Commands.SelectionLength = sentCommands[listIndex].Length;
                        }
                        else
                            recentEnter = true;
                    }
                    e.Handled = true;
                    break;
                case Key.Enter:
                    //pressed enter with empty call
                    if(FennoVex.Entities.StringComp.IsNullOrWhitespace(txb_Commands.GetLineText(txb_Commands.LineCount - 1).Substring(3)))
                    {
                        clearLastLine();
                        e.Handled = true;
                        return;
                    }
                    this.Cursor = Cursors.Wait;
                    string line = txb_Commands.GetLineText(txb_Commands.LineCount - 1).Substring(3);
                    // The typed text is removed and only the cleaned command is put back in its
                    // place.
                    clearLastLine();
                    line = line.TrimStart(' ');
                    string command = line;
                    // Drops every character before the first ':'; if there is none the command
                    // ends up empty and is reported below as wrong.
                    while (!string.IsNullOrEmpty(command))
                    {
                        //Start of command found
                        if (command[0] == ':')
                            break;
                        else
                            command = command.Substring(1);
                    }
                    //search for ':' (call) within line
                    int firstPointPosition = 0;
                    // Looks for a second ':' after the first character, and the command is cut
                    // there, e.g. "x :v :b1 " becomes ":v :b1 ", is cut at index 3 to ":v ", then
                    // trimmed to ":v".
                    while (firstPointPosition < command.Length)
                    {
                        //':' was the begin of a value or has no colon behind
                        if (command[firstPointPosition] == ':' && firstPointPosition > 0)
                            break;
                        firstPointPosition++;
                    }
                    if (firstPointPosition < command.Length)
                        command = command.Substring(0, firstPointPosition);
                    //strip whitespace at end
                    command = command.TrimEnd(' ');
                    if (command.StartsWith(":"))
                    {
                        txb_Commands.AppendText(command);
                        this.sentCommands.Add(command);
                        if (comClass.IsConnected)
                        {
                            // A write result of 0 is taken as a lost link: listeners are told and
                            // the window disabled, and the break leaves the key switch so no new
                            // prompt is written.
                            if (comClass.Write(command) == 0)
                            {
                                if (ConnectionLost != null)
                                    ConnectionLost(this, new RoutedEventArgs());
                                this.IsEnabled = false;
                                this.Cursor = Cursors.Arrow;
                                break;
                            }
                            string comAnswer = string.Empty;
                            // Waits for the answer with an argument of 1000; an empty answer
                            // prints nothing.
                            comClass.Read(out comAnswer, 1000);
                            // The answers to the baud rate commands are not echoed; those commands
                            // print their own result below.
                            if (!string.IsNullOrEmpty(comAnswer) && command != ":b0" && command != ":b1" && command != ":b2" && command != ":b3" && command != ":b4")
                            {
                                if (ckb_RemoveTralingChar.IsChecked.GetValueOrDefault())
                                {
                                    // Only one trailing ACK (char 6) or carriage return is
                                    // removed, and only when the answer is longer than one
                                    // character.
                                    if (comAnswer.Length > 1)
                                        //  is the trailing char
                                        if (comAnswer[comAnswer.Length - 1] == 6 || comAnswer[comAnswer.Length - 1] == '\r')
                                            comAnswer = comAnswer.Substring(0, comAnswer.Length - 1);
                                }
                                // ":W" answers are printed one character at a time as two-digit
                                // hex, e.g. 'a' gives "0A"; each carriage return starts a new "<<
                                // " line.
                                if (command == ":W")
                                {
                                    string allInHex = string.Empty;
                                    foreach (char item in comAnswer)
                                    {
                                        if (item == '\r')
                                        {
                                            allInHex += "\r\n<< ";
                                        }
                                        else
                                        {
                                            string hex = string.Empty;
                                            try
                                            {
                                                // Only a single hexadecimal digit parses; any other
                                                // character throws and prints as blank space.
                                                hex = int.Parse(item.ToString(), System.Globalization.NumberStyles.HexNumber).ToString("X2");
                                            }
                                            catch
                                            {
                                                hex = " ";
                                            }
                                            allInHex += hex + " ";
                                        }
                                    }
                                    txb_Commands.AppendText(allInHex);
                                }
                                else
                                {
                                    // ASCII control characters ACK (6) and NAK (21) are shown by
                                    // name, and carriage returns as the two visible characters \r,
                                    // so the answer stays on one line.
                                    comAnswer = comAnswer.Replace(((char)6).ToString(), "ACK");
                                    comAnswer = comAnswer.Replace(((char)21).ToString(), "NAK");
                                    comAnswer = comAnswer.Replace('\r'.ToString(), @"\r");
                                    txb_Commands.AppendText("\r\n" + "<< " + comAnswer);
                                }
                            }
                            switch (command)
                            {
                                case ":b0":
                                case ":b1":
                                case ":b2":
                                case ":b3":
                                case ":b4":
                                    uint baudRateFlag = 0, i = 0, rate = 0;
                                    // Maps the digit after ":b" to a one-bit flag: 0→1, 1→2, 2→4,
                                    // 3→8, 4→16. These are the values passed to SetBaudRate; rate
                                    // is the baud rate each one sets.
                                    switch (command[2])
                                    {
                                        case '0':
                                            baudRateFlag = 1;
                                            rate = 9600;
                                            break;
                                        case '1':
                                            baudRateFlag = 2;
                                            rate = 19200;
                                            break;
                                        case '2':
                                            baudRateFlag = 4;
                                            rate = 38400;
                                            break;
                                        case '3':
                                            baudRateFlag = 8;
                                            rate = 57600;
                                            break;
                                        case '4':
                                            baudRateFlag = 16;
                                            rate = 115200;
                                            break;
                                    }
                                    bool successfullySet = false;
                                    // Tries up to 15 times and stops at the first success.
                                    for (i = 0; i < 15; i++)
                                    {
                                        successfullySet = comClass.SetBaudRate(baudRateFlag);
                                        if (successfullySet)
                                            break;
                                    }
                                    if (!successfullySet)
                                        txb_Commands.AppendText("\r\n!! Could not set baud rate");
                                    else
                                        txb_Commands.AppendText(string.Format("\r\n!! Baud rate set to {0}", rate));
                                    break;

                                default:
                                    //nothing
                                    break;
                            }
                        }
                        else
                            txb_Commands.AppendText("\r\n!! Not connected!");
                    }
                    else
                        txb_Commands.AppendText(string.Format("{0}\r\n!! Wrong command!", line));
                    // Every completed Enter ends with a blank line and a new prompt, the caret at
                    // its end and the view scrolled down.
                    txb_Commands.AppendText("\r\n\r\n>> ");
                    txb_Commands.SelectionStart = txb_Commands.Text.Length;
                    txb_Commands.ScrollToEnd();
                    btn_Clear.IsEnabled = true;
                    // Makes the next Up recall the command just sent.
                    recentEnter = true;
                    this.Cursor = Cursors.Arrow;
                    e.Handled = true;
                    break;
                case Key.Left:
                case Key.Back:
                    //locked part
                    if (txb_Commands.SelectionStart <= (txb_Commands.Text.Length - (txb_Commands.GetLineText(txb_Commands.LineCount - 1).Length - 3)))
                    {
                        // The exception: a selection starting exactly at the input start may still
                        // be deleted or collapsed, as after a recalled command has been selected.
                        if (txb_Commands.SelectionStart == (txb_Commands.Text.Length - (txb_Commands.GetLineText(txb_Commands.LineCount - 1).Length - 3))
                            && txb_Commands.SelectionLength > 0)
                            break;
                        e.Handled = true;
                    }
                    break;
                case Key.Space:
                    //locked part
                    if (txb_Commands.SelectionStart < (txb_Commands.Text.Length - (txb_Commands.GetLineText(txb_Commands.LineCount - 1).Length - 3)))
                    {
                        e.Handled = true;
                        break;
                    }
                    if (txb_Commands.GetLineText(txb_Commands.LineCount - 1).Length == 3
                        && txb_Commands.SelectionStart <= txb_Commands.Text.Length)
                    {
                        e.Handled = true;
                    }
                    break;
                case Key.End:
                    txb_Commands.SelectionStart = txb_Commands.Text.Length;
                    e.Handled = true;
                    break;
                case Key.Home:
                    // Home goes to the start of the input, just after the prompt, not to the start
                    // of the line.
                    txb_Commands.SelectionStart = txb_Commands.Text.Length - (txb_Commands.GetLineText(txb_Commands.LineCount - 1).Length - 3);
                    e.Handled = true;
                    break;
                default:
                    //locked part
                    if (txb_Commands.SelectionStart < (txb_Commands.Text.Length - (txb_Commands.GetLineText(txb_Commands.LineCount - 1).Length - 3)))
                    {
                        // C with any modifier other than Shift alone, such as Ctrl+C, still passes
                        // so earlier text can be copied.
                        if (e.Key == Key.C && Keyboard.Modifiers != ModifierKeys.None && Keyboard.Modifiers != ModifierKeys.Shift)
                            //locked part, but allow ctrl+c
                            break;
                        e.Handled = true;
                    }
                    break;
            }
        }
        #endregion

    }
}
