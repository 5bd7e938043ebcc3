/*
 * A user control that wraps a text box showing a hint background while it is empty and unfocused,
 * next to an optional icon. The focus handlers swap the text box background between the
 * "HelpBrush" VisualBrush resource and plain white. The load handler copies ImageIcon and ShowIcon
 * into the image element. InputText passes straight through to the text box.
 */
namespace Client.Controls
{
    public partial class CSCWaterTextInput
    {
        /// <summary>
        /// These are dependency properties, so they can be set or bound from XAML. WaterInfo and
        /// ImageIcon default to null, and ShowIcon defaults to true.
        /// </summary>
        public static readonly System.Windows.DependencyProperty WaterInfoProperty = System.Windows.DependencyProperty.Register("WaterInfo", typeof (string), typeof(CSCWaterTextInput), new System.Windows.UIPropertyMetadata(null));
        public static readonly System.Windows.DependencyProperty ImageIconProperty = System.Windows.DependencyProperty.Register("ImageIcon", typeof(System.Windows.Media.ImageSource), typeof(CSCWaterTextInput), new System.Windows.UIPropertyMetadata(null));
        public static readonly System.Windows.DependencyProperty ShowIconProperty = System.Windows.DependencyProperty.Register("ShowIcon", typeof(bool), typeof(CSCWaterTextInput), new System.Windows.UIPropertyMetadata(true));

        public CSCWaterTextInput()
        {
            this.InitializeComponent();
            this.textBoxInput.LostFocus += new System.Windows.RoutedEventHandler(this.textBoxInput_LostFocus);
            this.textBoxInput.GotFocus += new System.Windows.RoutedEventHandler(this.textBoxInput_GotFocus);
        }

        private void textBoxInput_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // Only the hint brush is replaced, so a background of any other brush type is kept
            // when the box gains focus.
            if (textBoxInput.Background is System.Windows.Media.VisualBrush)
            {
                textBoxInput.Background = System.Windows.Media.Brushes.White;
            }
        }

        private void textBoxInput_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // Text made only of spaces is not empty, so the hint stays hidden for it. If the
            // resource is missing, the `as` cast yields null and the background is cleared.
            if (string.IsNullOrEmpty(textBoxInput.Text))
            {
                textBoxInput.Background = textBoxInput.Resources["HelpBrush"] as System.Windows.Media.VisualBrush;
            }
        }

        private void textBoxInput_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // A solid brush is not a VisualBrush, so GotFocus leaves this color in place.
            textBoxInput.Background = System.Windows.Media.Brushes.Red;
        }

        public string WaterInfo
        {
            get { return (string)GetValue(WaterInfoProperty); }
            set { SetValue(WaterInfoProperty, value); }
        }

        public System.Windows.Media.ImageSource ImageIcon
        {
            get { return (System.Windows.Media.ImageSource)GetValue(ImageIconProperty); }
            set { SetValue(ImageIconProperty, value); }
        }

        public bool ShowIcon
        {
            get { return (bool)GetValue(ShowIconProperty); }
            set { SetValue(ShowIconProperty, value); }
        }
 
        /// <summary>
        /// Setting the text here does not refresh the background, because only focus changes do
        /// that.
        /// </summary>
        public string InputText
        {
            get { return this.textBoxInput.Text;}
            set { this.textBoxInput.Text = value;}
        }
 
        /// <summary>
        /// The icon values are read once at load, so later changes to ImageIcon or ShowIcon do not
        /// reach the image. Collapsed removes the icon from the layout as well as hiding it.
        /// </summary>
        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            this.imageIcon.Source = ImageIcon;
            this.imageIcon.Visibility = ShowIcon ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }
    }
}
