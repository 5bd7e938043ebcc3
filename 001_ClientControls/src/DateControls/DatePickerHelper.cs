/*
 * Tests whether one visual lies under another by climbing upward from the node until it meets the
 * reference or runs out of parents.
 */
using System.Windows;
using System.Windows.Media;

namespace Client.Controls.DateControls
{
    /// <summary>
    /// Date控件帮助类
    /// </summary>
    internal static class DatePickerHelper
    {
        internal static bool IsDescendant(Visual reference, Visual node)
        {
            bool result = false;
            Visual current = node;
            while (current != null)
            {
                if (current == reference)
                {
                    result = true;
                    break;
                }
                // The logical parent is tried first, reaching owners the visual tree may not link;
                // without one the visual parent is used, and a null parent ends the walk with
                // false.
                FrameworkElement fe = current as FrameworkElement;
                Visual parent = null;
                if (fe != null)
                {
                    parent = fe.Parent as Visual;
                }
                if (parent != null)
                {
                    current = parent;
                }
                else
                {
                    current = VisualTreeHelper.GetParent(current) as Visual;
                }
            }
            return result;
        }
    }
}
