/*
 * Holds the emotion code table and turns a code into its image URI by position: the index of a
 * code in EmotionKeys is the number of its image file.
 */
using System;

namespace AlreVik.App
{
    /// <summary>
    /// 容器公共数据：表情表
    /// </summary>
    public static class ContainerBase
    {
        /// <summary>
        /// 表情编码，下标即 img/Emotion/ 下的图片名
        /// </summary>
        public static readonly string[] EmotionKeys = new string[]
        {
            "[微笑]", "[撇嘴]", "[色]", "[发呆]", "[得意]", "[流泪]", "[害羞]", "[闭嘴]",
            "[睡]", "[大哭]", "[尴尬]", "[发怒]", "[调皮]", "[呲牙]", "[惊讶]", "[难过]",
            "[酷]", "[冷汗]", "[抓狂]", "[偷笑]", "[可爱]", "[疑问]", "[再见]", "[鼓掌]"
        };

        /// <summary>
        /// 根据表情编码（如"[微笑]"）取得表情图片的URI，未知编码返回空串
        /// </summary>
        public static string GetEmotionByLanguageKey(string key)
        {
            // The lookup uses string equality, so "[撇嘴]" gives index 1 and a URI ending in
            // Emotion/1.png. A null or unlisted key gives -1.
            int index = Array.IndexOf(EmotionKeys, key);
            if (index < 0)
            {
                return string.Empty;
            }
            return string.Format("pack://application:,,,/AlreVik.Win.App;component/img/Emotion/{0}.png", index);
        }
    }
}
