namespace Client.Controls.ScreenCapture
{
    /// <summary>
    /// 工具条停靠类型
    /// </summary>
    public enum DrawToolsDockStyle
    {        
        None,       //无指定
        Top,        //头部
        /// <summary>
        /// BottomUp places the toolbar just above the capture frame.
        /// </summary>
        BottomUp,   //靠截图框上方
        Bottom,     //尾部
    }
}
