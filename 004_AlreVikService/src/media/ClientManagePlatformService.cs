// Management-platform API: see the comment at the top of HttpService.cs
// (base URL = CCSysConfig.RjgxUrl; GET /cmp/login, GET /cmp/version, POST /cmp/log).
using System.Collections.Generic;
using System.Text;
using System.Xml;
using AlreVik.Data;

namespace AlreVik.Service.media
{
    /// <summary>
    /// 客户端管理平台服务
    /// </summary>
    public static class ClientManagePlatformService
    {
        private static string PlatformUrl
        {
            get { return HttpService.BaseUrl(FileService.Myfileservice.CCSysConfig.RjgxUrl); }
        }

        /// <summary>
        /// 登录管理平台，返回会话ID，失败时为空
        /// </summary>
        public static string CMPlatformLogin(CCJid staffJid)
        {
            // Request returns null on any failure. Here that becomes an empty string, while the
            // other two calls return null.
            XmlElement e = HttpService.Request(PlatformUrl + "/cmp/login" + HttpService.Query("staff", staffJid.BareJid()), null, null);
            return e == null ? string.Empty : e.InnerText;
        }

        /// <summary>
        /// 上传当前版本，成功时返回"success"
        /// </summary>
        public static string VersionUpload(string sessionId, string version)
        {
            // Query gives "?session=…&version=…" with both values escaped. A null value becomes an
            // empty one.
            XmlElement e = HttpService.Request(PlatformUrl + "/cmp/version" + HttpService.Query("session", sessionId, "version", version), null, null);
            return e == null ? null : e.InnerText;
        }

        /// <summary>
        /// 发送日志或反馈，成功时返回"success"
        /// </summary>
        public static string SendLog(string sessionId, string version, string gatherType, string title, string content,
            string fileUrl, string fileLength, List<string> imgUrlList)
        {
            // Query reads this list in pairs, so each name must directly precede its value.
            List<string> form = new List<string> { "session", sessionId, "version", version, "gatherType", gatherType,
                "title", title, "content", content, "fileUrl", fileUrl, "fileLength", fileLength };
            if (imgUrlList != null)
            {
                foreach (string img in imgUrlList)
                {
                    // Each image repeats the "img" key, one pair per URL.
                    form.Add("img");
                    form.Add(img);
                }
            }
            // Query always prefixes "?". Trimming it leaves a plain form body such as
            // "session=s1&version=2&…", with spaces escaped as %20.
            byte[] body = Encoding.UTF8.GetBytes(HttpService.Query(form.ToArray()).TrimStart('?'));
            // A non-null body is what makes Request switch to POST.
            XmlElement e = HttpService.Post(PlatformUrl + "/cmp/log", body, "application/x-www-form-urlencoded");
            return e == null ? null : e.InnerText;
        }
    }
}
