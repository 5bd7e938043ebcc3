using System.Windows.Controls;
using System.Windows.Media;

namespace Client.Controls
{
    /// <summary>
    /// Image message bubble: the image at its decoded pixel size, with the bubble arrow on the
    /// right filled with the colour sampled from the image's edge.
    /// </summary>
    public partial class ClientSendImageMsg : UserControl
    {
        public ClientSendImageMsg()
        {
            InitializeComponent();
        }

        public System.Drawing.Color SetRightColor
        {
            set { pathArrow.Fill = new SolidColorBrush(Color.FromArgb(value.A, value.R, value.G, value.B)); }
        }

        public ImageSource BackGroundImage
        {
            get { return imageContent.Source; }
            set
            {
                imageContent.Source = value;
                var bitmap = value as System.Windows.Media.Imaging.BitmapSource;
                if (bitmap != null)
                {
                    imageContent.Width = bitmap.PixelWidth;
                    imageContent.Height = bitmap.PixelHeight;
                }
            }
        }
    }
}
