/*
 * Collects static helpers used across the client: QR code images through ZXing, image resizing,
 * recursive directory removal, a machine ID built from disk serial and MAC address, and text
 * scanning of JSON without a parser. It also covers MD5 hashing, text file I/O, an append-only log
 * at a fixed path, clock and timestamp formatting, a key=value store in ypjxt1.txt, and running
 * cmd.exe commands. Most helpers stand alone, but a few work together. createQRCode frees its GDI
 * handle through NativeMethods, and getPCID calls GetMacAddressByNetworkInformation. regEditSave
 * and getRegEdit go through saveIniValue and readIniValue, and regEditSave throttles its warning
 * with ShowRegErr and getNowTimeStamp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Interop;
using ClinetEV;
using System.Windows.Media;
using System.Drawing;
using System.Net.NetworkInformation;
using Microsoft.Win32;
using System.Text.RegularExpressions;

namespace ClinetEV
{


    public class CommFun
    {

        /// <summary>
        /// 生成二维码图片
        /// </summary>
        /// <param name="content">二维码内容</param>
        /// <param name="width">宽</param>
        /// <param name="height">高</param>
        public static ImageSource createQRCode(string content, int width, int height)
        {
            // Margin 0 asks ZXing for no border around the code. CharacterSet UTF-8 allows
            // non-ASCII content, and DisableECI leaves the ECI marker for that character set out
            // of the symbol.
            ZXing.QrCode.QrCodeEncodingOptions options = new ZXing.QrCode.QrCodeEncodingOptions();
            options.DisableECI = true;
            options.CharacterSet = "UTF-8";
            options.Width = width;
            options.Height = height;
            options.Margin = 0;

            ZXing.BarcodeWriter writer = new ZXing.BarcodeWriter();
            writer.Format = ZXing.BarcodeFormat.QR_CODE;
            writer.Options = options;

            System.Drawing.Bitmap bitmap = writer.Write(content);
            // GetHbitmap allocates a GDI bitmap handle that the garbage collector does not free.
            // It is released just below with NativeMethods.deleteObject, after the WPF
            // BitmapSource has been built from it, so no GDI object is left behind per call.
            IntPtr hBitmap = bitmap.GetHbitmap();
            BitmapSource source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            //释放位图句柄
            NativeMethods.deleteObject(hBitmap);
            bitmap.Dispose();
            return source;
        }

        /// <summary>
        /// 删除文件夹及其中所有文件和子文件夹
        /// </summary>
        public static void DeleteDir(string file)
        {
            // Subdirectories are handled by recursion, and each nested call has its own try/catch.
            // A failure deep in the tree is printed and the parent loop goes on. A failure at this
            // level skips the rest of this directory's entries and its own Directory.Delete.
            try
            {
                //去除文件夹和子文件的只读属性 
                //去除文件夹的只读属性 
                System.IO.DirectoryInfo fileInfo = new DirectoryInfo(file);
                fileInfo.Attributes = FileAttributes.Normal & FileAttributes.Directory;

                //去除文件的只读属性 
                System.IO.File.SetAttributes(file, System.IO.FileAttributes.Normal);
                //判断文件夹是否还存在 
                if (Directory.Exists(file))
                {
                    //先清空文件夹 
                    foreach (string f in Directory.GetFileSystemEntries(file))
                    {
                        if (File.Exists(f))
                        {
                            // Clearing attributes first lets read-only files be deleted, since
                            // File.Delete throws on a read-only file.
                            File.SetAttributes(f, FileAttributes.Normal);
                            File.Delete(f);
                            Console.WriteLine(f);
                        }
                        else
                        {
                            DeleteDir(f);
                        }
                    }
                    // Directory.Delete without recursion needs an empty directory. The loop above
                    // empties it when every entry was removed.
                    Directory.Delete(file);
                    Console.WriteLine(file);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message.ToString());
            }
        }

        /// <summary>
        /// 设备加密
        /// </summary>
        public static string Cipher(String data)
        {
            String publickey = "043AE37C54E88E32826B40C6D840D4A7739A79652C08391898849B197612DFA36E76025F74C95E2F84A4CAE22AC8FAFA23EA8400479E24FE7662291B14F24B47C2";
            // Passes the caller's data and the embedded public key string to SM2Utils.encrypt and
            // returns that library's result unchanged.
            String encryConData = com.sm2.SM2Utils.encrypt(publickey, data);
            return encryConData;
        }

        /// <summary>
        /// 缩放图片
        /// </summary>
        /// <param name="imgUrl">原地址</param>
        /// <param name="imgout">缩放后地址</param>
        /// <param name="w">宽</param>
        /// <param name="h">高</param>
        public static void ScaleBitmap(string imgUrl, string imgout, int w, int h)
        {
            // The source is loaded from disk and disposed before the save, so imgout may be the
            // same path as imgUrl. GDI+ keeps a file locked while an Image loaded from it is
            // alive.
            System.Drawing.Image image = new System.Drawing.Bitmap(imgUrl);

            System.Drawing.Image bitmap = new System.Drawing.Bitmap(w, h);

            Graphics g = System.Drawing.Graphics.FromImage(bitmap);

            // Drawing into the full w by h rectangle stretches the image and does not keep its
            // aspect ratio. For example, 800x600 drawn into 100x100 is squeezed harder
            // horizontally than vertically.
            Rectangle rect = new System.Drawing.Rectangle(0, 0, w, h);

            g.DrawImage(image, rect);

            g.Dispose();   //释放画布，画笔等资源

            image.Dispose();  //释放图片

            // The output is always BMP, whatever extension imgout has.
            bitmap.Save(imgout, System.Drawing.Imaging.ImageFormat.Bmp); //保存到缩放后地址
            bitmap.Dispose();
        } 

        public static bool ChangePicSize(string src, string temp, int w, int h)
        {
            // Resizes src in place to w by h and keeps its JPEG or PNG format. It returns false
            // when src does not exist or its lowercased extension is not .jpg, .jpeg or .png. temp
            // is a scratch path: any file already there is deleted first, and the copy is deleted
            // again at the end.
            if (!System.IO.File.Exists(src))
                return false;

            string ext = Path.GetExtension(src);
            ext = ext.ToLower();
            System.Drawing.Imaging.ImageFormat ImgFormat = System.Drawing.Imaging.ImageFormat.Jpeg;
            if (ext == ".jpg" || ext == ".jpeg")
            {
            }
            else if (ext == ".png")
            {
                ImgFormat = System.Drawing.Imaging.ImageFormat.Png;
            }
            else
            {
                return false;
            }

            if (System.IO.File.Exists(temp))
            {
                System.IO.File.Delete(temp);
            }

            // The image is loaded from the copy, not from src, so src is not locked. That lets src
            // be deleted and rewritten under the same name while img still holds the pixels.
            System.IO.File.Copy(src, temp);
            //创建imag对象，读不出的图片在删除原图之前就抛出
            System.Drawing.Image img = System.Drawing.Image.FromFile(temp);

            try
            {
                // A failure to delete src is ignored; the Save below then writes over it if it
                // can.
                System.IO.File.Delete(src);
            }
            catch { }
            //新建Bitmap 
            System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(img, w, h);
            //保存图片文件 
            bitmap.Save(src, ImgFormat);

            img.Dispose();
            bitmap.Dispose();

            // img must be disposed before this delete, because GDI+ keeps temp open while an image
            // loaded from it is alive.
            System.IO.File.Delete(temp);

            return true;
        }

        /// <summary>
        /// 获得本机物理网卡Mac地址
        /// </summary>
        public static string GetMacAddressByNetworkInformation()
        {
            // Returns the MAC of the first adapter that passes all of these checks: it is
            // Ethernet, it has a non-empty physical address, and its registry Connection key holds
            // a PnpInstanceID starting with PCI. The result is hex digits without separators, such
            // as 001A2B3C4D5E. It is an empty string when no adapter qualifies or an exception
            // occurs.
            string key = @"SYSTEM\CurrentControlSet\Control\Network\{4D36E972-E325-11CE-BFC1-08002BE10318}\"; //网卡硬件的注册表路径
            string macAddress = string.Empty;
            try
            {
                NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface adapter in nics)
                {
                    if (adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet && adapter.GetPhysicalAddress().ToString().Length != 0)
                    {
                        string fRegistryKey = key + adapter.Id + @"\Connection";
                        RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(fRegistryKey, false);
                        if (rk != null)
                        {
                            string fPnpInstanceID = rk.GetValue("PnpInstanceID", "").ToString();
                            int fMediaSubType = Convert.ToInt32(rk.GetValue("MediaSubType", 0));
                            rk.Close();
                            // The Length check guards Substring, so an empty PnpInstanceID from
                            // the default value skips the adapter.
                            if (fPnpInstanceID.Length > 3 && fPnpInstanceID.Substring(0, 3) == "PCI")
                            {
                                macAddress = adapter.GetPhysicalAddress().ToString();
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return macAddress;
        }

        /// <summary>
        /// 获取机器标识
        /// </summary>
        public static string getPCID()
        {
            string id = "";
            // Builds the ID from the first Win32_PhysicalMedia serial number followed by the MAC
            // address, and hashes it with MD5 over UTF-16 bytes. The result is "112" plus the
            // decimal values of hash bytes 5 to 9 joined without padding. For example, bytes 7,
            // 200, 15, 0 and 99 give 112720015099, so the length varies from 8 to 18 characters.
            System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMedia");
            string serNum = null;
            try
            {
                foreach (System.Management.ManagementObject mo in searcher.Get())
                {
                    // Only the first result is used. A null SerialNumber makes ToString throw,
                    // which is logged and leaves serNum null.
                    serNum = mo["SerialNumber"].ToString().Trim();
                    break;
                }
            }
            catch (Exception e0)
            {
                consoleFile(e0.Message);
            }
            try
            {
                // String concatenation treats a null serNum as empty, so serNum is never null when
                // hashed below. If neither source yields anything, the hash is of an empty string.
                serNum = serNum + GetMacAddressByNetworkInformation();
            }
            catch (Exception e1)
            {
                consoleFile(e1.Message);
            }
            System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();//实例化一个md5对像
            // 加密后是一个字节类型的数组，这里要注意编码UTF8/Unicode等的选择
            byte[] md5Result1 = md5.ComputeHash(System.Text.Encoding.Unicode.GetBytes(serNum));
            id = "112";
            for (byte i = 5; i < 10; i++)
            {
                id = id + md5Result1[i];
            }
            return id;
        }

        /// <summary>
        /// json字段提取
        /// </summary>
        public static string getJsonRow(string jsonstr, string name)
        {
            // Scans the text instead of parsing JSON. The first comma-separated segment that
            // contains name anywhere, in key or value, wins, so "id" also matches a "userid"
            // segment. For {"code":0,"msg":"ok"} and name msg, the segment "msg":"ok"} gives "ok"}
            // after the colon, and stripping braces and quotes leaves ok. A value containing a
            // comma or colon is cut at that character. Null input or no match returns an empty
            // string.
            if (jsonstr == null)
                return "";
            string[] sarr = jsonstr.Split(',');
            string val;
            for (int i = 0; i < sarr.Length; i++)
            {
                if (sarr[i].Contains(name))
                {
                    try
                    {
                        // A segment without a colon throws here, and Regex.Unescape throws on an
                        // invalid escape. Both are caught and give an empty string.
                        val = sarr[i].Split(':')[1];
                        val = Regex.Unescape(val);
                        val = val.Replace("}", "");

                        val = val.Replace("\r", "");
                        val = val.Replace("\n", "");
                        val = val.Replace("\"", "");
                    }
                    catch
                    {
                        val = "";
                    }
                    return val;
                }
            }
            return "";
        }

        /// <summary>
        /// unicode解码
        /// </summary>
        public static string DeCode(string str)
        {
            Regex re = new Regex(@"\\u(\w{4})");
            string txt = re.Replace(str, m =>
            {
                string x = m.Groups[1].Value;
                string msg = ((char)int.Parse(x, System.Globalization.NumberStyles.HexNumber)).ToString();
                return msg;
            });
            return txt;
        }

        /// <summary>
        /// json中的数组字段，暂时只提取字段
        /// </summary>
        public static string[] getJsonArr(string jsonstr, string name, string col)
        {
            if (jsonstr == null)
                return null;
            // Every space is removed first, including spaces inside values, so "name":[ matches
            // even when the source had spaces around the colon.
            jsonstr = jsonstr.Replace(" ", "");

            string fn = "\"" + name + "\":[";
            int intag = jsonstr.IndexOf(fn);
            if (intag < 0)
                return null;
            string qx = jsonstr.Substring(intag + fn.Length, jsonstr.Length - intag - fn.Length);
            // Only the text up to the first ] is read, so a nested array ends the scan early. With
            // no ] at all, Substring gets -1 and throws.
            int inetag = qx.IndexOf("]");
            string qrr = qx.Substring(0, inetag);

            // Objects are split on "},{" exactly. After braces and quotes are stripped, each field
            // is split on commas and colons, and its value is kept when the key equals col
            // case-sensitively. For {"list":[{"id":1,"n":"a"},{"id":2}]} with name list and col
            // id, the result is ["1","2"].
            string[] arr = qrr.Split(new string[] { "},{" }, StringSplitOptions.None);

            List<string> re = new List<string>();

            foreach (string p in arr)
            {
                string cp = p.Replace("{", "");
                cp = cp.Replace("}", "");
                string[] kv = cp.Split(',');
                foreach (string pp in kv)
                {
                    string qq = pp.Replace("\"", "");
                    string[] qarr = qq.Split(':');
                    if (qarr[0] == col)
                    {
                        try
                        {
                            // A field with no colon has no qarr[1]; the IndexOutOfRangeException
                            // is caught and the field is skipped. A value containing a colon keeps
                            // only the part before it, so 12:30 gives 12.
                            re.Add(qarr[1]);
                        }
                        catch
                        {
                            continue;
                        }
                    }
                }

            }

            // Returns null, not an empty array, when nothing matched, the same as for null input
            // or a missing array.
            if (re.Count == 0)
                return null;
            return re.ToArray();
        }

        /// <summary>
        /// 全局变量
        /// </summary>
        public static long ShowRegErr = 0;

        /// <summary>
        /// GB2312转utf8
        /// </summary>
        public static string GB2312ToUTF8(string str)
        {
            try
            {
                // Encodes str to GB2312 bytes, converts those to UTF-8 bytes and decodes them as
                // UTF-8. The returned string has the same characters as str when all of them exist
                // in GB2312; others come back as the encoder's replacement character. Any error is
                // shown in a message box and null is returned.
                System.Text.Encoding utf8 = System.Text.Encoding.GetEncoding(65001);
                System.Text.Encoding gb2312 = System.Text.Encoding.GetEncoding("gb2312");
                byte[] gb = gb2312.GetBytes(str);
                byte[] utf = System.Text.Encoding.Convert(gb2312, utf8, gb);
                string c = utf8.GetString(utf);
                return c;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
                return null;
            }
        }

        /// <summary>
        /// json字段写入
        /// </summary>
        public static string setJsonRow(string src, string name, string v)
        {
            string re = "";
            // Replaces every %name% placeholder in the template with v as-is, without JSON
            // escaping. For example, src {"id":"%id%"} with name id and v 7 gives {"id":"7"}. A
            // null src throws.
            re = src.Replace("%" + name + "%", v);
            return re;
        }

        /// <summary>
        /// 获取MD5
        /// </summary>
        public static string GetMD5HashFromFile(string fileName)
        {
            try
            {
                // Returns the 32-character lowercase hex MD5 of the file contents, or an empty
                // string when the file cannot be opened or read.
                FileStream file = new FileStream(fileName, System.IO.FileMode.Open, FileAccess.Read);
                System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
                byte[] retVal = md5.ComputeHash(file);
                file.Close();

                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                for (int i = 0; i < retVal.Length; i++)
                {
                    sb.Append(retVal[i].ToString("x2"));
                }
                return sb.ToString();
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Md5加密
        /// </summary>
        public static string Md5Hash(string input)
        {
            System.Security.Cryptography.MD5CryptoServiceProvider md5Hash = new System.Security.Cryptography.MD5CryptoServiceProvider();

            // Encoding.Default depends on the machine (the ANSI code page on .NET Framework).
            // Non-ASCII input can therefore hash differently on machines with different code
            // pages, while ASCII input hashes the same everywhere.
            byte[] data = md5Hash.ComputeHash(System.Text.Encoding.Default.GetBytes(input));

            System.Text.StringBuilder sBuilder = new System.Text.StringBuilder();

            // Loop through each byte of the hashed data 
            // and format each one as a hexadecimal string.
            for (int i = 0; i < data.Length; i++)
            {
                sBuilder.Append(data[i].ToString("x2"));
            }
            // Return the hexadecimal string.
            return sBuilder.ToString();
        }

        /// <summary>
        /// 判断文件是否为本地文件
        /// </summary>
        public static bool isLocalFile(string path)
        {
            try
            {
                Uri url = new Uri(path);
                return url.Host.Equals(string.Empty);
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// 读取文件
        /// </summary>
        public static string TextFileRead(string Name)
        {
            //创建文件流，用来打开文件
            StreamReader sr = new System.IO.StreamReader(Name, System.Text.Encoding.Default);
            //声明一个字符串记录从文件中读取的数据
            string str = "";
            //判断文件是否到尾部
            while (!sr.EndOfStream)
            {
                //读取文件中的数据
                str += sr.ReadLine();

                // Every line, the last included, gets CRLF appended. LF-only files come back with
                // CRLF endings, a non-empty result always ends in CRLF, and an empty file gives an
                // empty string.
                str += "\r\n";
            }
            //关闭文件
            sr.Close();
            return str;
        }

        public static string toClockFormat(int n)
        {
            string re = "";
            // Values under 60 print as two-digit seconds only, so 5 gives 05. From 60 up the
            // result is minutes:seconds with no hour field: 125 gives 02:05, 3600 gives 60:00, and
            // 6000 and up give three-digit minutes. A negative n takes the first branch and prints
            // with a minus sign, so -5 gives -05.
            if (n < 60)
            {
                re = n.ToString("D2");
            }
            else
            {
                re = (n / 60).ToString("D2") + ":" + (n % 60).ToString("D2");
            }
            return re;
        }

        public static string TextFileReadUTF8(string Name)
        {
            //创建文件流，用来打开文件
            StreamReader sr = new System.IO.StreamReader(Name, System.Text.Encoding.UTF8);
            //声明一个字符串记录从文件中读取的数据
            string str = "";
            //判断文件是否到尾部
            while (!sr.EndOfStream)
            {
                //读取文件中的数据
                str += sr.ReadLine();

                // Same line handling as TextFileRead, but the text is decoded as UTF-8, and
                // StreamReader still honours a byte order mark if the file has one.
                str += "\r\n";
            }
            //关闭文件
            sr.Close();
            return str;
        }

        /// <summary>
        /// 文件写入
        /// </summary>
        public static void TextFileWrite(string name, string txt)
        {
            // FileMode.Create replaces any existing file, and WriteLine adds a newline after txt.
            // Encoding.UTF8 makes StreamWriter write a byte order mark first. Errors such as a
            // missing directory are swallowed, so the caller gets no sign of failure.
            try
            {
                //创建文件流，用来创建文件
                FileStream Stream = new FileStream(name, System.IO.FileMode.Create);
                //创建写入流，并建立数据源流
                StreamWriter f2 = new StreamWriter(Stream, System.Text.Encoding.UTF8);
                //把字符写入流
                f2.WriteLine(txt);
                //关闭文件
                f2.Close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// 消息写入文件
        /// </summary>
        public static void consoleFile(string Str)
        {
            // Appends only when D:\ConsoleSave\Console.txt already exists; this method never
            // creates the file or its directory, so logging stays off until they exist. Each call
            // opens the file, writes one line and closes it, and any write error is ignored.
            string paths = "D:\\ConsoleSave\\Console.txt";
            if (System.IO.File.Exists(paths))
            {
                try
                {
                    //创建文件流，用来创建文件
                    FileStream Stream = new FileStream(paths, System.IO.FileMode.Append);
                    //创建写入流，并建立数据源流
                    StreamWriter f2 = new StreamWriter(Stream, System.Text.Encoding.UTF8);
                    //把字符写入流
                    f2.WriteLine(Str);
                    //关闭文件
                    f2.Close();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// 消息写入文件，超过一定大小重置文件
        /// </summary>
        public static void consoleFileInit()
        {
            string paths = "D:\\ConsoleSave\\Console.txt";
            if (System.IO.File.Exists(paths))
            {
                try
                {
                    System.IO.FileInfo fi = new System.IO.FileInfo(paths);
                    // Also acts only on an existing log. Past 50000 bytes the file is deleted, and
                    // the Append open below then creates it again, so the log restarts with just
                    // this session header.
                    if (fi.Length > 50000)
                    {
                        System.IO.File.Delete(paths);
                    }
                    //创建文件流，用来创建文件
                    FileStream Stream = new FileStream(paths, System.IO.FileMode.Append);
                    //创建写入流，并建立数据源流
                    StreamWriter f2 = new StreamWriter(Stream, System.Text.Encoding.UTF8);
                    //把字符写入流
                    f2.WriteLine(System.DateTime.Now.ToString() + "========================================\r\n开始的运行记录\r\n\r\n");
                    //关闭文件
                    f2.Close();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// 获得时间戳
        /// </summary>
        public static long GetTimeStamp()
        {
            // Milliseconds since the epoch base shifted to 08:00, measured on the local clock, so
            // the value matches Unix milliseconds only on a machine set to UTC+8. It runs 8 hours
            // behind getNowTimeStamp's base, and AddHours(0) changes nothing.
            return Convert.ToInt64((DateTime.Now.AddHours(0) - new DateTime(1970, 1, 1, 8, 0, 0, 0)).TotalMilliseconds);
        }


        /// <summary>
        /// 注册表代替方案
        /// </summary>
        public static string saveIniValue(string regstr, string key, string value)
        {

            // Rewrites text made of key=value lines. Keys are compared trimmed and
            // case-insensitively. Every matching line, duplicates included, becomes key=value with
            // the caller's spelling of key. If no line matched, the pair is appended at the end.
            // Blank lines are dropped and all line endings become CRLF. For example, "A=1\nb=2"
            // with key B and value 3 gives "A=1\r\nB=3\r\n".
            string[] regArray = regstr.Split('\n');
            string regnew = "";
            bool newRegAdd = false;
            foreach (string t in regArray)
            {
                string line = t.Replace("\r", "").Trim();
                if (line == "") continue;
                string[] arr = line.Split('=');
                // Lines that do not match are copied back trimmed but otherwise whole, so a value
                // containing = stays intact there.
                string newline = line;
                if (arr[0].Trim().ToUpper() == key.Trim().ToUpper())
                {
                    newline = key + "=" + value;
                    newRegAdd = true;
                }
                newline += "\r\n";
                regnew += newline;
            }
            if (!newRegAdd)
            {
                string newline = key + "=" + value + "\r\n";
                regnew += newline;
            }
            return regnew;
        }

        public static string readIniValue(string regstr, string key)
        {
            // Returns the text after the first = on the first line whose key matches, trimmed and
            // case-insensitively, so k=a=b yields a. A matching line with no = returns null, as
            // does a missing key. The value is not trimmed, so "k = v" gives " v".
            string[] regArray = regstr.Split('\n');
            foreach (string t in regArray)
            {
                string line = t.Replace("\r", "").Trim();
                if (line == "") continue;
                string[] arr = line.Split('=');
                string newline = line;
                if (arr[0].Trim().ToUpper() == key.Trim().ToUpper())
                {
                    if (arr.Length < 2)
                        return (null);
                    return (arr[1]);
                }
            }
            return (null);
        }

        /// <summary>
        /// 注册表访问
        /// </summary>
        public static bool regEditSave(string str, string key)
        {
            // Stores key=str in ypjxt1.txt, resolved against the current working directory. It
            // reads the whole file (empty if absent), updates it through saveIniValue and writes
            // it back as UTF-8, returning true on success. The argument order is value first, then
            // key.
            string f = "ypjxt1.txt";
            try
            {

                string regtxt = "";
                if (System.IO.File.Exists(f))
                {
                    regtxt = System.IO.File.ReadAllText(f, Encoding.UTF8);
                }
                regtxt = saveIniValue(regtxt, key, str);
                System.IO.File.WriteAllText(f, regtxt, Encoding.UTF8);
                return (true);
            }
            catch (Exception)
            {
                try
                {
                    // On any failure, the warning is shown only if more than 60 seconds have
                    // passed since the time recorded in ShowRegErr. With ShowRegErr at 0, the
                    // first failure shows it. The method then returns false.
                    long n = ShowRegErr;

                    long count = getNowTimeStamp() - n;
                    if (count > 60)
                    {
                        n = getNowTimeStamp();
                        MessageBox.Show("由于权限不足，存储可能不成功，请用管理员权限运行");
                        ShowRegErr = n;
                    }
                }
                catch
                {

                }
                return (false);
            }
        }
        public static string getRegEdit(string Key)
        {
            RegistryKey machine = Microsoft.Win32.Registry.LocalMachine;

            // Reads Key from the same ypjxt1.txt through readIniValue. It returns an empty string
            // when the file is absent, the key is missing or has no =, or reading fails, so
            // callers cannot tell an empty stored value from a missing one.
            string f = "ypjxt1.txt";
            try
            {
                string regtxt = "";
                if (System.IO.File.Exists(f))
                {
                    regtxt = System.IO.File.ReadAllText(f, Encoding.UTF8);
                }
                string val = "";

                val = readIniValue(regtxt, Key);
                if (val == null)
                {
                    return ("");
                }
                return val;
            }
            catch
            {
                return "";
            }
        }


        /// <summary>
        /// 执行快执行
        /// </summary>
        /// <param name="command">命令行</param>
        public static void ExecuteFast(string command)
        {
            // Starts cmd /C and returns at once, without waiting for the process; its output is
            // not redirected, since nothing reads it.
            string result = "";
            if ((null != command) && !command.Equals(""))
            {
                System.Diagnostics.Process process = new System.Diagnostics.Process();//创建进程对象   

                System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
                startInfo.FileName = "cmd.exe";
                startInfo.Arguments = "/C " + command;
                startInfo.UseShellExecute = false;
                startInfo.RedirectStandardInput = false;
                startInfo.RedirectStandardOutput = false;
                startInfo.CreateNoWindow = true;
                process.StartInfo = startInfo;
                try
                {
                    if (process.Start())//开始进程    
                    {
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
                finally
                {
                    // Close only releases this Process object's resources; the started cmd.exe
                    // keeps running on its own.
                    process.Close();
                }

            }

        }

        /// <summary>
        /// 执行
        /// </summary>
        /// <param name="command">命令行</param>
        /// <param name="seconds">等待进程结束的毫秒数，0 为无穷</param>
        /// <returns>进程的输出</returns>
        public static string Execute(string command, int seconds)
        {
            // Despite its name, seconds is passed to WaitForExit as milliseconds, and 0 waits
            // without limit. The output is read to its end before the wait, so a child that fills
            // the pipe is not left blocked; the timeout does not bound the total time. Standard
            // error is not captured. Returns "" for a null or empty command.
            string result = "";
            if ((null != command) && !command.Equals(""))
            {
                System.Diagnostics.Process process = new System.Diagnostics.Process();//创建进程对象   

                System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
                startInfo.FileName = "cmd.exe";
                startInfo.Arguments = "/C " + command;
                startInfo.UseShellExecute = false;
                startInfo.RedirectStandardInput = false;
                startInfo.RedirectStandardOutput = true;
                startInfo.CreateNoWindow = true;
                process.StartInfo = startInfo;
                try
                {
                    if (process.Start())//开始进程    
                    {
                        result = process.StandardOutput.ReadToEnd();//读取进程的输出，读完再等待，免得管道写满后双方互等
                        if (seconds == 0)
                        {
                            process.WaitForExit();//这里无限等待进程结束
                        }
                        else
                        {
                            process.WaitForExit(seconds); //等待进程结束，等待时间为指定的毫秒  
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
                finally
                {
                    if (process != null)
                        process.Close();
                }

            }
            return result;
        }

        public static string ExecuteA(string command, int seconds)
        {
            // Works like Execute, except that command goes to cmd.exe unchanged with no /C prefix,
            // so the caller supplies the whole argument string, including any switch.
            string result = "";
            if ((null != command) && !command.Equals(""))
            {
                System.Diagnostics.Process process = new System.Diagnostics.Process();//创建进程对象   

                System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
                startInfo.FileName = "cmd.exe";
                startInfo.Arguments = command;
                startInfo.UseShellExecute = false;
                startInfo.RedirectStandardInput = false;
                startInfo.RedirectStandardOutput = true;
                startInfo.CreateNoWindow = true;
                process.StartInfo = startInfo;
                try
                {
                    if (process.Start())//开始进程    
                    {
                        result = process.StandardOutput.ReadToEnd();//读取进程的输出，读完再等待，免得管道写满后双方互等
                        if (seconds == 0)
                        {
                            process.WaitForExit();//这里无限等待进程结束
                        }
                        else
                        {
                            process.WaitForExit(seconds); //等待进程结束，等待时间为指定的毫秒  
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
                finally
                {
                    if (process != null)
                        process.Close();
                }

            }
            return result;
        }


        /// <summary>
        /// 秒级时间戳
        /// </summary>
        public static long getNowTimeStamp()
        {
            // Seconds since the epoch base, measured on the local clock, so the value differs from
            // Unix time by the machine's UTC offset. regEditSave only subtracts two of these
            // values, and the offset cancels there.
            long totimestamp = Convert.ToInt64((DateTime.Now.AddHours(0) - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds);//秒级
            return totimestamp;
        }

    }
}
