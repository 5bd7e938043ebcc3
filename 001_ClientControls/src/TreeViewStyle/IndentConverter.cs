/// <summary>
/// 缩进转换器
/// </summary>
namespace Client.Controls.TreeViewStyle
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;

    /// <summary>
    /// 缩进转换器 
    /// </summary>
    [ValueConversion(typeof(TreeViewItem), typeof(Thickness))]
    public sealed class IndentConverter : IValueConverter
    {
        /// <summary>
        /// 缩进
        /// </summary>
        public double Indent { get; set; }

        /// <summary>
        /// 左对齐
        /// </summary>
        public double MarginLeft { get; set; }

        /// <summary>
        /// 转换
        /// </summary>
        /// <param name="value">要转换的值</param>
        /// <param name="targetType">此绑定的 binding 目标属性的类型</param>
        /// <param name="parameter">要使用的转换器参数</param>
        /// <param name="culture">要用在转换器中的区域性</param>
        /// <returns>转换后的值</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything but a TreeViewItem, null included, gets zero margin.
            TreeViewItem container = value as TreeViewItem;
            if (container == null)
            {
                return new Thickness(0);
            }
            // The left margin is MarginLeft plus Indent per level returned by GetDepth. For
            // example, MarginLeft 5, Indent 19 and depth 2 give a left margin of 43.
            return new Thickness(this.MarginLeft + this.Indent * container.GetDepth(), 0, 0, 0);
        }

        /// <summary>
        /// 回传/反向转换值
        /// </summary>
        /// <param name="value">要转换的值</param>
        /// <param name="targetType">要转换为的类型</param>
        /// <param name="parameter">要使用的转换器参数</param>
        /// <param name="culture">要用在转换器中的区域性</param>
        /// <returns>转换后的值</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only. Binding back always throws.
            throw new NotSupportedException();
        }
    }
}
