/*
 * Drives a staff display terminal on a serial port. It finds the port through UartPort and derives
 * a device id from the disk serial and MAC. It logs staff in by sending string commands through
 * mwin.TFTInfo to fetch records and download files, then pushes pictures, ids and name lists to
 * the device. onLogon, or onLogonB with a locally built record, feeds one comma-separated record
 * to onLogonTft. That method parses it into staffContent, calls staffTitle for skin settings and
 * staffOrg_Dev for device attributes, hashes the result, then downloads according to the device
 * type. Evaluations from the device come back through upEvaDat. staffContent, JoFunName,
 * JoAdvTime, MT, additionfile and netmainpic are state shared between these steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Threading;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text.RegularExpressions;
using System.Web;
using System.Net.NetworkInformation;
using EvaDrive;

namespace ClinetEV
{
    /// <summary>
    /// Holds the serial port wrapper and several picture boxes, and implements IDisposable so the
    /// owner can release them together.
    /// </summary>
    class TFT43:IDisposable
    {

        /// <summary>
        /// Every server request, file download, progress update and status message goes through
        /// this window, as "#"-separated command strings passed to TFTInfo or threadTFTInfo.
        /// </summary>
        public MainWindow mwin=null;

        /// <summary>
        /// Set by getDeviceID and sent as DevID, sn or dev in server requests; staffId is set by
        /// onLogon and onLogonB and sent as MID when evaluations are uploaded.
        /// </summary>
        public string deviceId=null;
        public string staffId = null;
        /// <summary>
        /// teamId, orgId and staffId are filled at login and cleared on logout, power-on and device
        /// re-plug; getStaffMeassage counts the user as logged in while teamId or orgId is
        /// non-null.
        /// </summary>
        string teamId=null;
        string orgId = null;

        /// <summary>
        /// orgnum is copied from teamId at the end of a login; manname is assigned only on the
        /// NORMAL device path. Both are returned by getStaffMeassage.
        /// </summary>
        string orgnum = null;
        string manname = null;

        /// <summary>
        /// A single character parsed with byte.Parse and passed to SaveAdvModel; staffTitle
        /// replaces it with the one character read after the "tftadv" key.
        /// </summary>
        string advmode="2";

        /// <summary>
        /// Routes a status code to the window; "SERCON" is sent when the port is found and after a
        /// TFT43_BMP download finishes.
        /// </summary>
        public void SysInfo(string str,string type)
        {
            mwin.serialSysInfo(str, type);
        }

        public byte portDatFlg = 0;
        /// <summary>
        /// "A" or "B". In "A", upEvaDat uploads evaluations to the server and onLogonTft fetches
        /// the staff list from the server; onLogonB and the "es" key switch to "B".
        /// </summary>
        public string type = "A";
        /// <summary>
        /// Holds "FAIL" until portConnect or onSerialPlus reads the type from the port; onLogonTft
        /// asks uart directly instead of reading this field.
        /// </summary>
        public string DeviceType = "FAIL";

        /// <summary>
        /// 0xff means the port was found; isOnline tests for exactly that value, and
        /// SysInfo("SERCON") is only sent when it changes to 0xff.
        /// </summary>
        public byte portOnLine = 0;

        public string GetDeviceIDStr()
        {
            return deviceId;
        }

        /// <summary>
        /// "evalue" while an evaluation has been requested from the device, "none" otherwise;
        /// getDeviceType returns this value, not DeviceType.
        /// </summary>
        public string worktype = "none";
        public ModeTFT MT=new ModeTFT();
        /// <summary>
        /// Layout of the nine card rows for the self-template mode of staffForm. Each array is
        /// indexed by the same row number as staffContent, and setMT overwrites entries from a
        /// staffPad.txt file.
        /// </summary>
        public class ModeTFT
        {
            /// <summary>
            /// One text colour per row; the constructor makes them all dark grey (20,20,20) except
            /// row 5, the star row, which is red.
            /// </summary>
            public Color[] colors;

  
            /// <summary>
            /// Resets the layout arrays, photo area, QR position and titles to their defaults;
            /// colors and qrcontent keep whatever values setMT last gave them.
            /// </summary>
            public void initDefaultMod()
            {
                this.selftemplate = 0;
                FontSize = new int[] { 24, 24, 24, 24, 24, 24, 24, 24, 24 };
                // A negative y means the row is skipped in self-template mode. With these defaults
                // rows 1, 0, 3 and 4 are drawn at y 70, 110, 150 and 190.
                textline_y = new int[] { 110, 70, -1, 150, 190, -1, -1, -1, -1 };
                lineheight = new int[] { 40, 40, 40, 40, 40, 40, 40, 40, 40 };
                linewidth = new int[] { 240, 240, 240, 240, 240, 240, 240, 240, 300 };
                title_x = new int[] { 180, 180, 180, 180, 180, 180, 180, 180, 180 };
                info_x = new int[] { 260, 260, 260, 260, 260, 260, 260, 260, 260 };

                // The staff photo is drawn into a rectangle at x 20, y 54, sized 120 by 160; in
                // fixed layout this height is also divided among the shown rows.
                photoarea_top = 54;
                photoarea_left = 20;
                photoarea_width = 120;
                photoarea_height = 160;

                // Four values: x, y, width and height; the QR code image is generated at width by
                // height and drawn at x, y.
                qrpos = new int[] { 310, 10, 170, 170 };

                titles = new string[] { "工号:", "姓名:", "部门:", "岗位:", "窗口:", "星级:", "签名:", "动态:", "信息:" };
                staffContent2 = new string[] { "", "", "", "", "", "", "", "", "" };

            }

            public int photoarea_top = 54;
            public int photoarea_left = 20;
            public int photoarea_width = 120;
            public int photoarea_height = 160;

            public int[] qrpos = new int[] { 310, 10, 170, 170 };
            public string qrcontent = "";

            /// <summary>
            /// 0 selects the fixed layout driven by staffContent columns 2 and 3; 1, set by
            /// staffForm after a non-empty staffPad.txt is applied, selects the MT arrays.
            /// </summary>
            public int selftemplate = 0;
            public int[] FontSize = new int[] { 24, 24, 24, 24, 24, 24, 24, 24, 24 };
            public int[] textline_y = new int[] { 110, 70, -1, 150, 190, -1, -1, -1, -1 };
            public int[] lineheight = new int[] { 40, 40, 40, 40, 40, 40, 40, 40, 40 };
            public int[] linewidth = new int[] { 240, 240, 240, 240, 240, 240, 240, 240, 300 };
            public int[] title_x = new int[] { 180, 180, 180, 180, 180, 180, 180, 180, 180 };
            public int[] info_x = new int[] { 260, 260, 260, 260, 260, 260, 260, 260, 260 };
            public string[] titles = new string[] { "工号:", "姓名:", "部门:", "岗位:", "窗口:", "星级:", "签名:", "动态:", "信息:" };
            public string[] staffContent2 = new string[] { "", "", "", "", "", "", "", "", "" };

            /// <summary>
            /// Colours are set here, not in initDefaultMod, so a reset of the layout keeps any
            /// colours loaded from a template.
            /// </summary>
            public ModeTFT()
            {
                colors = new Color[9];
                for (int i = 0; i < colors.Length; i++)
                {
                    colors[i] = System.Drawing.Color.FromArgb(20, 20, 20);
                }
                colors[5] = System.Drawing.Color.FromArgb(240, 00, 00);
            }

        }

        /// <summary>
        /// Name list of up to 80 staff. Each row holds a 4-byte check value of the work number,
        /// then 5 bytes taken from the MD5 hex of that person's record. StaffNumber holds the
        /// matching work numbers at the same index.
        /// </summary>
        byte[,] StaffMess=new byte[80,9];
        string[] StaffNumber=new string[80];

        //自编码点阵0-3
        byte[,] JoFunName =new byte[,]{ {0x30,0x30,0x30,0x30,0x30},{0x31,0x31,0x31,0x31,0x31},
            {0x32,0x32,0x32,0x32,0x32},{0x33,0x33,0x33,0x33,0x33}};

        byte[] JoAdvName = new byte[5];

        /// <summary>
        /// Display-time bytes parsed from "keep" fields by Adv, one per advertisement picture and
        /// followed by a 0 after the last one; sent with DownAdvPic.
        /// </summary>
        byte[] JoAdvTime = new byte[50];

        UartPort uart;
        timeHeartBeat beat;

        /// <summary>
        /// pb1 receives the scaled background that staffForm draws on. staffForm loads the photo
        /// into a local pb0 that hides this field.
        /// </summary>
        PictureBox pb0=new PictureBox();
        PictureBox pb1=new PictureBox();
        PictureBox pb2=new PictureBox();
        PictureBox pb3=new PictureBox();
        PictureBox pb4=new PictureBox();
        PictureBox pb5=new PictureBox();

        TextBox txt1=new TextBox();

        /// <summary>
        /// One row per card line. Columns: title, value, show flag ("1" draws the row in fixed
        /// layout), 1-based order slot used for the row's y position, and a fifth value that only
        /// enters the hashed text. Row 5 holds the star string and row 6 the signature.
        /// </summary>
        private string[,] staffContent = {
            { "工号:", "", "1","1","1"},
            { "姓名:", "", "1","2","2"},
            { "部门:", "", "0","4","3"},
            { "岗位:", "", "1","3","4"},
            { "窗口:", "", "0","5","5"},
            { "星级:", "5","1","6","6"},
            
            { "签名:", "", "0","7","7"},
            { "动态:", "", "0","8","8"},
            { "信息:", "", "0","9","9"}
        };
        /// <summary>
        /// Number of rows whose show flag staffTitle set to "1"; staffForm divides the photo area
        /// height by it to get the row pitch, e.g. 160 / 3 = 53.
        /// </summary>
        int staffTitleCnt = 3;

        /// <summary>
        /// MD5 of all staffContent text plus photo, netmainpic and additionfile, so any change in
        /// what the card shows changes it; bytes 27 to 31 identify the staff picture on the device.
        /// </summary>
        string staffMD5 = null;

        /// <summary>
        /// Wires the three UartPort callbacks before searching for the port, because the port can
        /// report status and evaluations as soon as it exists.
        /// </summary>
        public TFT43(MainWindow win)
        {
            mwin = win;
            UartPort.ReturnEv e = upEvaDat;
            UartPort.Porgress h=showProgressDlg;
            UartPort.OnlineStatu m=sendSerialStatu;

            uart = new UartPort(e, m, h);

            // FindUart returning 0xff means a port was found.
            if (uart.FindUart() == 0xff)
            {
                if (portOnLine != 0xff)
                {
                    SysInfo("", "SERCON");
                    portOnLine = 0xff;
                }
            }

            // The device id must exist before portConnect runs, because regAuto sends it.
            getDeviceID();

            // A one-shot 500 ms timer runs portConnect on a thread-pool thread, so the constructor
            // returns without waiting for device detection.
            System.Timers.Timer t = new System.Timers.Timer(500);
            t.Elapsed += new System.Timers.ElapsedEventHandler(portinit);

            // With AutoReset off, Elapsed fires only once.
            t.AutoReset = false;

            t.Enabled = true;

            UseCase();
        }

        
        public void portinit(object source, System.Timers.ElapsedEventArgs e)
        {
            portConnect();
        }

        /// <summary>
        /// Asks the server to join this device to the named local network; the password field is
        /// sent empty. An empty name returns false without a request, otherwise true only if the
        /// reply, with quotes removed, contains "OK".
        /// </summary>
        public bool onConfigNet(string name)
        {
            if (name != "")
            {
                //TFTInfo 先把路径解码一次，名称要编码两次才在查询串里保持编码
                string joinret = mwin.TFTInfo("AJAX#GET#xb/Android/joinLocalNet.php?sn=" + deviceId + "&name=" + HttpUtility.UrlEncode(HttpUtility.UrlEncode(name)) + "&pass=");
                // The reply may come back as a JSON string, so quotes are removed before the test.
                joinret = joinret.Replace("\"", "");
                if (joinret.Contains("OK"))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Shows a port-detection message in the window and writes the path the window reports to
        /// the console.
        /// </summary>
        private void UseCase()
        {
            mwin.TFTInfo("INFO#正在检测串口");
            string str;
            str = mwin.TFTInfo("PATH");

            System.Console.WriteLine("系统路径名是：" + str);
        }

        /// <summary>
        /// Each resource is released in its own try block, so an exception from one still lets the
        /// rest be released.
        /// </summary>
        public void Dispose()
        {
            try
            {
                uart.Dispose();
            }
            catch (Exception e)
            {

            }
            try
            {
                pb0.Dispose();
            }
            catch (Exception e)
            {

            }
            try
            {
                pb1.Dispose();
            }
            catch (Exception e)
            {

            }
            try
            {
                pb2.Dispose();
            }
            catch (Exception e)
            {

            }
            try
            {
                pb3.Dispose();
            }
            catch (Exception e)
            {

            }
            try
            {
                pb4.Dispose();
            }
            catch (Exception e)
            {

            }
            try
            {
                pb5.Dispose();
            }
            catch (Exception e)
            {

            }
            try
            {
                pb.Dispose();
            }
            catch (Exception e)
            {

            }
            try
            {
                txt1.Dispose();
            }
            catch (Exception e)
            {

            }

            try
            {
                beat.Dispose();
            }
            catch (Exception e)
            {

            }
        }

        public string backdat { get; private set; }


        public int i { get; private set; }

        public string name { get; private set; }

        public String pic { get; private set; }

        public string background { get; private set; }

        public string skin { get; private set; }

        public Object Controls { get; private set; }

        /// <summary>
        /// Online-status callback from UartPort; forwards the status code to the window.
        /// </summary>
        public void sendSerialStatu(string statu)
        {
            SysInfo("", statu);
        }


        /// <summary>
        /// Evaluation callback from the device. It resets worktype first, uploads to the server
        /// only in mode "A", and always forwards "EVEND#" plus the result to the window.
        /// </summary>
        public void upEvaDat(string eva)
        {
            worktype = "none";
            if (type == "A")
            {
                upEvaluateDat(eva);
            }
            upEvaluateDatB("EVEND#" + eva);
        }

        /// <summary>
        /// Progress protocol: 0 creates and shows a new dialog, exactly 1 closes it, and any other
        /// value, such as the 5 to 15 passed by onLogonTft, is only sent as "PROGRESS#value".
        /// </summary>
        public void showProgressDlg(double jindu, string title)
        {
            if (jindu == 0.0)
            {
                mwin.progressDlg = new Clent.ProgressShow();
                mwin.progressDlg.setText(title);
                mwin.progressDlg.setProgress(0);
                mwin.progressDlg.Show();
            }
            else if (jindu == 1)
            {
                mwin.progressDlg.Close();
            }
            else
            {
                mwin.threadTFTInfo("PROGRESS#" + jindu.ToString());
            }

            // Pumps window messages so the dialog repaints while the calling thread is busy with a
            // long serial transfer.
            System.Windows.Forms.Application.DoEvents();
  
        }

        /// <summary>
        /// Busy-waits on Environment.TickCount while pumping messages, so the UI still responds but
        /// the calling thread is held for the whole wait.
        /// </summary>
        public void delay(int milliSecond)
        {
            int start = System.Environment.TickCount;
            while (Math.Abs(System.Environment.TickCount - start) < milliSecond)　　　　　　//毫秒
            {
                System.Windows.Forms.Application.DoEvents();
            }
        }

        /// <summary>
        /// Deletes every entry in the "downpic" folder, resolved against the current directory, so
        /// no pictures from an earlier login are left. Any exception, such as a missing folder, is
        /// swallowed.
        /// </summary>
        public void FileInit()
        {

            string foldPath = "downpic";
            try
            {
                DirectoryInfo dir = new DirectoryInfo(foldPath);
                FileSystemInfo[] fileArr = dir.GetFileSystemInfos();

                foreach (var item in fileArr)
                {
                    File.Delete(item.FullName);
                }
            }
            catch
            {

            }

        }


        /// <summary>
        /// Finds "field": and takes text up to the next comma, then removes quotes, the field name
        /// and colons. Example: {"a":"x","b":2} with field a gives "a":"x", then a:x, then x. A
        /// missing field returns "". A colon or the field name inside the value is removed as well.
        /// </summary>
        public string getJsonField(string json,string field)
        {
            int mt=json.IndexOf("\"" + field +"\":");
            string[] s;
            string temp, dat;
            if (mt == -1) return "";

            temp = json.Substring(mt, json.Length - mt);
            s = temp.Split(',');
            dat = s[0].Replace("\"", "");
            dat =dat.Replace(field, "");
            dat =dat.Replace(":", "");

            return dat;
        }

        /// <summary>
        /// Linear search over the list built by GetAllStaffMessage, comparing trimmed work numbers.
        /// It returns a fresh 9-byte copy of the matching StaffMess row, or null when no row
        /// matches.
        /// </summary>
        public byte [] getMd5byWorknum(string id)
        {
            byte[] mt = new byte[9];
            for (int i = 0; i < 80; i++)
            {
                if (StaffNumber[i] == null) continue;
                if (StaffNumber[i].Trim() == id.Trim())
                {
                    for (j = 0; j < 9; j++)
                    {
                        mt[j] = StaffMess[i, j];
                    }
                    return mt;
                }
            }
            return null;
        }


        //从机构人员列表（OrgPerson）取出每人的工号，生成名单：4字节工号校验，5字节人员标识
        public void GetAllStaffMessage(string backdat)
        {
            // Removing quotes and brackets, then splitting on "}", leaves one piece per person
            // object: {Num:1001,Name:x} becomes the piece "{Num:1001,Name:x". Pieces without a Num
            // field are skipped, and only the first 80 people are kept.
            string[] persons = backdat.Replace("\"", "").Replace("[", "").Replace("]", "").Split('}');
            int n = 0;
            for (int k = 0; k < persons.Length && n < 80; k++)
            {
                string num = "";
                foreach (string f in persons[k].Replace("{", "").Split(','))
                {
                    string[] kv = f.Split(':');
                    if (kv.Length > 1 && kv[0].Trim() == "Num") num = kv[1].Trim();
                }
                if (num == "") continue;
                // Takes hex characters 8 to 15 of the MD5 of the work number as a uint.
                // BitConverter gives its bytes in machine order, so 0x0A1B2C3D becomes 3D 2C 1B 0A
                // on little-endian hardware. onLogonTft computes the same value for the logged-in
                // user.
                byte[] crc = System.BitConverter.GetBytes(Convert.ToUInt32(CommFun.Md5Hash(num).Substring(8, 8), 16));
                // The last five characters of the 32-character MD5 hex of the whole person text,
                // as ASCII bytes, so any change in the person's record changes these five bytes.
                byte[] md5 = System.Text.Encoding.Default.GetBytes(CommFun.Md5Hash(persons[k]));
                StaffNumber[n] = num;
                for (int m = 0; m < 4; m++) StaffMess[n, m] = crc[m];
                for (int m = 0; m < 5; m++) StaffMess[n, m + 4] = md5[m + 27];
                n++;
            }
            // Nulls the unused slots so entries from an earlier, longer list cannot match in
            // getMd5byWorknum.
            for (; n < 80; n++) StaffNumber[n] = null;
        }

        /// <summary>
        /// Parses one record of key:value pairs separated by commas. Checks run in order and the
        /// first key contained in the item wins, so MechNum must be tested before Num.
        /// Split(':')[1] keeps only text up to a second colon. It returns "false" only when a full
        /// download is needed while the server is unreachable and the staff entry is not new.
        /// </summary>
        public string onLogonTft(string backdat)
        {
            string name = null;
            string pos = null;
            string num = null;
            string[] apps = backdat.Split(',');
      
            string photo = "";
            byte[] md5_jobnumber = new byte[5];


            uint crcint = 0;
            string CrcStr="";

            // NORMAL devices get no pictures, so only the other types show the progress dialog.
            if (uart.GetDeviceType() != "NORMAL")
            {
                showProgressDlg(0, "正在校验数据，请稍候");
            }
            // Empties downpic before staffTitle, Adv and staffForm write the new F0x, A0x and P00
            // pictures.
            FileInit();
       
            for (int i = 0; i < apps.Length; i++)
            {
                if (apps[i].Contains("MechNum"))
                {                  
                    orgId = apps[i].Split(':')[1];
                }
                else if (apps[i].Contains("org"))
                {
        
                    teamId = apps[i].Split(':')[1];
                    staffContent[2, 1] = teamId;
                }
                else if (apps[i].Contains("starnum"))
                {
                    staffContent[5, 1] = apps[i].Split(':')[1];
                    // Star counts 1 to 5 become strings of star glyphs; any other value is drawn
                    // as it came.
                    switch (staffContent[5, 1])
                    {
                        case "1":
                            staffContent[5, 1] = "       ★       ";
                            break;
                        case "2":
                            staffContent[5, 1] = "     ★   ★     ";
                            break;
                        case "3":
                            staffContent[5, 1] = "  ★  ★  ★  ";
                            break;
                        case "4":
                            staffContent[5, 1] = "  ★ ★ ★ ★  ";
                            break;
                        case "5":
                            staffContent[5, 1] = "★ ★ ★ ★ ★";
                            break;
                    }
                }
                else if (apps[i].Contains("Name"))
                {
                    staffContent[1, 1] = System.Text.RegularExpressions.Regex.Unescape(apps[i].Split(':')[1]);
                    name = staffContent[1, 1];
                }
                else if (apps[i].Contains("Num"))
                {
                    staffContent[0, 1] = apps[i].Split(':')[1];
                    num = staffContent[0, 1];
                }
                else if (apps[i].Contains("Position"))
                {
                    staffContent[3, 1] = System.Text.RegularExpressions.Regex.Unescape(apps[i].Split(':')[1]);
                    pos = staffContent[3, 1];
                }
                else if (apps[i].Contains("Pic"))
                {
                    photo = apps[i].Split(':')[1];
                    // The photo value arrives URL-encoded; after a "[" it may also carry a
                    // signature, which staffForm splits off.
                    photo = HttpUtility.UrlDecode(photo);
                }
                else if (apps[i].Contains("adv")){
                    CommFun.consoleFile("广告下载");
                    adv = apps[i].Split(':')[1];
                    if (adv != "")
                    {
                        string picname;
                        // For "abv.txt" the id comes from the MD5 of the local skin\abv.txt, so
                        // the device sees a new id whenever that file's content changes. If the
                        // file is absent the item is skipped and the advertisement id stays all
                        // zero bytes.
                        if (adv == "abv.txt")
                        {
                            if( File.Exists(".\\skin\\abv.txt"))
                            {
                                picname =CommFun.GetMD5HashFromFile(".\\skin\\abv.txt");
                                picname += ".txt";

                            }
                            else
                            {
                                continue;
                            }
                        }
                        else
                        {
                            picname = adv;
                        }

                        // Bytes 27 to 31 of the name form the 5-byte advertisement id; for a
                        // 32-character name these are its last five characters, and a name shorter
                        // than 32 bytes throws here.
                        byte[] BAdvName = System.Text.Encoding.Default.GetBytes(picname);
                        for (byte i8 = 0; i8 < 5; i8++)
                        {
                            md5_jobnumber[i8] = BAdvName[(i8 + 27)];
                        }
                        Adv(picname);                       
                    }
                    else
                    {
                        CommFun.consoleFile("准备下载默认图片");
                        // An empty adv value falls back to skin/default1.jpg; its id comes from a
                        // fixed name, and the id stays zero if that file is absent.
                        if (defaultAdv() == true)
                        {
                            CommFun.consoleFile("默认图片下载完成");
                            string picname = "XKDJLSLWFE8DIP3QJ7N0IWZY1UHLQLP1";
                            byte[] BAdvName = System.Text.Encoding.Default.GetBytes(picname);
                            for (byte i8 = 0; i8 < 5; i8++)
                            {
                                md5_jobnumber[i8] = BAdvName[(i8 + 27)];
                            }                            
                        }
                    }
                }
    
                else if (apps[i].Contains("msg"))
                {
                    msg = apps[i].Split(':')[1];                  
                }
                else if (apps[i].Contains("skin"))
                {
                    // staffTitle must run here, before the hash below and before staffForm,
                    // because it sets row flags, titles, function picture ids, additionfile and
                    // netmainpic.
                    skin = apps[i].Split(':')[1];
                    staffTitle(skin);
                }
            }
            

            // NORMAL devices only report the login to the window; the name list and pictures are
            // not sent.
            if (uart.GetDeviceType() == "NORMAL")
            {        
                manname = name;
                orgnum = teamId;
                mwin.threadTFTInfo("OKLOG#" + name + "#" + num + "#" + orgnum);
                return "true";
            }


            string changed = CommFun.getRegEdit("Address");
            string[] lookaad = changed.Split(new string[] { "//" }, 2, StringSplitOptions.RemoveEmptyEntries);
            Boolean ldk = false;
            try {

                string dip = lookaad[1];
                if (dip == "127.0.0.1:8068")
                {
                    ldk = true;
                }
                else if(dip == "0.0.0.0:8068")
                {
                    dip = "127.0.0.1:8068";
                }

            }
            catch
            {

            }


            // staffOrg_Dev fills the window and department rows, rows 4 and 2, from the server's
            // device record.
            if(!ldk)
            {
                staffOrg_Dev(deviceId);//设备属性下载
            }

            string crystr="";
            // Joins every cell with "-" and every row with CRLF, so titles, values, flags and
            // order all feed staffMD5.
            for (int i10 = 0; i10 < staffContent.GetLength(0); i10++)
            {
                for (int j11 = 0; j11 < staffContent.GetLength(1); j11++)
                {
                    crystr = crystr + staffContent[i10, j11] + "-";                
                }
                crystr = crystr + "\r\n";
            }
            string additionfilestr = "";
            if (additionfile != null)
            {
                additionfilestr = additionfile;
            }
            // additionfile can be null; it is replaced by "" so the concatenation is the same
            // whenever no extra skin archive is set.
            staffMD5 = CommFun.Md5Hash(crystr + photo + netmainpic + additionfilestr);

            // TFT43_BMP sends everything on each login: four function pictures, the
            // advertisements, then the rendered staff card. The ids sent come from JoFunName,
            // md5_jobnumber and staffMD5.
            if (uart.GetDeviceType() == "TFT43_BMP")
            {
                byte[] md5 = new byte[32];
                byte[] md5_math = new byte[5];
                byte i1 = 0;

                CrcStr = CommFun.Md5Hash(num);
                crcint = Convert.ToUInt32(CrcStr.Substring(8, 8), 16);
                byte[] Bcrc = System.BitConverter.GetBytes(crcint);


                if (staffMD5.Length < 32)
                {
                    System.Windows.MessageBox.Show("头像文件名为空?");
                }

                md5 = System.Text.Encoding.Default.GetBytes(staffMD5);
                for (i1 = 0; i1 < 5; i1++)
                {
                    md5_math[i1] = JoFunName[0, i1];
                }
                // Slots 0 to 3 each take the 5-byte id that staffTitle set in JoFunName, or the
                // defaults "00000" to "33333" in ASCII.
                uart.DownFunctionPic(0, md5_math);
                for (i1 = 0; i1 < 5; i1++)
                {
                    md5_math[i1] = JoFunName[1, i1];
                }
                uart.DownFunctionPic(1, md5_math);
                for (i1 = 0; i1 < 5; i1++)
                {
                    md5_math[i1] = JoFunName[2, i1];
                }
                uart.DownFunctionPic(2, md5_math);
                for (i1 = 0; i1 < 5; i1++)
                {
                    md5_math[i1] = JoFunName[3, i1];
                }
                uart.DownFunctionPic(3, md5_math);
                // The advertisement id was chosen while the adv item was parsed, and JoAdvTime was
                // filled by Adv or defaultAdv.
                uart.DownAdvPic(JoAdvTime, md5_jobnumber);

                for (i1 = 0; i1 < 5; i1++)
                {
                    md5_math[i1] = md5[i1 + 27];
                }

                // Renders the card into downpic\P00.jpg before DownStaffPic, which is called with
                // the work-number check value and the last five bytes of staffMD5.
                staffForm(backdat, photo, ".\\downpic\\P00.jpg");

                // portOnLine is set to 0xff after the download, so isOnline reports true from then
                // on.
                uart.DownStaffPic(Bcrc, md5_math);
                uart.SaveAdvModel(byte.Parse(advmode));
                portOnLine = 0xff;
                SysInfo("", "SERCON");

            }
            else if (uart.GetDeviceType() == "TFT43_ICL")
            {
                // TFT43_ICL first asks the device whether it already holds each id. Any function
                // picture answer other than 0xff sets download to 0, which forces the full
                // download further down.
                byte[] md5 = new byte[32];
                byte[] md5_math = new byte[5];
                byte i1,download=0xff;

                CrcStr = CommFun.Md5Hash(num);
                crcint = Convert.ToUInt32(CrcStr.Substring(8, 8), 16);

                // Values 5 to 15 only send PROGRESS text; the later call with 1 closes the dialog.
                showProgressDlg(5, "正在初始化，请稍候");

                for (i1 = 0; i1 < 5; i1++)
                {
                    md5_math[i1] = JoFunName[0, i1];
                }
                // 0xff from CheckFunctionName means the device already holds this id.
                if (uart.CheckFunctionName(0, md5_math) != 0xff) download = 0;

                showProgressDlg(6, "正在初始化，请稍候");
                for (i1 = 0; i1 < 5; i1++)
                {
                    md5_math[i1] = JoFunName[1, i1];
                }
                if (uart.CheckFunctionName(1, md5_math) != 0xff) download = 0;

                showProgressDlg(7, "正在初始化，请稍候");
                for (i1 = 0; i1 < 5; i1++)
                {
                    md5_math[i1] = JoFunName[2, i1];
                }
                if (uart.CheckFunctionName(2, md5_math) != 0xff) download = 0;

                showProgressDlg(8, "正在初始化，请稍候");
                for (i1 = 0; i1 < 5; i1++)
                {
                    md5_math[i1] = JoFunName[3, i1];
                }
                if (uart.CheckFunctionName(3, md5_math) != 0xff) download = 0;

                showProgressDlg(9, "正在初始化，请稍候");
                // A changed advertisement id is sent at once, and it also forces the full
                // download.
                if (uart.CheckAdvName(md5_jobnumber) != 0xff)
                {
                    download = 0;
                    uart.DownAdvPic(JoAdvTime, md5_jobnumber);
                }
                uart.SaveAdvModel(byte.Parse(advmode));

                if (staffMD5.Length < 32)
                {
                    System.Windows.MessageBox.Show("头像文件名为空?");
                }

                md5 = System.Text.Encoding.Default.GetBytes(staffMD5);

                for (i1 = 0; i1 < 5; i1++)
                {
                    md5_math[i1] = md5[i1 + 27];
                }

                showProgressDlg(10, "正在初始化，请稍候");

                // The staff list request names this device; the list is used to build StaffMess
                // for the whole organisation.
                string url = "XB/Android/OrgPerson.php?DevID=" + deviceId;
                string backdatx = backdat;
                // Mode "A" fetches the list and caches it in OrgPerson.txt, or reads the cache
                // when there is no server. Mode "B" uses the single record built by onLogonB as
                // the list.
                if (type != "B")//A模式下
                {

                    // With no server and no cache the list is empty, so the user is not found and
                    // a full download is attempted.
                    if (uart.islocal.isNoServer())
                    {
                        if (File.Exists("OrgPerson.txt"))
                        {
                            backdatx = CommFun.TextFileRead("OrgPerson.txt");
                        }
                        else
                        {
                            backdatx = "";
                        }
                    }
                    else
                    {
                        backdatx = mwin.TFTInfo("AJAX#GET#" + url);
                        if (File.Exists("OrgPerson.txt"))
                        {
                            File.Delete("OrgPerson.txt");
                        }
                        CommFun.TextFileWrite("OrgPerson.txt", backdatx);
                    }
                }


                showProgressDlg(15, "正在初始化，请稍候");
                // Builds the 80-entry name list; it must come before getMd5byWorknum, which
                // searches it.
                GetAllStaffMessage(backdatx);
                showProgressDlg(1, "正在初始化，请稍候");

                // A user missing from the list forces a full download. CheckLogin1 returning
                // non-0xff with everything else current marks the staff as needing download
                // through staffNeedDown, then forces the full download.
                byte[] md5_tp_mb = getMd5byWorknum(num);
                if (md5_tp_mb == null)
                {
                    download = 0;
                }
                else
                {
                    byte stafin = uart.CheckLogin1(md5_tp_mb);
                    if (stafin != 0xff)
                    {
                        if (download == 0xff)
                        {
                            uart.islocal.staffNeedDown();
                            download = 0;
                        }
                    }
                }

                // Full download: function pictures, staff pictures and the name list, all from the
                // shared arrays.
                if (download == 0)//全量下载
                {
                    // Offline, the full download is refused unless the staff was flagged as new; a
                    // flagged staff continues in offline mode with a warning.
                    if ((uart.islocal.isNoServer()) && (!uart.islocal.isNewStaff()))
                    {
                        System.Windows.MessageBox.Show("目前无法接通服务器，无法登录。");
                        return "false";
                    }

                    if (uart.islocal.isNoServer())
                    {

                        System.Windows.MessageBox.Show("目前无法接通服务器，将使用简约模式脱机工作，。");
                    }

                    // These overloads take the whole tables, unlike the per-slot calls in the
                    // TFT43_BMP path.
                    uart.DownFunctionPic(JoFunName);

                    uart.DownStaffPic(StaffMess);

                    uart.downloadNamelist(StaffMess);
                }

                if (md5_tp_mb != null)
                {
                    uart.CheckLogin(md5_tp_mb);
                }
            }
            System.Windows.Forms.Application.DoEvents();

            // Both device paths end by telling the window name, number and team.
            orgnum = teamId;
            mwin.threadTFTInfo("OKLOG#" + name + "#" + num + "#"+ orgnum);

            return "true";
        }

        /// <summary>
        /// Returns "" on success, otherwise a message for the user. staffId is set before the
        /// request, so it keeps the number even when login fails.
        /// </summary>
        public string onLogon(string num)
        {
            string backdat = null;
            string url = null;

            // Clears any earlier offline state before trying the server again.
            uart.islocal.serverConnected();

            url = "AJAX#GET#xb/android/login.php?ManID=";
            url += num+"&DevID=";
            staffId = num;
            url += deviceId;
            backdat=mwin.TFTInfo(url);
            backdat = backdat.Replace("\"", "");
            System.Console.WriteLine("登录返回：" + backdat);

            // "err" also drops the locally cached user; "noreg" only signs out.
            if (backdat == "err")
            {
                mwin.localRemoveUser(num);
                mwin.SignOutEarseUser();
                return "工号错误";
            }
            else if (backdat == "noreg")
            {
                mwin.SignOutEarseUser();
                return "设备未注册,请打开设置窗口扫码完成注册";
            }
            else
            {
                // A network error reply falls back to the cached record saved by localSaveUser on
                // an earlier login, and marks offline mode; a real reply refreshes that cache.
                if (backdat.IndexOf("网络响应异常") != -1)
                {
                    backdat = mwin.localLogon(num);
                    if (backdat == "err")
                    {
                        mwin.SignOutEarseUser();
                        return "网络响应异常";
                    }
                    uart.islocal.noServer();
                }
                else
                {
                    mwin.localSaveUser(num, backdat);
                }

                // onLogonTft returns "false" only for a required full download while offline and
                // not flagged as new.
                if (onLogonTft(backdat) == "false")
                {
                    return "目前无法接通服务器，无法登录。";
                }

                return "";
            }
        }

        /// <summary>
        /// Replaces every %name% placeholder in src with v.
        /// </summary>
        public string setJsonRow(string src, string name,string v)
        {
            string s = "";
            s = src.Replace("%" + name +"%", v);
            return s;
        }



        /// <summary>
        /// Builds the same comma-separated key:value record that onLogonTft parses, with fixed
        /// skin.txt and abv.txt, so no server login request is made. Values must not contain commas
        /// or colons or they split into extra fields. It always returns true.
        /// </summary>
        public bool onLogonB(string num, string pos, string name, string equ,string org, string star, string inf,string photo)
        {

            this.type = "B";
            this.staffId = num;

            this.teamId= equ;
            this.orgId = org;

            uart.SetLedShow( star);

 
            // The keys here must match the substrings onLogonTft tests, such as MechNum, org,
            // Name, Num, starnum, Pic, Position, skin, adv and msg; id, equ and star match none of
            // them.
            String dataStr = "{MechNum:10001,org:%org%,id:%devid%,Name:%name%,Num:%num%,starnum:%starnum%,Pic:%photo%,Position:%pos%,skin:skin.txt,adv:abv.txt,msg:,intact:,equ:%equ%,star:80,22,24,8,4,18}";
            dataStr = setJsonRow(dataStr, "devid", deviceId);
            dataStr = setJsonRow(dataStr, "name", name);
            dataStr = setJsonRow(dataStr, "num", num);
            dataStr = setJsonRow(dataStr, "pos", pos);
            dataStr = setJsonRow(dataStr, "org", org);
            dataStr = setJsonRow(dataStr, "photo", photo);
            dataStr = setJsonRow(dataStr, "equ", equ);
            dataStr = setJsonRow(dataStr, "starnum", star);

            // Its return value is ignored, and the window then gets a second OKLOG with team "0".
            this.onLogonTft(dataStr);
            mwin.threadTFTInfo("OKLOG#" + name + "#" + num + "#0");
            
            return true;

        }

        /// <summary>
        /// Maps UI keys to device commands: "uev" cancels, "ev" and "es" start an evaluation in
        /// mode A or B, and "logout" also clears the login ids. It always returns false.
        /// </summary>
        public bool onBtnPress(string key)
        {
            byte[] mt = new byte[10];
            switch (key)
            {
                // Resetting worktype here means getDeviceType reports "none" as soon as the cancel
                // is sent.
                case "uev":
                    worktype = "none";
                    uart.SendCancelEvaluate();
                    mwin.threadTFTInfo("EVPASS");
                    break;
                case "es":
                    this.type = "B";
                    worktype = "evalue";
                    uart.SendEvaluate();
                    mwin.threadTFTInfo("EVING");
                    break;
                case "ev":
                    this.type = "A";
                    worktype = "evalue";
                    mwin.threadTFTInfo("EVING");
                    uart.SendEvaluate();
                    break;
                case "welcom":
                    uart.SendWelcome();
                    break;
                case "pause":
                    uart.SendPause();
                    break;
                case "wait":
                    uart.SendWait();
                    break;
                // Clearing the ids makes getStaffMeassage return "" until the next login.
                case "logout":
                    uart.SendLogout();
                    staffId = null;
		            teamId = null;
		            orgId = null;
                    mwin.threadTFTInfo("LOGOUT");
                    break;
                default:
                    break;
            }
            return false;
        }

        /// <summary>
        /// Uploads one evaluation as a Movement.php query; GP carries teamId and MN orgId. Any
        /// reply other than exactly "OK" stores the record offline through the window.
        /// </summary>
        public void upEvaluateDat(string ev)
        {
            string a1 = "DID=";
            string a2 = "&MID=";
            string a3 = "&GP=";
            string a4 = "&MN=";

            string a5 = "&EXIT=&EV=";
            string a6 = "&INF=&card=";

            String dataStr=null;

            // A null id concatenates as an empty string, so the query is still well formed after a
            // logout.
            dataStr = a1 + deviceId + a2 + staffId + a3 + teamId + a4 + orgId + a5 + ev + a6;

            string mt;
            mt = mwin.TFTInfo("AJAX#GET#xb/android/Movement.php?" + dataStr);
            // The comparison is exact, so "OK" inside quotes also counts as a failure.
            if (mt != "OK")
            {
                mwin.offLineSavData(deviceId, ev, staffId, orgId, teamId);
            }
            System.Console.WriteLine("数据上传返回：" + mt);

        }

        public void upEvaluateDatB(string ev)
        {
            mwin.threadTFTInfo(ev);           
        }

        /// <summary>
        /// Returns "name#staffId#orgnum" while teamId or orgId is set, else "". The name part is
        /// filled only on the NORMAL device path.
        /// </summary>
        public string getStaffMeassage()
        {
            if ((teamId!=null)
                || (orgId!=null ))    
                return manname + "#" + staffId + "#" + orgnum;
            else return "";
        }

        /// <summary>
        /// Runs only while the registry Address is empty or equals the cloud address coded in this
        /// method, and an autoreg.txt token file exists. It sends the token without whitespace,
        /// plus the device id, and returns true only for an exact "OK".
        /// </summary>
        public bool regAuto()
        {
            // A custom server address means the device was configured elsewhere, so no automatic
            // registration is tried.
            string address_tp = CommFun.getRegEdit("Address");
            if (address_tp == "https://www.cloud-platform.example" || address_tp == "")
            {
                if (File.Exists("autoreg.txt"))
                {
                    string instr = CommFun.TextFileRead("autoreg.txt");

                    instr = instr.Replace("\r", "");
                    instr = instr.Replace("\n", "");
                    instr = instr.Replace(" ", "");

                    mwin.showInitMessage("启动自动注册");
                    string url_tp = "https://www.cloud-platform.example/xb/extphp/autoreg.php?t=" + instr + "&dev=" + deviceId;

                    string str = HttpAJAX.RequestByGet(url_tp);
                    if (str == "OK")
                    {
                        mwin.balloonMessage("云平台自动注册成功，程序即将重启");
                        // The token file is deleted on success and on failure, so each file gives
                        // one attempt.
                        File.Delete("autoreg.txt");
                        return true;
                    }
                    else
                    {
                        mwin.balloonMessage("云平台自动注册信息："+str);
                        File.Delete("autoreg.txt");
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Runs once on the timer thread. It reads the device type, tells the window to show the
        /// logged-out state for BMP and NORMAL devices, then tries automatic registration.
        /// </summary>
        public void portConnect()
        {

            DeviceType = uart.GetDeviceType();

            // The id is recomputed here because getDeviceID may run again after the constructor.
            if (DeviceType == "TFT43_BMP")
            {
                getDeviceID();
                mwin.threadTFTInfo("LOGOUT");
            }

            if (DeviceType == "NORMAL")
            {
                getDeviceID();
                mwin.threadTFTInfo("LOGOUT");
            }

            // After registration succeeds the reboot script is started, and the socket close and
            // application shutdown are sent to the window's dispatcher thread.
            if (regAuto())
            {
                CommFun.ExecuteFast("reboot.vbs");
                //定时器线程调用时，关闭与退出交给窗口线程
                mwin.Dispatcher.Invoke(new Action(() =>
                {
                    mwin.CloseClientSocket();
                    System.Windows.Application.Current.Shutdown();
                }));
            }
        }

        public string msg { get; set; }

        /// <summary>
        /// Returns worktype ("none" or "evalue"), not DeviceType.
        /// </summary>
        public string getDeviceType()
        {
            return worktype;
        }

        public bool isOnline()
        {
            if (portOnLine == 0xff)
            {
                return true;
            }
            else return false;
        }

        public string adv { get; set; }

        /// <summary>
        /// Device-arrival handler. It does nothing while the port reports "open". Otherwise it
        /// waits, drops the old port, clears the login and builds a new UartPort with the same
        /// callbacks.
        /// </summary>
        public void onSerialPlus()
        {
            if (uart.getStatue() == "open")
                return;

            System.Console.WriteLine("设备已插入");
            // Blocks the calling thread for 5 seconds before the new port is opened.
            System.Threading.Thread.Sleep(5000);

            uart.Dispose();
            uart = null;
            staffId = null;
            teamId = null;
            orgId = null;
            mwin.threadTFTInfo("LOGOUT");
            UartPort.ReturnEv e = upEvaDat;
            UartPort.Porgress h = showProgressDlg;
            UartPort.OnlineStatu m = sendSerialStatu;

            uart = new UartPort(e,m, h);
            
            // onPowerOn runs only if portOnLine was not already 0xff.
            if (uart.FindUart() == 0xff)
            {
                if (portOnLine != 0xff)
                {
                    SysInfo("", "SERCON");
                    portOnLine = 0xff;
                    onPowerOn();
                }
            }

            System.Console.WriteLine("设备已关闭");
            DeviceType = uart.GetDeviceType();
            System.Console.WriteLine("设备已初始化");
        }

        /// <summary>
        /// Clears the login ids and tells the window the user is logged out.
        /// </summary>
        public void onPowerOn()
        {
            staffId = null;
            teamId = null;
            orgId = null;
            mwin.threadTFTInfo("LOGOUT");
        }


        public void onSerialRemove()
        {
        }



        //获取mac地址
        public string GetMacAddressByNetworkInformation()
        {
            // Returns the MAC of the first Ethernet adapter whose registry PnpInstanceID starts
            // with "PCI", as 12 hex digits with no separators. It returns "" when none matches or
            // any exception occurs.
            string mac = string.Empty;
            const string MacRegistryKeyPath = @"SYSTEM\CurrentControlSet\Control\Network\{4D36E972-E325-11CE-BFC1-08002BE10318}\";

            try
            {
                System.Net.NetworkInformation.NetworkInterface[] interfaces =
                System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
                foreach (System.Net.NetworkInformation.NetworkInterface adapter in interfaces)
                {
                    if (adapter.NetworkInterfaceType ==
                    System.Net.NetworkInformation.NetworkInterfaceType.Ethernet
                    && adapter.GetPhysicalAddress().ToString().Length != 0)
                    {
                        string fileRegistryKey = MacRegistryKeyPath + adapter.Id + @"\Connection";
                        Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(fileRegistryKey, false);
                        if (rk != null)
                        {
                            string fPnpInstanceID = rk.GetValue("PnpInstanceID", "").ToString();
                            int fMediaSubType = Convert.ToInt32(rk.GetValue("MediaSubType", 0));
                            // The PCI prefix keeps adapters on the PCI bus and skips those from
                            // other enumerators, such as USB or software adapters.
                            if (fPnpInstanceID.Length > 3 &&
                                fPnpInstanceID.Substring(0, 3) == "PCI")
                            {
                                mac = adapter.GetPhysicalAddress().ToString();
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
            return mac;
        }




        /// <summary>
        /// Returns the MAC of the first interface whose status is Up, in the order
        /// GetAllNetworkInterfaces lists them.
        /// </summary>
        public static string GetMacByNetworkInterface()
        {
            var macList = new List<string>();
            NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();

            var macinfo = nics.Where(p => p.OperationalStatus == OperationalStatus.Up).FirstOrDefault().GetPhysicalAddress().ToString();

            return macinfo;
        }


        




        /// <summary>
        /// Derives a numeric device id from the first disk serial plus the PCI Ethernet MAC. If the
        /// serial cannot be read, only the MAC is hashed.
        /// </summary>
        public void getDeviceID()
        {
            System.Management.ManagementObjectSearcher mos = new System.Management.ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMedia");
            string diskID = null;

            try
            {
                foreach (System.Management.ManagementObject mo in mos.Get())
                {
                    diskID = mo["SerialNumber"].ToString().Trim();
                    break;
                }
            }
            catch (Exception e)
            {

                CommFun.consoleFile(e.Message);
            }

            try
            {
                // A null diskID concatenated with the MAC gives just the MAC, and
                // GetMacAddressByNetworkInformation returns "" rather than throwing.
                diskID += GetMacAddressByNetworkInformation();
            }
            catch (Exception e2)
            {

                CommFun.consoleFile(e2.Message);
            }

            // The text is hashed as UTF-16 bytes, so the same serial and MAC always give the same
            // id.
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] MD5buffer = Encoding.Unicode.GetBytes(diskID);
            byte[] b = md5.ComputeHash(MD5buffer);
            // Appends bytes 5 to 9 of the hash as unpadded decimals: 7, 200, 0, 31, 255 give "116"
            // + "7200031255". The id length therefore varies between 8 and 18 characters.
            deviceId = "116";
            for (byte i = 5; i < 10; i++)
            {
                deviceId += b[i].ToString();
            }
        }

        public byte[] bur { get; set; }


        /// <summary>
        /// Scales any picture to the 480x272 screen without keeping the aspect ratio and saves it
        /// as JPEG in downpic. An empty name writes nothing, and the result is always "true".
        /// </summary>
        public string savePicFile(string picName,string saveName)
        {
            if (picName != "")
            {
                string path = "./downpic/";
                System.Drawing.Bitmap b1 = new System.Drawing.Bitmap(picName);
                // The scaled copy is saved, and both bitmaps are disposed so the source file is
                // not left locked.
                System.Drawing.Bitmap bs = new System.Drawing.Bitmap(b1, 480, 272);
                bs.Save(path + saveName, System.Drawing.Imaging.ImageFormat.Jpeg);
                bs.Dispose();
                b1.Dispose();
            }

            return "true";
        }


        /// <summary>
        /// The download reply is a local file path, opened here. It lists advertisement objects
        /// with keep, type and path fields. Pictures of type "pic" that have a keep value are
        /// downloaded and saved in order as A00.jpg, A01.jpg and so on.
        /// </summary>
        private string Adv(string adv)
        {
            string backdat= mwin.TFTInfo("DOWN#OTHER#" + adv);
            System.Console.WriteLine("文件下载返回：" + backdat);
            string picname = null;

            if (backdat != "")
            {
                string picUrl = null;//图片名字
                string[] picnameArray = new string[21];

                int getstring1;
                int p1=0;
                string k3,k4;
                byte[] rb=new byte[100];
                // An empty reply skips parsing and nothing is saved.
                StreamReader m_StreamReader = new StreamReader(backdat, System.Text.Encoding.GetEncoding("utf-8"));
                String strwww = m_StreamReader.ReadToEnd();
                m_StreamReader.Close();
                strwww = strwww.Replace("]", "");
                strwww = strwww.Replace("\"", "");
               
                // Quotes and "]" are removed, so each piece is one object's fields; a leading "["
                // or "{" stays but does not affect the Contains tests.
                String[] strw = strwww.Split('}');
   

                for (i = 0; i < strw.Length; i++)
                {
                    if (strw[i] == "") continue;
                    string[] jj = strw[i].Split(',');
                    k3 = string.Empty;
                    k4 = string.Empty;
                    for (int j = 0; j < jj.Length; j++)
                    {
                        if(jj[j].Contains("keep"))
                        {
                            k3 = jj[j].Split(':')[1];
                        }
                        else if (jj[j].Contains("type"))
                        {
                            k4 = jj[j].Split(':')[1];
                        }
                        else if (jj[j].Contains("path")) 
                        {                       
                            // Only the file name after the last "/" is kept; an empty name ends
                            // this object's field loop.
                            getstring1 = jj[j].LastIndexOf('/');
                            picUrl = jj[j].Substring(getstring1 + 1);
                            if (picUrl == "") 
                            {
                                break;
                            }
                        }
                    }

                    // keep is parsed as a decimal byte (0 to 255). The slot after the last entry
                    // is set to 0, so the device sees where the list ends.
                    if( (k3!="")&&(k4=="pic"))
                    {
                        JoAdvTime[p1] = Convert.ToByte(k3, 10);
                        picnameArray[p1] = picUrl;
                        p1++;
                        JoAdvTime[p1] = 0;

                    }
                }


                // The field i is reused as the index, so picture k is saved as "A" + k in two
                // digits, e.g. A03.jpg.
                for (i = 0; i < p1; i++)
                {
                    picname = mwin.TFTInfo("DOWN#OTHER#" + picnameArray[i]);
                    System.Console.WriteLine("文件下载返回：" + picname);
                    savePicFile(picname, "A" + i.ToString("D2") + ".jpg");
                }
            }
            return "true";
        }

        /// <summary>
        /// Fallback when the record has no adv value. If skin/default1.jpg exists, the first
        /// display time is set to 10 and the picture is saved as A00.jpg; otherwise it returns
        /// false and nothing changes.
        /// </summary>
        private bool defaultAdv()
        {
            if (File.Exists(@"./skin/default1.jpg"))
            {
                string[] picnameArray = new string[21];
                string k3 = "";

                k3 = "10";

                JoAdvTime[0] = Convert.ToByte(k3, 10);
                picnameArray[0] = "XKDJLSLWFE8DIP3QJ7N0IWZY1UHLQLP1";

                savePicFile(@"./skin/default1.jpg", "A00.jpg");

                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// Downloads the skin file and applies it: template choice, row visibility and order,
        /// titles, evaluation wait, advertisement mode, and the four function pictures F00 to F03
        /// with their ids. It also sets additionfile and netmainpic, which staffForm and the hash
        /// in onLogonTft read. An empty download changes nothing.
        /// </summary>
        private string staffTitle(string skin)
        {
            string userpassen = mwin.TFTInfo("DOWN#OTHER#" + skin);
            if (userpassen != "")
            {
                StreamReader m_StreamReader = new StreamReader(userpassen, System.Text.Encoding.GetEncoding("utf-8"));
                string strwww = m_StreamReader.ReadToEnd();
                m_StreamReader.Close();

                // temp "0" selects a downloadable extra skin archive named by "uskin"; any other
                // value clears additionfile and resets MT to defaults.
                string str1 = CommFun.getJsonRow(strwww, "temp");
                if (str1.Trim() == "0")
                { 
                    int loc1, loc2;
                    string uskin,uskin_json;
                    // Takes the text from "uskin": to the next comma, or to "}" if it is the last
                    // field, strips quotes and keeps the part after the colon as the file name.
                    loc1 = strwww.IndexOf("\"uskin\":");
                    if (loc1 >= 0)
                    {
                        loc2 = strwww.IndexOf(',', loc1);
                        if (loc2 < 0) loc2 = strwww.IndexOf('}', loc1);
                        uskin = strwww.Substring(loc1, loc2 - loc1);
                        uskin = uskin.Replace("\"", "");
                        uskin_json = uskin.Split(':')[1];
                        Console.WriteLine(uskin_json);
                        string addfile = mwin.TFTInfo("DOWN#OTHER#" + uskin_json);

                        additionfile = addfile;
                    }                   
                }
                else
                {
                    // Clearing additionfile keeps staffForm from unpacking an archive left by an
                    // earlier skin.
                    additionfile = null;
                    MT.initDefaultMod();
                }

                int loc;
                string back,backtmp;
                string[] itemArray;
                string add = null, add1 = null;
                int t;

                // In each offset below, the number added skips the quoted key and its colon.
                // "padshowtxt_mul" is 14 characters, plus 2 quotes plus 1 colon gives 17, written
                // 15+2.
                loc= strwww.IndexOf("\"padshowtxt_mul\":");
                if( loc>=0 )
                {
                    // The value is read up to the first "]", so the list must not contain "]"
                    // itself.
                    backtmp = strwww.Substring(loc + 15+2);
                    t = backtmp.IndexOf(']');
                    if (t >= 0)
                    {
                        back = backtmp.Substring(0, t);
                        back = back.Replace("\"", "");
                     
                        // Splitting on "}" leaves one object per row, in row order. A check item
                        // sets that row's show flag; the first txt item sets the row 8 text and
                        // ends the loop.
                        itemArray = back.Split('}');
                        int ji = 0;
                        for (int j = 0; j < itemArray.Length; j++)
                        {
                            if (itemArray[j].Contains("check"))
                            {
                                if (itemArray[j].Split(':')[1] == "checked")
                                {
                                    staffContent[j, 2] = "1";
                                    ji++;
                                }
                                else staffContent[j, 2] = "0";
                            }
                            else if (itemArray[j].Contains("txt:"))
                            {
                                loc = itemArray[j].IndexOf(':');
                                add = itemArray[j].Substring(loc + 1);
                                // An empty txt value keeps the existing row 8 text.
                                if (add != "") staffContent[8, 1] = add;

                                break;
                            }
                            else break;
                        }

                        // With no checked rows the count keeps its earlier value, so staffForm
                        // never divides by zero from this step.
                        if( ji>0 )  staffTitleCnt = ji;

                    }
                }

                // Each txt value becomes the order slot of the same row; the loop stops at the
                // first item without "txt".
                loc = strwww.IndexOf("\"showpadtxtord_mul\":");
                if (loc >= 0)
                {
                    backtmp = strwww.Substring(loc + 18 + 2);
                    t = backtmp.IndexOf(']');
                    if (t >= 0)
                    {
                        back = backtmp.Substring(0, t);
                        back = back.Replace("\"", "");

                        itemArray = back.Split('}');
                        for (int j = 0; j < itemArray.Length; j++)
                        {
                            if (!itemArray[j].Contains("txt")) break;
                            if (itemArray[j].Split(':')[1] != "")
                            {
                                staffContent[j, 3] = itemArray[j].Split(':')[1];
                            }
                        }
                    }
                }

                // "evdelay" plus quotes and colon is 10 characters; reading from 11 skips one more
                // character, the opening quote of the value, and exactly two digits are parsed.
                loc = strwww.IndexOf("\"evdelay\":");
                if (loc >= 0)
                {
                    uart.SetNoEvaWaitTime(byte.Parse(strwww.Substring(loc + 11, 2)));
                }

                // Likewise "tftadv" is 9 characters with quotes and colon, and the single
                // character after the value's opening quote becomes advmode.
                loc = strwww.IndexOf("\"tftadv\":");
                if (loc >= 0)
                {
                    advmode = strwww.Substring(loc + 10, 1);
                 

                }

                // Only the first five rows' titles can be replaced; an empty value keeps the
                // current title.
                loc = strwww.IndexOf("\"showpadtitle_mul\":");
                if (loc >= 0)
                {
                    backtmp = strwww.Substring(loc + 17 + 2);
                    t = backtmp.IndexOf(']');
                    if (t >= 0)
                    {
                        back = backtmp.Substring(0, t);
                        back = back.Replace("\"", "");

                        itemArray = back.Split('}');
                        // Loops j from 0 to 4 and stops at the first item that has no "txt:".
                        for (int j = 0; j < 5; j++)
                        {
                            if (!itemArray[j].Contains("txt:")) break;
                            loc = itemArray[j].IndexOf(':');
                            add = itemArray[j].Substring(loc + 1);
                            if (add != "") staffContent[j, 0] = add;
                        }
                    }
                }

                // Items 3, 4, 5 and 8 fill function slots 1, 0, 2 and 3 (F01, F00, F02, F03); item
                // 0 names the main background. A named picture is downloaded and its id comes from
                // bytes 27 to 31 of its name. An empty name copies the skin's default picture and
                // sets the id to that slot's ASCII digit.
                loc = strwww.IndexOf("\"backgroundpic_mul\":");
                if (loc >= 0)
                {
                    backtmp = strwww.Substring(loc + 18 + 2);
                    t = backtmp.IndexOf(']');
                    if (t >= 0)
                    {
                        back = backtmp.Substring(0, t);
                        back = back.Replace("\"", "");

                        itemArray = back.Split('}');

                        // The initial path strings here, and in the next three blocks, are
                        // overwritten before use whenever a name is present.
                        string addx = "./skin/pause.jpg";
                        int j = 3;
                        if (itemArray[j].Contains("txt:"))
                        {
                            if (itemArray[j].Split(':')[1] != "")
                                {
                                    add1 = itemArray[j].Split(':')[1];

                                    // As with advertisement names, the name must be at least 32
                                    // bytes long; for a 32-character name the id is its last five
                                    // characters.
                                    byte[] BFunctionName = System.Text.Encoding.Default.GetBytes(add1);
                                    for (byte i = 0; i < 5; i++)
                                    {
                                        JoFunName[1, i] = BFunctionName[i + 27];
                                    }

                                    addx = mwin.TFTInfo("DOWN#OTHER#" + add1);
                                    System.Console.WriteLine("文件下载返回：" + addx);
                                    savePicFile(addx, "F01.jpg");
                                }
                            else
                                {
                                    // Copying over any existing file keeps F01 present, so the
                                    // device always gets a picture for this slot.
                                    File.Copy(@".\skin\pause.jpg", @"./downpic/F01.jpg", true);
                                    for (byte i = 0; i < 5; i++)
                                    {
                                        JoFunName[1, i] = 0x31;
                                    }
                                }
                        }

                        string adde = "./welcom.jpg";
                        j = 4;
                        if (itemArray[j].Contains("txt:"))
                        {
                            if (itemArray[j].Split(':')[1] != "")
                            {
                                adde = itemArray[j].Split(':')[1];

                                byte[] BFunctionName = System.Text.Encoding.Default.GetBytes(adde);
                                for (byte i = 0; i < 5; i++)
                                {
                                    JoFunName[0, i] = BFunctionName[i + 27];
                                }

                                adde = mwin.TFTInfo("DOWN#OTHER#" + adde);
                                System.Console.WriteLine("文件下载返回：" + adde);
                                savePicFile(adde, "F00.jpg");
                            }
                            else
                            {
                                File.Copy(@"./skin/welcom.jpg", @"./downpic/F00.jpg", true);

                                for (byte i = 0; i < 5; i++)
                                {
                                     JoFunName[0, i] = 0x30;
                                }
                            }
                        }
                        
               
                        string addw = "./wait.jpg";
                        j = 5;
                        if (itemArray[j].Contains("txt:"))
                        {
                            if (itemArray[j].Split(':')[1] != "")
                            {
                                addw = itemArray[j].Split(':')[1];

                                byte[] BFunctionName = System.Text.Encoding.Default.GetBytes(addw);
                                for (byte i = 0; i < 5; i++)
                                {
                                    JoFunName[2, i] = BFunctionName[i + 27];
                                }

                                addw = mwin.TFTInfo("DOWN#OTHER#" + addw);
                                System.Console.WriteLine("文件下载返回：" + addw);
                                savePicFile(addw, "F02.jpg");
                            }
                            else
                            {
                                File.Copy(@"./skin/wait.jpg", @"./downpic/F02.jpg", true);
                                for (byte i = 0; i < 5; i++)
                                {
                                    JoFunName[2, i] = 0x32;
                                }
                            }
                        }

                        string addv = "./thank.jpg";
                        j = 8;
                        if (itemArray[j].Contains("txt:"))
                        {
                            if (itemArray[j].Split(':')[1] != "")
                            {
                                addv = itemArray[j].Split(':')[1];

                                byte[] BFunctionName = System.Text.Encoding.Default.GetBytes(addv);
                                for (byte i = 0; i < 5; i++)
                                {
                                    JoFunName[3, i] = BFunctionName[i + 27];
                                }

                                addv = mwin.TFTInfo("DOWN#OTHER#" + addv);
                                System.Console.WriteLine("文件下载返回：" + addv);
                                savePicFile(addv, "F03.jpg");
                            }
                            else
                            {
                                File.Copy(@"./skin/thank.jpg", @"./downpic/F03.jpg", true);

                                for (byte i = 0; i < 5; i++)
                                {
                                    JoFunName[3, i] = 0x33;
                                }
                            }
                        }
                        // netmainpic is reset to "" first, so a skin without item 0 clears the
                        // previous login's main background.
                        j = 0;
                        netmainpic = "";
                        if (itemArray[j].Contains("txt:"))
                        {
                            netmainpic = itemArray[j].Split(':')[1];
                        }
                        
                    }

                }
                else
                {
                    // Without backgroundpic_mul the default pictures are copied but JoFunName
                    // keeps its current ids, the initial ASCII digits or those set by an earlier
                    // skin.
                    File.Copy(@".\skin\pause.jpg", @"./downpic/F01.jpg", true);
                    File.Copy(@"./skin/welcom.jpg", @"./downpic/F00.jpg", true);

                    File.Copy(@"./skin/wait.jpg", @"./downpic/F02.jpg", true);

                    File.Copy(@"./skin/thank.jpg", @"./downpic/F03.jpg", true);
                }
            }
            return "true";
        }

        /// <summary>
        /// Downloads a message file and returns the text that follows its first double quote,
        /// through to the last one; an empty download returns null.
        /// </summary>
        private string staffMsg(string msg)
        {
            string v = null;           
            string backdat = mwin.TFTInfo("DOWN#OTHER#" + msg);
            if (backdat != "")
            {
                StreamReader m_StreamReader = new StreamReader(backdat, System.Text.Encoding.GetEncoding("utf-8"));
                string strwww = m_StreamReader.ReadToEnd();

                int getstring1 = strwww.IndexOf('"');
                int getstring2 = strwww.LastIndexOf('"');
                v = strwww.Substring(getstring1 + 1, getstring2 - getstring1);
                m_StreamReader.Close();
            }

            return v;
        }

        public static string DeCode(string str)
        {
            Regex rg = new Regex(@"\\u(\w{4})");
            string result = rg.Replace(str, delegate (Match m)
            {
                string content = m.Groups[1].Value;
                string output = ((char)int.Parse(content, System.Globalization.NumberStyles.HexNumber)).ToString();
                return output;
            });
            return result;
        }
        /// <summary>
        /// Fetches the device record. "err" or "noreg" signs the user out and returns a message;
        /// otherwise EQUNAME fills row 4 and orgname fills row 2. onLogonTft ignores the return
        /// value.
        /// </summary>
        private string staffOrg_Dev(string deviceId)
        {
            string backdat = null;

            backdat = mwin.TFTInfo("AJAX#GET#xb/android/DvStart.php?DevID=" + deviceId);
            if (backdat != "")
            {
                backdat =DeCode(backdat);
                if (backdat == "err")
                {
                    mwin.SignOutEarseUser();
                    return "设备ID错误";
                }
                else if (backdat == "noreg")
                {
                    mwin.SignOutEarseUser();
                    return "设备未注册,请打开设置窗口扫码完成注册";
                }

                // Values are HTML-decoded and any "}" is removed, because the last field of the
                // object keeps the closing brace after the comma split.
                backdat = backdat.Replace("\"", ""); 
                string[] apps = backdat.Split(',');
                for (int i = 0; i < apps.Length; i++)
                {
                    if (apps[i].Contains("EQUNAME"))
                    {
                        staffContent[4, 1] =HttpUtility.HtmlDecode(apps[i].Split(':')[1]).Replace("}","");
                    }
                    else if (apps[i].Contains("orgname"))
                    {
                        staffContent[2, 1] = HttpUtility.HtmlDecode(apps[i].Split(':')[1]).Replace("}", "");
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Renders the staff card. It picks a background, draws each row's title and value,
        /// overlays the photo and an optional QR code, and saves a 24-bit JPEG to savename. The
        /// background is chosen in this order: skin/1.jpg, then main.jpg from the extra skin
        /// archive, then the downloaded netmainpic.
        /// </summary>
        private string staffForm(string json,string pic,string savename)
        {
            PictureBox pb0 = new PictureBox();

            string cachaPath="";
            string mainPicName = "./skin/1.jpg";

            // The archive is expanded into a fresh ./temp folder. A non-empty staffPad.txt there
            // switches to self-template mode, and main.jpg there replaces the default background.
            if ((additionfile != null)&&(additionfile!=""))
            {
                 string path = "./temp";
                //清空历史文件
                CommFun.DeleteDir(path);   
                //创建文件夹
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path); 
                }

                //gz压缩文件转换为缓存文件
                string basedir = Path.GetDirectoryName(additionfile);
                string filename = Path.GetFileName(additionfile);
                // The archive's folder and file name are passed separately, with trailing
                // backslashes on both folders.
                GZip.Decompress(basedir+"\\", path+ "\\", filename);

                cachaPath = path;
                this.MT.selftemplate = 0;
                // selftemplate is reset to 0 before the check, so an archive without staffPad.txt
                // falls back to the fixed layout.
                if (File.Exists(cachaPath + "\\staffPad.txt"))
                {
                    string staffdesc = CommFun.TextFileRead(cachaPath + "\\staffPad.txt");
                    if (staffdesc != "")
                    {
                        setMT(staffdesc);
                        this.MT.selftemplate = 1;
                    }
                }
                if (File.Exists(cachaPath + "\\main.jpg"))
                {
                    mainPicName = cachaPath+"\\main.jpg";
                }
            }

            // A downloaded main picture overrides both the archive's main.jpg and the default.
            if ((netmainpic != null && (netmainpic != "")))
            {
                string picName = mwin.TFTInfo("DOWN#OTHER#" + netmainpic);
                if (picName != "")
                {
                    mainPicName = picName;
                }
            }

            // A rooted path, so the scaled background is written at the root of the current drive
            // before pb1 loads it.
            string newpicpath="\\newpicBackFile.bmp";

            CommFun.ScaleBitmap(mainPicName, newpicpath, 480, 272);

            pb1.Load(newpicpath);
            string tuname = "./skin/photo.png";
            // The picture value may be "photo[signature"; the part after "[" is decoded into the
            // signature row, row 6, and cleared when absent.
            string[] apps=pic.Split('[');
            string pp= apps[0];
            if (apps.Length >1)
            {
                staffContent[6, 1] = CommFun.DeCode(apps[1]);
            }
            else
            {
                staffContent[6, 1] = "";
            }

            if (pp != null && (pp.Trim() != ""))
            {
                // A value with no backslash is a server file name and is downloaded; one with a
                // backslash is used as a local path. An empty download keeps skin/photo.png.
                if (!pp.Contains('\\'))
                {
                    pp = mwin.TFTInfo("DOWN#PHOTO#" + pp);
                }

                if (pp != "")
                {
                    tuname = pp;
                }

            }

            pb0.Load(tuname);
            Graphics graphics1 = Graphics.FromImage(pb1.Image);

            // Fixed layout divides the photo area height among the shown rows and centres text in
            // each slot. Defaults: 160 / 3 = 53, y1 = 54 + (53 - 24) / 2 = 68, so order slot 2 is
            // drawn at y 68 + 53 = 121.
            int y2 = MT.photoarea_height /staffTitleCnt;
            int y1 = MT.photoarea_top + (y2 - MT.FontSize[0]) / 2;
            

            int dcy = 0;
						
            // Uses the class-level i as the row index over all nine rows.
            for (i = 0; i < staffContent.GetLength(0); i++)
            {
				if( MT.selftemplate==0 )
				{
					if (staffContent[i, 2] == "1")
					{
                        SolidBrush mainBrush = new SolidBrush(MT.colors[i]);
                        Font mainFont = new Font("微软雅黑", MT.FontSize[i], FontStyle.Bold, GraphicsUnit.Pixel);

                        // Order slot n puts the row (n - 1) row-pitches below y1; the title gets
                        // 72 pixels at x 180 and the value 240 pixels at x 240.
                        dcy = (Convert.ToInt32(staffContent[i, 3]) - 1) * y2;
						graphics1.DrawString(staffContent[i, 0], mainFont, mainBrush, new Rectangle(180, y1 + dcy, 72, MT.lineheight[i]));
						graphics1.DrawString(staffContent[i, 1], mainFont, mainBrush, new Rectangle(240, y1 + dcy, 240, MT.lineheight[i]));
					}
				}
				else
				{
                    if (MT.textline_y[i] < 0) continue;
                    SolidBrush mainBrush = new SolidBrush(MT.colors[i]);
                    Font mainFont = new Font("微软雅黑", MT.FontSize[i], FontStyle.Bold, GraphicsUnit.Pixel);

                    // Self-template mode: the title gets the width from title_x to info_x and the
                    // value gets the rest of linewidth. Defaults: 260 - 180 = 80 for the title,
                    // 240 - 80 = 160 for the value. A width of 0 or less hides the title.
                    int titleTxtAreaWidth = MT.info_x[i] - MT.title_x[i];

                    if (titleTxtAreaWidth > 0)
                        graphics1.DrawString(staffContent[i, 0], mainFont, mainBrush, new Rectangle(MT.title_x[i], MT.textline_y[i], titleTxtAreaWidth, MT.lineheight[i]));
                    graphics1.DrawString(staffContent[i, 1], mainFont, mainBrush, new Rectangle(MT.info_x[i], MT.textline_y[i], MT.linewidth[i] - titleTxtAreaWidth, MT.lineheight[i]));


                }
            }

            pb1.Refresh();

            // The photo and QR code are drawn onto a copy of the background, and the file is
            // written only when both images loaded.
            if (pb1.Image != null && pb0.Image != null)
            {
                Bitmap m_Bitmap = new Bitmap(pb1.Image);
                Graphics g2 = Graphics.FromImage(m_Bitmap);

                g2.DrawImage(pb0.Image, new Rectangle(MT.photoarea_left, MT.photoarea_top, MT.photoarea_width, MT.photoarea_height));

                // The QR image is made at the qrpos size and passed through a GDI bitmap handle,
                // which is deleted after the copy is drawn.
                if( (MT.qrcontent!=null)&&(MT.qrcontent!="") )
                {
                    System.Windows.Media.ImageBrush imgBru = new System.Windows.Media.ImageBrush();
                    System.Windows.Media.ImageSource source = CommFun.createQRCode(MT.qrcontent, MT.qrpos[2], MT.qrpos[3]);
                    var bitmap1 = GetBitmap(source as System.Windows.Media.Imaging.BitmapSource);
                    IntPtr hQr = bitmap1.GetHbitmap();
                    System.Drawing.Image img1 = System.Drawing.Image.FromHbitmap(hQr);
         
                    g2.DrawImage(img1, new Rectangle(MT.qrpos[0], MT.qrpos[1], MT.qrpos[2], MT.qrpos[3]));
                    NativeMethods.deleteObject(hQr);
                    img1.Dispose();
                    bitmap1.Dispose();
                    
                 }

                // Converts to 24 bits per pixel before saving, since JPEG holds no alpha channel.
                m_Bitmap = m_Bitmap.Clone(new System.Drawing.Rectangle(0, 0, m_Bitmap.Width, m_Bitmap.Height), System.Drawing.Imaging.PixelFormat.Format24bppRgb);           
                m_Bitmap.Save(savename, System.Drawing.Imaging.ImageFormat.Jpeg);

                try
                {
                    pb1.Dispose();
                }
                catch (Exception e)
                {                
                }
                
                 try
                {
                    pb0.Dispose();
                }
                catch (Exception e)
                {
                }

               try
                {
                    pb3.Dispose();
                }
                catch (Exception e)
                {
                }
            }
            return "true";
        }

        /// <summary>
        /// Copies a WPF bitmap into a new GDI+ 32-bit premultiplied bitmap through a write-locked
        /// buffer; Int32Rect.Empty copies the whole source.
        /// </summary>
        private System.Drawing.Bitmap GetBitmap(System.Windows.Media.Imaging.BitmapSource source)
        {
            System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(
                source.PixelWidth,
                source.PixelHeight,
                System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
            System.Drawing.Imaging.BitmapData data = bmp.LockBits(
              new System.Drawing.Rectangle(System.Drawing.Point.Empty, bmp.Size),
              System.Drawing.Imaging.ImageLockMode.WriteOnly,
              System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
            // The buffer size passed is height times stride, which is exactly the locked region.
            source.CopyPixels(
              System.Windows.Int32Rect.Empty,
              data.Scan0,
              data.Height * data.Stride,
              data.Stride);
            bmp.UnlockBits(data);
            return bmp;
        }


        /// <summary>
        /// Takes the msg file name from the backdat property, downloads that file, and draws its
        /// quoted text onto pb1.
        /// </summary>
        private void drawMsgFileText()
        {
           string backdat = this.backdat;
 
            string[] apps = backdat.Split(',');

            for (i = 0; i < apps.Length; i++)
            {
                if (apps[i].Contains("msg"))
                {
                    msg = apps[i].Split(':')[1];
                }
            }
            string ab = mwin.TFTInfo("DOWN#OTHER#" + msg);
            System.Console.WriteLine("文件下载返回：" + ab);
            if (ab != "")
            {
                StreamReader m_StreamReader = new StreamReader(ab, System.Text.Encoding.GetEncoding("utf-8"));
                string strwww = m_StreamReader.ReadToEnd();
                int getstring1 = strwww.IndexOf('"');
                int getstring2 = strwww.LastIndexOf('"');
                string argv = strwww.Substring(getstring1 + 1, getstring2 - getstring1);
                m_StreamReader.Close();

                // The text box starts at (100, 240) and spans 500 by 500 pixels, drawn in black at
                // size 30.
                int newx = 100, newy = 240, getnewx, getnewy;
                getnewx = 500;
                getnewy = 500;

                Graphics graphics1 = Graphics.FromImage(pb1.Image);
            
                SolidBrush mainBrush = new SolidBrush(Color.FromArgb(0x00, 0x00, 0x00));
                Font mainFont = new Font("黑体", 30);


                graphics1.DrawString(argv, mainFont, mainBrush, new Rectangle(newx, newy, getnewx, getnewy));
       
                pb1.Refresh();
            }
        }

        /// <summary>
        /// Reads staffPad.txt lines of the form key=v1,v2,... into MT. Each key is parsed inside
        /// its own try block. A list with fewer than nine values stops at the first missing one,
        /// keeping the values already written and the old values after it.
        /// </summary>
        private void setMT(string filestr)
        {
            try
            {
                // Lines are split on "\n" and a trailing "\r" is removed, so both line-ending
                // styles work.
                String[] secstr = filestr.Split('\n');
                for (int i = 0; i < secstr.Length; i++)
                {
                    string lx = secstr[i];
                    string secstr2 = lx.Replace("\r", "");
                    if (secstr2.Contains("linewidth")) {
                        try{
                            
                            string jj = secstr2.Split('=')[1];
                            string[] ss = jj.Split(',');
                            for (int m = 0; m < MT.FontSize.Length; m++)
                            {
                                MT.linewidth[m] = Convert.ToInt32(ss[m]);
                            }

                        } catch
                        {

                        }
                    }
                    else if (secstr2.Contains("photoarea"))
                    {
                        try
                        {

                            // Photo area values are left, top, width, height, in that order.
                            string jj = secstr2.Split('=')[1];
                            string[] ss = jj.Split(',');

                                MT.photoarea_left = Convert.ToInt32(ss[0]);
                                MT.photoarea_top = Convert.ToInt32(ss[1]);
                                MT.photoarea_width = Convert.ToInt32(ss[2]);
                                MT.photoarea_height = Convert.ToInt32(ss[3]);
                            

                        }
                        catch
                        {

                        }
                    }

                    else if (secstr2.Contains("fontsize"))
                    {
                        try
                        {

                            string jj = secstr2.Split('=')[1];
                            string[] ss = jj.Split(',');
                            for (int m = 0; m < MT.FontSize.Length; m++)
                            {
                                MT.FontSize[m] = Convert.ToInt32(ss[m]);
                            }

                        }
                        catch
                        {

                        }
                    }

                    else if (secstr2.Contains("lineheight"))
                    {
                        try
                        {

                            string jj = secstr2.Split('=')[1];
                            string[] ss = jj.Split(',');
                            for (int m = 0; m < MT.textline_y.Length; m++)
                            {
                                MT.lineheight[m] = Convert.ToInt32(ss[m]);
                            }

                        }
                        catch
                        {

                        }
                    }

                    else if (secstr2.Contains("texty"))
                    {
                        try
                        {

                            string jj = secstr2.Split('=')[1];
                            string[] ss = jj.Split(',');
                            for (int m = 0; m < MT.textline_y.Length; m++)
                            {
                                MT.textline_y[m] = Convert.ToInt32(ss[m]);
                            }

                        }
                        catch
                        {

                        }
                    }


                    else if (secstr2.Contains("titles"))
                    {
                        try
                        {

                            string jj = secstr2.Split('=')[1];
                            string[] ss = jj.Split(',');
                            for (int m = 0; m < MT.titles.Length; m++)
                            {
                                MT.titles[m] = ss[m];
                            }

                        }
                        catch
                        {

                        }
                    }

                    else if (secstr2.Contains("colors"))
                    {
                        try
                        {

                            // Each colour is three hex digits, each scaled by 16: "F80" gives 240,
                            // 128, 0, so the brightest channel value is 240, not 255.
                            string jj = secstr2.Split('=')[1];
                            string[] ss = jj.Split(',');
                            for (int m = 0; m < MT.colors.Length; m++)
                            {
                                int rf = 0, gf = 0, bf = 0;
                                string ck = ss[m].Trim();
                                rf = Convert.ToInt32(ck.Substring(0, 1),16)*16;
                                gf = Convert.ToInt32(ck.Substring(1, 1),16)*16;
                                bf = Convert.ToInt32(ck.Substring(2, 1),16)*16;
                                MT.colors[m]=System.Drawing.Color.FromArgb(rf,gf,bf);                                
                            }

                        }
                        catch
                        {
                            

                        }
                    }


                    else if (secstr2.Contains("infox"))
                    {
                        try
                        {

                            string jj = secstr2.Split('=')[1];
                            string[] ss = jj.Split(',');
                            for (int m = 0; m < MT.titles.Length; m++)
                            {
                                MT.info_x[m] = Convert.ToInt32(ss[m]);
                            }

                        }
                        catch
                        {

                        }
                    }
                    else if (secstr2.Contains("titlex"))
                    {
                        try
                        {

                            string jj = secstr2.Split('=')[1];
                            string[] ss = jj.Split(',');
                            for (int m = 0; m < MT.titles.Length; m++)
                            {
                                MT.title_x[m] = Convert.ToInt32(ss[m]);
                            }

                        }
                        catch
                        {

                        }
                    }

                    else if (secstr2.Contains("qrpos"))
                    {
                        try
                        {

                            string jj = secstr2.Split('=')[1];
                            string[] ss = jj.Split(',');
                            for (int m = 0; m < MT.qrpos.Length; m++)
                            {
                                MT.qrpos[m] = Convert.ToInt32(ss[m]);
                            }

                        }
                        catch
                        {

                        }
                    }

                    else if (secstr2.Contains("qrcontent"))
                    {
                        try
                        {

                            string jj = secstr2.Split('=')[1];
                            string[] ss = jj.Split(',');
                            // The whole text after the first "=" becomes the QR content, commas
                            // included; text after a second "=" is dropped by the split.
                            MT.qrcontent = jj;
                   

                        }
                        catch
                        {

                        }
                    }
                    
                    
                }

                 
            }
            catch
            {

            }


        }

        public string Text { get; set; }

        public string p { get; set; }

        public string Text1 { get; set; }

        public string txt { get; set; }

        public Match mc { get; set; }

        public System.Windows.Forms.PictureBox pb { get; set; }

        public string str1 { get; set; }

        public int j { get; set; }

        public string s { get; set; }

        public string n { get; set; }

        public string nn { get; set; }

        public byte[] b { get; set; }

        public Graphics m_dc { get; set; }

        /// <summary>
        /// Local path of the extra skin archive downloaded by staffTitle, or null when the skin's
        /// temp value is not "0".
        /// </summary>
        public string additionfile { get; set; }

        /// <summary>
        /// Name of the main background from the first backgroundpic_mul item; staffForm downloads
        /// it, and an empty value keeps the other background choice.
        /// </summary>
        public string netmainpic { get; set; }
    }
 }
