/*
 * Shows the user's contacts as a pinyin-grouped, searchable list and renders the chosen contact's
 * card into an outside grid. On the first Loaded it builds one ControlAdressBookItem per friend,
 * skipping the signed-in account, groups them under A–Z header borders through OrderFriendList and
 * selects the first one. Selecting an item fills GridMainBody with a ControlContactCard; Unloaded
 * clears that grid and a later Loaded rebuilds the card. Focusing the search box snapshots the
 * items, text changes filter from that snapshot, and losing focus with empty text drops it. A null
 * snapshot is what lets the scroll handler show the floating letter indicator.
 */
using AlreVik.BusinessLogic;
using AlreVik.Data;
using AlreVik.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
namespace AlreVik.App
{
    public partial class ContainerAdressBooks : UserControl
    {
        /// <summary>
        /// Lock for the double-checked creation in Instance. The second null check inside the lock
        /// stops two threads that both saw null from each building a control.
        /// </summary>
        private static object syncRoot = new object();
 

        private static ContainerAdressBooks instance;
        
        public static ContainerAdressBooks Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new ContainerAdressBooks();
                        }
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// Host grid for the contact card, set from outside. The selection handler skips building a
        /// card while this is null.
        /// </summary>
        private Grid _gridMainBody;

        public Grid GridMainBody
        {
            get { return _gridMainBody; }
            set { _gridMainBody = value; }
        }
        /// <summary>
        /// Last selected item, kept so a later Loaded can recreate its card after Unloaded has
        /// emptied GridMainBody.
        /// </summary>
        private ControlAdressBookItem currentSelectedItem;
        /// <summary>
        /// Set on the first Loaded, so later Loaded events reuse the existing list instead of
        /// rebuilding it.
        /// </summary>
        private bool hasLoaded;
        /// <summary>
        /// Contact items captured when a search starts. It is null when no search is active, and
        /// the scroll handler depends on that.
        /// </summary>
        private List<ControlAdressBookItem> _listCatchContactItemOnSearch;
        public ContainerAdressBooks()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Rebuilds the panel as grouped sections. Buckets 1–26 hold A–Z and bucket 27 holds
        /// everything else; GetStrIndex never returns 0, so slot 0 stays empty. Only
        /// ControlAdressBookItem children are collected, so the Clear below discards the old header
        /// borders and fresh ones are inserted, which means repeat calls do not duplicate headers.
        /// </summary>
        private void OrderFriendList()
        {
            //创建自定义列表。存在A-Z不支持拼音首字母以及0-9的非法字符归结为第28类
            List<ControlAdressBookItem>[] userOrderResult = new List<ControlAdressBookItem>[28];

            //1.生成结果
            for (int i = this.stackPanelContent.Children.Count - 1; i >= 0; i--)
            {
                ControlAdressBookItem theItem = this.stackPanelContent.Children[i] as ControlAdressBookItem;
                if (theItem != null)
                {
                    int findResult = this.GetStrIndex(theItem.NamePinYin);

                    if (userOrderResult[findResult] == null)
                    {
                        userOrderResult[findResult] = new List<ControlAdressBookItem>();
                    }

                    userOrderResult[findResult].Add(theItem);
                }
            }

            //2.排序
            this.ReorderItemsListInOrderList(userOrderResult);

            //3.输出排序之后的结果,前端刷新之后台插入字母索引
            this.stackPanelContent.Children.Clear();
            // Pinyin "zhang" lands in bucket 26 and gets a "Z" header. "3abc" lands in bucket 27
            // and is appended last with no header, because InsertSZMlabel ignores 27.
            for (int index = 0; index <= 27; index++)
            {
                List<ControlAdressBookItem> currentSZMResult = userOrderResult[index];

                if (currentSZMResult != null)
                {
                    this.InsertSZMlabel(index);
                    foreach (ControlAdressBookItem item in currentSZMResult)
                    {
                        this.stackPanelContent.Children.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// 根据拼音顺序排序
        /// </summary>
        /// <param name="orderList">数据结果</param>
        private void ReorderItemsListInOrderList(List<ControlAdressBookItem>[] orderList)
        {
            // Sorts each bucket in place, so items within one letter follow their full pinyin
            // strings. Null or empty buckets are left as they are.
            for (int i = 0; i < orderList.Length; i++)
            {
                List<ControlAdressBookItem> currentItems = orderList[i];
                if (currentItems != null && currentItems.Count > 0)
                {
                    currentItems.Sort(delegate(ControlAdressBookItem item1, ControlAdressBookItem item2)
                    {
                        // string.Compare uses the current culture, not ordinal order, and puts a
                        // null pinyin name first instead of throwing.
                        return string.Compare(item1.NamePinYin, item2.NamePinYin);
                    });
                }
            }
        }

        /// <summary>
        /// 获得排序的位置.拼音首字母进行分组
        /// </summary>
        /// <param name="namePinYin">用户的拼音名字</param>
        /// <returns>拼音首字母分组排序</returns>
        private int GetStrIndex(string namePinYin)
        {
            //if the user name is empty or null then return the last index
            int groupIndex = 27;
            // Null or empty pinyin falls through to group 27.
            if (!string.IsNullOrEmpty(namePinYin))
            {
                char oneChar = namePinYin.ToUpper()[0];
                int oneCharInt = (int)oneChar;
                //if the first char is A--Z then find the correct value and return
                if (oneCharInt >= 65 && oneCharInt <= 90)
                {
                    // Maps 'A' (65) to 1 and 'Z' (90) to 26. Any other first character, including
                    // digits and non-Latin letters, keeps 27.
                    groupIndex = oneCharInt - 65 + 1;
                }
            }

            return groupIndex;
        }

        /// <summary>
        /// 插入首字母分组
        /// </summary>
        /// <param name="index">首字母索引</param>
        private void InsertSZMlabel(int index)
        {
            // Only letter groups get a header; index 27 adds nothing to the panel.
            if (index >= 1 && index <= 26)
            {
                // Inverse of GetStrIndex: 1 + 64 = 65 gives 'A', and 26 + 64 = 90 gives 'Z'.
                char currentSZM = Convert.ToChar(index + 64);

                Border border = new Border();
                border.Width = 250;
                border.HorizontalAlignment = HorizontalAlignment.Left;
                border.VerticalAlignment = VerticalAlignment.Stretch;
                border.Height = 24;
                border.Background = new SolidColorBrush(Color.FromRgb(234, 236, 238));
                border.BorderThickness = new Thickness(0);
                border.Margin = new Thickness(0, 0, 0, 1);
                TextBlock textBlock = new TextBlock();
                textBlock.HorizontalAlignment = HorizontalAlignment.Stretch;
                textBlock.VerticalAlignment = VerticalAlignment.Center;
                textBlock.Text = Convert.ToString(currentSZM);
                textBlock.FontFamily = new FontFamily("Microsoft YaHei");
                textBlock.Foreground = new SolidColorBrush(Color.FromRgb(120, 120, 120));
                textBlock.FontSize = 12;
                textBlock.Margin = new Thickness(10, 0, 0, 0);
                textBlock.Background = Brushes.Transparent;
                border.Child = textBlock;
                border.Tag = Convert.ToString(currentSZM);

                this.stackPanelContent.Children.Add(border);
            }
        }

        private void ControlAdressBookItem_OnContactItemSelected(object sender, EventArgs e)
        {
            ControlAdressBookItem item = sender as ControlAdressBookItem;
            if (item != null)
            {
                // Items are matched by bare JID rather than by reference. Every item sharing the
                // sender's bare JID is highlighted and all others are cleared.
                for (int i = this.stackPanelContent.Children.Count - 1; i >= 0; i--)
                {
                    ControlAdressBookItem theItem = this.stackPanelContent.Children[i] as ControlAdressBookItem;
                    if (theItem != null)
                    {
                        if (theItem.Jid.BareJid() == item.Jid.BareJid())
                        {
                            theItem.IsSelected = true;
                        }
                        else
                        {
                            theItem.IsSelected = false;
                        }
                    }
                }

                this.currentSelectedItem = item;
                if (GridMainBody != null)
                {
                    // Clears the grid so only one card is shown. A new card is built each time
                    // from the item's fields.
                    GridMainBody.Children.Clear();
                    ControlContactCard card = new ControlContactCard();
                    card.Jid = item.Jid;
                    card.XingM = item.XingM;
                    card.Nickname = item.Nickname;
                    card.Jobno = item.JobNo;
                    card.HorizontalAlignment = HorizontalAlignment.Stretch;
                    card.VerticalAlignment = VerticalAlignment.Stretch;
                    GridMainBody.Children.Add(card);
                }
            }
        }
      
        private void containerAdressBooks_Loaded(object sender, RoutedEventArgs e)
        { 
            if (!hasLoaded)
            {
                this.hasLoaded = true;
                // The signed-in staff account is filtered out by bare JID, so the user does not
                // appear in their own address book.
                List<CCAgent> agents = FriendBusinessLogic.Instance.GetFriends();
                if (agents != null && agents.Count > 0)
                {
                    foreach (CCAgent agent in agents)
                    {
                        if (agent.Jid.BareJid() != CCAccount.Instance.StaffJid.BareJid())
                        {
                            ControlAdressBookItem item = new ControlAdressBookItem();
                            item.Jid = agent.Jid;
                            item.XingM = agent.Name;
                            item.NamePinYin = agent.NamePinYin;
                            item.Nickname = agent.Nickname;
                            item.JobNo = agent.Jobno;
                            item.OnContactItemSelected +=new EventHandler(ControlAdressBookItem_OnContactItemSelected);
                            this.stackPanelContent.Children.Add(item);
                        }
                    }

                    OrderFriendList();
                }

                // After ordering, the first child can be a header border, so the loop skips ahead
                // to the first real contact and asks it to select itself. An empty list instead
                // shows the visualBrushLeftEmpty resource as the panel background.
                if (this.stackPanelContent.Children.Count > 0)
                {
                    this.stackPanelContent.Background = Brushes.Transparent;

                    foreach (UIElement currentElement in this.stackPanelContent.Children)
                    {
                        ControlAdressBookItem item = currentElement as ControlAdressBookItem;
                        if (item != null)
                        {
                            item.TriggerItemSelected();
                            break;
                        }
                    }
                }
                else
                {
                    this.stackPanelContent.Background = (this.Resources["visualBrushLeftEmpty"] as System.Windows.Media.VisualBrush);
                    
                    return;
                }
            }
            else
            {
                // On later loads the list is kept, but Unloaded emptied GridMainBody, so the card
                // for the remembered selection is added back.
                if (this.currentSelectedItem != null)
                {
                    ControlContactCard card = new ControlContactCard();
                    card.Jid = currentSelectedItem.Jid;
                    card.XingM = currentSelectedItem.XingM;
                    card.Nickname = currentSelectedItem.Nickname;
                    card.Jobno = currentSelectedItem.JobNo;
                    card.HorizontalAlignment = HorizontalAlignment.Stretch;
                    card.VerticalAlignment = VerticalAlignment.Stretch;
                    GridMainBody.Children.Add(card);
                }
            }
        }

        private void containerAdressBooks_Unloaded(object sender, RoutedEventArgs e)
        {
            if (GridMainBody != null)
            {
                // The card is restored by the next Loaded from currentSelectedItem.
                GridMainBody.Children.Clear();
            }
        }

        private void stackPanelContent_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        /// <summary>
        /// 联系人列表搜索
        /// </summary>
        private void csSearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Filtering happens only while textBoxSearch reports IsInSearching. The source is the
            // snapshot taken in GotFocus, and the panel is emptied first so only matches remain.
            if (this.textBoxSearch.IsInSearching)
            {
                string searchContent = this.textBoxSearch.Text.Trim();
                this.stackPanelContent.Children.Clear();
                bool hasText = searchContent.Length > 0;

                if (hasText)
                {
                    // Any Latin letter switches to pinyin matching: "zh" matches a contact whose
                    // GetSpellByHZ result contains "zh". Input without Latin letters is matched
                    // directly against XingM. Matches are shown without letter headers.
                    bool hasEnglish = System.Text.RegularExpressions.Regex.IsMatch(searchContent, @"[a-zA-Z]+");

                    // The snapshot was captured in reverse panel order, so walking it backwards
                    // restores the original top-to-bottom order.
                    for (int i = _listCatchContactItemOnSearch.Count - 1; i >= 0; i--)
                    {
                        ControlAdressBookItem item = _listCatchContactItemOnSearch[i];
                        //若包含字母[a-zA-Z]+,则通过GetSpellByHZ()转换查找
                        if (hasEnglish)
                        {
                            if (ChinesePinYinConvert.GetSpellByHZ(item.XingM).Contains(searchContent.ToLower()))
                            {
                                this.stackPanelContent.Children.Add(item);
                            }
                        }
                        else if (item.XingM.Contains(searchContent))
                        {
                            this.stackPanelContent.Children.Add(item);
                        }
                    }
                }
                else
                {
                    for (int i = _listCatchContactItemOnSearch.Count - 1; i >= 0; i--)
                    {
                        this.stackPanelContent.Children.Add(_listCatchContactItemOnSearch[i]);
                    }

                    // An empty query restores every captured item and re-sorts them, which also
                    // brings back the letter headers.
                    OrderFriendList();
                }
            }
        }

        /// <summary>
        /// 获取焦点,在搜索框中输入时触发
        /// </summary>
        private void csSearchTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // The snapshot is taken only when a search starts, so refocusing during a search keeps
            // the full original set. Header borders are not captured.
            if (!this.textBoxSearch.IsInSearching)
            {
                //开始搜索操作.获取当前的联系人列表
                _listCatchContactItemOnSearch = new List<ControlAdressBookItem>();
                for (int i = this.stackPanelContent.Children.Count - 1; i >= 0; i--)
                {
                    ControlAdressBookItem theItem = this.stackPanelContent.Children[i] as ControlAdressBookItem;
                    if (theItem != null)
                    {
                        _listCatchContactItemOnSearch.Add(theItem);
                    }
                }
            }
        }

        /// <summary>
        /// 失去焦点.在搜索框中输入失去焦点
        /// </summary>
        private void csSearchTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Leaving the box empty puts the placeholder back and nulls the snapshot, which lets
            // the scroll indicator work again.
            if (this.textBoxSearch.Text.Length == 0)
            {
                this.textBoxSearch.Text = "搜索";
                //取消当前的搜索
                this._listCatchContactItemOnSearch.Clear();
                this._listCatchContactItemOnSearch = null;
            }
        }

        private void scrollViewerContacts_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            UIElement itemElement = null;
            // The letter indicator updates only outside a search, and only when the scrollable
            // extent is larger than the viewer's own height.
            if (this._listCatchContactItemOnSearch == null && scrollViewerContacts.ScrollableHeight > this.scrollViewerContacts.ActualHeight)
            {
                foreach (UIElement uiElement in stackPanelContent.Children)
                {
                    // Finds the first child whose top lies 0 to 60 units below the origin of
                    // gridTop.
                    Point point = uiElement.TranslatePoint(new Point(), gridTop);
                    bool isInTop = point.Y >= 0 && point.Y <= 60;
                    if (isInTop)
                    {
                        itemElement = uiElement;
                        break;
                    }
                }
                // If the child found is a header border, or nothing is found, the indicator is
                // hidden. A contact shows the uppercased first character of its pinyin, so "li"
                // shows "L".
                if (itemElement is ControlAdressBookItem && !string.IsNullOrEmpty(((ControlAdressBookItem)itemElement).NamePinYin))
                {
                    ControlAdressBookItem item = (ControlAdressBookItem)itemElement;
                    this.textBlockCurrenSZM.Text = item.NamePinYin.Substring(0,1).ToUpper();
                    this.borderNativation.Visibility = Visibility.Visible;
                }
                else
                {
                    this.borderNativation.Visibility = Visibility.Hidden;
                }
            }
        }

     
    }
}
