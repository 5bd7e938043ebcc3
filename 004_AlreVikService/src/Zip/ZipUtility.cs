/*
 * ZipFiles builds a fresh archive from "|"-separated paths, storing each file flat under its name,
 * and returns the finished archive's bytes. UnZip2 recreates the archive's folders under targetDir
 * and overwrites existing files.
 */
using System.IO;
using System.IO.Compression;

namespace AlreVik.Service.Zip
{
    /// <summary>
    /// 压缩与解压
    /// </summary>
    public static class ZipUtility
    {
        /// <summary>
        /// 将以"|"分隔的文件压缩到zipPath，返回压缩包内容
        /// </summary>
        public static byte[] ZipFiles(string filePaths, string zipPath)
        {
            // ZipArchiveMode.Create opens the file with CreateNew, which throws when the file
            // already exists.
            if (File.Exists(zipPath))
            {
                File.Delete(zipPath);
            }
            using (ZipArchive archive = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            {
                // Only the file name is kept, so two paths with the same name produce two entries
                // of that name. An empty segment, such as one after a trailing "|", makes OpenRead
                // throw.
                foreach (string file in filePaths.Split('|'))
                {
                    using (FileStream source = File.OpenRead(file))
                    using (Stream target = archive.CreateEntry(Path.GetFileName(file)).Open())
                    {
                        source.CopyTo(target);
                    }
                }
            }
            // The file is read only after the archive is disposed, because the central directory
            // is written on disposal.
            return File.ReadAllBytes(zipPath);
        }

        /// <summary>
        /// 解压到目标目录，已有文件被覆盖
        /// </summary>
        public static void UnZip2(string zipFile, string targetDir)
        {
            using (ZipArchive archive = ZipFile.OpenRead(zipFile))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    string path = Path.Combine(targetDir, entry.FullName);
                    // Directory entries have an empty Name because their FullName ends with '/'.
                    if (string.IsNullOrEmpty(entry.Name))
                    {
                        Directory.CreateDirectory(path);
                        continue;
                    }
                    // Parent folders are created even when the archive holds no explicit directory
                    // entry for them.
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    entry.ExtractToFile(path, true);
                }
            }
        }
    }
}
