/// <summary>
/// 可视化树
/// </summary>
namespace Client.Controls.TreeViewStyle
{
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// 可视化树扩展
    /// </summary>
    internal static class VisualTreeEx
    {
        /// <summary>
        /// 按类型获取父元素
        /// </summary>
        /// <typeparam name="T">依赖对象类型</typeparam>
        /// <param name="source">依赖对象</param>
        /// <returns>父元素</returns>
        public static T GetAncestor<T>(this DependencyObject source)
            where T : DependencyObject
        {
            // The search starts at the parent, so source itself is never returned even when it is
            // a T. Returns null when no ancestor of type T exists.
            do
            {
                source = VisualTreeHelper.GetParent(source);
            }
            while (source != null && !(source is T));
            return source as T;
        }

        /// <summary>
        /// Number of TreeViewItem ancestors: 0 for a top-level item.
        /// </summary>
        public static int GetDepth(this System.Windows.Controls.TreeViewItem item)
        {
            int depth = 0;
            for (var parent = item.GetAncestor<System.Windows.Controls.TreeViewItem>(); parent != null; parent = parent.GetAncestor<System.Windows.Controls.TreeViewItem>())
            {
                depth++;
            }
            return depth;
        }
    }
}
