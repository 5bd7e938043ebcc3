/*
 * Names which edges or corners get rounded; None, the zero value, is the default.
 */
using System.Windows;
using System.Windows.Controls;

namespace Client.Controls.ScreenCapture
{
    /// <summary>
    /// 边角处理类型
    /// </summary>
    public enum RoundStyle
    {
        None,
        All,
        Left,
        Right,
        Top,
        Bottom,
    }
}
