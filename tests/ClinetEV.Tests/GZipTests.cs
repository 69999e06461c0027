using System;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Tar;
using Xunit;

namespace ClinetEV.Tests
{
    public class GZipTests
    {
        [Fact]
        public void StaffTemplateArchiveIsUnpacked()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string dest = Path.Combine(dir, "temp");
            Directory.CreateDirectory(dest);
            try
            {
                // A tar inside gzip, with one entry in a subfolder, so Decompress must unpack tar
                // entries and create "img".
                using (TarOutputStream tar = new TarOutputStream(new GZipOutputStream(File.Create(Path.Combine(dir, "staff.gz"))), Encoding.UTF8))
                {
                    foreach (string name in new[] { "staffPad.txt", "img/main.jpg" })
                    {
                        byte[] data = Encoding.UTF8.GetBytes("fontsize=20 " + name);
                        TarEntry e = TarEntry.CreateTarEntry(name);
                        e.Size = data.Length;
                        tar.PutNextEntry(e);
                        tar.Write(data, 0, data.Length);
                        tar.CloseEntry();
                    }
                }
                GZipResult r = GZip.Decompress(dir, dest, "staff.gz");
                Assert.False(r.Errors);
                Assert.Equal(2, r.FileCount);
                // Files keeps archive order, and RelativePath keeps the '/' stored in the tar.
                Assert.Equal("img/main.jpg", r.Files[1].RelativePath);
                Assert.Equal("fontsize=20 staffPad.txt", File.ReadAllText(Path.Combine(dest, "staffPad.txt")));
                Assert.True(File.Exists(Path.Combine(dest, "img", "main.jpg")));

                // A missing archive is reported through Errors, not thrown.
                Assert.True(GZip.Decompress(dir, dest, "missing.gz").Errors);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
