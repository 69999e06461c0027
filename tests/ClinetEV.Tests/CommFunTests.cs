using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ClinetEV.Tests
{
    /// <summary>
    /// Tests here change the process-wide current directory and PATH, which is why parallel test
    /// runs are disabled for the whole assembly.
    /// </summary>
    public class CommFunTests
    {
        [Fact]
        public void SettingsAreWrittenAndReadByKey()
        {
            // The blank line is dropped, the lowercase "showlog" line is replaced under the key as
            // given, and lines are rejoined with \r\n.
            string reg = CommFun.saveIniValue("Address=http://a\r\n\r\nshowlog=0\n", "ShowLog", "1");
            Assert.Equal("Address=http://a\r\nShowLog=1\r\n", reg);
            // A key saved with an empty value still exists, so reading it gives "", while a key
            // never saved gives null.
            reg = CommFun.saveIniValue(reg, "WifiDevID", "");
            Assert.Equal("1", CommFun.readIniValue(reg, "showlog"));
            Assert.Equal("", CommFun.readIniValue(reg, "WifiDevID"));
            Assert.Null(CommFun.readIniValue(reg, "HideIF"));
        }

        [Fact]
        public void GetRegEditReadsTheSettingsFileInTheWorkingFolder()
        {
            string old = Environment.CurrentDirectory;
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            try
            {
                Environment.CurrentDirectory = dir;
                // No settings file yet, so a missing file and a missing key both read as "".
                Assert.Equal("", CommFun.getRegEdit("Address"));
                // The relative name lands in the temporary working folder set above, which finally
                // restores.
                File.WriteAllText("ypjxt1.txt", "Address=http://127.0.0.1:8068\r\nHideIF=1\r\n");
                Assert.Equal("http://127.0.0.1:8068", CommFun.getRegEdit("Address"));
                Assert.Equal("", CommFun.getRegEdit("ShowLog"));
            }
            finally
            {
                Environment.CurrentDirectory = old;
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void DirectionListIsReadFromSkinJson()
        {
            string skin = "{\"direction\":\"1\",\"direction_mul\":[{\"txt\":\"一号窗\",\"id\":1},{\"txt\":\"二号窗\",\"id\":2}],\"temp\":0}";
            Assert.Equal("1", CommFun.getJsonRow(skin, "direction"));
            Assert.Equal(new[] { "一号窗", "二号窗" }, CommFun.getJsonArr(skin, "direction_mul", "txt"));
            Assert.Null(CommFun.getJsonArr(skin, "other_mul", "txt"));
            // Null skin text gives "" rather than an exception, and a missing array key gives
            // null.
            Assert.Equal("", CommFun.getJsonRow(null, "direction"));
        }

        [Fact]
        public void FileHashIsReadWhileAnotherReaderHoldsTheFile()
        {
            string f = Path.GetTempFileName();
            File.WriteAllText(f, "abc");
            try
            {
                // This handle allows only other readers, so the hash must open the file read-only
                // with read sharing. "abc" hashes to the standard MD5 test value.
                using (new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    Assert.Equal("900150983cd24fb0d6963f7d28e17f72", CommFun.GetMD5HashFromFile(f));
                }
            }
            finally
            {
                File.Delete(f);
            }
        }

        //本机没有 cmd.exe：PATH 前放一个同名脚本，把命令（去掉 /C）交给 sh
        [Fact]
        public void CommandOutputLargerThanThePipeIsReturned()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            // The script drops a leading /C and runs the rest through sh, so Execute and ExecuteA
            // work without Windows.
            string cmd = Path.Combine(dir, "cmd.exe");
            File.WriteAllText(cmd, "#!/bin/sh\n[ \"$1\" = \"/C\" ] && shift\nexec sh -c \"$*\"\n");
            Process.Start("chmod", "+x " + cmd).WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            // The ':' separator is the Unix PATH form. The temporary folder goes first so its
            // cmd.exe is found before any other.
            Environment.SetEnvironmentVariable("PATH", dir + ":" + path);
            try
            {
                string r = null, ra = null;
                Thread t = new Thread(() =>
                {
                    // 200000 bytes exceed a pipe buffer, so the output must be read while the
                    // process runs or both sides block.
                    r = CommFun.Execute("yes 0123456789 | head -c 200000", 0);
                    ra = CommFun.ExecuteA("yes 0123456789 | head -c 200000", 0);
                });
                t.IsBackground = true;
                t.Start();
                // The 20 s timeout turns such a hang into a failure instead of a stuck test run.
                Assert.True(t.Join(20000));
                Assert.Equal(200000, r.Length);
                Assert.Equal(200000, ra.Length);
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                Directory.Delete(dir, true);
            }
        }
    }
}
