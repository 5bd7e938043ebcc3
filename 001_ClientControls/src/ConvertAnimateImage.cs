/*
 * Turns a GIF into a looping sequence of full-canvas frames. AnimatedImageControl decodes every
 * frame, composes each over what the earlier ones leave, and builds a keyframe animation of the
 * Source property. StartAnimate plays that animation and StopAnimate removes it.
 * AnimatedImageControl must run first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace Client.Controls
{
    /// <summary>
    /// An Image that plays the frames of a GIF.
    /// </summary>
    public class ConvertAnimateImage : Image
    {
        private ObjectAnimationUsingKeyFrames _animation;

        /// <summary>
        /// Reads the frames of the GIF behind the given image and shows the first one. Each frame is
        /// drawn at its offset over what its predecessor leaves (by the GIF disposal rule), and is
        /// shown for the delay the GIF gives it (100 ms if none).
        /// </summary>
        public void AnimatedImageControl(BitmapImage gif)
        {
            BitmapDecoder decoder;
            // An image loaded from a URI is decoded again from that URI; otherwise the stream is
            // rewound, since loading the BitmapImage may have read it to the end. One of the two
            // has to be set.
            if (gif.UriSource != null)
            {
                decoder = BitmapDecoder.Create(gif.UriSource, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            }
            else
            {
                gif.StreamSource.Position = 0;
                decoder = BitmapDecoder.Create(gif.StreamSource, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            }

            // The canvas is the larger of the first frame and the GIF's logical screen: a 100×80
            // first frame on a 120×90 screen gives 120×90.
            int width = decoder.Frames[0].PixelWidth;
            int height = decoder.Frames[0].PixelHeight;
            BitmapMetadata globalMeta = null;
            try
            {
                // Reading global metadata can throw NotSupportedException; it is then treated as
                // absent and the first frame's size stands.
                globalMeta = decoder.Metadata as BitmapMetadata;
            }
            catch (NotSupportedException)
            {
            }
            width = Math.Max(width, Convert.ToInt32(GetQuery(globalMeta, "/logscrdesc/Width", width)));
            height = Math.Max(height, Convert.ToInt32(GetQuery(globalMeta, "/logscrdesc/Height", height)));
            Rect full = new Rect(0, 0, width, height);

            _animation = new ObjectAnimationUsingKeyFrames { RepeatBehavior = RepeatBehavior.Forever };
            TimeSpan time = TimeSpan.Zero;
            ImageSource background = null;
            foreach (BitmapFrame frame in decoder.Frames)
            {
                BitmapMetadata meta = frame.Metadata as BitmapMetadata;
                // Each frame sits at its own offset on the canvas, the top-left corner when none
                // is given.
                Rect area = new Rect(Convert.ToDouble(GetQuery(meta, "/imgdesc/Left", 0)), Convert.ToDouble(GetQuery(meta, "/imgdesc/Top", 0)),
                    frame.PixelWidth, frame.PixelHeight);
                // GIF delays are in hundredths of a second; a missing value gives 10, that is 100
                // ms.
                int delay = Convert.ToInt32(GetQuery(meta, "/grctlext/Delay", 10));
                int disposal = Convert.ToInt32(GetQuery(meta, "/grctlext/Disposal", 0));

                // Every keyframe is a complete canvas image: the background left by earlier frames
                // with this frame drawn on top.
                BitmapSource composed = Render(width, height, dc =>
                {
                    if (background != null)
                    {
                        dc.DrawImage(background, full);
                    }
                    dc.DrawImage(frame, area);
                });

                // What the next frame is drawn over: 2 clears this frame's area, 3 restores the
                // picture from before this frame, anything else keeps this frame.
                if (disposal == 2)
                {
                    background = Render(width, height, dc =>
                    {
                        // Excluding this frame's area from the clip leaves that area transparent
                        // in the next background.
                        dc.PushClip(new CombinedGeometry(GeometryCombineMode.Exclude, new RectangleGeometry(full), new RectangleGeometry(area)));
                        dc.DrawImage(composed, full);
                        dc.Pop();
                    });
                }
                else if (disposal != 3)
                {
                    // Disposal 3 skips this assignment, so the next frame is drawn over the
                    // picture from before this one.
                    background = composed;
                }

                _animation.KeyFrames.Add(new DiscreteObjectKeyFrame(composed, KeyTime.FromTimeSpan(time)));
                // A delay of 5 becomes 50 ms; a delay of 0 or below becomes 100 ms.
                time += TimeSpan.FromMilliseconds(delay > 0 ? delay * 10 : 100);
            }
            // Duration is the sum of all delays, so the last frame stays for its full delay before
            // the loop restarts.
            _animation.Duration = time;
            // The first composed frame is shown at once, before any StartAnimate.
            this.Source = (ImageSource)_animation.KeyFrames[0].Value;
        }

        private static BitmapSource Render(int width, int height, Action<DrawingContext> draw)
        {
            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                draw(dc);
            }
            // Each render is a 96-DPI premultiplied-alpha bitmap at canvas size, frozen so it
            // stays unchanged while reused as both a keyframe and a background.
            RenderTargetBitmap bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            bitmap.Freeze();
            return bitmap;
        }

        private static object GetQuery(BitmapMetadata meta, string query, object defaultValue)
        {
            try
            {
                // No metadata, a missing query, a null value and an unsupported query all give
                // defaultValue.
                if (meta != null && meta.ContainsQuery(query))
                {
                    return meta.GetQuery(query) ?? defaultValue;
                }
            }
            catch (NotSupportedException)
            {
            }
            return defaultValue;
        }

        public void StartAnimate()
        {
            if (_animation != null)
            {
                // Does nothing until AnimatedImageControl has built the animation.
                this.BeginAnimation(SourceProperty, _animation);
            }
        }

        public void StopAnimate()
        {
            // Removing the animation leaves Source at its base value, the first frame set by
            // AnimatedImageControl.
            this.BeginAnimation(SourceProperty, null);
        }
    }
}
