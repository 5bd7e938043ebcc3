// Stand-in ACD server: the software-update server and the knowledge-base (FAQ) SOAP service that the client's
// start-up update check (DialogUpdate) and FAQ search (FaqManager) call.
//  GET  /onlinecall/update/UpdateControl.xml   -> gb2312 XML listing the files under Data/Update (VER, SIZE, CRC from the files)
//  GET  /onlinecall/update/files/{path}        -> a zip holding that file under its path relative to Data/Update
//  POST /XQRobot/services/Search (SOAP 1.1 searchNumLog) -> out: pair count, then question, answer of each Data/faq.xml pair
//       holding one of the query's words (most words first)
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace AcdServer
{
    public partial class Server
    {
        private const string UpdateFiles = "/onlinecall/update/files";
        private const string FaqNs = "http://port.webservices.robot.example";

        private string UpdateDir => Path.Combine(_dataDir, "Update");

        private IEnumerable<string> UpdateList() =>
            Directory.Exists(UpdateDir)
                ? Directory.GetFiles(UpdateDir, "*", SearchOption.AllDirectories).Select(f => f.Substring(UpdateDir.Length + 1).Replace('\\', '/')).OrderBy(f => f)
                : Enumerable.Empty<string>();

        private byte[] UpdateControl()
        {
            var root = new XElement("AlreVikGXXY", UpdateList().Select(rel =>
            {
                string full = Path.Combine(UpdateDir, rel), dir = rel.Contains("/") ? rel.Substring(0, rel.LastIndexOf('/')) : "";
                return new XElement("FILE", new XElement("FILENAME", Path.GetFileName(rel)), new XElement("CLIENT_PATH", dir),
                    new XElement("VER", FileVersionInfo.GetVersionInfo(full).FileVersion ?? ""),
                    new XElement("SERVER_PATH", dir == "" ? UpdateFiles : UpdateFiles + "/" + dir),
                    new XElement("SIZE", new FileInfo(full).Length), new XElement("CRC", Crc(File.ReadAllBytes(full))));
            }));
            return Encoding.GetEncoding("gb2312").GetBytes("<?xml version=\"1.0\" encoding=\"gb2312\"?>\r\n" + root);
        }

        /// <summary>CRC-32 (0xEDB88320) as lowercase hex without leading zeros, the form the client computes.</summary>
        private static string Crc(byte[] data)
        {
            uint c = 0xFFFFFFFF;
            foreach (byte b in data)
            {
                c ^= b;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
            }
            return (c ^ 0xFFFFFFFF).ToString("x");
        }

        private byte[] UpdateZip(string rel)
        {
            if (!UpdateList().Contains(rel)) return null;
            using (var ms = new MemoryStream())
            {
                using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
                using (Stream entry = zip.CreateEntry(rel).Open())
                using (FileStream file = File.OpenRead(Path.Combine(UpdateDir, rel)))
                    file.CopyTo(entry);
                return ms.ToArray();
            }
        }

        private XElement SearchFaq(byte[] posted)
        {
            XElement request = XElement.Parse(Encoding.UTF8.GetString(posted ?? new byte[0]));
            string query = request.Descendants().FirstOrDefault(e => e.Name.LocalName == "in0")?.Value ?? "";
            string[] words = query.Split(query.Where(ch => char.IsWhiteSpace(ch) || char.IsPunctuation(ch) || char.IsSymbol(ch)).Distinct().ToArray(),
                StringSplitOptions.RemoveEmptyEntries);
            var pairs = XElement.Load(Path.Combine(_dataDir, "faq.xml")).Elements("pair")
                .Select(p => new { Q = A(p, "question"), A = p.Value })
                .Select(p => new { p, Hits = words.Count(w => (p.Q + "\n" + p.A).IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0) })
                .Where(x => x.Hits > 0).OrderByDescending(x => x.Hits).Select(x => x.p).ToList();
            XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
            return new XElement(soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", soap), new XElement(soap + "Body",
                Ns(FaqNs, "searchNumLogResponse", new XElement("out", new XElement("array", pairs.Count),
                    pairs.SelectMany(p => new[] { new XElement("array", p.Q), new XElement("array", p.A) })))));
        }
    }
}
