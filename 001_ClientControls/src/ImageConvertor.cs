using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;

namespace Client.Controls
{
    /// <summary>
    /// Loads images for display and writes thumbnails. Files are read into memory first, so no
    /// file stays locked and a previewed file can be deleted at once.
    /// </summary>
    public static class ImageConvertor
    {
        public static BitmapImage GetBitmapImage(string path, UriKind uriKind)
        {
            return GetBitmapImage(path, uriKind, 0, 0);
        }

        /// <summary>
        /// Decodes to the given pixel height and width; 0 keeps that side as stored. Pack URIs and
        /// other URIs are loaded through the URI; plain paths, relative ones included, through their full path
        /// (read whole at EndInit, so the file can be deleted afterwards).
        /// </summary>
        public static BitmapImage GetBitmapImage(string path, UriKind uriKind, int decodeHeight, int decodeWidth)
        {
            BitmapImage bi = new BitmapImage();
            bi.BeginInit();
            bi.CacheOption = BitmapCacheOption.OnLoad;
            bi.DecodePixelHeight = Math.Max(decodeHeight, 0);
            bi.DecodePixelWidth = Math.Max(decodeWidth, 0);
            if (File.Exists(path))
            {
                bi.UriSource = new Uri(Path.GetFullPath(path));
                bi.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            }
            else
            {
                bi.UriSource = new Uri(path, uriKind);
            }
            bi.EndInit();
            return bi;
        }

        public static System.Drawing.Size GetImageSize(string path)
        {
            using (MemoryStream ms = new MemoryStream(File.ReadAllBytes(path)))
            using (Image img = Image.FromStream(ms, false, false))
            {
                return img.Size;
            }
        }

        /// <summary>
        /// Writes a PNG thumbnail of src to dest. HW: exactly width x height; W: the given width,
        /// height by ratio; H: the given height, width by ratio; Cut: the centred part of the source
        /// with the target's ratio, scaled to width x height.
        /// </summary>
        public static void MakeThumbnail(string src, string dest, int width, int height, ThumbnailMode mode)
        {
            using (MemoryStream ms = new MemoryStream(File.ReadAllBytes(src)))
            using (Image original = Image.FromStream(ms))
            {
                int towidth = width;
                int toheight = height;
                int x = 0;
                int y = 0;
                int ow = original.Width;
                int oh = original.Height;
                switch (mode)
                {
                    case ThumbnailMode.W:
                        toheight = original.Height * width / original.Width;
                        break;
                    case ThumbnailMode.H:
                        towidth = original.Width * height / original.Height;
                        break;
                    case ThumbnailMode.Cut:
                        if ((double)original.Width / original.Height > (double)towidth / toheight)
                        {
                            ow = original.Height * towidth / toheight;
                            x = (original.Width - ow) / 2;
                        }
                        else
                        {
                            oh = original.Width * toheight / towidth;
                            y = (original.Height - oh) / 2;
                        }
                        break;
                }
                towidth = Math.Max(towidth, 1);
                toheight = Math.Max(toheight, 1);
                using (Bitmap bitmap = new Bitmap(towidth, toheight))
                {
                    using (Graphics g = Graphics.FromImage(bitmap))
                    {
                        g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        g.SmoothingMode = SmoothingMode.HighQuality;
                        g.Clear(System.Drawing.Color.Transparent);
                        g.DrawImage(original, new Rectangle(0, 0, towidth, toheight),
                            new Rectangle(x, y, ow, oh), GraphicsUnit.Pixel);
                    }
                    bitmap.Save(dest, ImageFormat.Png);
                }
            }
        }
    }
}
