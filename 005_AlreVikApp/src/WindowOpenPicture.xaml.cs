/*
 * Shows a picture in a window, loading it from picPath, which must be an absolute URI or the Uri
 * constructor throws.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace AlreVik.App
{
    /// <summary>
    /// WindowOpenPicture.xaml 的交互逻辑
    /// </summary>
    public partial class WindowOpenPicture : Window
    {
        public WindowOpenPicture(string picPath)
        {
            InitializeComponent();
            this.pic.Source = new BitmapImage(new Uri(picPath, UriKind.Absolute));
        }
    }
}
