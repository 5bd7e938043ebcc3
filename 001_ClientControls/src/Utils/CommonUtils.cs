/*
 * Static helpers for a WPF client that walk the visual tree, convert images to and from byte
 * arrays, measure text with GDI+, clear event handlers by reflection, format timestamps for three
 * language codes, pick file icons, place pop-up windows, checksum files and copy XML with
 * lowercased names. The methods don't call each other and keep no state between calls, except one
 * GDI+ Graphics object made once in the static constructor and shared by every MeasureString call
 * under a lock. Most file and image helpers swallow exceptions and return null, while GetCRC lets
 * them reach the caller.
 */
using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Reflection;
using System.Drawing;
using AlreVik.Data;
using System.Windows.Threading;
using System.Globalization;

namespace Client.Controls.Utils
{
    public class CommonUtils
    {
        # region 静态方法

        /// <summary>
        /// Shared by all threads; MeasureString locks on this object because a GDI+ Graphics can't
        /// be used from two threads at once.
        /// </summary>
        private static System.Drawing.Graphics GraphicsMeasureString;
        static CommonUtils()
        {
            // The WinForms control is created only to get a Graphics from it; it is never shown or
            // kept.
            System.Windows.Forms.Control control = new System.Windows.Forms.Control();
            GraphicsMeasureString = control.CreateGraphics();
            // Pixel units make MeasureString return sizes in pixels rather than the device's
            // default page unit.
            GraphicsMeasureString.PageUnit = GraphicsUnit.Pixel;
            GraphicsMeasureString.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
        }
        /// <summary>
        /// 查找可视的子树控件
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="root"></param>
        /// <returns></returns>
        public static T FindChild<T>(DependencyObject root) where T : DependencyObject
        {
            // A null root gives null instead of an exception from VisualTreeHelper.
            if (root == null)
            { return null; }
            T retchild = null;
            // Depth-first: a non-matching child's whole subtree is searched before its next
            // sibling. If a root's first child is a Border holding a TextBox and its second child
            // is a TextBox, FindChild<TextBox> returns the one inside the Border.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(root); i++)
            {
                var child = VisualTreeHelper.GetChild(root, i);
                T tchild = child as T;
                if (tchild == null)
                {
                    retchild = FindChild<T>(child);
                    if (retchild != null)
                    { break; }
                }
                else
                {
                    retchild = tchild;
                    break;
                }
            }
            // Null when no descendant of type T exists; the root itself is never tested.
            return retchild;
        }
        /// <summary>
        /// 查找可视树中的父辈对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="d"></param>
        /// <returns></returns>
        public static T FindParent<T>(DependencyObject d) where T : DependencyObject
        {
            // The search starts at d's parent, so d is never returned even when it is already a T.
            DependencyObject parent = d;
            while (parent != null)
            {
                parent = VisualTreeHelper.GetParent(parent);
                if (parent != null && parent is T)
                {
                    return parent as T;
                }
            }
            // The loop only ends here once parent is null, so this always returns null when no
            // ancestor matches.
            return parent as T;
        }
        /// <summary>
        /// 从文件获取图片的字节数组
        /// </summary>
        /// <param name="imagepath">图片路径</param>
        /// <returns>item</returns>
        public static byte[] GetPictureData(string imagepath)
        {
            byte[] data = null;
            try
            {
                // FileShare.ReadWrite lets the file be read while another process still has it
                // open for writing.
                FileStream fs = new FileStream(imagepath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                data = new byte[fs.Length];
                fs.Read(data, 0, data.Length);
                fs.Close();
            }
            catch (Exception) 
            {
            }

            // Null when the path is missing or can't be opened, because the empty catch hides the
            // error.
            return data;
        }
        /// <summary>
        /// 字节数组转换成BitmapImage
        /// </summary>
        /// <param name="byteArray"></param>
        /// <returns></returns>
        public static BitmapImage ByteArrayToBitmapImage(byte[] byteArray)
        {
            BitmapImage bmp = null;
           
            try
            {
                // A null array makes the MemoryStream constructor throw, which the catch turns
                // into a null result.
                using (MemoryStream stream = new MemoryStream(byteArray))
                {
                    bmp = new BitmapImage();
                    bmp.BeginInit();
                    // OnLoad decodes the whole image inside EndInit, so the stream can be disposed
                    // when the using block ends and the bitmap stays usable.
                    bmp.CacheOption = BitmapCacheOption.OnLoad;
                    bmp.StreamSource = stream;
                    bmp.EndInit();
                }
            }
            catch 
            {
                bmp = null;
            }

            return bmp;
        }
        /// <summary>
        /// BitmapImage转换字节数组
        /// </summary>
        /// <param name="bmp"></param>
        /// <returns></returns>
        public static byte[] BitmapImageToByteArray(BitmapImage bmp)
        {
            // Null is returned when bmp is null, has no StreamSource, has an empty stream, or
            // reading throws.
            byte[] byteArray = null;

            try
            {
                Stream stream = bmp.StreamSource;
                if (stream != null && stream.Length > 0)
                {
                    //Position设置为0;否则从数据流中读入Byte数组时会出错   
                    stream.Position = 0;
                    // The reader leaves the image's source stream open, so the image can be read again.
                    using (BinaryReader br = new BinaryReader(stream, System.Text.Encoding.UTF8, true))
                        byteArray = br.ReadBytes((int)stream.Length);
                }
            }
            catch 
            {
            }

            return byteArray;

        }
        /// <summary>
        /// 测量文本，获取文本长宽
        /// </summary>
        /// <param name="content">要测量的文本</param>
        /// <param name="font">文本字体</param>
        /// <returns></returns>
        public static SizeF MeasureString(string content, Font font)
        {
            // Every caller is serialised on the one shared Graphics.
            lock (GraphicsMeasureString)
            {
                StringFormat format = new StringFormat();
                // Without this flag GDI+ ignores trailing spaces, so "ab " would measure the same
                // width as "ab".
                format.FormatFlags = StringFormatFlags.MeasureTrailingSpaces;
                // The 10000 is a layout width in pixels: text wider than that wraps, and the
                // height grows instead.
                SizeF size = GraphicsMeasureString.MeasureString(content, font
                    , 10000, format);
                format.Dispose();
                return size;
            }
        }
        /// <summary>
        /// 清除对象某事件的所有注册事件
        /// </summary>
        /// <param name="objectHasEvents">对象实例</param>
        /// <param name="eventName">事件名称</param>
        public static void ClearAllEvents(object objectHasEvents, string eventName)
        {
            // A null object is ignored; no exception is raised.
            if (objectHasEvents == null)
            { return; }
            try
            {
                // Only instance events are looked up; static events with this name are not found,
                // and the method does nothing for them.
                EventInfo eInfo = objectHasEvents.GetType().GetEvent(eventName,
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (eInfo != null)
                {
                    // This finds a field only for field-like events, which keep their delegate in
                    // a private field of the same name on the declaring type. Events with custom
                    // add/remove accessors have no such field, so their handlers are left in
                    // place.
                    FieldInfo fInfo = eInfo.DeclaringType.GetField(eventName,
                        BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (fInfo != null)
                    {
                        // Setting the backing delegate to null drops every subscribed handler at
                        // once.
                        fInfo.SetValue(objectHasEvents, null);
                    }
                }
            }
            catch 
            {
            }
        }
        /// <summary>
        /// 将时间戳转换成多语言发布字符串
        /// </summary>
        /// <param name="timeStamp">要转换的的时间戳</param>
        /// <param name="languageType">语言包类型</param>
        /// <returns>返回一个与语言相匹配的字符串</returns>
        public static string CreateTimeStampStrWithLanguage(DateTime timeStamp
            , DateTime comparedToTime
            , CCLanguageType languageType)
        {
            string timeStampStr = string.Empty;
            // Days are compared as "yyyyMMdd" text, so only the calendar day counts; 23:59 and
            // 00:01 on the same day both take this branch and show "23:59" and "0:01".
            if (timeStamp.ToString("yyyyMMdd").Equals(comparedToTime.ToString("yyyyMMdd")))
            {
                timeStampStr = timeStamp.ToString("H:mm");
            }
            else if (timeStamp.ToString("yyyyMMdd").Equals(comparedToTime.AddDays(-1).ToString("yyyyMMdd")))
            {
                // For a language value other than these three, this branch and the ones below
                // leave the result as an empty string.
                if (languageType == CCLanguageType.zh_CN)
                {
                    timeStampStr = "昨天";
                }
                else if (languageType == CCLanguageType.zh_TW)
                {
                    timeStampStr = "昨天";
                }
                else if (languageType == CCLanguageType.en_US)
                {
                    timeStampStr = "yestoday";
                }
            }
            else if (timeStamp.ToString("yyyyMMdd") == comparedToTime.AddDays(-2).ToString("yyyyMMdd"))
            {
                if (languageType == CCLanguageType.zh_CN)
                {
                    timeStampStr = "前天";
                }
                else if (languageType == CCLanguageType.zh_TW)
                {
                    timeStampStr = "前天";
                }
                else if (languageType == CCLanguageType.en_US)
                {

                    // For en_US the day before yesterday is shown as a date, not a word, in the
                    // same day/month order used below.
                    if (timeStamp.Year == comparedToTime.Year)
                    {
                        timeStampStr = string.Format("{0}/{1}", timeStamp.Day, timeStamp.Month);
                    }
                    else
                    {
                        timeStampStr = string.Format("{0}/{1}/{2}", timeStamp.Day, timeStamp.Month, timeStamp.Year);
                    }
                }
            }
            else
            {
                // Older stamps show month and day when the year matches: Month=3 and Day=5 give
                // "3月5日" for Chinese and "5/3" for en_US. A different year adds it: "Year-3-5" or
                // "5/3/Year".
                if (timeStamp.Year == comparedToTime.Year)
                {
                    if (languageType == CCLanguageType.zh_CN)
                    {
                        timeStampStr = string.Format("{0}月{1}日", timeStamp.Month, timeStamp.Day);
                    }
                    else if (languageType == CCLanguageType.zh_TW)
                    {
                        timeStampStr = string.Format("{0}月{1}日", timeStamp.Month, timeStamp.Day);
                    }
                    else if (languageType == CCLanguageType.en_US)
                    {
                        timeStampStr = string.Format("{0}/{1}", timeStamp.Day, timeStamp.Month);
                    }
                }
                else
                {
                    if (languageType == CCLanguageType.zh_CN)
                    {
                        timeStampStr = string.Format("{0}-{1}-{2}", timeStamp.Year, timeStamp.Month, timeStamp.Day);
                    }
                    else if (languageType == CCLanguageType.zh_TW)
                    {
                        timeStampStr = string.Format("{0}-{1}-{2}", timeStamp.Year, timeStamp.Month, timeStamp.Day);
                    }
                    else if (languageType == CCLanguageType.en_US)
                    {
                        timeStampStr = string.Format("{0}/{1}/{2}", timeStamp.Day, timeStamp.Month, timeStamp.Year);
                    }
                }
            }

            return timeStampStr;
        }
        /// <summary>
        /// 将时间戳转换成多语言发布字符串
        /// </summary>
        /// <param name="timeStamp">要转换的的时间戳</param>
        /// <param name="languageType">语言包类型</param>
        /// <returns>返回一个与语言相匹配的字符串</returns>
        public static string CreateTimeStrInChatRecordWithLanguage(DateTime timeStamp
            , DateTime comparedToTime
            , CCLanguageType languageType)
        {
            string timeStampStr = string.Empty;

            // Same-day test is done on Year, Month and Day fields directly; the branches below
            // compare formatted day strings as in CreateTimeStampStrWithLanguage.
            if (timeStamp.Year == comparedToTime.Year && timeStamp.Month == comparedToTime.Month && timeStamp.Day == comparedToTime.Day)
            {
                // InvariantInfo keeps the ":" separator fixed whatever the current culture, so
                // 9:05 always prints as "9:05".
                timeStampStr = timeStamp.ToString("H:mm", System.Globalization.DateTimeFormatInfo.InvariantInfo); //应产品要求显示时间格式：小时：分钟
            }
            else if (timeStamp.ToString("yyyyMMdd").Equals(comparedToTime.AddDays(-1).ToString("yyyyMMdd")))
            {
                if (languageType == CCLanguageType.zh_CN)
                {
                    timeStampStr = string.Format("昨天 {0}", timeStamp.ToString("H:mm", System.Globalization.DateTimeFormatInfo.InvariantInfo));
                }
                else if (languageType == CCLanguageType.zh_TW)
                {
                    timeStampStr = string.Format("昨天 {0}", timeStamp.ToString("H:mm", System.Globalization.DateTimeFormatInfo.InvariantInfo));
                }
                else if (languageType == CCLanguageType.en_US)
                {
                    timeStampStr = string.Format("yestoday {0}", timeStamp.ToString("H:mm", System.Globalization.DateTimeFormatInfo.InvariantInfo));
                }
            }
            else if (timeStamp.ToString("yyyyMMdd").Equals(comparedToTime.AddDays(-2).ToString("yyyyMMdd")))
            {
                if (languageType == CCLanguageType.zh_CN)
                {
                    timeStampStr = string.Format("前天 {0}",timeStamp.ToString("H:mm", System.Globalization.DateTimeFormatInfo.InvariantInfo));
                }
                else if (languageType == CCLanguageType.zh_TW)
                {
                    timeStampStr = string.Format("前天 {0}",timeStamp.ToString("H:mm", System.Globalization.DateTimeFormatInfo.InvariantInfo));
                }
                else if (languageType == CCLanguageType.en_US)
                {
                    // Yesterday and the day before get a word prefix plus the time, e.g. "昨天
                    // 9:05"; unknown language values leave the string empty.
                    timeStampStr = string.Format("beforeyestoday {0}", timeStamp.ToString("H:mm", System.Globalization.DateTimeFormatInfo.InvariantInfo));
                }                
            }
            else
            {
                // Anything older than two days shows the full date and time, the time in the same
                // "H:mm" style.
                timeStampStr = timeStamp.ToString("yyyy-M-d H:mm");
            }

            return timeStampStr;
        }
        /// <summary>
        /// 根据文件信息获取文件的图标，有如下：doc,pdf,ppt,txt,xls
        /// </summary>
        /// <param name="fileInfo"></param>
        /// <returns></returns>
        public static ImageSource ObtainFileIconByFileInfo(System.IO.FileInfo fileInfo)
        {
            ImageSource imageSource = null;
            // Matching is case-insensitive, so "REPORT.DOCX" gets the same icon as "report.docx".
            // A null fileInfo throws here.
            switch (fileInfo.Extension.ToLower())
            {
                case ".doc":
                case ".docx":
                    // Each known extension maps to one packed image resource in the
                    // Client.Controls assembly.
                    imageSource = ImageConvertor.GetBitmapImage("pack://application:,,,/Client.Controls;component/Image/ControlFileTransfer_Doc.png", UriKind.RelativeOrAbsolute); 
                    break;
                case ".txt":
                    imageSource = ImageConvertor.GetBitmapImage("pack://application:,,,/Client.Controls;component/Image/ControlFileTransfer_Txt.png", UriKind.RelativeOrAbsolute);
                break;
                case ".xls":
                case ".xlsx":
                    imageSource = ImageConvertor.GetBitmapImage("pack://application:,,,/Client.Controls;component/Image/ControlFileTransfer_Xls.png", UriKind.RelativeOrAbsolute);
                    break;
                case ".ppt":
                case ".pptx":
                    imageSource = ImageConvertor.GetBitmapImage("pack://application:,,,/Client.Controls;component/Image/ControlFileTransfer_Ppt.png", UriKind.RelativeOrAbsolute);
                    break;
                case ".pdf":
                    imageSource = ImageConvertor.GetBitmapImage("pack://application:,,,/Client.Controls;component/Image/ControlFileTransfer_Pdf.png", UriKind.RelativeOrAbsolute);
                    break;
                default:
                    // Any other extension, including none, uses the icon the system returns for
                    // that file path.
                    Icon fileIcon = GetSystemIcon.GetFileIcon(fileInfo.FullName);
                    Bitmap bp = fileIcon.ToBitmap();
                    using (MemoryStream ms = new MemoryStream())
                    {
                        // The icon goes through an in-memory PNG so WPF can load it as a
                        // BitmapImage.
                        bp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                        BitmapImage bi = new BitmapImage();
                        bi.BeginInit();
                        // OnLoad decodes the PNG before the MemoryStream is disposed at the end of
                        // the using block.
                        bi.CacheOption = BitmapCacheOption.OnLoad;
                        bi.StreamSource = ms;
                        bi.EndInit();
                        imageSource = bi;
                    }
                    // The GDI+ bitmap and icon are no longer needed once the WPF image has been
                    // decoded from the stream, so they are released here.
                    bp.Dispose();
                    fileIcon.Dispose();
                    break;
            }
            return imageSource;
        }
        /// <summary>
        /// 是否图片文件
        /// </summary>
        /// <param name="fileExtension"></param>
        /// <returns></returns>
        public static bool IsImageFile(string fileExtension)
        {
            bool isImage = false;
            // The extension must include its leading dot: ".jpg" returns true, "jpg" returns
            // false, and null or "" return false.
            if (!string.IsNullOrEmpty(fileExtension))
            {
                string tempExtension = fileExtension.ToUpper();
                // ToUpper makes the comparison case-insensitive, so ".Png" matches.
                if (tempExtension == ".JPG" || tempExtension == ".PNG" || tempExtension == ".JPEG" || tempExtension == ".BMP" || tempExtension == ".GIF")
                {
                    isImage = true;
                }
            }
            return isImage;
        }
        /// <summary>
        /// 设置按钮的Window显示时的位置
        /// </summary>
        /// <param name="top">窗口距离top</param>
        public static void SetWindowStartPosition(double top, System.Windows.Window willShowWindow, System.Windows.Window mainWindow)
        {
            willShowWindow.Top = top;

            // If the main window's left edge is closer to the screen edge than the new window is
            // wide, the new window goes on the right instead of the left.
            if (mainWindow.Left < willShowWindow.Width)
            {
                // Right placement overlaps the main window's right edge by 65: Left 100, Width 800
                // and a 300-wide window give 100 + 800 - 65 = 835.
                willShowWindow.Left = mainWindow.Left + mainWindow.Width - 65;
            }
            else
            {
                // Left placement overlaps the main window's left edge by 65: main Left 500 and a
                // 300-wide window give 500 - 300 + 65 = 265.
                willShowWindow.Left = mainWindow.Left - willShowWindow.Width + 65;          
            }
        }
        /// <summary>
        /// 获取文件CRC
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static string GetCRC(string filename)
        {
            string crc = "";
            // Reset puts the checksum in its starting state before any data is added.
            Crc32 crc32 = new Crc32();
            crc32.Reset();

            FileStream fileStream = null;
            try
            {
                fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
                // The whole file is read into memory at once and fed to the checksum in one Update
                // call.
                byte[] data = new byte[fileStream.Length];
                fileStream.Read(data, 0, data.Length);
                crc32.Update(data);
                // "x" gives lowercase hex with no leading zeros, so a value of 0xABCD prints as
                // "abcd", not "0000abcd".
                crc = crc32.Value.ToString("x");
            }
            finally 
            {
                // Unlike GetPictureData, errors such as a missing file reach the caller; the
                // finally block only closes the stream.
                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }

            return crc;
        }
        /// <summary>
        /// 创建小写节点
        /// </summary>
        /// <param name="node"></param>
        /// <param name="lowerNode"></param>
        /// <param name="xmlDoc"></param>
        public static void XmlNodeToLower(System.Xml.XmlNode node, ref System.Xml.XmlNode lowerNode, System.Xml.XmlDocument xmlDoc)
        {
            // New nodes are created in xmlDoc, and the copy is never attached to that document:
            // the caller must append the returned lowerNode wherever it belongs.
            if (xmlDoc == null)
            {
                xmlDoc = new System.Xml.XmlDocument();
            }
            if (lowerNode == null)
            {
                // On the first call the caller may pass null, and the root copy is created here.
                // Recursive calls always pass null for their child.
                // Text and other non-element children are copied as they are.
                lowerNode = node.NodeType == System.Xml.XmlNodeType.Element
                    ? xmlDoc.CreateElement(node.Name.ToLower()) : xmlDoc.ImportNode(node, false);
            }
            // Attribute names are lowercased and their values kept. If two names differ only by
            // case, e.g. "Id" and "ID", Append replaces the earlier one, so only the last one
            // stays.
            if (node.Attributes != null && node.Attributes.Count > 0)
            {
                foreach (System.Xml.XmlAttribute attr in node.Attributes)
                {
                    System.Xml.XmlAttribute lowerAttr = xmlDoc.CreateAttribute(attr.Name.ToLower());
                    lowerAttr.Value = attr.Value;
                    lowerNode.Attributes.Append(lowerAttr);
                }
            }
            if (node.HasChildNodes)
            {
                foreach (System.Xml.XmlNode xn in node.ChildNodes)
                {
                    System.Xml.XmlNode lowerTemp = null;
                    // Each child is copied on its own with a fresh null target, so the recursion
                    // builds the whole lowercased subtree bottom-up.
                    XmlNodeToLower(xn, ref lowerTemp, xmlDoc);
                    // Children are appended in source order, which keeps the document order of the
                    // original.
                    lowerNode.AppendChild(lowerTemp);
                }
            }
        }
        #endregion
    }
}
