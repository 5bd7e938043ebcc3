/*
 * Shows one expandable FAQ entry: a numbered question line and a hidden answer panel. Clicking the
 * question toggles the panel. Opening raises onLookDetailInfo first and then appends the text set
 * through TextAnswer, and hiding clears the rich text document so repeated opens don't stack
 * copies. Copy actions pass either the selected text or the whole stored answer to
 * ApplicationEventRouter and then to the clipboard.
 */
using AlreVik.BusinessLogic;
using AlreVik.Data;
using AlreVik.Service;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace AlreVik.App.AddFunction
{
    /// <summary>
    /// ControlFAQQuestionAndAnswerPair.xaml 的交互逻辑
    /// </summary>
    public partial class ControlFaqQuestionAndAnswerPair : UserControl
    {
        #region 成员变量
        #region 事件
        public delegate void OnLookDetailInfo();
        /// <summary>
        /// Takes no arguments and is raised only when the answer panel goes from collapsed to
        /// shown, before the text is appended.
        /// </summary>
        public event OnLookDetailInfo onLookDetailInfo;
        #endregion

        private string _question;
        private int _index;

        /// <summary>
        /// Must be set through TextAnswer before the entry is first opened, because ShowAnswer
        /// appends whatever it holds at that moment.
        /// </summary>
        private string _textAnswer;

        /// <summary>
        /// WPF can raise Loaded again each time the control re-enters the visual tree, and this
        /// flag keeps the question runs from being added a second time.
        /// </summary>
        private bool hadLoaded;

        #endregion

        #region SearchPois

        /// <summary>
        /// 原搜索内容
        /// </summary>
        public string SearchContent { get; set; }

        /// <summary>
        /// 搜索的时间
        /// </summary>
        public DateTime SearchTime { get; set; }
        #endregion

        #region 属性
        public int GetIndex
        {
            get { return _index; }
        }

        /// <summary>
        /// 获取问题
        /// </summary>
        public string GetQuestion
        {
            get
            {
                // A null or empty question is reported as string.Empty, so callers never get null.
                if (!string.IsNullOrEmpty(_question))
                {
                    return _question;
                }
                return string.Empty;
            }
        }

        public string TextAnswer
        {
            set { _textAnswer = value; }
        }

        public int SelectedIndex { get; set; }
        #endregion

        #region 构造函数
        public ControlFaqQuestionAndAnswerPair(int index, string question)
        {
            InitializeComponent();

            _question = question;

            _index = index;
        }
        #endregion

        #region 处理问题和答案
        private void ShowAnswer()
        {
            // AppendText adds to existing content, so this relies on HiddenAnswer having cleared
            // the blocks when the panel was last closed.
            richTextBoxAnswer.AppendText(_textAnswer);

            gridAnswer.Visibility = Visibility.Visible;
        }
        private void HiddenAnswer()
        {
            // Does nothing when the panel is already collapsed, so the public SetgridAnswerVis can
            // be called on any entry.
            if (gridAnswer.Visibility == System.Windows.Visibility.Visible)
            {
                richTextBoxAnswer.Document.Blocks.Clear();
                gridAnswer.Visibility = Visibility.Collapsed;
            }
        }


        #endregion

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!hadLoaded &&!string.IsNullOrEmpty(_question))
            {
                //显示问题
                string plainQuestion = _question.Replace("<em>", string.Empty).Replace("</em>", string.Empty);

                // With index 3 the line reads "3." followed directly by the question, with no
                // space between.
                Run indexRun = new Run(_index.ToString() + ".");
                textBlockQuestion.Inlines.Add(indexRun);

                Run questionRun = new Run(plainQuestion);
                textBlockQuestion.Inlines.Add(questionRun);

                hadLoaded = true;
            }
        }

        private void textBlockQuestion_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The panel's visibility is the toggle state, so a click on a collapsed panel opens it
            // and a click on a visible one closes it.
            if (gridAnswer.Visibility == Visibility.Collapsed)
            {
                if (onLookDetailInfo != null)
                {
                    onLookDetailInfo();
                }

                ShowAnswer();
            }
            else
            {
                HiddenAnswer();
            }
        }

        public void SetgridAnswerVis()
        {
            HiddenAnswer();
        }

        /// <summary>
        /// 隐藏答案超级链接
        /// </summary>
        private void textBlockHiddenHyperlink_Click(object sender, RoutedEventArgs e)
        {
            HiddenAnswer();
        }

        private void textBlockCopySelected_Click(object sender, RoutedEventArgs e)
        {
            if (richTextBoxAnswer.Selection != null)
            {
                try
                {
                    // The router event fires before the clipboard write, so if SetDataObject
                    // throws, the event has already gone out and only the message box reports the
                    // failure.
                    ApplicationEventRouter.TriggerSelectedCommonInfoEvent(richTextBoxAnswer.Selection.Text, string.Empty);
                    Clipboard.SetDataObject(richTextBoxAnswer.Selection.Text);
                }
                catch
                {
                    MessageBox.Show("复制失败！");
                }
            }
        }

        private void textBlockCopyAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Copies the stored answer string rather than the rich text box content, so it
                // works even while the panel is collapsed.
                ApplicationEventRouter.TriggerSelectedCommonInfoEvent(_textAnswer, string.Empty);
                Clipboard.SetDataObject(_textAnswer);
            }
            catch
            {
                MessageBox.Show("复制失败！");
            }
        }
    }
}
