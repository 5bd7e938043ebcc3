/*
 * A clickable header for one auxiliary module: ModuleName reads and writes the name text block,
 * IsSelected switches the border and text between the highlight brush and transparent/black, and a
 * left-button press on the border raises OnAuxiliaryMoudleSelected. Clicking does not change
 * IsSelected by itself; whoever handles the event has to set it, for example by clearing the other
 * headers and selecting the sender.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AlreVik.App.AddFunction
{
    /// <summary>
    /// ControlAuxiliaryModuleHeader.xaml 的交互逻辑
    /// </summary>
    public partial class ControlAuxiliaryModuleHeader : UserControl
    {
        /// <summary>
        /// One brush shared by every instance; when selected, it colours both the border and the
        /// name text.
        /// </summary>
        private static readonly SolidColorBrush BrushSelected = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#3a84ff"));

        public ControlAuxiliaryModuleHeader()
        {
            InitializeComponent();
        }

        #region 模块ID

        /// <summary>
        /// 模块ID
        /// </summary>
        public string ModuleId { get; set; }

        #endregion

        #region 模块名称

        /// <summary>
        /// 模块名称
        /// </summary>
        public string ModuleName
        {
            get 
            { 
                return this.textBlockModuleName.Text; 
            }
            set 
            { 
                this.textBlockModuleName.Text = value; 
            }
        }

        #endregion

        #region 选择改变

        /// <summary>
        /// 选择改变
        /// </summary>
        public event EventHandler OnAuxiliaryMoudleSelected;

        #endregion

        #region 是否选中

        private bool _isSelected;

        /// <summary>
        /// 是否选中
        /// </summary>
        public bool IsSelected
        {
            get { return this._isSelected; }
            // The visuals are rewritten on every set, even when the value is unchanged.
            set
            {
                this._isSelected = value;
                if (this._isSelected)
                {
                    this.borderContent.BorderBrush = BrushSelected;
                    this.textBlockModuleName.Foreground = BrushSelected;
                }
                else
                {
                    this.borderContent.BorderBrush = Brushes.Transparent;
                    this.textBlockModuleName.Foreground = Brushes.Black;
                }
            }
        }

        #endregion
        
        #region 事件响应

        private void borderContent_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // With no subscriber, the click is ignored.
            if (this.OnAuxiliaryMoudleSelected != null)
            {
                this.OnAuxiliaryMoudleSelected(this, EventArgs.Empty);
            }
        }

        #endregion

    }
}
