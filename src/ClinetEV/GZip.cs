using System;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Tar;

namespace ClinetEV
{
    /// <summary>
    /// 解压出的一个文件的相对路径。
    /// </summary>
    public class GZipFileInfo
    {
        public string RelativePath = null;
    }

    /// <summary>
    /// 个性模板包（gzip 压缩的 tar）的解压。
    /// </summary>
    public class GZip
    {
        /// <summary>
        /// 把 lpSourceFolder 下的 zipFileName 解压到 lpDestFolder，出错时 Errors 为 true。
        /// </summary>
        public static GZipResult Decompress(string lpSourceFolder, string lpDestFolder, string zipFileName)
        {
            GZipResult result = new GZipResult();
            result.ZipFile = Path.Combine(lpSourceFolder, zipFileName);
            List<GZipFileInfo> files = new List<GZipFileInfo>();
            try
            {
                // The gzip layer is undone first. Tar entries are then read in order from that
                // decompressed stream.
                using (TarInputStream tar = new TarInputStream(new GZipInputStream(File.OpenRead(result.ZipFile)), null))
                {
                    TarEntry entry;
                    while ((entry = tar.GetNextEntry()) != null)
                    {
                        string path = Path.Combine(lpDestFolder, entry.Name);
                        if (entry.IsDirectory)
                        {
                            Directory.CreateDirectory(path);
                            continue;
                        }
                        // Parent folders are created for each file because an archive may list a
                        // file without its folder entry, or before it.
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                        using (FileStream fs = File.Create(path))
                        {
                            tar.CopyEntryContents(fs);
                        }
                        GZipFileInfo fi = new GZipFileInfo();
                        // RelativePath keeps the entry name exactly as stored in the archive, not
                        // the combined destination path.
                        fi.RelativePath = entry.Name;
                        files.Add(fi);
                    }
                }
            }
            catch (Exception e)
            {
                // On any failure the loop stops, and files already written stay on disk.
                CommFun.consoleFile("解压失败：" + e.Message);
                result.Errors = true;
            }
            // Files and FileCount are filled even after an error, and list only the entries
            // finished before it.
            result.Files = files.ToArray();
            result.FileCount = files.Count;
            return result;
        }
    }
}
