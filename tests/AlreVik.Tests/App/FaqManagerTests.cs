using System.Collections.Generic;
using System.Threading;
using AlreVik.App.AddFunction;
using AlreVik.Data;
using AlreVik.Service;
using AlreVik.Tests.Service;
using Xunit;

namespace AlreVik.Tests.App
{
    /// <summary>FaqManager's knowledge-base search against the stand-in's SOAP service (Data/faq.xml).</summary>
    [Collection("AcdServer")]
    public class FaqManagerTests
    {
        private readonly AcdServerFixture acd;

        public FaqManagerTests(AcdServerFixture acd)
        {
            this.acd = acd;
            CCAccount.Instance.StaffJid = AcdServerFixture.Staff("1001");
        }

        private static (List<FaqQuestionAnswerPair> Pairs, string Error) Search(string baseUrl, string query)
        {
            CCSysConfig config = FileService.Myfileservice.CCSysConfig;
            // The config object is shared, so the URL is put back in finally even when the wait
            // below fails.
            string saved = config.KnowledgeBaseUrl;
            config.KnowledgeBaseUrl = baseUrl;
            (List<FaqQuestionAnswerPair>, string) got = (null, null);
            var done = new ManualResetEvent(false);
            FaqManager.SearchQuestionResult handler = (list, err) => { got = (list, err); done.Set(); };
            FaqManager.Instance.OnSearchQuestionResult += handler;
            try
            {
                FaqManager.Instance.SearchQuestion(query);
                // The result comes back through the event; no event within 20 seconds fails the
                // test.
                Assert.True(done.WaitOne(20000));
                return got;
            }
            finally
            {
                // FaqManager.Instance outlives the test, so a handler left attached would also run
                // for every later search.
                FaqManager.Instance.OnSearchQuestionResult -= handler;
                config.KnowledgeBaseUrl = saved;
            }
        }

        [Fact]
        public void SearchQuestion_ReadsQuestionAnswerPairsAfterElementZero()
        {
            var (pairs, error) = Search("http://127.0.0.1:" + acd.Server.HttpPort, "密码");

            Assert.Equal("", error);
            Assert.Equal(new[] { "忘记密码怎么办？", "如何修改密码？" }, pairs.ConvertAll(p => p.Question));
            Assert.Equal("登录后进入“设置”，选择“修改密码”。", pairs[1].Answer);
            Assert.Equal(new[] { 1, 2 }, pairs.ConvertAll(p => p.SelectIndex));
            Assert.All(pairs, p => Assert.Equal("1001@127.0.0.1", p.Account));
            Assert.All(pairs, p => Assert.Equal("密码", p.SearchContent));
        }

        [Fact]
        public void SearchQuestion_NoMatch_ReportsEmptyListAndNoMessage()
        {
            var (pairs, error) = Search("http://127.0.0.1:" + acd.Server.HttpPort, "发票");

            Assert.Empty(pairs);
            Assert.Equal("", error);
        }

        [Fact]
        public void SearchQuestion_ServiceUnreachable_ReportsNullListAndMessage()
        {
            var (pairs, error) = Search("http://127.0.0.1:" + HttpServiceTests.ClosedPort(), "密码");

            Assert.Null(pairs);
            Assert.False(string.IsNullOrEmpty(error));
        }
    }
}
