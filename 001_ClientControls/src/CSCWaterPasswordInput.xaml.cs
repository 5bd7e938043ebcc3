/*
 * Wraps a password box and an icon image in a user control. The Password property reads and writes
 * the inner box directly. The ImageIcon value is copied onto the inner image only when the load
 * handler runs.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Client.Controls
{
    /// <summary>
    /// CSCWaterPasswordInput.xaml 的交互逻辑
    /// </summary>
    public partial class CSCWaterPasswordInput : UserControl
    {
        /// <summary>
        /// WaterInfo defaults to null, and nothing reads it.
        /// </summary>
        public static readonly DependencyProperty WaterInfoProperty = DependencyProperty.Register("WaterInfo", typeof(string), typeof(CSCWaterPasswordInput), new UIPropertyMetadata(null));
        /// <summary>
        /// Stored as a dependency property so markup or styles can set it, but it reaches the
        /// displayed image only through the load handler.
        /// </summary>
        public static readonly DependencyProperty ImageIconProperty = DependencyProperty.Register("ImageIcon", typeof(ImageSource), typeof(CSCWaterPasswordInput), new UIPropertyMetadata(null));

        public CSCWaterPasswordInput()
        {
            InitializeComponent();
        }
        /// <summary>
        /// 水印信息
        /// </summary>
        public string WaterInfo
        {
            get { return (string)GetValue(WaterInfoProperty); }
            set { SetValue(WaterInfoProperty, value); }
        }
         /// <summary>
        /// 水印图片
        /// </summary>
        public ImageSource ImageIcon
        {
            get { return (ImageSource)GetValue(ImageIconProperty); }
            set { SetValue(ImageIconProperty, value); }
        }

        /// <summary>
        /// Plain CLR property forwarding to the inner box, so it keeps no value of its own and
        /// cannot be a binding target.
        /// </summary>
        public string Password
        {
            get { return this.passwordBoxInput.Password; }
            set { this.passwordBoxInput.Password = value; }
        }

        private void cSCWaterPasswordInput_Loaded(object sender, RoutedEventArgs e)
        {
            // Copied once at load; setting ImageIcon later does not update the image because no
            // change callback is registered.
            this.imageIcon.Source = ImageIcon;
        }
    }
}
