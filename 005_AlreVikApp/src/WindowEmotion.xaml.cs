/*
 * Shows the emotion table as a grid of clickable 25-pixel images and reports each pick through
 * OnEmotionSelect, passing the emotion code as sender. Depending on the constructor flag, the
 * window closes after the first pick or stays open for more.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace AlreVik.App
{
    /// <summary>
    /// 表情选择窗口
    /// </summary>
    public partial class WindowEmotion : Window
    {
        /// <summary>
        /// 选中表情，sender 为表情编码
        /// </summary>
        public event EventHandler OnEmotionSelect;

        private bool _closeAfterSelect;

        /// <summary>
        /// 窗口是否已关闭
        /// </summary>
        public bool HasClosed { get; private set; }

        public WindowEmotion(bool closeAfterSelect)
        {
            InitializeComponent();
            _closeAfterSelect = closeAfterSelect;
            foreach (string key in ContainerBase.EmotionKeys)
            {
                Image image = new Image();
                // Every key comes from EmotionKeys, so the URI is never empty here. The Tag keeps
                // the code for the click handler.
                image.Source = new BitmapImage(new Uri(ContainerBase.GetEmotionByLanguageKey(key), UriKind.Absolute));
                image.Width = 25;
                image.Height = 25;
                image.Margin = new Thickness(2);
                image.Cursor = Cursors.Hand;
                image.ToolTip = key;
                image.Tag = key;
                image.MouseLeftButtonUp += image_MouseLeftButtonUp;
                uniformGridEmotion.Children.Add(image);
            }
            // HasClosed lets holders of a reference see that the window has closed, and it guards
            // the Close call in the click handler.
            this.Closed += (s, e) => HasClosed = true;
        }

        private void image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            string key = (sender as Image).Tag as string;
            if (OnEmotionSelect != null)
            {
                OnEmotionSelect(key, EventArgs.Empty);
            }
            if (_closeAfterSelect && !HasClosed)
            {
                this.Close();
            }
        }
    }
}
