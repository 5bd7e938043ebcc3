/*
 * Builds and reads the XHTML fragments that carry chat messages. GetTextFromXhtml parses a
 * fragment and joins the text of its paragraphs. The image overloads emit an a element wrapping an
 * img thumbnail, each with its pixel size and byte length. The file overloads emit a bare a
 * element with a name and byte count. The local-path overloads first copy the source into
 * FileService's current receive folder under a messageId-based name, while the URL overloads strip
 * the query string before using the URL.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using AlreVik.Service;

namespace Client.Controls.Utils
{
    public class XhtmlUtil
    {
        #region 从XHTML消息中最取显示消息文本

        /// <summary>
        /// 从XHTML消息中最取显示消息文本
        /// </summary>
        /// <param name="xhtml"></param>
        /// <returns></returns>
        public static string GetTextFromXhtml(string xhtml)
        {
            // Stays empty when parsing fails, because the catch below swallows the error.
            string result = string.Empty;
            try
            {
                XmlDocument doc = new XmlDocument();
                // Wrapping in one root lets a fragment with several sibling elements parse as a
                // single document.
                doc.LoadXml(string.Format("<xhtml>{0}</xhtml>", xhtml));
                XmlNode xmlNode = doc.DocumentElement;
                // Only p elements directly under the root are read; text outside them is ignored.
                XmlNodeList xmlNodeList = xmlNode.SelectNodes("p");

                if (xmlNodeList.Count > 0)
                {
                    foreach (XmlNode node in xmlNodeList)
                    {
                        // Paragraph texts are joined with no separator, e.g.
                        // "<p>Hi</p><p>there</p>" gives "Hithere".
                        result = string.Format("{0}{1}", result, node.InnerText);
                    }
                }
            }
            catch
            {
            }
            return result;
        }

        #endregion 从XHTML消息中最取显示消息文本

        #region 生成显示在消息窗上的终端人描述图像

        /// <summary>
        /// 如果图像实际大小超过该参数值，显示时应压缩显示。
        /// </summary>
        private static int UnthumbnailImageLength = 92160;

        #endregion 生成显示在消息窗上的终端人描述图像

        #region 生成发送时的消息

        #region 生成消息图像

        #region 返回消息图像XHTML

        /// <summary>
        /// 生成图像消息的XHTML
        /// </summary>
        /// <param name="messageId"></param>
        /// <param name="originalFilePath"></param>
        /// <returns></returns>
        public static string CreateChatMessageImageXhtml(string messageId, string originalFilePath,
            bool isScreenShot)
        {
            // Supplies the source's name and byte length, which the link reports for the full
            // image.
            System.IO.FileInfo f = new System.IO.FileInfo(originalFilePath);
            string originalAddress = string.Empty;
            string thumbnailAddress = string.Empty;
            string xml = string.Empty;

            // Saved as <messageId>_original.png, overwriting any earlier file; href points at this
            // copy, not the source.
            originalAddress = System.IO.Path.Combine(FileService.Myfileservice.CurrentReceiveFilesDir, string.Format("{0}_original.png", messageId));
            System.IO.File.Copy(originalFilePath, originalAddress, true);

            // The image is disposed right after reading its size, so GDI+ no longer holds the
            // source file open for the copy and delete that follow.
            System.Drawing.Image img = System.Drawing.Image.FromFile(originalFilePath);
            int width = img.Width;
            int height = img.Height;
            img.Dispose();

            thumbnailAddress = System.IO.Path.Combine(FileService.Myfileservice.CurrentReceiveFilesDir, string.Format("{0}_thumbnail.png", messageId));

            // Files of at most 92160 bytes are copied unchanged as their own thumbnail; only
            // larger ones are scaled.
            if (f.Length > UnthumbnailImageLength)
            {
                int newWidth;
                int newHeight;
                // The longer side decides: above 1280 it is clamped to 1280 and the other side
                // keeps the ratio, else both shrink to 24%; 2560x1440 gives 1280x720, 1000x800
                // gives 240x192.
                if (width >= height)
                {
                    if (width > 1280)
                    {
                        newWidth = 1280;
                        newHeight = (int)(height * ((float)newWidth / (float)width));
                    }
                    else
                    {
                        newWidth = (int)(width * 0.24f);
                        newHeight = (int)(height * 0.24f);
                    }
                    ImageConvertor.MakeThumbnail(originalAddress, thumbnailAddress, newWidth, newHeight, ThumbnailMode.HW);
                }
                else
                {
                    // Same rule with height as the longer side, e.g. 1000x2560 gives 500x1280.
                    if (height > 1280)
                    {
                        newHeight = 1280;
                        newWidth = (int)(width * ((float)newHeight / (float)height));
                    }
                    else
                    {
                        newHeight = (int)(height * 0.24f);
                        newWidth = (int)(width * 0.24f);
                    }
                    ImageConvertor.MakeThumbnail(originalAddress, thumbnailAddress, newWidth, newHeight, ThumbnailMode.HW);
                }
            }
            else
            {
                System.IO.File.Copy(originalFilePath, thumbnailAddress, true);
            }

            // The img attributes are read back from the written thumbnail, so they show what was
            // actually produced.
            System.Windows.Media.Imaging.BitmapImage bi = ImageConvertor.GetBitmapImage(thumbnailAddress, UriKind.Absolute);
            // The link carries the original copy's path and size; the nested img carries the
            // thumbnail's. Only the file name is XML-escaped.
            xml = string.Format("<a href=\"{0}\" filename = \"{1}\" type=\"image/png\" width=\"{2}\" height=\"{3}\" bytes=\"{4}\"><img src=\"{5}\" type=\"image/png\" width=\"{6}\" height=\"{7}\" bytes=\"{8}\" /></a>", originalAddress, UtilsLib.EscapingXmlSpecialChar(f.Name), width, height, f.Length, thumbnailAddress,
                bi.PixelWidth, bi.PixelHeight, new System.IO.FileInfo(thumbnailAddress).Length);
            // Screenshot sources are removed once copied; a failed delete is ignored since the
            // markup refers only to the copies.
            if (isScreenShot)
            {
                try
                {
                    System.IO.File.Delete(originalFilePath);
                }
                catch
                {
                }
            }
            return xml;
        }
        /// <summary>
        /// 生成图像消息的XHTML
        /// </summary>
        /// <param name="messageId"></param>
        /// <param name="fileName"></param>
        /// <param name="fileUrl"></param>
        /// <returns></returns>
        public static string CreateChatMessageImageXhtml(string messageId, string fileName, string fileUrl)
        {
            // Everything from the first '?' on is dropped, so href and src hold the bare URL.
            if (fileUrl.IndexOf("?") > 0)
            {
                fileUrl = fileUrl.Substring(0, fileUrl.IndexOf("?"));
            }
            System.IO.FileInfo f = new System.IO.FileInfo(fileName);
            string xml = string.Empty;

            // fileName must be a readable local image; its size fills both the link and the img
            // attributes.
            System.Drawing.Image img = System.Drawing.Image.FromFile(fileName);
            int width = img.Width;
            int height = img.Height;
            img.Dispose();

            // Here the filename attribute gets the whole escaped fileName string, not just the
            // name part.
            xml = string.Format("<a href=\"{0}\" filename = \"{1}\" type=\"image/png\" width=\"{2}\" height=\"{3}\" bytes=\"{4}\"><img src=\"{5}\" type=\"image/png\" width=\"{6}\" height=\"{7}\" bytes=\"{8}\" /></a>", fileUrl, UtilsLib.EscapingXmlSpecialChar(fileName), width, height, f.Length, fileUrl,
                width, height, f.Length);
            try
            {
                // The local file is removed after the markup is built; delete errors are ignored.
                System.IO.File.Delete(fileName);
            }
            catch
            {
            }

            return xml;
        }

        #endregion 返回消息图像XHTML

        #endregion 生成消息图像

        #region 生成消息文件

        /// <summary>
        /// 生成文件消息的XHTML
        /// </summary>
        /// <param name="messageId"></param>
        /// <param name="file"></param>
        /// <returns></returns>
        public static string CreateChatMessageFileXhtml(string messageId, System.IO.FileInfo file)
        {
            string xml = string.Empty;

            string filename = file.Name;
            string urlAddress = string.Empty;
            // Named messageId plus the source extension, e.g. "m1" and report.pdf give m1.pdf,
            // overwriting any existing file.
            urlAddress = System.IO.Path.Combine(FileService.Myfileservice.CurrentReceiveFilesDir, string.Format("{0}{1}", messageId, file.Extension));
            file.CopyTo(urlAddress, true);//拷贝到接收文件夹

            // Attributes are single-quoted; filename keeps the source's own name and bytes its
            // length.
            xml = string.Format("<a href = '{0}'  type = '{1}'  filename = '{2}'  bytes = '{3}'></a>", urlAddress, "application/file", UtilsLib.EscapingXmlSpecialChar(filename), file.Length);

            return xml;
        }

        /// <summary>
        /// 生成文件消息的XHTML
        /// </summary>
        /// <param name="messageId"></param>
        /// <param name="text"></param>
        /// <param name="fileUrl"></param>
        /// <returns></returns>
        public static string CreateChatMessageFileXhtml(string messageId, string text, string fileUrl)
        {
            string xml = string.Empty;

            // Stays -1 whenever the query holds no usable size.
            long fileSize = -1;
            string fileType = string.Empty;
            if (fileUrl.IndexOf("?") > 0)
            {
                string info = fileUrl.Substring(fileUrl.IndexOf("?") + 1);
                if (info.IndexOf("filesize=") > -1 && info.IndexOf("byte&") > 0)
                {
                    // Takes the text between "filesize=" and the first "byte&", e.g.
                    // "filesize=2048byte&filetype=pdf" gives "2048".
                    string sSize = info.Substring(info.IndexOf("filesize=") + 9, info.IndexOf("byte&") - info.IndexOf("filesize=") - 9);
                    // A failed TryParse sets the out value to 0, so -1 is restored here.
                    if (!long.TryParse(sSize, out fileSize))
                    {
                        fileSize = -1;
                    }

                }
                if (info.IndexOf("filetype=") > -1)
                {
                    // Everything after "filetype=" to the end of the query is taken.
                    fileType = info.Substring(info.IndexOf("filetype=") + 9);
                }
                // The query is cut off only after its values have been read from it.
                fileUrl = fileUrl.Substring(0, fileUrl.IndexOf("?"));
            }
            xml = string.Format("<a href = '{0}'  type = '{1}'  filename = '{2}'  bytes = '{3}'></a>", fileUrl, "application/file", UtilsLib.EscapingXmlSpecialChar(text), fileSize);

            return xml;
        }

        #endregion 生成消息文件

        #endregion 生成发送时的消息
    }
}
