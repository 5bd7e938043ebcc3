/*
 * Exposes the hover and pressed colours as dependency properties, so XAML, styles and bindings can
 * set them like any other property. The code-behind registers them and loads the markup in the
 * constructor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Client.Controls
{
    /// <summary>
    /// Flat button: filled with Background, with MouseEnterColor under the mouse and PressedColor
    /// while pressed.
    /// </summary>
    public partial class CSCButton : Button
    {
        /// <summary>
        /// No change callback is registered, so the class never reacts to a new colour itself; it
        /// only stores it, and the default applies until a value is set.
        /// </summary>
        public static readonly DependencyProperty MouseEnterColorProperty = DependencyProperty.Register("MouseEnterColor", typeof(Color), typeof(CSCButton), new UIPropertyMetadata(Color.FromRgb(0x5A, 0xA5, 0xEE)));
        public static readonly DependencyProperty PressedColorProperty = DependencyProperty.Register("PressedColor", typeof(Color), typeof(CSCButton), new UIPropertyMetadata(Color.FromRgb(0x2C, 0x72, 0xBA)));

        public CSCButton()
        {
            InitializeComponent();
        }

        public Color MouseEnterColor
        {
            get { return (Color)GetValue(MouseEnterColorProperty); }
            set { SetValue(MouseEnterColorProperty, value); }
        }

        public Color PressedColor
        {
            get { return (Color)GetValue(PressedColorProperty); }
            set { SetValue(PressedColorProperty, value); }
        }
    }
}
