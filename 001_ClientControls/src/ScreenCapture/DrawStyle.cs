/*
 * Lists the annotation kinds for screen capture drawing; None is the zero default.
 */
using System.Windows.Shapes;
using System.Windows.Controls;

namespace Client.Controls.ScreenCapture
{
    public enum DrawStyle
    {
        None,
        Rectangle,
        Ellipse,
        Arrow,
        Text,
        Line,
    }
}
