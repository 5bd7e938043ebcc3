using System.Windows;
using System.Windows.Automation;

namespace Client.Controls.ScreenCapture
{
    /// <summary>
    /// 工具条的状态
    /// </summary>
    internal enum OperateType
    {
        /// <summary>
        /// Toolbar state; None means no drawing tool is selected.
        /// </summary>
        None,           //无效
        DrawRectangle,  //矩形
        DrawEllipse,    //椭圆
        DrawArrow,      //箭头
        DrawLine,       //线
        DrawText,       //文本
    }
}
