/*
 * A singleton panel for searching the history of chats in three steps. First the user picks a
 * record type by clicking a tagged TextBlock. Then they search by date, by JID or by message text,
 * which the filter combo box chooses. Last they click a row's link to open that history in
 * ContainerSecHistory. buttonSearch_Click picks a DAO by record type and passes the keyed results
 * to ShowGivenDaySearchResult, which builds a table in code. The filter mode then decides both the
 * table's layout and what a row click opens.
 */
using AlreVik.BusinessLogic;
using AlreVik.Data;
using AlreVik.Service.DatabaseDao;
using Client.Controls;
using Client.Controls.DateControls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace AlreVik.App.AddFunction
{
    /// <summary>
    /// ContainerSearchHistoryChatRecord.xaml 的交互逻辑
    /// </summary>
    public partial class ContainerSearchHistoryChatRecord : UserControl
    {
        #region 字段
        /// <summary>
        /// The one shared instance handed out by Instance, so the chosen record type, the typed
        /// inputs and the last results stay in place between uses.
        /// </summary>
        static ContainerSearchHistoryChatRecord instance = null;
        private static object syncRoot = new Object();
        /// <summary>
        /// Holds the Tag text of the chosen record type, which buttonSearch_Click compares against
        /// "SingleChat", "GroupChat" and "Company". It stays "SingleChat" until a type TextBlock is
        /// clicked.
        /// </summary>
        private string RecordType = "SingleChat";
        #endregion

        #region 构造和实例
        /// <summary>
        /// 构造函数
        /// </summary>
        ContainerSearchHistoryChatRecord()
        {
            InitializeComponent();
        }
        /// <summary>
        /// 实例
        /// </summary>
        public static ContainerSearchHistoryChatRecord Instance
        {
            get
            {
                // Double-checked locking: the outer check skips the lock once the control exists,
                // and the inner check stops two threads that both saw null from each building a
                // control.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new ContainerSearchHistoryChatRecord();
                        }
                    }
                }
                return instance;
            }
        }
        #endregion

        #region 事件响应函数
        /// <summary>
        /// Moves from the type list to the search step, but only for a TextBlock that has a Tag.
        /// That Tag string becomes RecordType.
        /// </summary>
        private void textBlockRecordType_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBlock textBlock = sender as TextBlock;
            if (textBlock != null && textBlock.Tag != null)
            {
                stackPanelRecordType.Visibility = Visibility.Collapsed;
                gridSearch.Visibility = Visibility.Visible;
                // Focus goes to whichever input the current filter mode has made visible.
                if (comboBoxFilterType.SelectedIndex == 0)
                {
                    datePickerDate.Focus();
                }
                else if (comboBoxFilterType.SelectedIndex == 1)
                {
                    textBoxChatorJid.Focus();
                }
                else if (comboBoxFilterType.SelectedIndex == 2)
                {
                    textBoxMsgContent.Focus();
                }
                // Only the JID box is cleared here; the date and message-text inputs keep their
                // earlier values.
                textBoxChatorJid.Text = string.Empty;
                RecordType = textBlock.Tag.ToString();
            }
        }

        private void textBlockBack_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Going back also drops the result grid, so rows found for one record type are never
            // shown under another.
            stackPanelRecordType.Visibility = Visibility.Visible;
            gridSearch.Visibility = Visibility.Collapsed;
            scrollViewerHistory.Content = null;
        }

        private void comboBoxFilterType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Reacts only once the control is loaded; earlier selection changes leave the
            // visibility set in XAML untouched.
            if (IsLoaded)
            {
                // Old results are cleared because both the table layout and what a row click opens
                // depend on the filter mode.
                scrollViewerHistory.Content = null;
                if (comboBoxFilterType.SelectedIndex == 0)
                {
                    datePickerDate.Visibility = Visibility.Visible;
                    textBoxChatorJid.Visibility = Visibility.Collapsed;
                    textBoxMsgContent.Visibility = Visibility.Collapsed;
                    datePickerDate.Focus();
                }
                else if (comboBoxFilterType.SelectedIndex == 1)
                {
                    textBoxChatorJid.Visibility = Visibility.Visible;
                    datePickerDate.Visibility = Visibility.Collapsed;
                    textBoxMsgContent.Visibility = Visibility.Collapsed;
                    textBoxChatorJid.Focus();
                }
                else if (comboBoxFilterType.SelectedIndex == 2)
                {
                    textBoxMsgContent.Visibility = Visibility.Visible;
                    textBoxChatorJid.Visibility = Visibility.Collapsed;
                    datePickerDate.Visibility = Visibility.Collapsed;
                    textBoxMsgContent.Focus();
                }
            }
        }
        /// <summary>
        /// Builds a new table of results and puts it in the scroll viewer. listMsgArray[i] must
        /// hold the messages for chatorJids[i]. In date and JID modes each list needs at least one
        /// message, because only its first element is read.
        /// </summary>
        private void ShowGivenDaySearchResult(List<string> chatorJids, List<CCMessage>[] listMsgArray)
        {
            #region 实现
            Grid grid = new Grid();
            #region 表头
            // Three columns: a fixed 120-pixel date column, a name column that takes the remaining
            // width, and a 40-pixel link column.
            ColumnDefinition columnDefinition0 = new ColumnDefinition();
            columnDefinition0.Width = new GridLength(120);
            grid.ColumnDefinitions.Add(columnDefinition0);

            ColumnDefinition columnDefinition1 = new ColumnDefinition();
            columnDefinition1.Width = new GridLength(1, GridUnitType.Star);
            grid.ColumnDefinitions.Add(columnDefinition1);

            ColumnDefinition columnDefinition2 = new ColumnDefinition();
            columnDefinition2.Width = new GridLength(40);
            grid.ColumnDefinitions.Add(columnDefinition2);

            RowDefinition rowDefinition = new RowDefinition();
            rowDefinition.Height = new GridLength(27, GridUnitType.Pixel);
            grid.RowDefinitions.Add(rowDefinition);

            // The header border of each of the first two columns gets a 1-pixel right margin,
            // which leaves a visible gap as a column separator.
            for (int i = 0; i < grid.ColumnDefinitions.Count; i++)
            {
                Border borderHead = new Border();
                borderHead.Background = new SolidColorBrush(Color.FromRgb(58, 132, 255));
                if (i == 0 || i == 1)
                {
                    borderHead.Margin = new Thickness(0, 0, 1, 0);
                }
                Grid.SetColumn(borderHead, i);
                Grid.SetRow(borderHead, 0);
                grid.Children.Add(borderHead);

                TextBlock textBlockHead = new TextBlock();
                // The third header cell gets no text; only the first two columns are labelled.
                if (i == 0)
                {
                    textBlockHead.Text = "日期";
                }
                else if (i == 1)
                {
                    textBlockHead.Text = "JID";
                }

                textBlockHead.Foreground = Brushes.White;
                textBlockHead.TextAlignment = TextAlignment.Center;
                textBlockHead.VerticalAlignment = VerticalAlignment.Center;
                Grid.SetColumn(textBlockHead, i);
                Grid.SetRow(textBlockHead, 0);
                grid.Children.Add(textBlockHead);
            }
            #endregion

            foreach (string chatorJid in chatorJids)
            {
                // Date and JID modes give one row per key, summed up by its first message.
                // Message-text mode gives one row for every matching message.
                if (comboBoxFilterType.SelectedIndex != 2)
                {
                    RowDefinition item = new RowDefinition();
                    item.Height = new GridLength(23, GridUnitType.Pixel);
                    grid.RowDefinitions.Add(item);

                    Border border = new Border();
                    // Row count includes the header, so the first data row makes the count 2 and
                    // is white, the second makes it 3 and is light blue, and so on.
                    if (grid.RowDefinitions.Count % 2 == 0)
                    {
                        border.Background = Brushes.White;
                    }
                    else
                    {
                        border.Background = new SolidColorBrush(Color.FromRgb(167, 205, 239));
                    }
                    // The stripe border spans all three columns and is added before the cells, so
                    // the text draws on top of it.
                    Grid.SetColumnSpan(border, 3);
                    Grid.SetRow(border, grid.RowDefinitions.Count - 1);
                    grid.Children.Add(border);

                    for (int i = 0; i < grid.ColumnDefinitions.Count; i++)
                    {
                        TextBlock textBlock = new TextBlock();
                        // IndexOf finds the position of this key and with it the matching message
                        // list. Dictionary keys are unique, so the position is unambiguous.
                        CCMessage msg = listMsgArray[chatorJids.IndexOf(chatorJid)][0];
                        if (i == 0)
                        {
                            textBlock.Text = msg.TimeStamp.ToString("yyyyMMdd HH:mm:ss");
                        }
                        else if (i == 1)
                        {
                            // A room message shows its sender. A single-chat message shows the
                            // other party: the sender if it was received, the recipient otherwise.
                            if (msg is CCRoomMessage)
                            {
                                textBlock.Text = msg.From.UserName;
                            }
                            else
                            {
                                textBlock.Text = msg.Status == CCMessageStatus.RECV ? msg.From.UserName : msg.To.UserName;
                            }
                        }
                        else if (i == 2)
                        {
                            textBlock.Text = "消息";
                            textBlock.Cursor = Cursors.Hand;
                            textBlock.Foreground = new SolidColorBrush(Color.FromRgb(58, 132, 255));
                            // The message travels in Tag so that textBlockMsg_MouseLeftButtonDown
                            // knows which chat to open.
                            textBlock.Tag = msg;
                            textBlock.MouseLeftButtonDown += textBlockMsg_MouseLeftButtonDown;
                        }
                        textBlock.VerticalAlignment = VerticalAlignment.Center;
                        textBlock.TextAlignment = TextAlignment.Center;
                        Grid.SetColumn(textBlock, i);
                        Grid.SetRow(textBlock, grid.RowDefinitions.Count - 1);
                        grid.Children.Add(textBlock);
                    }
                }
                else
                {
                    // In message-text mode every message in the list gets its own row with the
                    // same layout.
                    foreach (CCMessage msg in listMsgArray[chatorJids.IndexOf(chatorJid)])
                    {
                        RowDefinition item = new RowDefinition();
                        item.Height = new GridLength(23, GridUnitType.Pixel);
                        grid.RowDefinitions.Add(item);

                        Border border = new Border();
                        if (grid.RowDefinitions.Count % 2 == 0)
                        {
                            border.Background = Brushes.White;
                        }
                        else
                        {
                            border.Background = new SolidColorBrush(Color.FromRgb(167, 205, 239));
                        }
                        Grid.SetColumnSpan(border, 3);
                        Grid.SetRow(border, grid.RowDefinitions.Count - 1);
                        grid.Children.Add(border);

                        for (int i = 0; i < grid.ColumnDefinitions.Count; i++)
                        {
                            TextBlock textBlock = new TextBlock();
                            if (i == 0)
                            {
                                textBlock.Text = msg.TimeStamp.ToString("yyyyMMdd HH:mm:ss");
                            }
                            else if (i == 1)
                            {
                                if (msg is CCRoomMessage)
                                {
                                    textBlock.Text = msg.From.UserName;
                                }
                                else
                                {
                                    textBlock.Text = msg.Status == CCMessageStatus.RECV ? msg.From.UserName : msg.To.UserName;
                                }
                            }
                            else if (i == 2)
                            {
                                textBlock.Text = "消息";
                                textBlock.Cursor = Cursors.Hand;
                                textBlock.Foreground = new SolidColorBrush(Color.FromRgb(58, 132, 255));
                                textBlock.Tag = msg;
                                textBlock.MouseLeftButtonDown += textBlockMsg_MouseLeftButtonDown;
                            }
                            textBlock.VerticalAlignment = VerticalAlignment.Center;
                            textBlock.TextAlignment = TextAlignment.Center;
                            Grid.SetColumn(textBlock, i);
                            Grid.SetRow(textBlock, grid.RowDefinitions.Count - 1);
                            grid.Children.Add(textBlock);
                        }
                    }
                }
            }
            // JID mode hides the date column by giving it zero width; its cells still exist but
            // are not shown.
            if (comboBoxFilterType.SelectedIndex == 1)
            {
                grid.ColumnDefinitions[0].Width = new GridLength(0);
            }
            // Setting the content replaces any earlier result grid.
            scrollViewerHistory.Content = grid;
            #endregion
        }
        /// <summary>
        /// Runs the search for the current record type and filter mode. Empty input returns at
        /// once, and a null result leaves the earlier display as it is.
        /// </summary>
        private void buttonSearch_Click(object sender, RoutedEventArgs e)
        {
            #region 实现
            if ("SingleChat".Equals(RecordType))
            {
                if (comboBoxFilterType.SelectedIndex == 0)
                {
                    // datePickerDate starts at today's date, but the user can clear it, so like
                    // the JID and content modes this one checks for empty input.
                    if (!datePickerDate.Value.HasValue)
                    {
                        return;
                    }
                    // Results are keyed by string. Keys and Values of a Dictionary enumerate in
                    // the same order, so index i of each list belongs to the same entry.
                    Dictionary<string, List<CCMessage>> result = ChatMessageRecordDao.Instance.SearchRecord(datePickerDate.Value.Value, CCAccount.Instance.StaffJid);
                    if (result != null)
                    {
                        ShowGivenDaySearchResult(result.Keys.ToList(), result.Values.ToArray());
                    }
                }
                else if (comboBoxFilterType.SelectedIndex == 1)
                {
                    // Like the date mode, JID and text modes do nothing on empty input.
                    if (textBoxChatorJid.Text.Length == 0)
                    {
                        return;
                    }
                    Dictionary<string, List<CCMessage>> result = ChatMessageRecordDao.Instance.SearchRecord(textBoxChatorJid.Text, CCAccount.Instance.StaffJid);
                    if (result != null)
                    {
                        ShowGivenDaySearchResult(result.Keys.ToList(), result.Values.ToArray());
                    }
                }
                else if (comboBoxFilterType.SelectedIndex == 2)
                {
                    if (textBoxMsgContent.Text.Length == 0)
                    {
                        return;
                    }
                    Dictionary<string, List<CCMessage>> result = ChatMessageRecordDao.Instance.SearchRecordByTextBody(textBoxMsgContent.Text, CCAccount.Instance.StaffJid);
                    if (result != null)
                    {
                        ShowGivenDaySearchResult(result.Keys.ToList(), result.Values.ToArray());
                    }
                }
            }
            else if ("GroupChat".Equals(RecordType))
            {
            }
            else if ("Company".Equals(RecordType))
            {
                // Room searches go through HuddleRecordDao with the flag set to true. Its lists of
                // CCRoomMessage are copied into new List<CCMessage> objects, because List<T> is
                // invariant and cannot be passed as a list of the base type.
                if (comboBoxFilterType.SelectedIndex == 0)
                {
                    if (!datePickerDate.Value.HasValue)
                    {
                        return;
                    }
                    Dictionary<string, List<CCRoomMessage>> result = HuddleRecordDao.Instance.SearchRecord(datePickerDate.Value.Value, true, CCAccount.Instance.StaffJid);
                    if (result != null)
                    {
                        var keys = result.Keys.ToList();
                        List<CCMessage>[] lmessages = new List<CCMessage>[result.Keys.Count];
                        foreach (string key in result.Keys)
                        {
                            var value = result[key];

                            // keys.IndexOf(key) puts each copied list in the slot that matches its
                            // key's place in keys, so keys and lmessages stay parallel.
                            lmessages[keys.IndexOf(key)] = new List<CCMessage>();
                            foreach (var m in value)
                            {
                                lmessages[keys.IndexOf(key)].Add(m);
                            }
                        }
                        ShowGivenDaySearchResult(keys, lmessages);
                    }
                }
                else if (comboBoxFilterType.SelectedIndex == 1)
                {
                    if (textBoxChatorJid.Text.Length == 0)
                    {
                        return;
                    }
                    // The same conversion as in date mode, here for messages matched by JID.
                    Dictionary<string, List<CCRoomMessage>> result = HuddleRecordDao.Instance.SearchRecord(textBoxChatorJid.Text, true, CCAccount.Instance.StaffJid);
                    if (result != null)
                    {
                        var keys = result.Keys.ToList();
                        List<CCMessage>[] lmessages = new List<CCMessage>[result.Keys.Count];
                        foreach (string key in result.Keys)
                        {
                            var value = result[key];

                            lmessages[keys.IndexOf(key)] = new List<CCMessage>();
                            foreach (var m in value)
                            {
                                lmessages[keys.IndexOf(key)].Add(m);
                            }
                        }
                        ShowGivenDaySearchResult(keys, lmessages);
                    }
                }
                else if (comboBoxFilterType.SelectedIndex == 2)
                {
                    if (textBoxMsgContent.Text.Length == 0)
                    {
                        return;
                    }
                    // Message-text search over room records. Each key's list is copied in full,
                    // since this mode shows one row per message.
                    var result = HuddleRecordDao.Instance.SearchRecordByTextBody(textBoxMsgContent.Text, true, CCAccount.Instance.StaffJid);
                    if (result != null)
                    {
                        var keys = result.Keys.ToList();
                        List<CCMessage>[] lmessages = new List<CCMessage>[result.Keys.Count];
                        foreach (string key in result.Keys)
                        {
                            var value = result[key];

                            lmessages[keys.IndexOf(key)] = new List<CCMessage>();
                            foreach (var m in value)
                            {
                                lmessages[keys.IndexOf(key)].Add(m);
                            }
                        }
                        ShowGivenDaySearchResult(keys, lmessages);
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Opens the full history for the clicked row in ContainerSecHistory. The CCRoomMessage
        /// test must come first, because a room message is also a CCMessage and would otherwise
        /// take the single-chat branch.
        /// </summary>
        private void textBlockMsg_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            #region 实现
            TextBlock textBlock = sender as TextBlock;
            if (textBlock != null)
            {
                if (textBlock.Tag is CCRoomMessage)
                {
                    CCRoomMessage msg = (CCRoomMessage)textBlock.Tag;
                    // For a room the JID is taken from the message's From. The final true argument
                    // marks the history calls as room history.
                    CCJid roomJid = msg.From;
                    if (comboBoxFilterType.SelectedIndex == 0)
                    {
                        // Date mode reads the picker again, so changing the date after searching
                        // opens that new day for this room; a cleared date opens nothing.
                        if (!datePickerDate.Value.HasValue)
                        {
                            return;
                        }
                        ContainerSecHistory.Instance.ShowGivenDayHistoryMessage(datePickerDate.Value.Value, roomJid, true);
                    }
                    else if (comboBoxFilterType.SelectedIndex == 1)
                    {
                        // JID mode opens the whole history of the room rather than a single day.
                        ContainerSecHistory.Instance.ShowRoomHistoryChatMessages(roomJid);
                    }
                    else if (comboBoxFilterType.SelectedIndex == 2)
                    {
                        // Message-text mode opens the history positioned on the clicked message.
                        ContainerSecHistory.Instance.ShowGivenMessageHistoryMessage(msg, roomJid, true);
                    }
                }
                else if (textBlock.Tag is CCMessage)
                {
                    CCMessage msg = (CCMessage)textBlock.Tag;
                    // The chat partner is the sender of a received message and the recipient of a
                    // sent one, the same rule used to fill the table's name column.
                    CCJid chatorJid = msg.Status == CCMessageStatus.RECV ? msg.From : msg.To;
                    if (comboBoxFilterType.SelectedIndex == 0)
                    {
                        if (!datePickerDate.Value.HasValue)
                        {
                            return;
                        }
                        ContainerSecHistory.Instance.ShowGivenDayHistoryMessage(datePickerDate.Value.Value, chatorJid, false);
                    }
                    else if (comboBoxFilterType.SelectedIndex == 1)
                    {
                        // Single-chat counterparts of the room calls; false marks them as
                        // one-to-one history.
                        ContainerSecHistory.Instance.ShowSingleChatHistoryMessages(chatorJid);
                    }
                    else if (comboBoxFilterType.SelectedIndex == 2)
                    {
                        ContainerSecHistory.Instance.ShowGivenMessageHistoryMessage(msg, chatorJid, false);
                    }
                }
            }
            #endregion
        }
        #endregion 事件响应函数
    }
}
