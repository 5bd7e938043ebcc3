/*
 * A WPF contact-list row that shows a name, tints its background on hover and on selection, and
 * raises OnContactItemSelected when clicked. The IsSelected setter owns the selection brush, while
 * the hover handlers change the background only while the row is unselected, so the selection
 * colour stays put. This control never sets IsSelected itself; raising the event is its only
 * reaction to a click or trigger.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace AlreVik.App
{
    /// <summary>
    /// 联系人头像控件
    /// </summary>
    public partial class ControlAdressBookItem : UserControl
    {
        public AlreVik.Data.CCJid Jid { get; set; }

        /// <summary>
        /// 显示用户姓名
        /// </summary>
        public string XingM { get { return textblockXingM.Text; } set { textblockXingM.Text = value; } }
        /// <summary>
        /// 显示用户姓名(拼音)
        /// </summary>
        public string NamePinYin { get; set; }

        /// <summary>
        /// 联系人昵称
        /// </summary>
        public string Nickname { get; set; }

        /// <summary>
        /// 联系人工号
        /// </summary>
        public string JobNo { get; set; }

        /// <summary>
        /// The hover handlers read this field directly rather than the property.
        /// </summary>
        private bool _isSelected = false;

        /// <summary>
        /// 控件是否被选中
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }

            set
            {
                // The brush changes only on a false-to-true transition, so setting true twice
                // leaves the background untouched.
                if (value && !_isSelected)
                {
                    Color selectedThemeColor = (Color)ColorConverter.ConvertFromString("#B5B5B5");
                    gridBody.Background = new SolidColorBrush(selectedThemeColor);
                }

                // Both checks read the old state, so the assignment below must stay last, or
                // neither branch would ever repaint.
                if (!value && this.IsSelected)
                {
                    gridBody.Background = Brushes.Transparent;
                }

                _isSelected = value;
            }
        }

        /// <summary>
        /// 点击时事件响应函数
        /// </summary>
        internal event EventHandler OnContactItemSelected;

        /// <summary>
        /// 控件未被选中时，触发选中事件
        /// </summary>
        internal void TriggerItemSelected()
        {
            // Only an unselected row raises the event, which avoids re-selecting the current item.
            if (false == this.IsSelected && null != OnContactItemSelected)
            {
                OnContactItemSelected(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public ControlAdressBookItem()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// 鼠标悬浮响应
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void gridBody_MouseEnter(object sender, MouseEventArgs e)
        {
            // Skipped while selected so the hover grey does not replace the selection brush.
            if (false == _isSelected)
            {
                Color mouseOverThemeColor = (Color)ColorConverter.ConvertFromString("#d9d8d8");
                gridBody.Background = new SolidColorBrush(mouseOverThemeColor);
            }
        }

        /// <summary>
        /// 鼠标离开响应
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void gridBody_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving a selected row would otherwise clear its highlight.
            if (false == _isSelected)
            {
                gridBody.Background = Brushes.Transparent;
            }
        }

        /// <summary>
        /// 点击事件响应
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void gridBody_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Unlike TriggerItemSelected, a click raises the event even when the row is already
            // selected.
            if (null != OnContactItemSelected)
            {
                OnContactItemSelected(this, EventArgs.Empty);
            }
        }
    }
}
