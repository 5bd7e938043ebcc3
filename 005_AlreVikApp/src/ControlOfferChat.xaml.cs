/*
 * Chat input control: the user composes text, emotions, images, screenshots, files and common
 * phrases in richTextBoxSend, and sending turns that content into outgoing messages. Each insert
 * puts a UI element at the caret and stores on the element itself what sending will need: an
 * Image's Name holds the screenshot flag, and a Tag holds a remote URL or a local file path.
 * ButtonSend_Click serializes the FlowDocument with XamlWriter and walks its paragraphs as XML
 * into a list of pending items. It then raises OnSendMessage once per item, building a
 * CCRoomMessage for Huddle contacts and a CCMessage otherwise, and finally empties the input.
 * Shortcut settings read from CCAccount.Instance.SysSetting decide both the button tooltips and
 * what Enter, Ctrl+Enter, Ctrl+V and Ctrl+J do.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml;

using Client.Controls;
using Client.Controls.Utils;
using AlreVik.BusinessLogic;
using AlreVik.Data;
using AlreVik.Service;
using Microsoft.Win32;

namespace AlreVik.App
{
    /// <summary>
    /// Interaction logic for ControlOfferChat.xaml
    /// </summary>
    public partial class ControlOfferChat : UserControl
    {
        #region event
        /// <summary>
        /// Signature of OnSendMessage. The event is raised once per pending item when sending, and
        /// once per double-click for Huddle contacts. Every raise is guarded by a null check, so
        /// with no subscriber the message is dropped.
        /// </summary>
        internal delegate void SendMessageHandler(CCMessage roomMsg);
        internal event SendMessageHandler OnSendMessage;
        #endregion

        #region Private Member Variables
        /// <summary>
        /// Upper bound in bytes, 60 × 1024 × 1024 = 62,914,560, checked against FileInfo.Length by
        /// InsertFile and InsertImage. A file of exactly this size is still accepted, and the error
        /// text divides the bound by 1024 twice to show 60.
        /// </summary>
        private readonly int MAX_SEND_FILE_SIZE = 60*1024 * 1024; // 60M

        /// <summary>
        /// Chooses the message class in every send path: Huddle produces CCRoomMessage, and any
        /// other value produces CCMessage. It also decides whether a double-click in the input box
        /// sends anything.
        /// </summary>
        public CCContactType ContactType { get; set; }
        /// <summary>
        /// The open emotion popup, or null when none is open. buttonEmotion_Click creates a popup
        /// only while this is null and otherwise re-activates it; losing focus and selecting an
        /// emotion both reset it to null.
        /// </summary>
        private WindowEmotion emotionWindow;

        /// <summary>
        /// Bounding box, in device-independent units, for inline image previews: the longer side of
        /// a picture is set to 60 and the other side is scaled by the aspect ratio.
        /// </summary>
        private double MAX_IMAGE_HEIGHT = 60;
        private double MAX_IMAGE_WIDTH = 60;
        #endregion

        #region Public Constructors
        /// <summary>
        /// Sets the tooltips from the current shortcut settings and hooks the input box. Both
        /// handlers are added with handledEventsToo set to true, so they are called even when the
        /// RichTextBox has already marked the event handled; the key handler then returns at once
        /// for such events.
        /// </summary>
        public ControlOfferChat()
        {
            InitializeComponent();

            this.buttonEmotion.ToolTip = string.Format("表情({0})", CCAccount.Instance.SysSetting.EmotionShortcutKey);
            this.buttonFile.ToolTip = string.Format("发送文件({0})", CCAccount.Instance.SysSetting.SendFileShortcutKey);
            this.buttonScreenShot.ToolTip = string.Format("截图({0})", CCAccount.Instance.SysSetting.ScreenshotsShortcutKey);
            // Only the exact setting "Enter" means Enter sends and Ctrl+Enter breaks the line. Any
            // other value, null included, swaps the two roles, and
            // richTextBoxMsgInput_PreviewKeyDown applies the same test.
            if ("Enter".Equals(CCAccount.Instance.SysSetting.SendShortcutKey))
            {
                this.buttonNewLine.ToolTip = "换行(Ctrl + Enter)";
                this.ButtonSend.ToolTip = "按Enter键发送";
            }
            else
            {
                this.buttonNewLine.ToolTip = "换行(Enter)";
                this.ButtonSend.ToolTip = "按Ctrl + Enter键发送";
            }

            richTextBoxSend.AddHandler(UIElement.DragOverEvent,
                new DragEventHandler(this.richTextBoxMsgInput_DragOver), true);
            richTextBoxSend.AddHandler(UIElement.PreviewKeyDownEvent,
                new KeyEventHandler(richTextBoxMsgInput_PreviewKeyDown), true);

            // Keeps the tooltips in step when the shortcut settings change; the handler repeats
            // the tooltip code above.
            ApplicationEventRouter.OnSystemShortcutKeyChanged += new EventHandler(ApplicationEventRouter_OnSystemShortcutKeyChanged);
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Inserts a common phrase at the caret. With no url the phrase is plain text. Otherwise
        /// the query part of url supplies a file type. Image types become a downloaded, scaled
        /// Image whose Tag is the full url; any other type becomes a file chip whose Tag is the
        /// url. Any exception is logged and the phrase falls back to plain text.
        /// </summary>
        public void InsertCommonInfo(string commonInfo, string url)
        {
            string urlPath = url;
            if (string.IsNullOrEmpty(url))
            {
                InsertText(commonInfo);
                return;
            }

            try
            {
                long fileSize = -1;
                string fileType = string.Empty;
                //从地址参数中读取文件大小和文件类型
                if (url.IndexOf("?") > 0)
                {
                    string query = url.Substring(url.IndexOf("?") + 1);
                    if (query.IndexOf("filesize=") > -1 && query.IndexOf("byte&") > 0)
                    {
                        string sizeText = query.Substring(query.IndexOf("filesize=") + 9,
                            query.IndexOf("byte&") - query.IndexOf("filesize=") - 9);
                        if (!long.TryParse(sizeText, out fileSize))
                        {
                            fileSize = -1;
                        }
                    }
                    // filetype= is read to the end of the query, so it has to be the last
                    // parameter; anything after it becomes part of the type.
                    if (query.IndexOf("filetype=") > -1)
                    {
                        fileType = query.Substring(query.IndexOf("filetype=") + 9);
                    }
                    urlPath = url.Substring(0, url.IndexOf("?"));
                }
                // Lower-casing lets JPG or Png match the patterns below.
                fileType = fileType.ToLower();

                // The test asks whether a pattern string ends with the type, so png, jpeg and jpg
                // match, and any trailing part of a pattern matches as well. An empty type,
                // meaning no filetype parameter, goes to the file-chip branch.
                if (!string.IsNullOrEmpty(fileType) &&
                    ("*.jpg".EndsWith(fileType) || "*.jpeg".EndsWith(fileType) || "*.gif".EndsWith(fileType) ||
                     "*.png".EndsWith(fileType) || "*.bmp".EndsWith(fileType)))
                {
                    Image img = new Image();
                    // The cached copy is named after the phrase text plus the type, with no
                    // directory: path parts in the text are dropped, so it is written in the process
                    // working directory, and a later download with the same name overwrites it.
                    string fileTmp = string.Format("{0}.{1}", Path.GetFileName(commonInfo), fileType);
                    try
                    {
                        System.Net.WebClient web = new System.Net.WebClient();
                        // A failed download is swallowed. The File.Exists check below then skips
                        // the image and inserts the phrase as plain text.
                        web.DownloadFile(urlPath, fileTmp);
                    }
                    catch
                    {
                        //图片缓存失败
                    }

                    // A file of the same name left by an earlier download also passes this check,
                    // even if the download just above failed.
                    if (File.Exists(fileTmp))
                    {
                        //获取图片大小，计算图片显示的大小
                        System.Drawing.Size imageSize = ImageConvertor.GetImageSize(fileTmp);
                        // Fits the picture into the 60 × 60 box. A 300 × 150 picture gets width 60
                        // and height 150 / 300 × 60 = 30; a 100 × 200 picture takes the else
                        // branch and gets height 60 and width 100 / 200 × 60 = 30.
                        if (imageSize.Width > imageSize.Height)
                        {
                            img.Width = MAX_IMAGE_WIDTH;
                            img.Height = ((double)imageSize.Height / (double)imageSize.Width) * MAX_IMAGE_HEIGHT;
                        }
                        else
                        {
                            img.Height = MAX_IMAGE_HEIGHT;
                            img.Width = ((double)imageSize.Width / (double)imageSize.Height) * MAX_IMAGE_WIDTH;
                        }

                        //把图片添加到发送图片，预览完成后
                        BitmapImage preImageSource = ImageConvertor.GetBitmapImage(fileTmp, UriKind.RelativeOrAbsolute, (int)img.Height, (int)img.Width);
                        img.Stretch = Stretch.UniformToFill;
                        img.Source = preImageSource;
                        // A non-empty Tag makes ButtonSend_Click send this image as a remote image
                        // (MsgUrlImage) rather than as a local upload.
                        img.Tag = url;
                        // Name takes only identifier text, so it gets "False" like any image that is
                        // not a screenshot, not the phrase text.
                        img.Name = Boolean.FalseString;

                        // Passing the caret position to the InlineUIContainer constructor inserts
                        // the element into the document at that point. The caret then moves to the
                        // document end, so further typing lands after the last content rather than
                        // right after the inserted element.
                        Inline imgLine = new InlineUIContainer(img, richTextBoxSend.CaretPosition);
                        richTextBoxSend.CaretPosition = richTextBoxSend.CaretPosition.DocumentEnd;
                        richTextBoxSend.Focus();
                    }
                    else
                    {
                        InsertText(commonInfo);
                    }
                }
                //插入文件图标和文件名字
                else
                {
                    // Non-image or missing types: the chip shows the phrase plus the type, so
                    // report and pdf give report.pdf, and without a type the phrase alone is
                    // shown. The FileInfo built from that name is only handed to the icon lookup.
                    string fileName = commonInfo;
                    if (!string.IsNullOrEmpty(fileType))
                    {
                        fileName = string.Format("{0}.{1}", commonInfo, fileType);
                    }

                    ImageSource imageSource = CommonUtils.ObtainFileIconByFileInfo(new FileInfo(fileName));

                    Image imageIcon = new Image();
                    imageIcon.Source = imageSource;
                    imageIcon.Stretch = Stretch.None;

                    StackPanel panelFile = new StackPanel();
                    panelFile.Margin = new Thickness(0);
                    panelFile.Background = Brushes.White;
                    // A Tag beginning with "http" is how ButtonSend_Click tells a remote file from
                    // a local path.
                    panelFile.Tag = url;//保存文件地址
                    // Icon first, TextBlock second: for a Tag starting with http, ButtonSend_Click
                    // reads the display name from ChildNodes[1] of the serialized StackPanel, so
                    // this order must be kept.
                    panelFile.Children.Add(imageIcon);
                    TextBlock txt = new TextBlock();
                    txt.Text = fileName;
                    txt.Padding = new Thickness(0, 2, 0, 0);
                    panelFile.Children.Add(txt);


                    Inline fileLine = new InlineUIContainer(panelFile, richTextBoxSend.CaretPosition);
                    richTextBoxSend.CaretPosition = richTextBoxSend.CaretPosition.DocumentEnd;
                    richTextBoxSend.Focus();
                }
            }
            catch (Exception e)
            {
                // A failure in parsing, downloading or building the element is logged through
                // FileService, and the phrase is still inserted as plain text.
                FileService.WriteError(new CCException("会话", "使用常用语", e));
                InsertText(commonInfo);
            }
        }

        /// <summary>
        /// The Trigger methods let shortcuts reuse the toolbar actions. The click handlers never
        /// read their event arguments, so passing null is accepted.
        /// </summary>
        internal void TriggerCutScreenAction()
        {
            buttonScreenShot_Click(buttonScreenShot, null);
        }

        internal void TriggerSendFileAction()
        {
            buttonFile_Click(buttonFile, null);
        }

        internal void TriggerSelectEmotionAction()
        {
            buttonEmotion_Click(buttonEmotion, null);
        }
        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Converts the composed document into messages in two passes. The first pass walks the
        /// Paragraph nodes of the serialized XAML and fills listWillSend, merging text across lines
        /// and recording blank lines. The second pass sends each item in document order. The input
        /// box is emptied at the end even when nothing was sent.
        /// </summary>
        private void ButtonSend_Click(object sender, RoutedEventArgs e)
        {
            //获取FloOutput的xml文档并去除不需要的命名空间
            FlowDocument document = richTextBoxSend.Document;
            // Stripping the two default namespace declarations lets the unqualified XPath names
            // Paragraph and Image.Source/BitmapImage match. With the namespaces left in, these
            // SelectNodes calls would find nothing without a namespace manager.
            string xml = XamlWriter.Save(document);
            xml = xml.Replace("xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"", string.Empty);
            xml = xml.Replace("xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\"", string.Empty);
            if (!string.IsNullOrEmpty(xml))
            {
                List<ObjMsg> listWillSend = new List<ObjMsg>();
                //生成xml doc对象，提取节点
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);
                XmlNode documentRootNode = doc.DocumentElement;

                //获取所有Paragraph节点，
                //Paragraph 一个段落，表示一行，可能包含多个消息对象
                //如：一行包含一段文本和图片两个以上的消息对象，一行也可能为空
                //每行必须是由一个段落包含的
                XmlNodeList paragraphNodeList = documentRootNode.SelectNodes("Paragraph");
                // Blank lines are carried by two counters. upNewLineCount counts blank lines seen
                // while no text item is last in the list, and becomes leading newlines of the next
                // text. DownNewLineNum on the last MsgText counts blank lines after it. Trace: the
                // paragraphs empty, hi, empty, empty, yo give one text: a newline, hi, three
                // newlines, yo. One newline is prefixed, two are recorded below hi, and one is
                // added as the line separator.
                if (paragraphNodeList != null && paragraphNodeList.Count > 0)
                {
                    //当前段落的索引
                    int currentParagraphIndex = 0;

                    //当前往上空行的个数，当遇到有效值时，此值不为零时，会自动加到此有效值的前部
                    int upNewLineCount = 0;
                    //遍历每一个段落
                    foreach (XmlNode itemParagraphNode in paragraphNodeList)
                    {
                        // Paragraph indexes start at 1. Items from the same paragraph share an
                        // index, which is how HandleMsgText tells whether two texts sit on one
                        // line.
                        currentParagraphIndex++;

                        //空行（无子节点）：代表没有消息对象存在，多个连续的空行空加起来作为Client自己的下行空行数忽略
                        if (!itemParagraphNode.HasChildNodes)
                        {
                            //记录待发送的最后一行的文本对象，此待发送对象的下行空行数加一
                            ObjMsg lastMsgText = listWillSend.Count > 0 ? listWillSend[listWillSend.Count - 1] : null;
                            // At the start, or after an image or file, a blank line is counted
                            // upward instead and will prefix the next text. An image or file item
                            // resets that count to 0.
                            if (lastMsgText is MsgText)
                            {
                                ((MsgText)lastMsgText).DownNewLineNum++;
                            }
                            else
                            {
                                //记录上行的空行数
                                upNewLineCount++;
                            }
                            continue;
                        }

                        //遍历此段落的Run子节点
                        //Run节点代表了一个消息对象的节点
                        foreach (XmlNode itemRunOrOtherNode in itemParagraphNode.ChildNodes)
                        {
                            //逻辑：text里含有换行标记"xml:space=\"preserve\"" - [Run]标签内text值为空,非输入换行
                            //真实情况此标记在\n结尾的文本里并不出现，和Microsoft对/r/t/h的转义不一样
                            //当出现空值时，往上找文本对象（为空表示往上不存在）,将此空格标记加一（非Client自己输入的换行）
                            if (itemRunOrOtherNode.Name == "Run" &&
                                string.IsNullOrEmpty(itemRunOrOtherNode.InnerText) &&
                                itemRunOrOtherNode.OuterXml.Contains("xml:space=\"preserve\""))
                            {
                                // An empty Run carrying xml:space="preserve" counts as one blank
                                // line, the same way as an empty paragraph: below the last text if
                                // the last item is text, otherwise upward.
                                if (listWillSend.Count > 0)
                                {
                                    MsgText lastText = listWillSend[listWillSend.Count - 1] as MsgText;
                                    if (lastText != null)
                                    {
                                        lastText.DownNewLineNum++;
                                    }
                                    else
                                    {
                                        upNewLineCount++;
                                    }
                                }
                                else
                                {
                                    upNewLineCount++;
                                }
                            }
                            //空格外的文本节点: Run 是粗体斜体的文本 #text是默认的文本， 两者只取值，不区分其他标记
                            else if (itemRunOrOtherNode.Name == "Run" || itemRunOrOtherNode.Name == "#text")
                            {
                                // Run and plain #text nodes contribute only their inner text, so
                                // bold or italic formatting is dropped. Text that is empty or only
                                // whitespace is skipped entirely, spaces and all.
                                string text = itemRunOrOtherNode.InnerText;
                                //剔除空值和空格文本 （不合理）
                                if (!string.IsNullOrEmpty(text) &&
                                    !string.IsNullOrEmpty(text.Trim()))
                                {
                                    HandleMsgText(listWillSend, text, currentParagraphIndex, ref upNewLineCount);
                                }
                            }
                            //存在空格下行数Run和文本对象Run，两者是互斥的（最外部解析控制了Run值空的情况）
                            //[TextBlock]标签里读取文本，TextBlock是文件对象的展示文本，此处防止下段代码优先解析到[Run]标签把文本内容的Run节点内容优先读出来造成的干扰
                            else if (itemRunOrOtherNode.Name == "TextBlock")
                            {
                                // A TextBlock node adds its Text attribute as message text, merged
                                // like a Run; OnEmotionSelect inserts emotions as TextBlocks.
                                if (itemRunOrOtherNode.Attributes["Text"] != null)
                                {
                                    string text = itemRunOrOtherNode.Attributes["Text"].Value;
                                    if (!string.IsNullOrEmpty(text) &&
                                        !string.IsNullOrEmpty(text.Trim()))
                                    {
                                        HandleMsgText(listWillSend, text, currentParagraphIndex, ref upNewLineCount);
                                    }
                                }
                            }
                            //读取图片
                            else if (itemRunOrOtherNode.Name == "Image")
                            {
                                // Blank lines counted before an image are discarded rather than
                                // carried on to later text.
                                upNewLineCount = 0;
                                XmlNode imageSourceNode =
                                    itemRunOrOtherNode.SelectSingleNode("Image.Source/BitmapImage");
                                if (imageSourceNode != null)
                                {
                                    //属性Tag存的图片路径，由image插入时从属性Name获取的当时的截图状态决定
                                    XmlAttribute attrTag = itemRunOrOtherNode.Attributes["Tag"];
                                    // The picture's path comes from the BitmapImage UriSource, and
                                    // if that file no longer exists the image is silently skipped.
                                    // A non-empty Tag, as set by InsertCommonInfo, marks a remote
                                    // image; otherwise the Name attribute, set by InsertImage,
                                    // restores the screenshot flag.
                                    XmlAttribute attrSource = imageSourceNode.Attributes["UriSource"];
                                    if (attrSource != null && !string.IsNullOrEmpty(attrSource.Value))
                                    {
                                        string fileName = attrSource.Value;
                                        if (System.IO.File.Exists(fileName))
                                        {
                                            if (attrTag != null && !string.IsNullOrEmpty(attrTag.Value))
                                            {
                                                MsgUrlImage msgImage = new MsgUrlImage();
                                                msgImage.FileName = fileName;
                                                msgImage.Url = attrTag.Value;
                                                listWillSend.Add(msgImage);
                                            }
                                            else
                                            {
                                                MsgImage msgImage = new MsgImage();
                                                msgImage.ImageFilePath = fileName;
                                                msgImage.IsScreenShot = Boolean.TrueString.Equals(itemRunOrOtherNode.Attributes["Name"].Value);
                                                msgImage.ParagraphIndex = currentParagraphIndex;
                                                listWillSend.Add(msgImage);
                                            }
                                        }
                                    }
                                }
                            }
                            //读取文件
                            else if (itemRunOrOtherNode.Name == "StackPanel")
                            {
                                // Blank lines before a file are discarded, as for images. A Tag
                                // starting with http becomes a MsgUrlFile named from the chip's
                                // second child. Any other Tag is treated as a local path and is
                                // skipped when that file is gone.
                                upNewLineCount = 0;
                                //没有子节点的文件无效
                                XmlAttribute attrStackPanel = itemRunOrOtherNode.Attributes["Tag"];
                                if (attrStackPanel != null && !string.IsNullOrEmpty(attrStackPanel.Value))
                                {
                                    //如果页面是图片或者文件
                                    if (attrStackPanel.Value.StartsWith("http"))
                                    {
                                        string fileText = itemRunOrOtherNode.ChildNodes[1].Attributes["Text"].Value;
                                        MsgUrlFile msgFile = new MsgUrlFile();
                                        msgFile.Text = fileText;
                                        msgFile.Url = attrStackPanel.Value;
                                        msgFile.ParagraphIndex = currentParagraphIndex;
                                        listWillSend.Add(msgFile);
                                    }
                                    else
                                    {
                                        //文件无效则忽略此对象
                                        if (File.Exists(attrStackPanel.Value))
                                        {
                                            MsgFile msgFile = new MsgFile();
                                            msgFile.File = new FileInfo(attrStackPanel.Value);
                                            msgFile.ParagraphIndex = currentParagraphIndex;
                                            listWillSend.Add(msgFile);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    //读取结束后开始发送消息
                    if (listWillSend.Count > 0)
                    {
                        // Each item becomes one message, sent in the order it appeared. Adjacent
                        // text lines have already been merged into one MsgText, so text, then an
                        // image, then more text produce three messages.
                        foreach (ObjMsg item in listWillSend)
                        {
                            if (item is MsgText)
                            {
                                MsgText myMsg = (MsgText)item;
                                //把下行空行添加到文本尾部
                                if (myMsg.DownNewLineNum > 0)
                                {
                                    // Blank lines after the final text become trailing newlines:
                                    // two empty paragraphs after hi send hi followed by two
                                    // newlines.
                                    for (int i = 0; i < myMsg.DownNewLineNum; i++)
                                    {
                                        //向下加空格不是加在头部
                                        myMsg.Text += Environment.NewLine;
                                    }
                                    myMsg.DownNewLineNum = 0;
                                }
                                CCMessage messageWillSend = null;
                                if (ContactType == CCContactType.Huddle)
                                {
                                    messageWillSend = new CCRoomMessage();
                                }
                                else
                                {
                                    messageWillSend = new CCMessage();
                                }
                                // Guid.ToString() gives 36 characters with four hyphens; removing
                                // them leaves a 32-digit hex id. The other send paths build their
                                // ids the same way.
                                messageWillSend.Id = Guid.NewGuid().ToString().Replace("-", "");
                                messageWillSend.Body = myMsg.Text;
                                if (OnSendMessage != null)
                                {
                                    OnSendMessage(messageWillSend);
                                }
                            }
                            else if (item is MsgImage)
                            {
                                MsgImage msgImage = (MsgImage)item;
                                // Local pictures pass the screenshot flag recovered from Name;
                                // remote pictures pass the cached file name and the url from Tag.
                                SendImageMessage(msgImage.ImageFilePath, msgImage.IsScreenShot);
                            }
                            else if (item is MsgUrlImage)
                            {
                                MsgUrlImage msgImage = (MsgUrlImage)item;
                                SendImageMessage(msgImage.FileName, msgImage.Url);
                            }
                            else if (item is MsgUrlFile)
                            {
                                MsgUrlFile msgFile = (MsgUrlFile)item;
                                SendFileMessage(msgFile.Text, msgFile.Url);
                            }
                            else if (item is MsgFile)
                            {
                                SendFileMessage(((MsgFile)item).File);
                            }
                        }
                    }

                    //清空已经发送的缓存
                    listWillSend.Clear();
                }
            }

            // Runs on every click, empty input included, so the box is always emptied after a send
            // attempt.
            richTextBoxSend.Document.Blocks.Clear();
        }

        /// <summary>
        /// Appends one piece of text to listWillSend. If the last item is text from the same
        /// paragraph, the pieces are joined with no separator. If it is text from an earlier
        /// paragraph, its pending blank lines plus one newline are appended before the new text,
        /// and it takes the new paragraph index. Otherwise a new MsgText starts with upNewLineNum
        /// leading newlines. upNewLineNum is passed by ref so the reset at the end reaches the
        /// caller's counter.
        /// </summary>
        private void HandleMsgText(List<ObjMsg> listWillSend, string msgText, int currentParagraphIndex, ref int upNewLineNum)
        {
            ObjMsg lastMsg = null;
            MsgText lastMsgText = null;
            if (listWillSend.Count > 0)
            {
                lastMsg = listWillSend[listWillSend.Count - 1];
            }
            if (lastMsg is MsgText)
            {
                //存在对象，对象的段落索引与当前段落索引相等（同一行）
                //合并相邻的文本对象
                lastMsgText = (MsgText)lastMsg;
                // Two runs on one line, such as Hel in bold followed by lo, are joined as Hello.
                if (lastMsgText.ParagraphIndex == currentParagraphIndex)
                {
                    lastMsgText.Text += msgText;
                }
                //存在对象，对象的段落索引与当前段落索引不相等（不是同一行的，但相互间可能存在空行）
                else
                {
                    //更新上个待发送文本对象行索引统计值
                    lastMsgText.ParagraphIndex = currentParagraphIndex;

                    //根据之前统计的下面空行，追加到上一个文本对象尾部
                    if (lastMsgText.DownNewLineNum > 0)
                    {
                        for (int i = 0; i < lastMsgText.DownNewLineNum; i++)
                        {
                            lastMsgText.Text += Environment.NewLine;
                        }
                    }
                    //合并文本对象0把 换行和空行 给转化为换行后的下一行一起发送
                    //补差加1是为了拆分行
                    lastMsgText.Text = lastMsgText.Text + Environment.NewLine + msgText;
                    lastMsgText.DownNewLineNum = 0;
                }
            }
            else
            {
                //不存在文本对象，新建，作为待发送文本对象，以保证文本对象和行索引的唯一性
                lastMsgText = new MsgText { ParagraphIndex = currentParagraphIndex };
                //发送的文本对象的上行空行数，添加到头部
                if (upNewLineNum > 0)
                {
                    lastMsgText.Text = msgText;
                    // Each pass prepends one newline, so upNewLineNum 2 and the text hi give two
                    // newlines and then hi.
                    for (int i = 0; i < upNewLineNum; i++)
                    {
                        lastMsgText.Text = Environment.NewLine + lastMsgText.Text;
                    }
                }
                else
                {
                    lastMsgText.Text = msgText;
                }
                //添加到待发送列表中
                listWillSend.Add(lastMsgText);

                //运行到此发送文本对象的上行空行数已经统计到上一行下面空行数对象里面了，此处应复位
                upNewLineNum = 0;
            }
        }

        /// <summary>
        /// Builds an Xhtml file message for a local file, with the new id embedded in the markup
        /// from XhtmlUtil. Any exception, including one thrown by an OnSendMessage subscriber, is
        /// shown as full exception text in a message box, and the caller's send loop continues.
        /// </summary>
        private void SendFileMessage(FileInfo file)
        {
            try
            {
                //显示发出去的，对方的entityid通过界面传入传出来
                CCMessage messageWillSend = null;
                if (ContactType == CCContactType.Huddle)
                {
                    messageWillSend = new CCRoomMessage();
                }
                else
                {
                    messageWillSend = new CCMessage();
                }
                messageWillSend.Id = Guid.NewGuid().ToString().Replace("-", "");

                //非系统内消息，MessageType 1，Html：显示文件信息
                messageWillSend.MessageType = CCMessageType.Xhtml;
                messageWillSend.Html = XhtmlUtil.CreateChatMessageFileXhtml(messageWillSend.Id, file);

                if (OnSendMessage != null)
                {
                    OnSendMessage(messageWillSend);
                }
            }
            catch(Exception e)
            {
                MessageBox.Show(e.ToString());
            }
        }

        /// <summary>
        /// Same as the FileInfo overload but for a remote file: the markup is built from the chip's
        /// display name and url.
        /// </summary>
        private void SendFileMessage(string text, string url)
        {
            try
            {
                //显示发出去的，对方的entityid通过界面传入传出来
                CCMessage messageWillSend = null;
                if (ContactType == CCContactType.Huddle)
                {
                    messageWillSend = new CCRoomMessage();
                }
                else
                {
                    messageWillSend = new CCMessage();
                }
                messageWillSend.Id = Guid.NewGuid().ToString().Replace("-", "");

                //非系统内消息，MessageType 1，Html：显示文件信息
                messageWillSend.MessageType = CCMessageType.Xhtml;
                messageWillSend.Html = XhtmlUtil.CreateChatMessageFileXhtml(messageWillSend.Id, text, url);

                if (OnSendMessage != null)
                {
                    OnSendMessage(messageWillSend);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
        }

        /// <summary>
        /// Lets the user pick several files. Each is classified by the text from its last dot, so
        /// photo.PNG gives .PNG. Image files are inserted as previews and others as file chips, in
        /// the order the dialog returns them.
        /// </summary>
        private void buttonFile_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Filter = string.Empty;
            fileDialog.FilterIndex = 0;
            fileDialog.RestoreDirectory = true;
            fileDialog.Multiselect = true;
            bool? dialogResult = fileDialog.ShowDialog();
            // Only a true dialog result goes on; false or null leaves the input unchanged.
            if (dialogResult.GetValueOrDefault() && dialogResult.HasValue)
            {
                string[] filePaths = fileDialog.FileNames;
                if (filePaths != null && filePaths.Length > 0)
                {
                    foreach (string strFilePath in filePaths)
                    {
                        int dotIndex = strFilePath.LastIndexOf('.');
                        string suffix = dotIndex >= 0 ? strFilePath.Substring(dotIndex) : string.Empty;
                        if (!CommonUtils.IsImageFile(suffix))
                        {
                            InsertFile(new FileInfo(strFilePath));
                        }
                        else
                        {
                            InsertImage(strFilePath, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Inserts a local file as an icon-plus-name chip at the caret. The Tag holds the full
        /// path, which ButtonSend_Click later reads back to send the file. A null file is ignored.
        /// </summary>
        public void InsertFile(FileInfo file)
        {
            if (file != null)
            {
                // Size is compared in bytes. A larger file is refused with a message box and
                // nothing is inserted.
                if (file.Length <= MAX_SEND_FILE_SIZE)
                {
                    ImageSource imageSource = CommonUtils.ObtainFileIconByFileInfo(file);

                    Image imageIcon = new Image();
                    imageIcon.Source = imageSource;
                    imageIcon.Stretch = Stretch.None;

                    StackPanel panelFile = new StackPanel();
                    panelFile.Margin = new Thickness(0);
                    panelFile.Background = Brushes.White;
                    panelFile.Tag = file.FullName;//保存文件名，可以从文件名获取路径
                    panelFile.Children.Add(imageIcon);
                    TextBlock txt = new TextBlock();
                    txt.Text = file.Name;
                    txt.Padding = new Thickness(0, 2, 0, 0);
                    panelFile.Children.Add(txt);


                    // Inserted at the caret. ButtonSend_Click later finds it as a StackPanel whose
                    // Tag is the full path, and sends it only if the file still exists at that
                    // time.
                    Inline fileLine = new InlineUIContainer(panelFile, richTextBoxSend.CaretPosition);
                    richTextBoxSend.CaretPosition = richTextBoxSend.CaretPosition.DocumentEnd;
                    richTextBoxSend.Focus();
                }
                else
                {
                    MessageBox.Show(string.Format("发送的文件大小不能大于{0}M。", MAX_SEND_FILE_SIZE /1024/ 1024));
                }
            }
        }

        /// <summary>
        /// Inserts a scaled preview of a local picture and keeps isScreenShot with the element
        /// until send. The file must exist: FileInfo.Length throws FileNotFoundException otherwise,
        /// and nothing here catches it.
        /// </summary>
        public void InsertImage(string originalFilePath, bool isScreenShot)
        {
            FileInfo file = new FileInfo(originalFilePath);
            if (file.Length <= MAX_SEND_FILE_SIZE)
            {
                //获取图片大小，计算图片显示的大小
                System.Drawing.Size imageSize = ImageConvertor.GetImageSize(originalFilePath);
                Image img = new System.Windows.Controls.Image();
                // Same 60 × 60 fitting as in InsertCommonInfo; a square picture takes the else
                // branch and becomes 60 × 60.
                if (imageSize.Width > imageSize.Height)
                {
                    img.Width = MAX_IMAGE_WIDTH;
                    img.Height = ((double)imageSize.Height / (double)imageSize.Width) * MAX_IMAGE_HEIGHT;
                }
                else
                {
                    img.Height = MAX_IMAGE_HEIGHT;
                    img.Width = ((double)imageSize.Width / (double)imageSize.Height) * MAX_IMAGE_WIDTH;
                }

                //把图片添加到发送图片，预览完成后
                BitmapImage preImageSource = ImageConvertor.GetBitmapImage(originalFilePath, UriKind.RelativeOrAbsolute, (int)img.Height, (int)img.Width);
                // The bitmap is requested at the display size truncated to int, so 30.0 passes 30.
                // ButtonSend_Click later reads this image's file path back from the serialized
                // BitmapImage UriSource.
                img.Source = preImageSource;
                img.Stretch = Stretch.UniformToFill;
                // ButtonSend_Click compares this against Boolean.TrueString to restore the flag.
                img.Name = isScreenShot.ToString();

                Inline imgLine = new InlineUIContainer(img, richTextBoxSend.CaretPosition);
                richTextBoxSend.CaretPosition = richTextBoxSend.CaretPosition.DocumentEnd;
                richTextBoxSend.Focus();
            }
            else
            {
                MessageBox.Show(string.Format("发送的图片大小不能大于{0}M。", MAX_SEND_FILE_SIZE / 1024/ 1024));
            }
        }
        #region Event Handlers

        /// <summary>
        /// Single-picture variant limited to png and jpg. The dialog result is not checked; a
        /// cancelled dialog leaves FileName empty, which skips the insert.
        /// </summary>
        private void buttonImage_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog fileDialogUploadImage = new OpenFileDialog();
            fileDialogUploadImage.Filter = "图片文件(*.png;*.jpg)|*.png;*.jpg";
            fileDialogUploadImage.FilterIndex = 0;
            fileDialogUploadImage.RestoreDirectory = true;
            fileDialogUploadImage.Multiselect = false;
            fileDialogUploadImage.ShowDialog();
            string strFullPath = fileDialogUploadImage.FileName;
            if (!string.IsNullOrEmpty(strFullPath))
            {
                Console.WriteLine("文件路径" + strFullPath);
                InsertImage(strFullPath, false);
            }
        }

        /// <summary>
        /// Shows the capture tool modally. Only OK produces a picture, which is saved under a .png
        /// name in the screen-cut folder and inserted with the screenshot flag set. The tool is
        /// disposed in both cases.
        /// </summary>
        private void buttonScreenShot_Click(object sender, RoutedEventArgs e)
        {
            //新建截图对象
            Client.Controls.ScreenCapture.CaptureImageTool captureTool = new Client.Controls.ScreenCapture.CaptureImageTool();
            //ShowDialog需要Ok后才会有截图，如果直接关闭不会产生截图
            if (captureTool.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The file name carries the capture time to the second.
                string filePath = System.IO.Path.Combine(AlreVik.Service.FileService.Myfileservice.CurrentScreenCutFilesDir,
                    string.Format("Send_{0}_original_Client截图.png", DateTime.Now.ToString("yyyyMMddHHmmss")));
                captureTool.Image.Save(filePath);
                InsertImage(filePath, true);
            }
            captureTool.Dispose();
        }

        /// <summary>
        /// The method copies sourcePath into the receive-files folder under the given name,
        /// overwriting any existing file there.
        /// </summary>
        private void CopyFiles(string name, string sourcePath)
        {
            string targetPath = System.IO.Path.Combine(
                AlreVik.Service.FileService.Myfileservice.CurrentReceiveFilesDir,
                name);
            System.IO.File.Copy(sourcePath, targetPath, true);
        }

        /// <summary>
        /// Image message for a local picture: XhtmlUtil gets the new id, the path and the
        /// screenshot flag. Unlike the remote overload, this one does not clear the input box.
        /// </summary>
        private void SendImageMessage(string filenamePath, bool IsScreenShot)
        {
            //发送当前会话的消息，此处的id作为了发送json的id值，id作为了Html转化格式json的 ParentMessageId和ChildMessageId来进行消息对象的链接
            CCMessage msgWillSend = null;
            if (ContactType == CCContactType.Huddle)
            {
                msgWillSend = new CCRoomMessage();
            }
            else
            {
                msgWillSend = new CCMessage();
            }
            msgWillSend.Id = Guid.NewGuid().ToString().Replace("-", "");

            //MessageType 1，Html：显示图片信息
            msgWillSend.MessageType = CCMessageType.Xhtml;
            msgWillSend.Html = XhtmlUtil.CreateChatMessageImageXhtml(msgWillSend.Id, filenamePath, IsScreenShot);

            if (OnSendMessage != null)
            {
                OnSendMessage(msgWillSend);
            }
        }

        /// <summary>
        /// 发送远程的图片的html格式
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="url"></param>
        private void SendImageMessage(string filename, string url)
        {
            //发送当前会话的消息，此处的id作为了发送json的id值，id作为了Html转化格式json的 ParentMessageId和ChildMessageId来进行消息对象的链接
            CCMessage msgWillSend = null;
            if (ContactType == CCContactType.Huddle)
            {
                msgWillSend = new CCRoomMessage();
            }
            else
            {
                msgWillSend = new CCMessage();
            }
            msgWillSend.Id = Guid.NewGuid().ToString().Replace("-", "");

            //MessageType 1，Html：显示图片信息
            msgWillSend.MessageType = CCMessageType.Xhtml;
            msgWillSend.Html = XhtmlUtil.CreateChatMessageImageXhtml(msgWillSend.Id, filename, url);

            if (OnSendMessage != null)
            {
                OnSendMessage(msgWillSend);
            }
            // The input box is cleared here as well as at the end of ButtonSend_Click, so this
            // happens while the send loop is still running over the already extracted list.
            richTextBoxSend.Document.Blocks.Clear();
        }

        /// <summary>
        /// Opens the popup just above the button. Left is the button's screen X minus 8, and Top is
        /// its screen Y minus the popup height minus 6: a button at Y 700 and a popup 300 high give
        /// Top 394.
        /// </summary>
        private void buttonEmotion_Click(object sender, RoutedEventArgs e)
        {
            if (emotionWindow == null)
            {
                emotionWindow = new WindowEmotion(true);
                emotionWindow.OnEmotionSelect += OnEmotionSelect;
                Point point = buttonEmotion.PointToScreen(new Point(0, 0));
                emotionWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
                emotionWindow.Left = point.X - 8;
                emotionWindow.Top = point.Y - emotionWindow.Height - 6;
                emotionWindow.Topmost = true;
                emotionWindow.Show();
                // Removing the handler before adding it keeps a single subscription.
                emotionWindow.LostKeyboardFocus -= emotionWindow_LostKeyboardFocus;
                emotionWindow.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(emotionWindow_LostKeyboardFocus);
            }
            else
            {
                emotionWindow.Activate();
            }
        }

        /// <summary>
        /// Closes the popup as soon as it loses keyboard focus, after returning focus to the input
        /// box. Clearing the field lets the next click build a fresh popup, and exceptions from
        /// closing are ignored.
        /// </summary>
        private void emotionWindow_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (emotionWindow != null && !emotionWindow.HasClosed)
            {
                try
                {
                    richTextBoxSend.Focus();
                    emotionWindow.Close();
                    emotionWindow = null;
                }
                catch{}
            }
        }

        /// <summary>
        /// The popup passes the chosen emotion as sender, and anything that is not a string inserts
        /// nothing. The emotion goes in as a TextBlock at the caret, which ButtonSend_Click reads
        /// back through its Text attribute. The field is cleared in either case, so the next click
        /// creates a new popup.
        /// </summary>
        private void OnEmotionSelect(object sender, EventArgs e)
        {
            string emotion = sender as string;
            if (emotion != null)
            {
                TextBlock textBlock = new TextBlock() { Text = emotion, Padding = new Thickness(0) };
                Inline emotionLine = new InlineUIContainer(textBlock, richTextBoxSend.CaretPosition);
                richTextBoxSend.CaretPosition = richTextBoxSend.CaretPosition.DocumentEnd;
                richTextBoxSend.Focus();
            }

            emotionWindow = null;
        }

        private void buttonNewLine_Click(object sender, RoutedEventArgs e)
        {
            InsertText(Environment.NewLine);
        }

        /// <summary>
        /// Replaces the current selection with text, or inserts at the caret when nothing is
        /// selected. It then collapses the selection and caret to the end of the inserted text so
        /// typing continues after it.
        /// </summary>
        private void InsertText(string text)
        {
            //插入文本
            richTextBoxSend.Selection.Text = text;
            TextPointer selectStart = richTextBoxSend.Selection.End;
            richTextBoxSend.Selection.Select(selectStart, selectStart);
            if (selectStart.CompareTo(richTextBoxSend.Selection.End) < 0)
            {
                TextRange tr = new TextRange(selectStart, richTextBoxSend.Selection.End);
                tr.Text = "";
            }
            richTextBoxSend.CaretPosition = richTextBoxSend.Selection.End;
            richTextBoxSend.Focus();
        }

        /// <summary>
        /// Key handling for the input box. Handled events return at once, which matters because the
        /// handler is registered with handledEventsToo. Enter and Ctrl+Enter are split between
        /// sending and a new line by the same SendShortcutKey test the constructor uses.
        /// </summary>
        private void richTextBoxMsgInput_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Handled)
            {
                return;
            }
            //发送
            if (e.Key == Key.Return)
            {
                if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                    if ("Enter".Equals(CCAccount.Instance.SysSetting.SendShortcutKey))
                    {
                        InsertText(Environment.NewLine);
                    }
                    else
                    {
                        ButtonSend_Click(this, new RoutedEventArgs());
                    }
                }
                else
                {
                    if ("Enter".Equals(CCAccount.Instance.SysSetting.SendShortcutKey))
                    {
                        ButtonSend_Click(this, new RoutedEventArgs());
                    }
                    else
                    {
                        InsertText(Environment.NewLine);
                    }
                }
                // Marking the preview event handled keeps the RichTextBox from adding its own
                // paragraph break as well.
                e.Handled = true;
            }
            //复制文件粘贴为图片 Ctrl+V
            else if (e.Key == Key.V)
            {
                // Ctrl+V is always marked handled, so the RichTextBox never does its own paste.
                // Clipboard text wins and is inserted as plain text; otherwise the first path of a
                // file drop list is inserted as a preview or chip by its extension. Any other
                // clipboard content pastes nothing.
                if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                    IDataObject iData = Clipboard.GetDataObject();
                    if (iData.GetDataPresent(DataFormats.Text))
                    {
                        string text = System.Windows.Forms.Clipboard.GetText(System.Windows.Forms.TextDataFormat.UnicodeText);
                        InsertText(text);
                    }
                    else if (iData.GetDataPresent(System.Windows.DataFormats.FileDrop))
                    {
                        //支持粘贴文件：图片类型的文件以图片插入，其他文件以图标+文件名插入
                        StringCollection sc = System.Windows.Forms.Clipboard.GetFileDropList();
                        if (sc != null)
                        {
                            if(sc.Count>0)
                            {
                                // Only the first of several copied files is used, and a path that
                                // no longer exists is ignored.
                                string filePath = sc[0];
                                if (File.Exists(filePath))
                                {
                                    FileInfo file = new FileInfo(filePath);
                                    if (!CommonUtils.IsImageFile(file.Extension))
                                    {
                                        InsertFile(file);
                                    }
                                    else
                                    {
                                        InsertImage(file.FullName, false);
                                    }
                                }
                            }
                        }
                    }
                    e.Handled = true;
                }
            }
            //处理快捷键输入，发送文件，发送截图，打开表情等
            else if (e.Key == Key.J && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                // Only Ctrl+J is recognised here. It is compared with each configured shortcut in
                // turn and the first match wins, so if two actions share Ctrl+J only the earlier
                // one in this chain runs. The event is not marked handled.
                string key = "Ctrl + J";
                if (CCAccount.Instance.SysSetting.EmotionShortcutKey.Equals(key))
                {
                    TriggerSelectEmotionAction();
                } 
                else if(key.Equals(CCAccount.Instance.SysSetting.ScreenshotsShortcutKey))
                {
                    TriggerCutScreenAction();
                }
                else if (key.Equals(CCAccount.Instance.SysSetting.SendFileShortcutKey))
                {
                    TriggerSendFileAction();
                } 
                else if (key.Equals(CCAccount.Instance.SysSetting.CyyShotcutKey))
                {
                    ControlAddFunction.Instance.WhenExcuteShowCommonInfoShortcutKey();
                } 
                else if (key.Equals(CCAccount.Instance.SysSetting.ZnfzShotcutKey))
                {
                    ControlAddFunction.Instance.WhenExcuteShowKnowledgebaseShortcutKey();
                }
                else if (key.Equals(CCAccount.Instance.SysSetting.LsxxShotcutKey))
                {
                    ControlAddFunction.Instance.WhenExcuteShowChatHistoryShortcutKey();
                }
            }
        }

        /// <summary>
        /// Shows a drop effect only for file drops; any other data gets none. Handled is left false
        /// so later handlers still see the event.
        /// </summary>
        private void richTextBoxMsgInput_DragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effects = DragDropEffects.All;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            e.Handled = false;
        }

        /// <summary>
        /// For Huddle contacts, a double-click in the input box at once sends a fixed text message
        /// without touching the typed content. For other contact types it does nothing.
        /// </summary>
        private void richTextBoxSend_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (ContactType == CCContactType.Huddle)
            {
                CCMessage messageWillSend = new CCRoomMessage();
                messageWillSend.Id = Guid.NewGuid().ToString().Replace("-", "");
                messageWillSend.Body = "请稍候！";

                if (OnSendMessage != null)
                {
                    OnSendMessage(messageWillSend);
                }
            }
        }

        /// <summary>
        /// Re-reads the settings and repeats the constructor's tooltip assignments, so the tooltips
        /// match after the user changes shortcuts.
        /// </summary>
        private void ApplicationEventRouter_OnSystemShortcutKeyChanged(object sender, EventArgs e)
        {
            this.buttonEmotion.ToolTip = string.Format("表情({0})", CCAccount.Instance.SysSetting.EmotionShortcutKey);
            this.buttonFile.ToolTip = string.Format("发送文件({0})", CCAccount.Instance.SysSetting.SendFileShortcutKey);
            this.buttonScreenShot.ToolTip = string.Format("截图({0})", CCAccount.Instance.SysSetting.ScreenshotsShortcutKey);
            if ("Enter".Equals(CCAccount.Instance.SysSetting.SendShortcutKey))
            {
                this.buttonNewLine.ToolTip = "换行(Ctrl + Enter)";
                this.ButtonSend.ToolTip = "按Enter键发送";
            }
            else
            {
                this.buttonNewLine.ToolTip = "换行(Enter)";
                this.ButtonSend.ToolTip = "按Ctrl + Enter键发送";
            }
        }
        #endregion Event Handlers
        #endregion Private Methods
    }
}
