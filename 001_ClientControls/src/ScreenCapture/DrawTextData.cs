namespace Client.Controls.ScreenCapture
{
    using System.Drawing;

    /// <summary>
    /// 绘文字字所需数据的类
    /// </summary>
    internal class DrawTextData
    {
        /// <summary>
        /// Holds one text annotation: the string, its font and the rectangle the text must fit in.
        /// </summary>
        private string _text;
        private Font _font;
        private Rectangle _textRect;
        /// <summary>
        /// Starts false, meaning not fixed, under both constructors. Only the setter changes it.
        /// </summary>
        private bool _completed;

        /// <summary>
        /// Initializes a new instance of the <see cref="DrawTextData"/> class.
        /// </summary>
        public DrawTextData()
        {
        }

        /// <summary>
        /// 初始化<see cref="DrawTextData"/>类的一个新实例。
        /// </summary>
        /// <param name="text">要绘制的文本</param>
        /// <param name="font">字体</param>
        /// <param name="textRect">要使文本适合的矩形</param>
        public DrawTextData(string text, Font font, Rectangle textRect)
        {
            this._text = text;
            // The Font is stored by reference, not copied, and this class never disposes it.
            this._font = font;
            this._textRect = textRect;
        }

        /// <summary>
        /// 获取或设置要绘制的文本
        /// </summary>
        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                _text = value;
            }
        }

        /// <summary>
        /// 获取或设置字体
        /// </summary>
        public Font Font
        {
            get
            {
                return _font;
            }
            set
            {
                _font = value;
            }
        }

        /// <summary>
        /// 获取或设置要使文本适合的矩形
        /// </summary>
        public Rectangle TextRect
        {
            get
            {
                return _textRect;
            }
            set
            {
                _textRect = value;
            }
        }

        /// <summary>
        /// 获取或设置一个值，表示是否已固定
        /// </summary>
        public bool Completed
        {
            get
            {
                return _completed;
            }
            set
            {
                _completed = value;
            }
        }
    }
}
