/*
 * Shows a spinner by turning a rotate transform from 0 to 360 degrees once a second, repeating
 * forever. Start and Stop switch visibility together with the animation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Client.Controls
{
    /// <summary>
    /// Spinner: visible and turning between Start and Stop, hidden otherwise.
    /// </summary>
    public partial class CSLoading : UserControl
    {
        public CSLoading()
        {
            InitializeComponent();
        }

        public void Start()
        {
            this.Visibility = Visibility.Visible;
            DoubleAnimation turn = new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1)) { RepeatBehavior = RepeatBehavior.Forever };
            // A second Start replaces the running animation rather than adding another.
            rotateTransform.BeginAnimation(RotateTransform.AngleProperty, turn);
        }

        public void Stop()
        {
            // Passing null removes the animation, so the angle returns to its base value.
            rotateTransform.BeginAnimation(RotateTransform.AngleProperty, null);
            this.Visibility = Visibility.Collapsed;
        }
    }
}
