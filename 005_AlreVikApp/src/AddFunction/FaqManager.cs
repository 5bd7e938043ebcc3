/*
 * Runs a knowledge-base question search off the calling thread and hands the outcome to
 * subscribers of OnSearchQuestionResult. SearchQuestion starts a background thread. Its worker
 * calls SearchResult for the raw string array from the Search web service, turns the array into
 * FaqQuestionAnswerPair objects and raises the event, so handlers run on that worker thread and
 * not the caller's. Errors from the lookup or parsing come back through the same event with a null
 * list and the exception message.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using AlreVik.App.WebFaq;
using AlreVik.Service;
using AlreVik.Data;
using AlreVik.BusinessLogic;

namespace AlreVik.App.AddFunction
{
    /// <summary>
    /// 知识库管理
    /// </summary>
    public class FaqManager
    {
        public delegate void SearchQuestionResult(List<FaqQuestionAnswerPair> listQuestionAndAnswer, string errMsg);
        public event SearchQuestionResult OnSearchQuestionResult;

        /// <summary>
        /// Created on first access to Instance and shared afterwards.
        /// </summary>
        private static FaqManager instance;

        public static FaqManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new FaqManager();
                }

                return instance;
            }
        }

        /// <summary>
        /// 搜索问题
        /// </summary>
        public void SearchQuestion(string searchContent)
        {
            Thread th = new Thread(new ParameterizedThreadStart(SearchQuestionWorker));
            // A background thread does not keep the process alive if a search is still running at
            // exit.
            th.IsBackground = true;
            th.Start(searchContent);
        }

        private void SearchQuestionWorker(object data)
        {
            try
            {
               
                string searchContent = data.ToString();

                List<FaqQuestionAnswerPair> listQuestionAndAnswer = new List<FaqQuestionAnswerPair>();
                string[] result = this.SearchResult(searchContent);
                // Element 0 is skipped and the rest is read as question/answer pairs, so an array
                // with fewer than two elements yields an empty list.
                if (result != null && result.Length > 1)
                {
                    // i advances by two per pass, once here and once by the i++ below. With i=1 it
                    // reads question 1 and answer 2 with SelectIndex (1+1)/2 = 1; with i=3 it
                    // reads 3 and 4 with SelectIndex 2.
                    for (int i = 1; i < result.Length; i++)
                    {
                        FaqQuestionAnswerPair pair = new FaqQuestionAnswerPair();
                        pair.Account = CCAccount.Instance.StaffJid.BareJid();
                        pair.SearchContent = searchContent;
                        pair.Question = result[i];
                        pair.Answer = result[i + 1];
                        pair.SearchTime = DateTime.Now;
                        pair.SelectIndex = (i + 1) / 2;
                        i++;

                        listQuestionAndAnswer.Add(pair);
                    }
                }

                // With no subscriber the result is dropped. An empty list with an empty error
                // string means the search succeeded but found nothing.
                if (this.OnSearchQuestionResult != null)
                {
                    this.OnSearchQuestionResult(listQuestionAndAnswer, string.Empty);
                }
            }
            catch (Exception ex)
            {
                if (this.OnSearchQuestionResult != null)
                {
                    this.OnSearchQuestionResult(null, ex.Message);
                }
            }
        }

        /// <summary>
        /// 搜索结果
        /// </summary>
        private string[] SearchResult(string searchContent)
        {
            Search search = new Search();
            CCSysConfig sysConfig = FileService.Myfileservice.CCSysConfig;
            // Without a configured KnowledgeBaseUrl, the Search client keeps the Url it was
            // constructed with.
            if (sysConfig != null && !string.IsNullOrEmpty(sysConfig.KnowledgeBaseUrl))
            {
                search.Url = string.Format("{0}//XQRobot/services/Search?wsdl", sysConfig.KnowledgeBaseUrl);
            }

            //搜一次知识库
            return search.searchNumLog(searchContent,
                  int.MaxValue,
                  true,
                  1,
                  true,
                  2,
                  true,
                  2,
                  true);
        }
    }
}
