namespace PluginInterface
{
    /// <summary>
    /// This tooltip builds a header label followed by one two-column row for each AddContent call.
    /// </summary>
    public class CustomToolTip : System.Windows.Controls.ToolTip
    {
        /// <summary>
        /// This initial panel is replaced in the constructor, so only the panel created there
        /// becomes the Content.
        /// </summary>
        System.Windows.Controls.StackPanel layout = new System.Windows.Controls.StackPanel(); 
        /// internal width of the left column
        private int _leftColumnWidth = 100;
        /// internal width of the right column
        private int _rightColumnWidth = 500;

        /// <summary>
        /// constructor
        /// </summary>
        public CustomToolTip(string helpName, int leftColumnWidth, int rightColumnWidth)
        {
            // save to internal variables
            _leftColumnWidth = leftColumnWidth;
            // The widths are fixed pixel values taken at construction. Later rows all use these
            // widths, and text wraps inside them.
            _rightColumnWidth = rightColumnWidth;

            // set layout
            layout = new System.Windows.Controls.StackPanel();
            layout.Orientation = System.Windows.Controls.Orientation.Vertical;
            // The panel must be set as Content before rows are added, or the added rows would not
            // show.
            Content = layout; // set as content
            BorderBrush = System.Windows.Media.Brushes.Black; // set borderbrush
            BorderThickness = new System.Windows.Thickness(1); // set border thickness
            Padding = new System.Windows.Thickness(1); // set padding of tooltip
            Background = System.Windows.Media.Brushes.White; // set tooltip background

            // add a header
            System.Windows.Controls.Label lbl = new System.Windows.Controls.Label();
            lbl.FontSize = 12;
            lbl.Padding = new System.Windows.Thickness(5);
            lbl.Content = helpName;
            lbl.Background = System.Windows.Media.Brushes.LightGray;
            lbl.Foreground = System.Windows.Media.Brushes.Black;
            // The header is always the first child, so rows added later appear below it in call
            // order.
            layout.Children.Add(lbl);
        }

        /// <summary>
        /// add content to tool tip
        /// </summary>
        /// <param name="itemName">item name.</param>
        /// <param name="itemText">item description.</param>
        public void AddContent(string itemName, string itemText)
        {
            // grid for 2 columns
            System.Windows.Controls.Grid grid = new System.Windows.Controls.Grid();
            // define columns
            grid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition() { Width = new System.Windows.GridLength(_leftColumnWidth) });
            // Fixed column widths keep the rows aligned across separate grids. With 100 and 500,
            // each row is 600 pixels wide plus margins.
            grid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition() { Width = new System.Windows.GridLength(_rightColumnWidth) });

            // column one with text
            System.Windows.Controls.TextBlock cellText = new System.Windows.Controls.TextBlock();
            cellText.FontSize = 12;
            cellText.Foreground = System.Windows.Media.Brushes.Black;
            cellText.Margin = new System.Windows.Thickness(2);
            cellText.Text = itemName;
            cellText.TextWrapping = System.Windows.TextWrapping.Wrap;
            grid.Children.Add(cellText);
            // Without SetColumn, both text blocks would sit in column 0 on top of each other.
            System.Windows.Controls.Grid.SetColumn(cellText, 0); // column 0

            // column two with value
            System.Windows.Controls.TextBlock cellValue = new System.Windows.Controls.TextBlock();
            cellValue.FontSize = 12;
            cellValue.Foreground = System.Windows.Media.Brushes.Black;
            cellValue.Margin = new System.Windows.Thickness(2);
            cellValue.Text = itemText;
            cellValue.TextWrapping = System.Windows.TextWrapping.Wrap;
            grid.Children.Add(cellValue);
            System.Windows.Controls.Grid.SetColumn(cellValue, 1); // column 1

            // finish item
            grid.Margin = new System.Windows.Thickness(0, 5, 0, 0);
            layout.Children.Add(grid);
        }
    }
}
