/*
 * Checks the XHTML fragments XhtmlUtil builds for sent file and image messages. The file link
 * drops the URL query and reads its byte count from a filesize parameter. The image link carries
 * the local image's dimensions and file size. Each test instance makes its own uniquely named temp
 * folder in the constructor, and Dispose deletes it recursively after every test.
 */
using System;
using System.Drawing;
using System.IO;
using Client.Controls.Utils;
using Xunit;

namespace AlreVik.Tests.Controls
{
    /// <summary>
    /// XhtmlUtil builds the XHTML of sent image and file messages.
    /// </summary>
    public class XhtmlUtilTests : IDisposable
    {
        /// <summary>
        /// A new GUID in the name keeps each test instance's folder apart from any other run's.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "cc-tests-" + Guid.NewGuid().ToString("N"));

        public XhtmlUtilTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// The expected byte count comes from the filesize parameter: digits followed by 'byte'
        /// give those digits (2048), while a non-numeric value or no query at all gives -1.
        /// </summary>
        [Theory]
        [InlineData("http://files.local/f/1?filesize=2048byte&filetype=pdf", "http://files.local/f/1", "2048")]
        [InlineData("http://files.local/f/1?filesize=lotsbyte&filetype=pdf", "http://files.local/f/1", "-1")]
        [InlineData("http://files.local/f/1", "http://files.local/f/1", "-1")]
        public void RemoteFileXhtmlStripsTheQueryAndTakesTheSizeFromIt(string url, string href, string bytes)
        {
            // The name holds an apostrophe, angle brackets and an ampersand, so each must appear
            // as an XML entity. The exact expected string also fixes the attribute order and the
            // double spaces between attributes.
            string xml = XhtmlUtil.CreateChatMessageFileXhtml("m1", "Tom's <a&b>.pdf", url);
            Assert.Equal(string.Format("<a href = '{0}'  type = 'application/file'  filename = 'Tom&apos;s &lt;a&amp;b&gt;.pdf'  bytes = '{1}'></a>", href, bytes), xml);
            var doc = new System.Xml.XmlDocument();
            // Parsing the fragment back proves the escaping is well formed and returns the
            // original name.
            doc.LoadXml(xml);
            Assert.Equal("Tom's <a&b>.pdf", doc.DocumentElement.GetAttribute("filename"));
        }

        [Fact]
        public void RemoteImageXhtmlCarriesTheLocalSizeAndDeletesTheLocalCopy()
        {
            // The double quote in the name must survive as the filename attribute value after
            // parsing.
            string file = Path.Combine(dir, "a\"b.png");
            using (var bitmap = new Bitmap(3, 2))
            {
                bitmap.Save(file, System.Drawing.Imaging.ImageFormat.Png);
            }
            // The length is read before the call because the call deletes the file.
            long length = new FileInfo(file).Length;

            string xml = XhtmlUtil.CreateChatMessageImageXhtml("m2", file, "http://files.local/i/2?token=x");

            var doc = new System.Xml.XmlDocument();
            doc.LoadXml(xml);
            var a = doc.DocumentElement;
            var img = (System.Xml.XmlElement)a.SelectSingleNode("img");
            Assert.Equal("http://files.local/i/2", a.GetAttribute("href"));
            // Width sits on the outer a element, while height and bytes sit on the inner img
            // element.
            Assert.Equal(file, a.GetAttribute("filename"));
            Assert.Equal("3", a.GetAttribute("width"));
            Assert.Equal("2", img.GetAttribute("height"));
            Assert.Equal(length.ToString(), img.GetAttribute("bytes"));
            Assert.False(File.Exists(file));
        }
    }
}
