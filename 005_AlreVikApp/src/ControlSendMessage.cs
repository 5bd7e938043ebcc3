/*
 * Shows one sent chat message as a bubble, with its timestamp and, while sending, a loading
 * animation. LoadMsg picks the content view: plain text with inline emoticon images when Html is
 * empty, otherwise a file-transfer control or an image thumbnail. The choice comes from the type
 * attribute of an "a" element parsed out of the HTML. An image thumbnail that is not cached yet is
 * downloaded on a background thread, then shown on the UI thread through the Dispatcher. When the
 * send finishes, the owner calls WhenReceiveSendResult, which removes the animation and shows or
 * hides the failure icon.
 */
using AlreVik.Data;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Xml;
using System.Threading;
using System.IO;
using AlreVik.Service;
using Client.Controls;
using Client.Controls.Utils;

namespace AlreVik.App
{
    /// <summary>
    /// ControlSendMessage.xaml 的交互逻辑
    /// </summary>
    public partial class ControlSendMessage : UserControl
    {
        private CCMessage _message;
        /// <summary>
        /// Non-null only while the sending animation is in gridBody; WhenReceiveSendResult stops
        /// it, removes it and resets this to null.
        /// </summary>
        private CSLoading _csLoading;
        private Client.Controls.ClientSendImageMsg clientSendImageMsg;
        private Client.Controls.ClientSendTextMsg clientSendTextMsg;
        /// <summary>
        /// Set by ShowImageInMsgBubble to the cached thumbnail file and opened by the image click
        /// handler.
        /// </summary>
        private string imagePath;
        private Client.Controls.ClientSendFileMsg clientSendFileMsg;

        public ControlSendMessage(CCMessage roomMsg)
        {
            InitializeComponent();

            _message = roomMsg;

            // The invariant culture keeps the time format the same whatever the user's locale.
            textBlockTime.Text = roomMsg.TimeStamp.ToString("HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
            LoadMsg(roomMsg);

            // The animation is shown only for messages built while still sending; others go
            // straight to their final look.
            if (_message.Status == CCMessageStatus.SENDING)
            {
                ShowSendingAnimation();
            }
        }

        public CCMessage GetMessage
        {
            get
            {
                return _message;
            }
        }

        /// <summary>
        /// 处理发送消息结果的发来的通知
        /// </summary>
        /// <param name="sendResult"></param>
        public void WhenReceiveSendResult(bool sendResult)
        {
            // Works on every call: a second result finds _csLoading already null and only updates
            // the failure icon.
            if (null != _csLoading)
            {
                _csLoading.Stop();
                gridBody.Children.Remove(_csLoading);
                _csLoading = null;
            }

            if (sendResult)
            {
                if (imageSendFaild.Visibility == Visibility.Visible)
                {
                    imageSendFaild.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                if (imageSendFaild.Visibility == Visibility.Collapsed)
                {
                    imageSendFaild.Visibility = Visibility.Visible;
                }
            }
        }

        private void ShowSendingAnimation()
        {
            _csLoading = new CSLoading();
            _csLoading.VerticalAlignment = VerticalAlignment.Center;
            Grid.SetColumn(_csLoading, 0);
            Grid.SetRow(_csLoading, 1);
            gridBody.Children.Add(_csLoading);
            _csLoading.Margin = new Thickness(0, 0, 2, 0);
            _csLoading.Start();
        }


        private void LoadMsg(CCMessage msg)
        {
            // A message with no Html is treated as plain text with emoticon tokens.
            if (string.IsNullOrEmpty(msg.Html))
            {
                LoadMsgText(msg);
            }
            else
            {
                // The HTML is wrapped in one root element so a fragment with several top-level
                // nodes can still be loaded as an XmlDocument.
                string xmlText = string.Format("<html>{0}</html>", msg.Html);
                XmlDocument xml = new XmlDocument();
                // With no resolver, LoadXml does not fetch external DTDs or entities named in the
                // markup.
                xml.XmlResolver = null;
                xml.LoadXml(xmlText);
                XmlNode xdoc = null;
                CommonUtils.XmlNodeToLower(xml.DocumentElement, ref xdoc, null);

                // The type attribute of the "a" child of the node from XmlNodeToLower chooses the
                // view; a type that is neither FILE nor IMAGE adds no content.
                XmlNode xnode = xdoc.SelectSingleNode("a");
                string type = xnode.Attributes["type"].Value;
                if (type == CCApplicationMsgType.FILE)
                {
                    LoadMsgFile(xnode);
                }
                else if (type == CCApplicationMsgType.IMAGE)
                {
                    LoadMsgImage(xnode);
                }
            }
        }

        private void LoadMsgImage(XmlNode aNode)
        {
            // Removing the earlier bubble first keeps a repeated load from stacking two image
            // controls in the panel.
            if (null != clientSendImageMsg)
            {
                stackPanelContent.Children.Remove(clientSendImageMsg);
            }
            clientSendImageMsg = new ClientSendImageMsg();
            stackPanelContent.Children.Add(clientSendImageMsg);
            try
            {
                clientSendImageMsg.Visibility = this.Visibility;
                // The thumbnail is cached per message Id in the receive-files folder, so a message
                // already shown reuses the file instead of downloading it again.
                string thumbnailPath = System.IO.Path.Combine(FileService.Myfileservice.CurrentReceiveFilesDir, string.Format(@"{0}_thumbnail.png", _message.Id));
                string href = aNode.Attributes["href"].Value;
                // The img src is used when there is one; otherwise the link href is used as the
                // image source.
                string srcUrl = href;

                XmlNode img = aNode.SelectSingleNode("img");
                if (null != img)
                {
                    srcUrl = img.Attributes["src"].Value;
                }

                if (!File.Exists(thumbnailPath))
                {
                    if (!string.IsNullOrEmpty(srcUrl))
                    {
                        // The download runs on a background thread so the UI does not block, and
                        // the thread does not keep the process alive on exit.
                        ThreadStart ts = delegate()
                        {
                            try
                            {
                                using (WebClient wcDownload = new WebClient())
                                {
                                    wcDownload.DownloadFile(srcUrl, thumbnailPath);
                                }

                                if (File.Exists(thumbnailPath))
                                {
                                    // WPF controls may only be changed on their own thread, so the
                                    // display step is marshalled back through the Dispatcher.
                                    Dispatcher.Invoke(DispatcherPriority.Normal,
                                        new Action(() =>
                                    {
                                        ShowImageInMsgBubble(thumbnailPath, href, srcUrl);
                                    }));
                                }
                            }
                            catch (Exception downloadEx)
                            {
                                // Download failures are only logged, so the bubble stays without
                                // an image.
                                FileService.WriteError(new CCException("消息记录", "加载显示发出的图片消息", downloadEx));
                            }
                        };

                        new Thread(ts)
                        {
                            IsBackground = true
                        }.Start();
                    }
                }
                else
                {
                    ShowImageInMsgBubble(thumbnailPath, href, srcUrl);
                }
            }
            catch (Exception ex)
            {
                FileService.WriteError(new CCException("消息记录", "加载显示发出的图片消息", ex));
            }
        }

        private void ShowImageInMsgBubble(string thumbnailPath, string href, string srcUrl)
        {
            // The width is capped at 200 while keeping the ratio, then the height is capped at 500
            // by itself. For example, 400×300 becomes 200×150, but 100×800 becomes 100×500, which
            // is no longer in proportion.
            System.Drawing.Size size = ImageConvertor.GetImageSize(thumbnailPath);
            int imageheight = size.Height; int imagewidth = size.Width;
            if (imagewidth > 200)
            {
                imageheight = (int)(imageheight * (200f / imagewidth));
                imagewidth = 200;
            }

            imageheight = imageheight > 500 ? 500 : imageheight;

            var bi = ImageConvertor.GetBitmapImage(thumbnailPath,
                UriKind.RelativeOrAbsolute, imageheight, imagewidth);

            System.Drawing.Color color = System.Drawing.Color.White;
            try
            {
                using (System.Drawing.Bitmap b = new System.Drawing.Bitmap(thumbnailPath))
                {
                    // The colour is sampled 15 pixels in from the right edge of the file's image, on
                    // row 1. If the read fails, for example on a small image, the colour stays white.
                    color = b.GetPixel(b.Width - 15, 1);
                }
            }
            catch { }

            // A new handler is added each time a thumbnail is shown on this control.
            clientSendImageMsg.MouseLeftButtonDown += new MouseButtonEventHandler(ClientSendImageMsg_MouseLeftButtonDown);
            clientSendImageMsg.SetRightColor = color;
            clientSendImageMsg.BackGroundImage = bi;
            imagePath = thumbnailPath; 
        }

        void ClientSendImageMsg_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // imagePath is set only after the thumbnail has been shown, so the viewer always opens
            // the cached local file.
            WindowOpenPicture wop = new WindowOpenPicture(imagePath);
 
            wop.Show();
        }
        private void LoadMsgFile(XmlNode aNode)
        {
            if (null != clientSendFileMsg)
            {
                stackPanelContent.Children.Remove(clientSendFileMsg);
            }
            clientSendFileMsg = new ClientSendFileMsg();
            stackPanelContent.Children.Add(clientSendFileMsg);

            ControlFileTransfer fileTransfer = new ControlFileTransfer();
            fileTransfer.FileChatMsgInfo = _message;
            string fileName = aNode.Attributes["filename"].Value;
            fileTransfer.SaveAsFileAbsolutePath = aNode.Attributes["href"].Value;
            fileTransfer.FileName = fileName;
            // FileSize is set to -1 when the bytes attribute is missing or is not a valid long.
            if (null != aNode.Attributes["bytes"])
            {
                long size = 0;
                if (long.TryParse(aNode.Attributes["bytes"].Value, out size))
                {
                    fileTransfer.FileSize = size;
                }
                else
                {
                    fileTransfer.FileSize = -1;
                }
            }
            else
            {
                fileTransfer.FileSize = -1;
            }
            this.clientSendFileMsg.Child = fileTransfer;
            clientSendFileMsg.Visibility = Visibility.Visible;
        }

        private void LoadMsgText(CCMessage msg)
        {
            if (null != clientSendTextMsg)
            {
                stackPanelContent.Children.Remove(clientSendTextMsg);
            }
            clientSendTextMsg = new ClientSendTextMsg();
            stackPanelContent.Children.Add(clientSendTextMsg);

            // 设置聊天气泡中的文本内容
            RichTextBox richTextBox = new RichTextBox();
            richTextBox.BorderThickness = new Thickness(0);
            richTextBox.IsReadOnly = true;
            richTextBox.Margin = new Thickness(0);
            richTextBox.UndoLimit = 0;
            richTextBox.Padding = new Thickness(-5, -1, -3, -1);
            richTextBox.VerticalAlignment = VerticalAlignment.Center;
            richTextBox.Background = Brushes.Transparent;
            richTextBox.Document.LineHeight = 1.1;
            richTextBox.FontFamily = new FontFamily("Microsoft YaHei");
            richTextBox.FontSize = 14;
            richTextBox.MaxWidth = 400;
            richTextBox.IsTabStop = false;
            richTextBox.IsUndoEnabled = false;

            string body = msg.Body;
            // The width is computed from the raw body, before emoticon tokens are swapped for
            // images; MaxWidth 400 still caps it.
            richTextBox.Width = this.CalculateTextContentMaxWidth(richTextBox, (new string(body.ToCharArray())));

            // Matches bracketed tokens such as "[smile]": one or more non-']' characters between
            // brackets.
            string pattern = @"\[[^\]]+\]";
            MatchCollection matches = Regex.Matches(body, pattern);
            if (matches.Count > 0)
            {
                List<string> keys = new List<string>();
                // keys records every match in order, including repeats, but each distinct token is
                // replaced only once because Replace changes all its occurrences. After that, each
                // "[]" in body lines up with keys at the same index.
                foreach (Group group in matches)
                {
                    if (!keys.Contains(group.Value))
                    {
                        body = body.Replace(group.Value, "[]");
                    }

                    keys.Add(group.Value);
                }

                // Splitting on "[]" puts segment i before token i. For example, "hi[a]yo[b]"
                // splits into "hi", "yo" and "", with keys "[a]" and "[b]".
                string[] segments = body.Split(new string[] { "[]" }, StringSplitOptions.None);
                if (null != segments)
                {
                    for (int i = 0; i < segments.Length; i++)
                    {
                        string str = segments[i];
                        // A segment that is only a line break is skipped, so no extra empty line
                        // is added around an emoticon.
                        if (!string.IsNullOrEmpty(str) && !"\r\n".Equals(str))
                        {
                            richTextBox.AppendText(str);
                        }

                        // The last segment has no token after it, so the index check stops there.
                        if (i < keys.Count)
                        {
                            string emotionPath = ContainerBase.GetEmotionByLanguageKey(keys[i]);
                            if (!string.IsNullOrEmpty(emotionPath))
                            {
                                Image image = new Image();
                                // The path from GetEmotionByLanguageKey is taken as an absolute
                                // URI.
                                image.Source = new BitmapImage(new Uri(emotionPath, UriKind.Absolute));

                                image.Margin = new Thickness(0, 0, 0, -2);
                                image.Width = 25;
                                image.Height = 25;

                                FlowDocument document = richTextBox.Document;
                                // The image goes into the last paragraph, which AppendText has
                                // filled, so it stays on the same line as the text before it.
                                Paragraph para = document.Blocks.LastBlock as Paragraph;
                                if (null != para)
                                {
                                    para.Inlines.Add(image);
                                }
                                else
                                {
                                    para = new Paragraph();
                                    para.Inlines.Add(image);
                                    document.Blocks.Add(para);
                                }
                            }
                            else
                            {
                                // A bracketed token with no matching emoticon is shown as its
                                // original text.
                                richTextBox.AppendText(keys[i]);
                            }
                        }
                    }
                }
            }
            else
            {
                richTextBox.AppendText(body);
            }

            clientSendTextMsg.Visibility = this.Visibility;
            clientSendTextMsg.Child = richTextBox;
        }

        /// <summary>
        /// Estimates the text width: each known emoticon token is measured as "[表]", and the text
        /// is measured with System.Drawing at size 14 in the box's font family.
        /// </summary>
        private double CalculateTextContentMaxWidth(RichTextBox richTextBox, string textBody)
        {
            // 如果出现表情则使用[表]字符进行计算

            string pattern = @"\[[^\]]+\]";
            MatchCollection matches = Regex.Matches(textBody, pattern);
            if (matches.Count > 0)
            {
                foreach (Group group in matches)
                {
                    if (!string.IsNullOrEmpty(ContainerBase.GetEmotionByLanguageKey(group.Value)))
                    {
                        textBody = textBody.Replace(group.Value, "[表]");
                    }
                }
            }

            System.Drawing.SizeF sizeF;
            using (System.Drawing.Font font = new System.Drawing.Font(richTextBox.FontFamily.Source, 14f))
            {
                sizeF = Client.Controls.Utils.CommonUtils.MeasureString(textBody, font);
            }
            // The measured width is rounded up and scaled by 0.75; for example, 101.2 becomes 102,
            // which gives 76.5.
            return Math.Ceiling(sizeF.Width) * 0.75;
        }
    }
}
