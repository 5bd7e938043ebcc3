/*
 * List box for months that uses MonthCalendarItem as every item's container, reusing items that
 * already are one.
 */
using System.Windows;
using System.Windows.Controls;

namespace Client.Controls.DateControls
{
    /// <summary>
    /// 月份的容器类
    /// </summary>
    public class MonthCalendarContainer : ListBox
    {
        /// <summary>
        /// 相应Item需不需要用户自己的容器
        /// </summary>
        /// <param name="item">Item对像</param>
        /// <returns>相应项是不是MonthCalendarItem类型</returns>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is MonthCalendarItem;
        }

        /// <summary>
        /// 不是用户容器时要采取的行动
        /// </summary>
        /// <returns>新建的用户容器类</returns>
        protected override DependencyObject GetContainerForItemOverride()
        {
            // Called for any item that is not already a MonthCalendarItem, such as a plain data
            // object, to wrap it in a new one.
            return new MonthCalendarItem();
        }

    }
}
