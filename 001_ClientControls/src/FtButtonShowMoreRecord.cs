/*
 * Sets everything in code, with no template of its own: a fixed caption, link-coloured text on a
 * transparent borderless background, stretched across its container, with vertical padding and a
 * hand cursor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Client.Controls
{
    /// <summary>
    /// Link-like button placed under a result list to load more records.
    /// </summary>
    public class FtButtonShowMoreRecord : Button
    {
        public FtButtonShowMoreRecord()
        {
            this.Content = "查看更多记录";
            this.Foreground = new SolidColorBrush(Color.FromRgb(0x3C, 0x8D, 0xDE));
            this.Background = Brushes.Transparent;
            this.BorderThickness = new Thickness(0);
            this.HorizontalAlignment = HorizontalAlignment.Stretch;
            this.Padding = new Thickness(0, 6, 0, 6);
            this.Cursor = Cursors.Hand;
        }
    }
}
