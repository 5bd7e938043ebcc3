/*
 * Fixed MIME-type strings that tag a message as an image, a generic file, a location, audio or
 * video; they are static readonly fields, not constants.
 */
namespace AlreVik.Data
{
    public class CCApplicationMsgType
    {
        public static readonly string IMAGE = "image/png"; //图片文件
        public static readonly string FILE = "application/file"; //其它文件
        public static readonly string SJMAP = "application/sjmap";//位置
        public static readonly string AUDIO = "audio/basic"; //声音文件
        public static readonly string VIDEO = "video/mpeg"; //视频文件
        public CCApplicationMsgType() { }
    }
}
