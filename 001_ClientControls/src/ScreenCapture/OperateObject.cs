namespace Client.Controls.ScreenCapture
{
    using System.Drawing;

    /// <summary>
    /// 操作对象
    /// </summary>
    internal class OperateObject
    {
        /// <summary>
        /// One recorded drawing step on a screen capture: its type, its colour and the data
        /// specific to the shape.
        /// </summary>
        private OperateType _operateType;
        private Color _color;
        /// <summary>
        /// Data is an untyped object that nothing here checks against OperateType. The
        /// parameterless constructor leaves it null and the colour as Color.Empty.
        /// </summary>
        private object _data;

        /// <summary>
        /// Initializes a new instance of the <see cref="OperateObject"/> class.
        /// </summary>
        public OperateObject()
        {
        }

        /// <summary>
        /// 初始化<see cref="OperateObject"/>类的一个新实例。
        /// </summary>
        /// <param name="operateType">操作类型</param>
        /// <param name="color">颜色</param>
        /// <param name="data">要绘制的图形的其他具体数据</param>
        public OperateObject(OperateType operateType, Color color, object data)
        {
            this._operateType = operateType;
            this._color = color;
            this._data = data;
        }

        /// <summary>
        /// 获取或设置操作类型
        /// </summary>
        /// <value>操作类型</value>
        public OperateType OperateType
        {
            get
            {
                return _operateType;
            }
            set
            {
                _operateType = value;
            }
        }

        /// <summary>
        /// 获取或设置颜色
        /// </summary>
        /// <value>颜色</value>
        public Color Color
        {
            get
            {
                return _color;
            }
            set
            {
                _color = value;
            }
        }

        /// <summary>
        /// 获取或设置数据
        /// </summary>
        /// <value>要绘制的图形的其他具体数据</value>
        public object Data
        {
            get
            {
                return _data;
            }
            set
            {
                _data = value;
            }
        }
    }
}
