/*
 * Builds the bubble for one received message. The constructor fills in the sender name and the
 * time, then hands the message to LoadMsg. LoadMsg sends messages without Html to the text path.
 * Otherwise it parses the Html, lower-cases its nodes and picks the file or image path from the
 * first a element's type. Text messages turn bracketed emotion keys into inline images. Image
 * messages keep a thumbnail in the receive folder, named after the message id. If that file is
 * missing and the source is http(s), it is downloaded on a background thread and shown through the
 * Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Client.Controls;
using Client.Controls.Utils;
using AlreVik.Data;
using AlreVik.Service;
using AlreVik.BusinessLogic;
using System.Windows.Threading;

namespace AlreVik.App
{
    /// <summary>
    /// ControlRecMessage.xaml 的交互逻辑
    /// </summary>
    public partial class ControlRecMessage : UserControl
    {
        /// <summary>
        /// Assigned before LoadMsg runs, because the image and file loaders read it, including its
        /// Id for the thumbnail file name.
        /// </summary>
        CCMessage _message;
        private ClientRecvTextMsg clientRecvTextMsg;
        private ClientRecvImageMsg clientRecvImageMsg;
        /// <summary>
        /// Set only by ShowImageInMsgBubble; the click handler opens this path, so it stays null
        /// until a thumbnail has been shown.
        /// </summary>
        private string imagePath;

        private ClientRecvFileMsg clientRecvFileMsg;

        /// <summary>
        /// Updated only when an image file is loaded; a pack URI changes the picture but leaves
        /// this value, and so the getter, as it was.
        /// </summary>
        private string logo = string.Empty;

        public ControlRecMessage(CCMessage msg, string xingM)
        {
            InitializeComponent();
            this.XingM = xingM;
            this.textBlockXingM.Text = xingM;
            // InvariantInfo keeps the "HH:mm:ss" output the same whatever the current culture is;
            // only the time of day is shown.
            this.textBlockTime.Text = msg.TimeStamp.ToString("HH:mm:ss",System.Globalization.DateTimeFormatInfo.InvariantInfo);
            _message = msg;
            LoadMsg(msg);
        }

        /// <summary>
        /// 获取消息对象
        /// </summary>
        public CCMessage GetMessage
        {
            get { return _message; }
        }

        public string XingM
        {
            get;
            set;
        }

        public string Logo
        {
            get { return logo; }
            set 
            {
                if (!string.IsNullOrEmpty(value))
                {
                    if (value.StartsWith("pack://application")) //系统自带的Logo头像   以Logo_方式传入
                    {
                        this.imageBrushLogo.ImageSource = new BitmapImage(new Uri(value, UriKind.Absolute));
                        return;
                    }
                    // A path that does not exist as given is retried under
                    // ProfileService.Instance.BinDir, e.g. "a.png" becomes BinDir combined with
                    // "a.png".
                    if (!File.Exists(value))
                    {
                        value = System.IO.Path.Combine(ProfileService.Instance.BinDir, value);
                    }
                    // If the file is still missing, its bytes are empty or the conversion returns
                    // null, the brush keeps its old image and logo is not changed.
                    if (File.Exists(value))
                    {
                        byte[] picBytes = CommonUtils.GetPictureData(value);
                        if (picBytes != null && picBytes.Length > 0)
                        {
                            BitmapImage bi = CommonUtils.ByteArrayToBitmapImage(picBytes);
                            if (bi != null)
                            {
                                this.imageBrushLogo.ImageSource = bi;
                                logo = value;

                            }
                        }
                    }
                }
            }
        }


        private void LoadMsg(CCMessage msg)
        {
            if (string.IsNullOrEmpty(msg.Html))
            {
                LoadMsgText(msg);
                return;
            }
            //格式：
            //<html><a type={type} href={}  targer=_blank filename=''  commandText='' commandResult='' time='' > 文本信息</a></html> 大图片 <img src={} width= height=  /> 大文件 <img src={} width= height= />
            string xmlHtml = string.Format("<html>{0}</html>", msg.Html);
            XmlDocument xmlDoc = new XmlDocument();

            xmlDoc.LoadXml(xmlHtml);

            //xmldom处理 节点全部转为小写 由于在ctalk客户端中 返回的aChat节点中 存在某些节点或属性为大写的情况  
            XmlNode xnDocClone = null;
            // The lower-cased copy is written to xnDocClone, and every later lookup ("a", "type",
            // "href", "img", "filename", "bytes") uses lower-case names against it.
            CommonUtils.XmlNodeToLower(xmlDoc.DocumentElement, ref xnDocClone, null);

            XmlNode aNode = xnDocClone.SelectSingleNode("a");
            string type = aNode.Attributes["type"].Value;
            // A type that is neither FILE nor IMAGE adds no bubble at all.
            if (type == CCApplicationMsgType.FILE)
            {
                LoadMsgFile(aNode);
                return;
            }
            if (type == CCApplicationMsgType.IMAGE)
            {
                LoadMsgImage(aNode);
                return;
            }
        }

        /// <summary>
        /// 加载文本消息
        /// </summary>
        /// <param name="msg"></param>
        private void LoadMsgText(CCMessage msg)
        {
            // Removing the previous bubble keeps a repeated call from stacking a second copy in
            // the panel.
            if (this.clientRecvTextMsg != null)
            {
                this.stackPanelContent.Children.Remove(this.clientRecvTextMsg);
            }
            this.clientRecvTextMsg = new Client.Controls.ClientRecvTextMsg();
            this.stackPanelContent.Children.Add(this.clientRecvTextMsg);

            RichTextBox rtx = new RichTextBox();
            rtx.BorderThickness = new Thickness(0);
            rtx.IsReadOnly = true;
            rtx.Margin = new Thickness(0);
            rtx.UndoLimit = 0;
            rtx.Padding = new Thickness(-5, -1, -3, -1);
            rtx.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            rtx.Background = System.Windows.Media.Brushes.Transparent;
            rtx.Document.LineHeight = 1.1;
            rtx.FontSize = 13;  //这里用13
            rtx.MaxWidth = 320;

            string textBody = msg.Body;
            // The width comes from the unchanged body, and MaxWidth 320 caps it.
            rtx.Width = CalculateTextContentMaxWidth(rtx, new string(textBody.ToCharArray()));
            // Matches a bracketed token holding at least one character that is not "]", such as
            // "[abc]".
            string pattern = "\\[[^\\]]+\\]";
            MatchCollection mcs = Regex.Matches(textBody, pattern);
            if (mcs.Count > 0)
            {
                List<string> list = new List<string>();
                // For "a[x]b[y]c[x]", the first [x] replaces both occurrences with "[]", then [y]
                // is replaced. The second [x] is already listed, so nothing is replaced, but it is
                // still added. The list becomes [x],[y],[x], matching the split pieces
                // "a","b","c","" position for position.
                foreach (Group group in mcs)
                {
                    if (!list.Contains(group.Value))
                    {
                        textBody = textBody.Replace(group.Value, "[]");
                    }
                    list.Add(group.Value);
                }
                string[] items = textBody.Split(new string[] { "[]" }, StringSplitOptions.None);
                for (int i = 0; i < items.Length; i++)
                {
                    string text = items[i];
                    // Empty pieces and pieces that are only "\r\n" are skipped, so a token at the
                    // start or end adds no blank text.
                    if (!string.IsNullOrEmpty(text) && !"\r\n".Equals(text))
                    {
                        rtx.AppendText(text);
                    }
                    // A token goes after each piece except the last, since the split yields one
                    // more piece than there are tokens.
                    if (i < list.Count)
                    {
                        //文本消息中的表情图片穿插在文本之间
                        string emotionPath = ContainerBase.GetEmotionByLanguageKey(list[i]);
                        if (!string.IsNullOrEmpty(emotionPath))
                        {
                            System.Windows.Controls.Image imgEmj = new System.Windows.Controls.Image();
                            imgEmj.Source = new BitmapImage(new Uri(emotionPath, UriKind.Absolute));
                            imgEmj.Margin = new Thickness(0, 0, 0, -2);
                            imgEmj.Width = 25;
                            imgEmj.Height = 25;

                            System.Windows.Documents.FlowDocument doc = rtx.Document;
                            // Adding the image to the last paragraph keeps it inline after the
                            // text that AppendText just put at the end of the document.
                            System.Windows.Documents.Paragraph para = doc.Blocks.LastBlock as System.Windows.Documents.Paragraph;
                            if (para != null)
                            {
                                para.Inlines.Add(imgEmj);
                            }
                            else
                            {
                                para = new System.Windows.Documents.Paragraph();
                                para.Inlines.Add(imgEmj);
                                doc.Blocks.Add(para);
                            }
                        }
                        else
                        {
                            // A key without an emotion image is put back as its original bracketed
                            // text.
                            rtx.AppendText(list[i]);
                        }
                    }
                }
            }
            else
            {
                rtx.AppendText(textBody);
            }
            // Follows this control's own Visibility.
            this.clientRecvTextMsg.Visibility = this.Visibility;
            this.clientRecvTextMsg.Child = rtx;        
        }


        /// <summary>
        /// 加载图片消息
        /// </summary>
        /// <param name="aNode"></param>
        private void LoadMsgImage(XmlNode aNode)
        {
            if (this.clientRecvImageMsg != null)
            {
                this.stackPanelContent.Children.Remove(this.clientRecvImageMsg);
            }
            this.clientRecvImageMsg = new Client.Controls.ClientRecvImageMsg();
            this.stackPanelContent.Children.Add(this.clientRecvImageMsg);
            try
            {
                this.clientRecvImageMsg.Visibility = this.Visibility;
                // The thumbnail is cached by message id; if the file already exists it is reused
                // and nothing is downloaded.
                string thumbnailPath = System.IO.Path.Combine(FileService.Myfileservice.CurrentReceiveFilesDir,
                    string.Format("{0}_thumbnail.png", _message.Id));
                string imgPath = aNode.Attributes["href"].Value;
                // srcUrl starts as href and is replaced by the img node's src when that node is
                // present; href is still kept for the bubble's Uid.
                string srcUrl = imgPath; //发送的时候经过多次版本更新 老版约定的取图片同一数据源发送的小图和大图（取的时候用缩放）

                XmlNode imgNode = aNode.SelectSingleNode("img"); //新版增加这个节点 存储小图地址    两张图
                if (imgNode != null)
                {
                    srcUrl = imgNode.Attributes["src"].Value;
                }
                if (!File.Exists(thumbnailPath))
                {
                    // When the thumbnail is missing and the source is not http or https, nothing
                    // is shown and the bubble stays empty.
                    if (IsWebUrl(srcUrl))
                    {
                            // The download runs off the UI thread. Its errors are logged inside
                            // the thread because the outer catch does not cover it. Drawing is
                            // marshalled back through Dispatcher.Invoke because the bubble belongs
                            // to the UI thread.
                            ThreadStart td = new ThreadStart(delegate()
                            {
                                try
                                {
                                    using (WebClient wc = new WebClient())
                                    {
                                        wc.DownloadFile(srcUrl, thumbnailPath);
                                    }
                                    if (File.Exists(thumbnailPath))
                                    {
                                        this.Dispatcher.Invoke(DispatcherPriority.Normal,
                                            new Action(() =>
                                            {

                                                ShowImageInMsgBubble(thumbnailPath, imgPath, srcUrl);
                                            }));
                                    }
                                }
                                catch (Exception downloadEx)
                                {
                                    FileService.WriteError(new CCException("消息记录", "加载显示收到的图片消息", downloadEx));
                                }
                            });
                            Thread thread = new Thread(td);
                            // A background thread does not keep the process alive if the app exits
                            // while a download is still running.
                            thread.IsBackground = true;
                            thread.Start();
                    }
                }
                else
                {
                    ShowImageInMsgBubble(thumbnailPath, imgPath, srcUrl);
                }
            }
            catch (Exception ex)
            {
                FileService.WriteError(new CCException("消息记录", "加载显示收到的图片消息", ex));
            }
        }

        private static bool IsWebUrl(string url)
        {
            Uri uri;
            if (string.IsNullOrEmpty(url) || !Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                return false;
            }
            // Only http and https count, so file, ftp or relative paths return false.
            return uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps;
        }

        private void ShowImageInMsgBubble(string thumbnailPath, string href, string srcUrl)
        {
            System.Drawing.Size size = ImageConvertor.GetImageSize(thumbnailPath);
            int imageHeight = size.Height;
            int imageWidth = size.Width;
            //根据图片的尺寸来调节气泡显示的大小
            if (imageWidth > 200)
            {
                imageHeight = (int)(imageHeight * (200f / imageWidth));
                imageWidth = 200;
            }
            imageHeight = imageHeight > 500 ? 500 : imageHeight;
            System.Drawing.Color rectColor = System.Drawing.Color.White;
            try
            {
                using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(thumbnailPath))
                {
                    // The pixel at (5,1) sets the bubble's side colour; an image too small for
                    // that point throws here, and white is kept.
                    rectColor = bitmap.GetPixel(5, 1);
                }
            }
            catch
            {
                //Do Nothing;
            }

            // Tag holds the thumbnail source and Uid holds href.
            this.clientRecvImageMsg.Tag = srcUrl;
            this.clientRecvImageMsg.Uid = href;
            BitmapImage imgBit = ImageConvertor.GetBitmapImage(thumbnailPath, UriKind.RelativeOrAbsolute, imageHeight, imageWidth);
            this.clientRecvImageMsg.MouseLeftButtonDown += new MouseButtonEventHandler(ClientRecvImageMsg_MouseLeftButtonDown);
            this.clientRecvImageMsg.SetLeftColor = rectColor;
            this.clientRecvImageMsg.BackGroundImage = imgBit;
            imagePath = thumbnailPath;
        }

        private void ClientRecvImageMsg_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Opens the cached thumbnail file, not the href address.
            WindowOpenPicture wpicture = new WindowOpenPicture(imagePath);
            wpicture.Owner = CommonUtils.FindParent<Window>(this);
            wpicture.Show();
        }


        /// <summary>
        /// 计算文本内容显示的最大宽度
        /// </summary>
        /// <returns></returns>
        private double CalculateTextContentMaxWidth(RichTextBox richTextBox, string textBody)
        {
            // Tokens that resolve to an emotion are measured as the fixed placeholder "[表]", and
            // tokens that do not are measured as written.
            string pattern = "\\[[^\\]]+\\]";
            MatchCollection mcs = Regex.Matches(textBody, pattern);
            if (mcs.Count > 0)
            {
                foreach (Group group in mcs)
                {
                    if (!string.IsNullOrEmpty(ContainerBase.GetEmotionByLanguageKey(group.Value)))
                    {
                        textBody = textBody.Replace(group.Value, "[表]");
                    }
                }
            }
            SizeF sizeF;
            // Measured at 14 although the box uses 13. The width is rounded up and scaled, e.g.
            // 200.3 becomes 201, then 150.75.
            using (Font font = new Font(richTextBox.FontFamily.Source,  14f))
            {
                sizeF = CommonUtils.MeasureString(textBody, font);
            }
            return Math.Ceiling(sizeF.Width) * 0.75;
        }

        /// <summary>
        /// 加载文件消息
        /// </summary>
        /// <param name="aNode"></param>
        private void LoadMsgFile(XmlNode aNode)
        {
            if (this.clientRecvFileMsg != null)
            {
                this.stackPanelContent.Children.Remove(this.clientRecvFileMsg);
            }
            this.clientRecvFileMsg = new Client.Controls.ClientRecvFileMsg();
            this.stackPanelContent.Children.Add(this.clientRecvFileMsg);


            ControlFileTransfer ctrl = new ControlFileTransfer();
            ctrl.FileChatMsgInfo = _message;
            // filename and href must be present, or reading Value throws a NullReferenceException.
            string fileName = aNode.Attributes["filename"].Value;
            ctrl.SaveAsFileAbsolutePath = aNode.Attributes["href"].Value;
            ctrl.FileName = fileName;

            // FileSize is -1 when bytes is missing or is not a valid long, e.g. "12KB".
            if (aNode.Attributes["bytes"] != null)
            {
                long fileSize;
                if (long.TryParse(aNode.Attributes["bytes"].Value, out fileSize))
                {
                    ctrl.FileSize = fileSize;
                }
                else
                {
                    ctrl.FileSize = -1;
                }
            }
            else
            {
                ctrl.FileSize = -1;
            }
            this.clientRecvFileMsg.Child = ctrl;
            // Always made Visible, unlike the text and image bubbles, which copy this control's
            // Visibility.
            this.clientRecvFileMsg.Visibility = System.Windows.Visibility.Visible;
        }
    }
}
