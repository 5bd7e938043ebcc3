/*
 * A single shared panel for picking a stored phrase. A combo box lists projects, and choosing one
 * builds a tree of folders and numbered phrases from data fetched through HttpBusinessLogic. The
 * constructor loads the project list, and the first project is selected on Loaded or after a
 * refresh. The selection handler fetches each project's types and phrases once into three caches
 * and then builds the tree from them. Clicking a phrase raises ApplicationEventRouter's
 * selected-common-info event, and typing a search hides the tree and hands the current project's
 * cached data to the shared search control.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AlreVik.BusinessLogic;
using AlreVik.Data;

namespace AlreVik.App
{
    /// <summary>
    /// 选择常用话
    /// </summary>
    public partial class ContainerAddCommoInfo : UserControl
    {
        /// <summary>
        /// The shared search control instance lives in row 1 of gridContent and is visible only
        /// while a non-empty search is active.
        /// </summary>
        private AddFunction.ContainerCommoInfoSearch containerCommoInfoSearch;
        private HttpBusinessLogic httpBusinessLogic;
        #region 字段

        /// <summary>
        /// Lock object for the lazy creation in Instance.
        /// </summary>
        private static object syncRoot = new object();
        /// <summary>
        /// Maps a project id to every type fetched for that project, including the "根目录" entries,
        /// and is filled once per project by the selection handler.
        /// </summary>
        private Dictionary<string, List<CCCommoInfoType>> dictionaryCommonInfoType = new Dictionary<string, List<CCCommoInfoType>>();
        /// <summary>
        /// Key "projectId-Type-Subname" maps to that folder's phrases. Only non-null fetch results
        /// are stored, so a failed fetch is retried the next time the project is selected.
        /// </summary>
        private Dictionary<string, List<CCCommoInfo>> dictionaryCommonInfo = new Dictionary<string, List<CCCommoInfo>>();
        /// <summary>
        /// Maps a project id to one type per distinct Type whose Subname is "根目录", in first-seen
        /// order, and each becomes a top-level tree node. A project is stored only if it has at
        /// least one such entry.
        /// </summary>
        private Dictionary<string, List<CCCommoInfoType>> dictionaryProjectRootType = new Dictionary<string, List<CCCommoInfoType>>();

        #endregion 字段

        #region ctors
        /// <summary>
        /// Private, so Instance is the only way to get the panel. The combo box is filled here but
        /// nothing is selected yet, so the first tree is built only after UserControl_Loaded or a
        /// refresh selects a project.
        /// </summary>
        private ContainerAddCommoInfo()
        {
            InitializeComponent();
            httpBusinessLogic = HttpBusinessLogic.Instance;
            containerCommoInfoSearch = AddFunction.ContainerCommoInfoSearch.Instance;
            Grid.SetRow(containerCommoInfoSearch, 1);
            containerCommoInfoSearch.Visibility = Visibility.Hidden;
            this.gridContent.Children.Add(containerCommoInfoSearch);
            Init();
            
        }
        #endregion

        #region 单例模式
        private static ContainerAddCommoInfo instance;

        public static ContainerAddCommoInfo Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the panel exists, and
                // the inner test stops a thread that waited on the lock from creating a second
                // panel.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new ContainerAddCommoInfo();
                        }
                    }
                }
                return instance;
            }
        }
        #endregion

        #region public properties

        public List<CCCommoInfoType> GetListCommonInfoType
        {
            get
            {
                // Returns the selected project's cached list itself, or this new empty list when
                // nothing is selected or the project was never loaded.
                List<CCCommoInfoType> listCommoInfoType = new List<CCCommoInfoType>();
                ComboBoxItem cbxi = this.comboboxCommoInfoProject.SelectedItem as ComboBoxItem;
                if (cbxi != null && cbxi.Tag != null)
                {
                    string currentProjectId = cbxi.Tag.ToString();
                    if (dictionaryCommonInfoType.ContainsKey(currentProjectId))
                    {
                        listCommoInfoType = dictionaryCommonInfoType[currentProjectId];
                    }
                }
                return listCommoInfoType;

            }
        }

        /// <summary>
        /// Keys begin with the selected project id and '-', as built in the selection handler. The
        /// lists in the result are the cached instances.
        /// </summary>
        public Dictionary<string, List<CCCommoInfo>> GetDictionaryCommonInfo
        {
            get
            {
                Dictionary<string, List<CCCommoInfo>> dictionaryCommonInfoTemp = new Dictionary<string, List<CCCommoInfo>>();
                ComboBoxItem cbxi = this.comboboxCommoInfoProject.SelectedItem as ComboBoxItem;
                if (cbxi != null && cbxi.Tag != null)
                {
                    string currentProjectId = cbxi.Tag.ToString();
                    foreach (KeyValuePair<string, List<CCCommoInfo>> kvp in dictionaryCommonInfo)
                    {
                        // The trailing '-' keeps project "1" from matching keys of project "12",
                        // since "12-..." does not start with "1-".
                        if (kvp.Key.StartsWith(currentProjectId + "-"))
                        {
                            dictionaryCommonInfoTemp.Add(kvp.Key, kvp.Value);
                        }
                    }
                }
                return dictionaryCommonInfoTemp;
            }
        }

        /// <summary>
        /// Returns the live cache rather than a copy, so changes made by the caller affect later
        /// tree builds.
        /// </summary>
        public Dictionary<string, List<CCCommoInfoType>> GetDictionaryCommonInfoProjectRootType
        {
            get { return dictionaryProjectRootType; }
        }
        #endregion

        #region 初始化
        private void Init()
        {
            List<CCCommoInfoProject> listCommoInfoProject = AlreVik.BusinessLogic.HttpBusinessLogic.Instance.GetCommoInfoProjects();
            // A null result leaves the combo box empty.
            if (listCommoInfoProject != null)
            {
                for (int i = 0; i < listCommoInfoProject.Count; i++)
                {
                    string currentCommoInfoProjectName = listCommoInfoProject[i].Name;
                    ComboBoxItem cbxi = new ComboBoxItem();
                    // Tag holds the project id, which the selection handler and both getters read
                    // back with ToString.
                    cbxi.Tag = listCommoInfoProject[i].Id;
                    cbxi.Content = currentCommoInfoProjectName;
                    // The project with id "global" goes to index 0, so it is the one selected by
                    // default. For example, fetch order A, global, B becomes combo order global,
                    // A, B.
                    if ("global".Equals(listCommoInfoProject[i].Id))
                    {
                        this.comboboxCommoInfoProject.Items.Insert(0, cbxi);
                    }
                    else
                    {
                        this.comboboxCommoInfoProject.Items.Add(cbxi);
                    }

                }
            }
        }
        #endregion

        #region 事件
        /// <summary>
        /// Handles clicks on a phrase row built in CreateTreeNode. Children[1] is the content
        /// TextBlock, since index 0 is the number. The row's parent TreeViewItem carries a URL in
        /// Tag only for "file" or "meterial" types; otherwise an empty string is sent.
        /// </summary>
        private void gridHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Grid gridHeader = sender as Grid;
            if (gridHeader != null)
            {
                TextBlock tb = gridHeader.Children[1] as TextBlock;
                if (tb != null)
                {
                    string url = string.Empty;
                    TreeViewItem tvi = gridHeader.Parent as TreeViewItem;
                    if (tvi != null)
                    {
                        url = (tvi.Tag == null ? string.Empty : tvi.Tag.ToString());
                    }
                    ApplicationEventRouter.TriggerSelectedCommonInfoEvent(tb.Text, url);
                }
            }
        }
        #endregion

        #region 辅助方法
        /// <summary>
        /// Builds a top-level node whose header is a folder icon followed by the name, and appends
        /// it to the tree. The icon is child 0 of the header panel, which the selection handler
        /// relies on when it removes the icon.
        /// </summary>
        private TreeViewItem CreateRootNode(string rootType, string rootName)
        {
            StackPanel spName = new StackPanel();
            spName.Orientation = System.Windows.Controls.Orientation.Horizontal;


            Image img = new Image();
            img.Source = new BitmapImage(new Uri("pack://application:,,,/AlreVik.Win.App;component/img/Ico_Folder.png"));
            img.Stretch = System.Windows.Media.Stretch.None;
            spName.Children.Add(img);

            TextBlock tbName = new TextBlock();
            tbName.TextWrapping = TextWrapping.NoWrap;
            tbName.Height = Double.NaN;
            tbName.FontSize = 12;
            tbName.Padding = new Thickness(3, 3, 0, 3);
            tbName.Text = rootName;
            spName.Children.Add(tbName);

            TreeViewItem tviRoot = new TreeViewItem();
            tviRoot.Header = spName;
            this.treeViewCommonInfo.Items.Add(tviRoot);
            return tviRoot;
        }

        /// <summary>
        /// Adds a folder of numbered phrases under rootNodeItem. type is "projectId-Type", so the
        /// key built here matches dictionaryCommonInfo's "projectId-Type-Subname". With isRootNode
        /// the phrases go straight under rootNodeItem; otherwise they go under a child node named
        /// nodeName, which is removed again if no phrase qualifies.
        /// </summary>
        private void CreateTreeNode(TreeViewItem rootNodeItem, string nodeName, string type, bool isRootNode, bool hasSubFolder)
        {
            string key = string.Format("{0}-{1}", type, nodeName);
            List<CCCommoInfo> infoList = null;
            if (dictionaryCommonInfo.ContainsKey(key))
            {
                infoList = dictionaryCommonInfo[key];
            }

            StackPanel spName = new StackPanel();
            spName.Orientation = System.Windows.Controls.Orientation.Horizontal;
            // A folder with no phrases continues only when hasSubFolder is true, so a root with
            // subfolders can still expand; any other empty folder adds nothing.
            if (!hasSubFolder)
            {
                if (infoList == null || infoList.Count == 0)
                {
                    return;
                }
            }

            TreeViewItem tviContent = null;
            if (!isRootNode)
            {
                TextBlock tbName = new TextBlock();
                tbName.TextWrapping = TextWrapping.NoWrap;
                tbName.Height = Double.NaN;
                tbName.FontSize = 12;
                tbName.Padding = new Thickness(3, 3, 0, 3);
                tbName.Text = nodeName;
                spName.Children.Add(tbName);
                tviContent = new TreeViewItem();
                tviContent.Header = spName;
                rootNodeItem.Items.Add(tviContent);
            }
            else
            {
                tviContent = rootNodeItem;
            }

            if (infoList != null)
            {
                // i starts at 1 so it doubles as the shown number. Numbers follow list position,
                // so skipped items leave gaps: with three items where the second has empty
                // Content, the rows show "1." and "3.".
                for (int i = 1; i <= infoList.Count; i++)
                {
                    CCCommoInfo commoInfo = infoList[i - 1];
                    // For types ending in "file" or "meterial" an item is shown only if it has a
                    // Url; other types need only non-empty Content.
                    if (!string.IsNullOrEmpty(commoInfo.Url) || !(type.EndsWith("file") || type.EndsWith("meterial")))
                    {
                        if (!string.IsNullOrEmpty(commoInfo.Content))
                        {
                            Grid gridContent = new Grid();
                            // The click handler reads Children[1], so tbContent must remain the
                            // second child added to this grid.
                            gridContent.MouseLeftButtonDown += gridHeader_MouseLeftButtonDown;
                            gridContent.Cursor = System.Windows.Input.Cursors.Hand;
                            ColumnDefinition cdNumber = new ColumnDefinition();
                            cdNumber.Width = GridLength.Auto;
                            gridContent.ColumnDefinitions.Add(cdNumber);
                            ColumnDefinition cdContent = new ColumnDefinition();
                            gridContent.ColumnDefinitions.Add(cdContent);
                            TextBlock tbNumber = new TextBlock();
                            tbNumber.HorizontalAlignment = HorizontalAlignment.Left;
                            tbNumber.VerticalAlignment = VerticalAlignment.Top;
                            Grid.SetColumn(tbNumber, 0);
                            tbNumber.Padding = new Thickness(0, 3, 0, 3);
                            tbNumber.Text = string.Format("{0}.", i);
                            gridContent.Children.Add(tbNumber);
                            TextBlock tbContent = new TextBlock();
                            tbContent.TextWrapping = TextWrapping.Wrap;
                            tbContent.Height = Double.NaN;
                            tbContent.FontSize = 12;
                            Grid.SetColumn(tbContent, 1);
                            tbContent.Margin = new Thickness(2, 0, 0, 0);
                            tbContent.Padding = new Thickness(0, 3, 0, 3);
                            tbContent.FontFamily = new System.Windows.Media.FontFamily("Microsoft YaHei");
                            tbContent.Foreground = new SolidColorBrush(Colors.Black);
                            tbContent.Text = commoInfo.Content;
                            gridContent.Children.Add(tbContent);


                            TreeViewItem tviCommoInfoValue = new TreeViewItem();
                            tviCommoInfoValue.Header = gridContent;


                            // Only file and meterial rows get a Tag, which
                            // gridHeader_MouseLeftButtonDown reads as the URL.
                            if (type.EndsWith("file") || type.EndsWith("meterial"))
                            {
                                tviCommoInfoValue.Tag = commoInfo.Url;
                            }


                            tviContent.Items.Add(tviCommoInfoValue);
                        }
                    }
                }
                // The folder expands if it has rows; a subfolder node with none is removed so no
                // empty folder shows.
                if (tviContent.Items.Count > 0)
                {
                    tviContent.IsExpanded = true;
                }
                else if (!isRootNode)
                {
                    rootNodeItem.Items.Remove(tviContent);
                }
            }
            if (rootNodeItem.Items.Count > 0)
            {
                rootNodeItem.IsExpanded = true;
            }
        }

        #endregion

        /// <summary>
        /// Runs on every project change, including the one set by Loaded or refresh. It first
        /// fetches and caches the project's types, then fetches phrases for each type and subname
        /// not yet cached, then rebuilds the tree from the caches. The tree is cleared first so it
        /// only ever shows the current project.
        /// </summary>
        private void comboboxCommoInfoProject_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxItem cbxi = this.comboboxCommoInfoProject.SelectedItem as ComboBoxItem;
            if (cbxi != null && cbxi.Tag != null)
            {
                this.treeViewCommonInfo.Items.Clear();
                string currentProjectId = cbxi.Tag.ToString();
                //请求根目录列表
                if (!dictionaryProjectRootType.ContainsKey(currentProjectId))
                {
                    List<CCCommoInfoType> listCommoInfoType = AlreVik.BusinessLogic.HttpBusinessLogic.Instance.GetCommoInfoType(currentProjectId);
                    if (listCommoInfoType != null)
                    {
                        List<CCCommoInfoType> rootTypeList = new List<CCCommoInfoType>();

                        for (int i = 0; i < listCommoInfoType.Count; i++)
                        {
                            CCCommoInfoType infoType = listCommoInfoType[i];
                            // Keeps the first "根目录" entry per Type. For example, entries (A, 根目录),
                            // (A, 根目录), (B, x) give one root, A, and B's phrases are fetched but
                            // never shown in the tree.
                            if ("根目录".Equals(infoType.Subname) && rootTypeList.Find(t => t.Type == infoType.Type) == null)
                            {
                                rootTypeList.Add(infoType);
                            }
                        }
                        // With no root entries the project is not stored here, so the next
                        // selection enters this block again and refetches the types. The guarded
                        // add below keeps the first stored list.
                        if (rootTypeList.Count > 0)
                        {
                            dictionaryProjectRootType.Add(currentProjectId, rootTypeList);
                        }

                        if (!dictionaryCommonInfoType.ContainsKey(currentProjectId))
                        {
                            dictionaryCommonInfoType.Add(currentProjectId, listCommoInfoType);
                        }

                    }
                }

                //请求所有类型的常用话分类
                if (dictionaryCommonInfoType.ContainsKey(currentProjectId))
                {
                    List<CCCommoInfoType> infoTypeList = dictionaryCommonInfoType[currentProjectId];

                    foreach (CCCommoInfoType infoType in infoTypeList)
                    {
                        // One cache key per folder; for example, project "p1", type "faq" and
                        // subname "根目录" give "p1-faq-根目录".
                        string key = string.Format("{0}-{1}-{2}", currentProjectId, infoType.Type, infoType.Subname);
                        if (!dictionaryCommonInfo.ContainsKey(key))
                        {
                            List<CCCommoInfo> commoInfoList = AlreVik.BusinessLogic.HttpBusinessLogic.Instance.CommoInfo(currentProjectId, infoType.Type, infoType.Subname);
                            if (commoInfoList != null)
                            {
                                dictionaryCommonInfo.Add(key, commoInfoList);
                            }
                        }
                    }

                }

                //生成Tree
                if (dictionaryProjectRootType.ContainsKey(currentProjectId))
                {
                    // A project in dictionaryProjectRootType was added to dictionaryCommonInfoType
                    // in the same step, so this lookup finds it.
                    List<CCCommoInfoType> listType = dictionaryCommonInfoType[currentProjectId];
                    List<CCCommoInfoType> rootTypes = dictionaryProjectRootType[currentProjectId];

                    foreach (CCCommoInfoType rootType in rootTypes)
                    {
                        TreeViewItem tviRoot = CreateRootNode(rootType.Type, rootType.TypeName);
                        // The list includes the root entry itself, so a count above 1 means at
                        // least one more entry of that Type. For example, [根目录, x] has count 2,
                        // which passes true as hasSubFolder.
                        List<CCCommoInfoType> subFolderList = listType.FindAll(t => t.Type == rootType.Type);
                        CreateTreeNode(tviRoot, "根目录", string.Format("{0}-{1}", currentProjectId, rootType.Type), true, subFolderList.Count > 1);
                        foreach (CCCommoInfoType info in subFolderList)
                        {
                            if (!"根目录".Equals(info.Subname))
                            {
                                // Subfolder nodes follow the root's own phrases, in type-list
                                // order.
                                CreateTreeNode(tviRoot, info.Subname, string.Format("{0}-{1}", currentProjectId, rootType.Type), false, false);
                            }
                        }

                        // A root with content loses its folder icon, child 0 of the header from
                        // CreateRootNode, keeping only the name. A root with nothing under it is
                        // collapsed out of view rather than removed.
                        if (tviRoot.Items.Count > 0)
                        {
                            StackPanel sp = tviRoot.Header as StackPanel;
                            if (sp != null)
                            {
                                if (sp.Children.Count > 1)
                                {
                                    sp.Children.RemoveAt(0);
                                    tviRoot.Header = sp;
                                }
                            }
                        }
                        else
                        {
                            tviRoot.Visibility = System.Windows.Visibility.Collapsed;
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Drops the projects and all three caches, then reloads the project list. It selects the
        /// first entry if nothing is selected, which runs the selection handler and refetches
        /// everything from scratch.
        /// </summary>
        private void textBlockRefresh_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.comboboxCommoInfoProject.Items.Clear();

            dictionaryProjectRootType.Clear();
            dictionaryCommonInfoType.Clear();
            dictionaryCommonInfo.Clear();

            Init();

            if (this.comboboxCommoInfoProject.Items.Count > 0 && this.comboboxCommoInfoProject.SelectedIndex == -1)
            {
                this.comboboxCommoInfoProject.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Selects the first project on the first load so a tree gets built; later loads keep the
        /// existing selection.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.comboboxCommoInfoProject.Items.Count > 0 && this.comboboxCommoInfoProject.SelectedIndex == -1)
            {
                this.comboboxCommoInfoProject.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Non-empty trimmed text hides the tree and searches the current project's cached data,
        /// while empty text shows the tree again. The getters are re-read on each change, so the
        /// search always sees the project selected now.
        /// </summary>
        private void textBoxSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.textBoxSearch.IsInSearching)
            {
                string searchText = this.textBoxSearch.Text.Trim();
                if (string.IsNullOrEmpty(searchText))
                {
                    this.treeViewCommonInfo.Visibility = System.Windows.Visibility.Visible;
                    this.containerCommoInfoSearch.Visibility = System.Windows.Visibility.Hidden;
                    return;
                }
                this.treeViewCommonInfo.Visibility = System.Windows.Visibility.Hidden;
                this.containerCommoInfoSearch.Visibility = System.Windows.Visibility.Visible;
                this.containerCommoInfoSearch.SetListCommonInfoType = GetListCommonInfoType;
                this.containerCommoInfoSearch.SetDictionaryCommonInfo = GetDictionaryCommonInfo;
                this.containerCommoInfoSearch.Search(searchText);
            }
            else
            {
                // containerCommoInfoSearch is null until the constructor sets it after
                // InitializeComponent, and this check covers any text change raised before then.
                if (this.treeViewCommonInfo != null && this.containerCommoInfoSearch != null)
                {
                    this.treeViewCommonInfo.Visibility = System.Windows.Visibility.Visible;
                    this.containerCommoInfoSearch.Visibility = System.Windows.Visibility.Hidden;
                }
            }
        }

        private void textBoxSearch_LostFocus(object sender, RoutedEventArgs e)
        {
            // Puts the text "搜索" back when the box loses focus while empty or blank.
            if (string.IsNullOrEmpty(this.textBoxSearch.Text.Trim()))
            {
                this.textBoxSearch.Text = "搜索";
            }
        }








    }
}
