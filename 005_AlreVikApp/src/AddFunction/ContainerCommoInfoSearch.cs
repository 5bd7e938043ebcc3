/*
 * Builds a keyword search over the common-information entries handed in through the two setters
 * and shows the matches as clickable lines in stackPanelSearchResult. Search splits the query into
 * words with PanGu, scores each entry's Content with CalculateWeight, and wraps each entry with a
 * positive score in a ClassCyy. It sorts these by weight, highest first, and turns each into a
 * TextBlock. Clicking a line passes its content text and URL to ApplicationEventRouter. The
 * control is a lazily created singleton, so the type list, the entry dictionary and the PanGu
 * options are shared by every caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using AlreVik.Data;
using PanGu;
using PanGu.Setting;

namespace AlreVik.App.AddFunction
{
    /// <summary>
    /// 常用信息查询
    /// </summary>
    public partial class ContainerCommoInfoSearch : UserControl
    {
        /// <summary>
        /// Created on first use of Instance and never replaced, so the PanGu initialisation in the
        /// constructor runs once.
        /// </summary>
        private static ContainerCommoInfoSearch instance = null;
        private static Object syncRoot = new Object();

        /// <summary>
        /// 常用信息类型集合
        /// </summary>
        private List<CCCommoInfoType> listCommonInfoType = null;
        /// <summary>
        /// 常用信息集合
        /// </summary>
        private Dictionary<string, List<CCCommoInfo>> dictionaryCommonInfo = null;
        /// <summary>
        /// 搜索结果集合
        /// </summary>
        private List<ClassCyy> listSearchCyy = null;

        private ContainerCommoInfoSearch()
        {
            InitializeComponent();

            // PanGu must be initialised before Search creates a Segment and calls DoSegment.
            PanGu.Segment.Init();
        }

        public static ContainerCommoInfoSearch Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test stops two threads that both passed the outer test from each
                // building a control.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new ContainerCommoInfoSearch();
                        }
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Write-only; if it is never set, or set to an empty list, Search clears the panel and
        /// returns without results.
        /// </summary>
        public List<CCCommoInfoType> SetListCommonInfoType
        {
            set
            {
                this.listCommonInfoType = value;
            }
        }

        public Dictionary<string, List<CCCommoInfo>> SetDictionaryCommonInfo
        {
            set
            {
                this.dictionaryCommonInfo = value;
            }
        }

        //当前分词的options和parameters
        PanGu.Match.MatchOptions _Options = null;
        /// <summary>
        /// Both fields stay null until Search fills them with clones, so UpdatePanGuSettings must
        /// not run before that.
        /// </summary>
        PanGu.Match.MatchParameter _Parameters = null;
        /// <summary>
        /// 初始化PanGu分词配置项
        /// </summary>
        private void UpdatePanGuSettings()
        {
            // Changes only the cloned copies held in _Options and _Parameters, so the shared
            // PanGuSettings.Config is left as it was.
            _Options.FrequencyFirst = true;
            _Options.FilterStopWords = false;
            _Options.ChineseNameIdentify = true;
            _Options.MultiDimensionality = false;
            _Options.EnglishMultiDimensionality = false;
            _Options.ForceSingleWord = false;
            _Options.TraditionalChineseEnabled = true;
            _Options.OutputSimplifiedTraditional = false;
            _Options.UnknownWordIdentify = true;
            _Options.FilterEnglish = false;
            _Options.FilterNumeric = false;
            _Options.IgnoreCapital = false;
            _Options.EnglishSegment = false;
            _Options.SynonymOutput = false;
            _Options.WildcardOutput = false;
            _Options.WildcardSegment = false;
            _Options.CustomRule = false;
            _Parameters.Redundancy = 1;
            _Parameters.FilterEnglishLength = 0;
            _Parameters.FilterNumericLength = 0;
        }

        /// <summary>
        /// 计算匹配结果的权重
        /// </summary>
        /// <param name="content"></param>
        /// <param name="listWords"></param>
        /// <returns></returns>
        private int CalculateWeight(string content, List<string> listWords)
        {
            // Each word adds 10 for its first occurrence and 1 for each later, non-overlapping
            // one; for example, content "abcab" with the word "ab" matches at 0 (+10) and at 3
            // (+1), giving 11. A word that does not occur adds nothing.
            int weight = 0;

            foreach (string w in listWords)
            {
                bool isFirst = true;
                int index = content.IndexOf(w);
                while (index >= 0)
                {
                    if (isFirst)
                    {
                        weight += 10;
                    }
                    else
                    {
                        weight += 1;
                    }

                    // Once a match ends at the last character, there is nowhere left to search, so
                    // the loop stops instead of calling IndexOf at the end of the string.
                    if (index + w.Length < content.Length)
                    {
                        index = content.IndexOf(w, index + w.Length);
                        isFirst = false;
                    }
                    else
                    {
                        index = -1;
                    }
                }
            }

            return weight;
        }

        /// <summary>
        /// 搜索
        /// </summary>
        public void Search(string searchInfo)
        {
            // Cleared before the guards, so an empty query or missing data leaves an empty panel
            // rather than stale results.
            stackPanelSearchResult.Children.Clear();

            if (null == listCommonInfoType || listCommonInfoType.Count == 0)
            {
                return;
            }
            if (null == dictionaryCommonInfo || dictionaryCommonInfo.Keys.Count == 0)
            {
                return;
            }
            if (string.IsNullOrEmpty(searchInfo))
            {
                return;
            }

            // Cloned on each search so the per-search tweaks never change the global PanGu
            // configuration.
            _Options = PanGuSettings.Config.MatchOptions.Clone();
            _Parameters = PanGuSettings.Config.Parameters.Clone();
            UpdatePanGuSettings();

            Segment seg = new PanGu.Segment();
            ICollection<WordInfo> words = seg.DoSegment(searchInfo.Trim(), _Options, _Parameters);
            List<string> listWords = new List<string>();
            if (null != words && words.Count > 0)
            {
                foreach (WordInfo w in words)
                {
                    if (null != w)
                    {
                        listWords.Add(w.Word);
                    }
                }
            }

            // Rebuilt on each call; results from an earlier search are dropped.
            this.listSearchCyy = new List<ClassCyy>();

            foreach (string cyykey in dictionaryCommonInfo.Keys)
            {
                if (!string.IsNullOrEmpty(cyykey))
                {
                    // Keys are read as dash-separated parts: part 1 is matched against
                    // CCCommoInfoType.Type and part 2 is the group name. Keys with fewer than
                    // three parts are ignored.
                    string[] infos = cyykey.Split(new char[] { '-' });
                    if (infos.Length >= 3)
                    {
                        // Find returns null when no type has this code; such a key belongs to no
                        // type in the list and is skipped.
                        CCCommoInfoType commoInfoType = listCommonInfoType.Find(c => c.Type == infos[1]);
                        if (commoInfoType == null)
                        {
                            continue;
                        }
                        string tname = commoInfoType.TypeName;
                        string groupname = infos[2];

                        List<CCCommoInfo> listInfo = dictionaryCommonInfo[cyykey];
                        if (null != listInfo && listInfo.Count > 0)
                        {
                            for (int j = 0; j < listInfo.Count; j++)
                            {
                                CCCommoInfo cyy = listInfo[j];

                                // Entries of type "file" or "meterial" with no Url are skipped.
                                // Entries of other types always get an empty URL.
                                if (string.IsNullOrEmpty(cyy.Url) && ("file".Equals(cyy.Type) || "meterial".Equals(cyy.Type)))
                                {
                                    continue;
                                }

                                string urlstr = string.Empty;
                                if ("file".Equals(cyy.Type) || "meterial".Equals(cyy.Type))
                                {
                                    urlstr = cyy.Url;
                                }
                                string content = listInfo[j].Content;

                                int weight = this.CalculateWeight(content, listWords);
                                if (weight > 0)
                                {
                                    // Entries in the "根目录" group show only the type name; all
                                    // others show "type-group".
                                    if ("根目录".Equals(groupname))
                                    {
                                        ClassCyy search = new ClassCyy()
                                        {
                                            Name = tname,
                                            Content = content,
                                            Url = urlstr,
                                            Weight = weight
                                        };
                                        listSearchCyy.Add(search);
                                    }
                                    else
                                    {
                                        ClassCyy search = new ClassCyy()
                                        {
                                            Name = string.Format("{0}-{1}", tname, groupname),
                                            Content = content,
                                            Url = urlstr,
                                            Weight = weight
                                        };
                                        listSearchCyy.Add(search);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (listSearchCyy.Count > 0)
            {
                // ClassCyy.CompareTo orders by descending Weight. List.Sort is not stable, so
                // entries with equal weights may come out in any order.
                listSearchCyy.Sort();
                int index = 1;
                foreach (ClassCyy s in listSearchCyy)
                {
                    TextBlock tb = new TextBlock();
                    tb.Margin = new Thickness(0, 3, 0, 3);
                    tb.TextWrapping = TextWrapping.NoWrap;
                    tb.TextTrimming = TextTrimming.CharacterEllipsis;
                    tb.Cursor = Cursors.Hand;
                    tb.MouseEnter += new MouseEventHandler(textBlock_MouseEnter);
                    tb.MouseLeave += new MouseEventHandler(textBlock_MouseLeave);
                    tb.MouseLeftButtonDown += new MouseButtonEventHandler(textBlock_MouseLeftButtonDown);
                    tb.Foreground = new SolidColorBrush(Color.FromRgb(50, 50, 50));
                    tb.FontSize = 13;

                    // The inline order (number, title, content) matters: the click handler reads
                    // the last inline as the content.
                    tb.Inlines.Add(new Run(string.Format("{0}.", index++)));
                    Run runTitle = new Run(s.Name + "：");
                    runTitle.Foreground = new SolidColorBrush(Color.FromRgb(120, 120, 120));
                    runTitle.FontSize = 12;
                    tb.Inlines.Add(runTitle);
                    tb.Inlines.Add(new Run(s.Content));
                    // The URL travels in Tag so the click handler can send it without looking the
                    // entry up again.
                    tb.Tag = s.Url;
                    stackPanelSearchResult.Children.Add(tb);
                }
            }
        }

        private void textBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBlock tb = sender as TextBlock;
            if (null != tb)
            {
                // Takes the content Run, which was added last, so the number and title are not
                // part of the text passed on.
                Run r = tb.Inlines.Last() as Run;
                if (null != r)
                {
                    string url = null == tb.Tag ? string.Empty : tb.Tag.ToString();
                    ApplicationEventRouter.TriggerSelectedCommonInfoEvent(r.Text, url);
                }
            }
        }

        private void textBlock_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as TextBlock).Background = Brushes.Transparent;
        }

        private void textBlock_MouseEnter(object sender, MouseEventArgs e)
        {
            (sender as TextBlock).Background = new SolidColorBrush(Color.FromRgb(214, 218, 222));
        }
    }

    /// <summary>
    /// One search hit: display name, content, URL and relevance weight.
    /// </summary>
    class ClassCyy : IComparable
    {
        public string Name;
        public string Content;
        public string Url;
        public int Weight;

        #region IComparable 成员

        public int CompareTo(object obj)
        {
            ClassCyy c = obj as ClassCyy;
            if (null != c)
            {
                // Compares the other object's weight to this one's, which reverses the usual
                // order, so sorting puts the largest weight first; for weights 11 and 10, the 11
                // sorts ahead. A non-ClassCyy compares as equal.
                return c.Weight.CompareTo(this.Weight);
            }
            return 0;
        }

        #endregion
    }
}
