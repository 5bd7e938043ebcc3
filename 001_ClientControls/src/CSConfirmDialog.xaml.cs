using System.Windows;

namespace Client.Controls
{
    /// <summary>
    /// Asks, after the account logged in elsewhere, whether to log in again: ShowDialog gives true
    /// for log in again, false when closed.
    /// </summary>
    public partial class CSConfirmDialog : Window
    {
        public CSConfirmDialog()
        {
            InitializeComponent();
        }

        private void buttonRelogin_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
