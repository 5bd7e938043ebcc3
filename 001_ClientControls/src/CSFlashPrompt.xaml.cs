using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Client.Controls
{
    /// <summary>
    /// Toast over the content: FlashShow shows the text, which fades out by itself after a few
    /// seconds. A new call restarts the showing time.
    /// </summary>
    public partial class CSFlashPrompt : UserControl
    {
        public CSFlashPrompt()
        {
            InitializeComponent();
        }

        public void FlashShow(string text)
        {
            textBlockPrompt.Text = text;
            this.Visibility = Visibility.Visible;
            // Drop the last prompt's fade, so this one shows at full opacity at once.
            this.BeginAnimation(OpacityProperty, null);
            DoubleAnimation fade = new DoubleAnimation(1, 0, TimeSpan.FromMilliseconds(600)) { BeginTime = TimeSpan.FromSeconds(2.5) };
            fade.Completed += (s, e) =>
            {
                if (textBlockPrompt.Text == text && this.Opacity == 0)
                {
                    this.Visibility = Visibility.Collapsed;
                }
            };
            this.BeginAnimation(OpacityProperty, fade);
        }
    }
}
