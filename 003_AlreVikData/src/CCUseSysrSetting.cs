/*
 * Holds per-agent settings: shortcut key strings, a ring reminder switch, and sound file names for
 * several events. Four ring properties fall back to a built-in file name when unset. QyxxcswjRing
 * and LjxcRing return whatever was stored, null included.
 */
using System;

namespace AlreVik.Data
{
    public class CCUseSysrSetting
    {
        /// <summary>
        /// 弹性快捷键-发送消息
        /// </summary>
        public string SendShortcutKey { get; set; }


        /// <summary>
        /// 弹性快捷键-发送表情
        /// </summary>
        public string EmotionShortcutKey { get; set; }


        /// <summary>
        /// 弹性快捷键-发送文件
        /// </summary>
        public string SendFileShortcutKey { get; set; }


        /// <summary>
        /// 弹性快捷键-截图
        /// </summary>
        public string ScreenshotsShortcutKey { get; set; }


        /// <summary>
        /// 弹性快捷键-插营养快递
        /// </summary>
        public string CyyShotcutKey { get; set; }


        /// <summary>
        /// 弹性快捷键-知能服务
        /// </summary>
        public string ZnfzShotcutKey { get; set; }


        /// <summary>
        /// 弹性快捷键-历史信息
        /// </summary>
        public string LsxxShotcutKey { get; set; }


        /// <summary>
        /// 弹性快捷键-切换聊客
        /// </summary>
        public string SwitchChatorShotcutKey { get; set; }


        /// <summary>
        /// 是否启用铃声提示
        /// </summary>
        public bool IsRingRemind { get; set; }

        /// <summary>
        /// 网页通知铃声
        /// </summary>
        private readonly string defaultQyjrRing = "钟声.wav";
        /// <summary>
        /// Starts empty, so the getter returns the default until a non-empty name is assigned.
        /// </summary>
        private string qyjrRing = string.Empty;
        public string QyjrRing
        {
            get 
            {
                // Null and empty both count as unset. Example: setting QyjrRing to "" and reading
                // it back gives 钟声.wav, not "".
                if (String.IsNullOrEmpty(qyjrRing))
                {
                    return defaultQyjrRing;
                }
                return qyjrRing; 
            }
            // Stores the value as given; a null stays in the field but is hidden by the getter's
            // fallback.
            set { qyjrRing = value; }
        }


        /// <summary>
        /// 座席转接文件铃声
        /// </summary>
        private string defaultZlcswjRing = "敲击金属.wav";
        private string zlcswjRing = string.Empty;
        public string ZlcswjRing
        {
            get 
            {
                if (String.IsNullOrEmpty(zlcswjRing))
                {
                    // Same fallback as QyjrRing; this default field is not readonly, but nothing
                    // in this class reassigns it.
                    return defaultZlcswjRing;
                }
                return zlcswjRing;
            }
            set { zlcswjRing = value; }
        }


        /// <summary>
        /// 企业信息铃声
        /// </summary>
        private string defaultQyxxRing = "鸟鸣-长哨.wav";
        private string qyxxRing = string.Empty;
        public string QyxxRing
        {
            get 
            {
                if (String.IsNullOrEmpty(qyxxRing))
                {
                    // Falls back the same way, so reads never return null or empty.
                    return defaultQyxxRing;
                }
                return qyxxRing;
            }
            set { qyxxRing = value; }
        }


        /// <summary>
        /// 企业信息成手文件铃声
        /// </summary>
        public string QyxxcswjRing { get; set; }


        /// <summary>
        /// 消息铃声
        /// </summary>
        private string defaulltXxRing = "抖铃.wav";
        private string xxRing = string.Empty;
        public string XxRing
        {
            get 
            {
                // Same fallback rule; xxRing stays empty until a name is set.
                if (String.IsNullOrEmpty(xxRing))
                {
                    return defaulltXxRing;
                }
                return xxRing; 
            }
            set { xxRing = value; }
        }


        /// <summary>
        /// 离席铃声
        /// </summary>
        public string LjxcRing { get; set; }
    }
}
