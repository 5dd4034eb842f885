/*
 * A caller fills the dialog with initializeDialog before showing it, then reads
 * getCurrentSelectedDirectory and isAutoFolderEnabled afterwards. Picking a folder lists its files
 * with the given extension. Delete asks for confirmation, raises closeCurrentOpenedFile first when
 * the file is the opened one, then removes it. OK stores the chosen folder and closes with a true
 * result.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace FileRemoveDialog
{
    /// <summary>
    /// Chooses the record directory under the export root, listing the recordings in each folder
    /// so that they can be deleted. Deleting the file that is open asks the owner to close it first
    /// (closeCurrentOpenedFile).
    /// </summary>
    public partial class FileRemoveDialogWnd : Window
    {
        public event EventHandler<EventArgs> closeCurrentOpenedFile;

        private string _extension = "";
        private string _openedFile = "";
        private string _selectedDirectory = "";

        public FileRemoveDialogWnd()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Lists rootDirectory and its subfolders and selects currentDirectory. Cancel keeps
        /// currentDirectory as the result.
        /// </summary>
        public void initializeDialog(string title, string rootDirectory, string extension, bool removeEnabled, string currentDirectory, string openedFile, bool autoFolderEnabled)
        {
            Title = title;
            _extension = extension;
            _openedFile = openedFile;
            _selectedDirectory = currentDirectory;
            deleteBtn.IsEnabled = removeEnabled;
            autoFolderCB.IsChecked = autoFolderEnabled;

            // The root comes first, then every subfolder at any depth as full paths. Setting
            // SelectedItem raises directoriesLB_SelectionChanged, which fills the file list.
            directoriesLB.Items.Add(rootDirectory);
            foreach (string dir in Directory.GetDirectories(rootDirectory, "*", SearchOption.AllDirectories))
                directoriesLB.Items.Add(dir);
            directoriesLB.SelectedItem = directoriesLB.Items.Contains(currentDirectory) ? currentDirectory : rootDirectory;
        }

        public string getCurrentSelectedDirectory()
        {
            return _selectedDirectory;
        }

        public bool isAutoFolderEnabled()
        {
            return autoFolderCB.IsChecked == true;
        }

        private void directoriesLB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            filesLB.Items.Clear();
            if (directoriesLB.SelectedItem == null)
                return;
            // Only the chosen folder's own files are listed; files in its subfolders appear when
            // those folders are picked.
            foreach (string file in Directory.GetFiles((string)directoriesLB.SelectedItem, "*" + _extension))
                filesLB.Items.Add(file);
        }

        private void deleteBtn_Click(object sender, RoutedEventArgs e)
        {
            string file = (string)filesLB.SelectedItem;
            if (file == null)
                return;
            if (MessageBox.Show(file, Title, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;
            try
            {
                // Paths are compared ignoring case, so the owner can release its open file before
                // File.Delete runs.
                if (String.Equals(file, _openedFile, StringComparison.OrdinalIgnoreCase) && closeCurrentOpenedFile != null)
                    closeCurrentOpenedFile(this, EventArgs.Empty);
                File.Delete(file);
                // Reached only after a successful delete; an exception, including one from the
                // handler, leaves the entry and shows its message.
                filesLB.Items.Remove(file);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void okBtn_Click(object sender, RoutedEventArgs e)
        {
            if (directoriesLB.SelectedItem != null)
                _selectedDirectory = (string)directoriesLB.SelectedItem;
            // Setting DialogResult closes a window shown with ShowDialog, which then returns true.
            DialogResult = true;
        }
    }
}
