using System;
using System.Xml;
using AlreVik.Data;
using Client.Controls.Utils;
using Xunit;

namespace AlreVik.Tests.Controls
{
    /// <summary>
    /// The time labels of the chat, call and notice lists, and the lowercased copy of a message's XHTML
    /// that ControlRecMessage and ControlSendMessage read. (CommonUtils' static constructor makes a
    /// WinForms Graphics, so these need a display: .ci/run runs the tests under xvfb-run.)
    /// </summary>
    public class CommonUtilsTests
    {
        private static readonly DateTime Now = new DateTime(2026, 11, 2, 15, 0, 0);

        [Theory]
        [InlineData(2026, 11, 2, "9:05")]
        [InlineData(2026, 11, 1, "昨天")]
        [InlineData(2026, 1, 11, "1月11日")]
        public void ListTimeShowsTodaysTimeYesterdayOrTheDate(int year, int month, int day, string expected)
        {
            Assert.Equal(expected, CommonUtils.CreateTimeStampStrWithLanguage(new DateTime(year, month, day, 9, 5, 0), Now, CCLanguageType.zh_CN));
        }

        [Theory]
        [InlineData(2026, 11, 2, "9:05")]
        [InlineData(2026, 10, 31, "前天 9:05")]
        [InlineData(2026, 1, 11, "2026-1-11 9:05")]
        public void ChatRecordTimeShowsTodaysTimeTheDayOrTheDate(int year, int month, int day, string expected)
        {
            Assert.Equal(expected, CommonUtils.CreateTimeStrInChatRecordWithLanguage(new DateTime(year, month, day, 9, 5, 0), Now, CCLanguageType.zh_CN));
        }

        [Fact]
        public void MessageXhtmlIsCopiedWithLowercaseNamesAndItsText()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<html><A TYPE='File' HREF='http://files.local/f/1'>Report.PDF</A></html>");
            XmlNode lower = null;
            CommonUtils.XmlNodeToLower(doc.DocumentElement, ref lower, null);
            Assert.Equal("<html><a type=\"File\" href=\"http://files.local/f/1\">Report.PDF</a></html>", lower.OuterXml);
        }
    }
}
