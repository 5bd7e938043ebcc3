/*
 * Keeps one Image from the template in step with the button's state. RefreshBackImage decides
 * which source to show and is called from every place the state can change: template application,
 * a change to any of the three images, mouse enter and leave, IsPressed changes and setting
 * IsSelected. All state lives in the dependency properties plus the template part and the selected
 * flag.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Client.Controls
{
    /// <summary>
    /// Button drawn by images: NormalImage, FocusedImage under the mouse, PressedImage while pressed
    /// or selected. A missing image falls back to NormalImage. Without a size of its own it is 30×30, so a
    /// button with no image yet can still be clicked.
    /// </summary>
    public partial class CSImageButton : Button
    {
        /// <summary>
        /// All three image properties share one change callback, so swapping an image updates what
        /// is shown at once.
        /// </summary>
        public static readonly DependencyProperty NormalImageProperty = DependencyProperty.Register("NormalImage", typeof(ImageSource), typeof(CSImageButton), new UIPropertyMetadata(null, OnImageChanged));
        public static readonly DependencyProperty FocusedImageProperty = DependencyProperty.Register("FocusedImage", typeof(ImageSource), typeof(CSImageButton), new UIPropertyMetadata(null, OnImageChanged));
        public static readonly DependencyProperty PressedImageProperty = DependencyProperty.Register("PressedImage", typeof(ImageSource), typeof(CSImageButton), new UIPropertyMetadata(null, OnImageChanged));

        /// <summary>
        /// The template's PART_Image; null until OnApplyTemplate runs, and still null if the
        /// template has no Image of that name.
        /// </summary>
        private Image _image;
        private bool _isSelected;

        public CSImageButton()
        {
            InitializeComponent();
        }

        public ImageSource NormalImage
        {
            get { return (ImageSource)GetValue(NormalImageProperty); }
            set { SetValue(NormalImageProperty, value); }
        }

        public ImageSource FocusedImage
        {
            get { return (ImageSource)GetValue(FocusedImageProperty); }
            set { SetValue(FocusedImageProperty, value); }
        }

        public ImageSource PressedImage
        {
            get { return (ImageSource)GetValue(PressedImageProperty); }
            set { SetValue(PressedImageProperty, value); }
        }

        /// <summary>
        /// A selected button keeps showing its pressed image.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                RefreshBackImage();
            }
        }

        /// <summary>
        /// Shows the image for the current state.
        /// </summary>
        public void RefreshBackImage()
        {
            // State changes before the template is applied are skipped here; OnApplyTemplate
            // refreshes once the part exists.
            if (_image == null)
            {
                return;
            }
            ImageSource source = null;
            // Pressed or selected outranks hover, so a selected button keeps its pressed image
            // even under the mouse.
            if (IsPressed || _isSelected)
            {
                source = PressedImage;
            }
            else if (IsMouseOver)
            {
                source = FocusedImage;
            }
            _image.Source = source ?? NormalImage;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Refreshing right after finding the part shows the correct image for a state set
            // before the template existed.
            _image = GetTemplateChild("PART_Image") as Image;
            RefreshBackImage();
        }

        private static void OnImageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((CSImageButton)d).RefreshBackImage();
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            RefreshBackImage();
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            RefreshBackImage();
        }

        /// <summary>
        /// Follows IsPressed itself rather than mouse buttons, so every kind of press updates the
        /// image.
        /// </summary>
        protected override void OnIsPressedChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsPressedChanged(e);
            RefreshBackImage();
        }
    }
}
