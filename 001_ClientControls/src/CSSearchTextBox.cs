using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Client.Controls
{
    /// <summary>
    /// Search box that shows the placeholder "搜索" until it gets focus. IsInSearching turns true
    /// when the user edits the text, before TextChanged is raised, and false when focus leaves an
    /// empty box, before LostFocus is raised. Clearing the placeholder on focus happens while
    /// IsInSearching is still false.
    /// </summary>
    public class CSSearchTextBox : TextBox
    {
        private const string Placeholder = "搜索";

        public CSSearchTextBox()
        {
            this.Text = Placeholder;
            this.Foreground = Brushes.Gray;
            this.VerticalContentAlignment = VerticalAlignment.Center;
        }

        private bool _clearingPlaceholder;

        public bool IsInSearching { get; private set; }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            if (!IsInSearching && this.Text == Placeholder)
            {
                _clearingPlaceholder = true;
                this.Text = string.Empty;
                _clearingPlaceholder = false;
            }
            this.Foreground = Brushes.Black;
            base.OnGotFocus(e);
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            if (!_clearingPlaceholder && this.IsFocused && this.Text != Placeholder)
            {
                IsInSearching = true;
            }
            base.OnTextChanged(e);
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            if (this.Text.Trim().Length == 0)
            {
                IsInSearching = false;
                this.Foreground = Brushes.Gray;
            }
            base.OnLostFocus(e);
        }
    }
}
