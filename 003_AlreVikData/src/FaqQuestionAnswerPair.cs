/*
 * Stores one FAQ lookup: the account, the text searched, a question and its answer, the answer's
 * content type, the search time and a selection index. Each property only reads and writes its
 * backing field, with no checks.
 */
using System;

namespace AlreVik.Data
{
    /// <summary>
    /// 答案内容类型
    /// </summary>
    public enum AnswerContentType
    {
        /// <summary>
        /// Text is 0, so a new pair reports Text until AnswerContentType is set.
        /// </summary>
        Text = 0,
        Xml = 1,
        Html = 2
    };

    public class FaqQuestionAnswerPair
    {
        private int m_Id;
        private string m_Account;
        private string m_SearchContent;
        private string m_Question;
        private string m_Answer;
        private AnswerContentType m_AnswerContentType;
        /// <summary>
        /// Holds DateTime.MinValue until a time is assigned.
        /// </summary>
        private DateTime m_SearchTime;
        private int m_SelectIndex;

        public int Id
        {
            get { return m_Id; }
            set { m_Id = value; }
        }

        public string Account
        {
            get { return m_Account; }
            set { m_Account = value; }
        }

        public string SearchContent
        {
            get { return m_SearchContent; }
            set { m_SearchContent = value; }
        }

        public string Question
        {
            get { return m_Question; }
            set { m_Question = value; }
        }

        public string Answer
        {
            get { return m_Answer; }
            set { m_Answer = value; }
        }

        public AnswerContentType AnswerContentType
        {
            get { return m_AnswerContentType; }
            set { m_AnswerContentType = value; }
        }

        public DateTime SearchTime
        {
            get { return m_SearchTime; }
            set { m_SearchTime = value; }
        }

        public int SelectIndex
        {
            get { return m_SelectIndex; }
            set { m_SelectIndex = value; }
        }

    }
}
