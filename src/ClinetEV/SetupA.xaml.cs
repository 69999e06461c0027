/*
 * Settings window for the client. The constructor reads stored settings through CommFun.getRegEdit
 * and reflects them in the radio buttons, check boxes, QR code and connection text; the click
 * handlers write changes back with CommFun.regEditSave. A server address travels from IPInput
 * through URL checking and normalizing into the "Address" key, and saving then raises config_key's
 * click. Button_Click_4 pushes the stored address to the evaluator as a "CFG#..." command, either
 * over the socket in the application properties or through mwin.netKeyCmd. Device search stores
 * its result in WifiDevID and WifiDevName, which pairing and test-signal handlers read later.
 * Plug-in, interface and pairing changes end by starting reboot.vbs, closing the main window's
 * client socket and shutting the application down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Media.Imaging;
using System.Net.Sockets;
using System.Diagnostics;
using System.Net;
using CoustomAPI;
using System.Windows.Threading;
using System.Net.NetworkInformation;
using System.IO;

namespace ClinetEV
{
    /// <summary>
    /// SetupA.xaml 的交互逻辑
    /// </summary>
    public partial class SetupA : Window
    {
        /// <summary>
        /// Main window that owns ModelShield, the device type, network key commands and the client
        /// socket. It is set once in the constructor and used by most handlers, so this window
        /// cannot be built without it.
        /// </summary>
        private MainWindow mwin = null;
        public SetupA(MainWindow m)
        {
            InitializeComponent();
            mwin = m;
            // The stored address chooses the server-mode radio. An exact match on the fixed cloud
            // address or on the loopback no-server address wins first. Only after that is the
            // LocalIP flag consulted, so a stale "yes" flag cannot override either fixed mode. Any
            // other value is treated as a user-entered address.
            string ip = CommFun.getRegEdit("Address");
            string local = CommFun.getRegEdit("LocalIP");
            if (ip == "https://www.cylaria.cn")
            {
                this.RadioCylaria.IsChecked = true;
                this.IPInput.IsEnabled = false;
                this.IPInput.Text = "https://www.cylaria.cn";
            }
            else if (ip == "http://127.0.0.1:8068")
            {
                this.IPInput.IsEnabled = false;
                this.IPInput.Text = "http://127.0.0.1:8068";
                this.RadioNoserver.IsChecked = true;
            }
            else if (local == "yes")
            {
                this.RadioLocal.IsChecked = true;
                this.IPInput.IsEnabled = false;
                this.IPInput.Text = ip;
            }
            else {
                this.RadioUser.IsChecked = true;
                string curip = CommFun.getRegEdit("Address");
                IPInput.Text = curip;
            } 
            string CurIP = CommFun.getRegEdit("Address");
            string[] IPAddr = CurIP.Split(new string[] {"//"}, 2, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                string p = IPAddr[1];
                IPAddress ss;
                // Only a literal IP host (the text before the first ':') enables the device-name
                // box here. A domain name leaves the box unchanged.
                if (IPAddress.TryParse(p.Split(':')[0], out ss))
                {
                    EquNameInput.IsEnabled = true;
                }
            }
            catch { }

            // These flags are stored as "1" or "0". Any other value, including an empty one for a
            // key never written, shows the box unchecked.
            string ShowLog = CommFun.getRegEdit("ShowLog");
            if (ShowLog == "1")
            {
                ShowLogon.IsChecked = true;
            }
            else 
            {
                ShowLogon.IsChecked = false;
            }
            string ShowInit = CommFun.getRegEdit("ShowInit");
            if (ShowInit == "1")
            {
                this.ShowInit.IsChecked = true;
            }
            else 
            {
                this.ShowInit.IsChecked = false;
            }
            string SrcMon = CommFun.getRegEdit("SrcMon");
            if (SrcMon == "1")
            {
                this.SrcMon.IsChecked = true;
            }
            else
            {
                this.SrcMon.IsChecked = false;
            }
            string HIDIF = CommFun.getRegEdit("HideIF");
            if (HIDIF == "1")
            {
                this.HideIF.IsChecked = true;
            }
            else
            {
                this.HideIF.IsChecked = false;
            }

            string Address = CommFun.getRegEdit("Address");
            // The device ID comes from the application-wide properties and the device type from
            // the main window. Together with the address, these two values pick one of four QR
            // code and text combinations below.
            string devidstr = (string)Application.Current.Properties["DeviceID"];
            string devidtype = mwin.getDeviceType();
            // Only cloud mode with a SERIAL device gets a QR code tied to this machine. The other
            // three cases all encode the same help-document link and differ only in the text
            // shown. The QR menu is made visible in every case.
            if (Address == "https://www.cylaria.cn")//使用云平台
            {
                if (devidtype == "SERIAL")
                {
                    // The M parameter is the MD5 of the device ID wrapped on both sides by the
                    // same fixed string. It changes whenever the ID changes, and the raw ID
                    // travels alongside it in S.
                    string md5str = CommFun.Md5Hash("YOUR_QR_SALT" + devidstr + "YOUR_QR_SALT");
                    ImageSource imgs = CommFun.createQRCode("https://www.cylaria.cn/xb/pp/GB2.html?M=" + md5str + "&S=" + devidstr, 220, 220);
                    this.QrCodeImg.Source = imgs;
                    this.DevIDTxt.Text = "正在使用云平台，如需绑定设备到您的机构，请使用微信扫描上方二维码码。本机串号：" + devidstr;
                    QrMenu.Visibility = Visibility.Visible;
                }
                else
                {
                    ImageSource imgs = CommFun.createQRCode("https://www.cylaria.cn/xb/help/EquManger.pdf?a=101", 220, 220);
                    this.QrCodeImg.Source = imgs;
                    this.DevIDTxt.Text = "如需绑定，多媒体设备可微信扫描PAD显示的二维码进行。";
                    QrMenu.Visibility = Visibility.Visible;
                }
            }
            else//不使用云平台
            { 
                if (devidtype == "SERIAL")
                {
                    ImageSource imgs = CommFun.createQRCode("https://www.cylaria.cn/xb/help/EquManger.pdf?a=101", 220, 220);
                    this.QrCodeImg.Source = imgs;
                    this.DevIDTxt.Text = "本机串号：" + devidstr + ",在'基础信息'->'服务器域名或IP'点击保存可自动注册到服务器";
                    QrMenu.Visibility = Visibility.Visible;
                }
                else
                {
                    ImageSource imgs = CommFun.createQRCode("https://www.cylaria.cn/xb/help/EquManger.pdf?a=101", 220, 220);
                    this.QrCodeImg.Source = imgs;
                    this.DevIDTxt.Text = "在'基础信息'->'服务器域名或IP'点击保存可自动注册到服务器,设备ID请通过PAD端查看";
                    QrMenu.Visibility = Visibility.Visible;
                }
            }
            // Unlike the flags above, any value other than "0" checks this box, including an empty
            // one. Proxying through the PC is therefore on by default until "0" is saved.
            string prxpc = CommFun.getRegEdit("USBPOXY");
            if (prxpc != "0")
            {
                PorxybyPc.IsChecked = true;
            }
            else 
            {
                PorxybyPc.IsChecked = false;
            }
            // A missing "SerialEv" entry casts to null. The refresh menu item is shown only when
            // the object exists and reports itself online.
            TFT43 ssev = (TFT43)Application.Current.Properties["SerialEv"];
            if (ssev != null && ssev.isOnline())
            {
                sEVRefrash.Visibility = Visibility.Visible;
            }

            // ModelShield.HotKey being true means the hot-key module is not loaded (see
            // Button_Click_2). Each box is therefore checked when its module is not shielded.
            this.CardScan_check.IsChecked = !mwin.ModelShield.CardScan;
            this.HotKey_check.IsChecked = !mwin.ModelShield.HotKey;
            this.ADB_check.IsChecked = !mwin.ModelShield.ADB;
            this.UDP_check.IsChecked = !mwin.ModelShield.UDP;
            this.ScreenThrow_check.IsChecked = !mwin.ModelShield.ScreenThrow;
            this.WebPrx_check.IsChecked = !mwin.ModelShield.WebPrx;
            PlusInInit();

            // An empty WifiDevID means no network pairing. USB mode is selected and the device
            // search panel stays hidden; otherwise the paired name and ID are shown as "name(id)".
            string regid = CommFun.getRegEdit("WifiDevID");
            string regname = CommFun.getRegEdit("WifiDevName");
            if (regid == "")
            {
                this.CurWifi.Text = "未配对";
                this.EquSearch.Visibility = Visibility.Collapsed;
                this.equintroline1.Text = "客户端与评价器通过USB电缆连接。";
                this.equintroline2.Text = "请使用原装USB电缆以保证通讯质量";
                EquUsbCon.IsChecked = true;
            } 
            else 
            {
                CurWifi.Text = regname + "(" + regid + ")";
                EquSearch.Visibility = Visibility.Visible;
                this.equintroline1.Text = "客户端与评价器通过网络连接。";
                this.equintroline2.Text = "按下方提示完成配对后将自动建立连接";
                EquNetCon.IsChecked = true;
            }
        }
        /// <summary>
        /// Set when Button_Click_3 saves a changed address, and cleared once Button_Click_4 has
        /// sent the configuration command.
        /// </summary>
        private bool needreboot = false;
        /// <summary>
        /// The backing list is created on first access of PlusList and then reused. PlusInInit
        /// clears it rather than replacing it, so the ListView keeps the same ItemsSource instance.
        /// </summary>
        private List<PlusIn> _PlusList = null;
        public List<PlusIn> PlusList
        {
            get
            {
                if (_PlusList == null)
                {
                    _PlusList = new List<PlusIn>();
                }
                return _PlusList;
            }
        }

        /// <summary>
        /// Rebuilds the plug-in list from every DLL in the "plusin" folder relative to the working
        /// directory. If that folder does not exist, Directory.GetFiles throws and the exception
        /// leaves the caller, which includes the constructor.
        /// </summary>
        public void PlusInInit()
        {
            PlusList.Clear();
            string[] dllpaths=Directory.GetFiles(".\\plusin", "*.dll");
            foreach (string path in dllpaths) 
            {
                string filename = System.IO.Path.GetFileNameWithoutExtension(path);
                // cur.dll is the active copy that Button_Click writes, so it is not offered as a
                // choice. Every listed entry starts unchecked.
                if (filename == "cur") continue;
                PlusList.Add(new PlusIn() { filename = filename, Cnk = false ,path = path});
            }
            LV_PlusIN.ItemsSource = PlusList;
            CurPlusTxt.Content = "当前插件：" + mwin.CoustomApiInfo;
        }

        /// <summary>
        /// DragMove throws InvalidOperationException when the left button is no longer pressed. The
        /// empty catch ignores that case.
        /// </summary>
        private void Window_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch
            {

            }

        }
        /// <summary>
        /// Hover feedback swaps the exit image between two relative image files and swaps it back
        /// when the mouse leaves.
        /// </summary>
        private void imgExit_MouseEnter(object sender, MouseEventArgs e)
        {
            BitmapImage bi = new BitmapImage(new Uri("./IMG/exit1.png", UriKind.Relative));
            imgExit.Source = bi;
        }
        private void imgExit_MouseLeave(object sender, MouseEventArgs e)
        {
            BitmapImage bi = new BitmapImage(new Uri("./IMG/exit.png", UriKind.Relative));
            imgExit.Source = bi;
        }
        private void imgExit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Close();
        }
        private void MenuItem_Click_2(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Each menu handler shows exactly one of the seven panels and collapses the other six.
        /// Adding a panel means adding a Collapsed line to every one of these handlers.
        /// </summary>
        private void MenuItem_Click_4(object sender, RoutedEventArgs e)
        {
            this.WireLessCon.Visibility = Visibility.Collapsed;
            this.NetConfig.Visibility = Visibility.Collapsed;
            this.MangerRun.Visibility = Visibility.Collapsed;
            this.BasePrg.Visibility = Visibility.Visible;
            this.QRCodeShow.Visibility = Visibility.Collapsed;
            this.RefrashRun.Visibility = Visibility.Collapsed;
            this.LoadMode.Visibility = Visibility.Collapsed;
        }
        private void MenuItem_Click_1(object sender, RoutedEventArgs e)
        {
            this.NetConfig.Visibility = Visibility.Collapsed;
            this.MangerRun.Visibility = Visibility.Collapsed;
            this.BasePrg.Visibility = Visibility.Collapsed;
            this.WireLessCon.Visibility = Visibility.Visible;
            this.QRCodeShow.Visibility = Visibility.Collapsed;
            this.RefrashRun.Visibility = Visibility.Collapsed;
            this.LoadMode.Visibility = Visibility.Collapsed;
        }
        private void MenuItem_Click_5(object sender, RoutedEventArgs e)
        {
            this.WireLessCon.Visibility = Visibility.Collapsed;
            this.BasePrg.Visibility = Visibility.Collapsed;
            this.MangerRun.Visibility = Visibility.Collapsed;
            this.NetConfig.Visibility = Visibility.Visible;
            this.QRCodeShow.Visibility = Visibility.Collapsed;
            this.RefrashRun.Visibility = Visibility.Collapsed;
            this.LoadMode.Visibility = Visibility.Collapsed;
        }
        private void MenuItem_Click_3(object sender, RoutedEventArgs e)
        {
            this.BasePrg.Visibility = Visibility.Collapsed;
            this.WireLessCon.Visibility = Visibility.Collapsed;
            this.NetConfig.Visibility = Visibility.Collapsed;
            this.MangerRun.Visibility = Visibility.Visible;
            this.QRCodeShow.Visibility = Visibility.Collapsed;
            this.RefrashRun.Visibility = Visibility.Collapsed;
            this.LoadMode.Visibility = Visibility.Collapsed;
        }

        private void ModeLoad_Click(object sender, RoutedEventArgs e)
       {
            this.BasePrg.Visibility = Visibility.Collapsed;
            this.WireLessCon.Visibility = Visibility.Collapsed;
            this.NetConfig.Visibility = Visibility.Collapsed;
            this.MangerRun.Visibility = Visibility.Collapsed;
            this.QRCodeShow.Visibility = Visibility.Collapsed;
            this.RefrashRun.Visibility = Visibility.Collapsed;
            this.LoadMode.Visibility = Visibility.Visible;
        }
        private void MenuItem_Click_6(object sender, RoutedEventArgs e)
        {
            this.BasePrg.Visibility = Visibility.Collapsed;
            this.WireLessCon.Visibility = Visibility.Collapsed;
            this.NetConfig.Visibility = Visibility.Collapsed;
            this.MangerRun.Visibility = Visibility.Collapsed;
            this.QRCodeShow.Visibility = Visibility.Visible;
            this.RefrashRun.Visibility = Visibility.Collapsed;
            this.LoadMode.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// The menu item for this panel is made visible only by the constructor, and only when the
        /// serial evaluator exists and is online.
        /// </summary>
        private void sEVRefrash_Click(object sender, RoutedEventArgs e)
        {
            this.BasePrg.Visibility = Visibility.Collapsed;
            this.WireLessCon.Visibility = Visibility.Collapsed;
            this.NetConfig.Visibility = Visibility.Collapsed;
            this.MangerRun.Visibility = Visibility.Collapsed;
            this.QRCodeShow.Visibility = Visibility.Collapsed;
            this.RefrashRun.Visibility = Visibility.Visible;
            this.LoadMode.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Opens the stored address with the shell's default handler, which is a browser for http
        /// and https URLs.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            string Address = CommFun.getRegEdit("Address");
            Process.Start(Address);
        }
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            // A true HotKey flag means the module is shielded, so configuration is allowed only
            // when it is false.
            if (!(mwin.ModelShield.HotKey))
            {
                HotKeyConfig();
            }
            else
            {
                MessageBox.Show("热键模块未加载，请先加载热键模块。");
            }
        }
        private void HotKeyConfig() 
        {
        }
        
        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            string http = this.IPInput.Text; 
            if (CheckIsUrl(http))
            {
                http = formatIPStr(http);
                // The four replacements remove a scheme written with or without "//", leaving
                // "host:port/path". The text before the first ':' is then tried as an IP address.
                string ipd = http.Replace("https://", "");
                ipd = ipd.Replace("http://", "");
                ipd = ipd.Replace("https:", "");
                ipd = ipd.Replace("http:", "");
                string ipstr = ipd.Split(new char[] { ':' })[0]; 
                IPAddress tip;
                if (IPAddress.TryParse(ipstr, out tip)){ 
                    string[] ips = ipd.Split(new char[] { ':' });
                    if (ips.Length <= 1)
                    {
                        MessageBox.Show("请在IP地址中输入端口，默认端口为8068");
                        return;
                    }
                }
                string CurIP = CommFun.getRegEdit("Address");
                // The key is written only when the value changes, so the success message and
                // needreboot appear only on a real change. A failing save is swallowed and the
                // flow continues.
                if (http != CurIP)
                {
                    try
                    {
                        CommFun.regEditSave(http, "Address");
                        MessageBox.Show("地址保存成功");
                        IPInput.Text = http;
                        needreboot = true;
                    }
                    catch
                    {

                    }
                }
                // LocalIP is written only for the local and user modes. For cloud and no-server
                // modes the flag is left as it was; the constructor tests those two fixed
                // addresses before reading it.
                if (RadioLocal.IsChecked.Value)
                {
                    CommFun.regEditSave("yes", "LocalIP");
                }
                else if (RadioUser.IsChecked.Value) 
                {
                    CommFun.regEditSave("no", "LocalIP");
                }
            }
            else
            { 
                // urlAddHttp returns "" when even the prefixed text fails the URL check. The IP
                // and port test below still works on the text as typed.
                string str = urlAddHttp(http);
                string ipd = http.Replace("https://", "");
                ipd = ipd.Replace("http://", "");
                ipd = ipd.Replace("https:", "");
                ipd = ipd.Replace("http:", "");
              
                string ipstr = ipd.Split(new char[] { ':' })[0]; 
                IPAddress tip;
                if (IPAddress.TryParse(ipstr, out tip))
                { 
                    string[] ips = ipd.Split(new char[] { ':' });
                    if (ips.Length <= 1)
                    {
                        MessageBox.Show("请在IP地址中输入端口，默认端口为8068");
                        return;
                    }
                }

                if (str != "")
                {
                    http = formatIPStr(str);
                    string CurIP = CommFun.getRegEdit("Address");
                    if (http != CurIP)
                    {
                        needreboot = true;
                        CommFun.regEditSave(http, "Address");
                        MessageBox.Show("地址保存成功");
                        IPInput.Text = http;
                    }
                }
                else
                {
                    MessageBox.Show("您输入的不是合法的IP地址或域名，请重新输入");
                    return;
                }
            }
            // The address is re-read from storage after any save. If it has no "//", the catch
            // returns before USBPOXY is saved and before the configuration click is raised.
            // Otherwise the name box ends up enabled on both branches.
            string CurIP1 = CommFun.getRegEdit("Address");
            string[] CurIPAddr1 = CurIP1.Split(new string[] { "//" }, 2, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                string p1 = CurIPAddr1[1];
                string ipstr1 = p1.Split(new char[] { ':' })[0];
                IPAddress ss1;
                if (IPAddress.TryParse(ipstr1, out ss1))
                {
                    EquNameInput.IsEnabled = true;
                }
                else 
                { 
                    EquNameInput.IsEnabled = true; 
                }
            }
            catch 
            { 
                return; 
            }
            // The proxy flag is saved on every successful pass, even when the address itself did
            // not change.
            if (PorxybyPc.IsChecked.Value)
            {
                CommFun.regEditSave("1", "USBPOXY");
            }
            else
            {
                CommFun.regEditSave("0", "USBPOXY");
            }
            // Raising Click on config_key runs whatever handler the markup attaches to it,
            // synchronously, as if the user had pressed it.
            config_key.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }
        public static string formatIPStr(string str)
        {
            string strbase1 = str.Replace("：", ":");
            if (strbase1.ToLower().StartsWith("http"))
              return strbase1.ToLower();
            else  
              return ("http://" + strbase1).ToLower();
        }



        /// <summary> 
        /// 是否是URL(http://可有可无) 
        /// </summary> 
        /// <param name="url"></param> 
        /// <returns></returns> 
        public static bool CheckIsUrl(string url)
        {
            if (CheckIsUrlFormat(url)) return true;
            else if (CheckIsUrlFormatHttps(url)) return true;
            else return false;
        }

        /// <summary> 
        /// 格式化URL 
        /// </summary> 
        /// <param name="url">提交的URL</param> 
        /// <returns>返回http://开头的URL字符串</returns> 
        private static string urlAddHttp(string url)
        {
            string URL = "http://" + url;
            if (CheckIsUrl(URL)) return URL;
            else return "";
        }


        /// <summary> 
        /// 是否是URL(http://可有可无) 
        /// </summary> 
        /// <param name="strValue"></param> 
        /// <returns></returns> 
        public static bool CheckIsUrlFormat(string strValue)
        {
            return CheckIsFormat(@"(http://)?([\w-]+\.)+[\w-]+(/[\w- ./?%&=]*)?", strValue);
        }
        public static bool CheckIsUrlFormatHttps(string strValue)
        {
            return CheckIsFormat(@"(https://)?([\w-]+\.)+[\w-]+(/[\w- ./?%&=]*)?", strValue);
        }
        /// <summary>
        /// Null, empty or whitespace-only input is rejected before any regex runs. A new Regex is
        /// built on every call, and IsMatch looks for the pattern anywhere in the value.
        /// </summary>
        public static bool CheckIsFormat(string strRegex, string strValue)
        {
            if (strValue == null || strValue.Trim() == "") return false;
            else
            {
                System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex(strRegex);
                if (re.IsMatch(strValue))
                    return true;
                else
                    return false;
            }
        }

        private void Button_Click_4(object sender, RoutedEventArgs e)
        {
            string CurIP = CommFun.getRegEdit("Address");
            string[] CurIPAddr = CurIP.Split(new string[] { "//" }, 2, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                string p = CurIPAddr[1];
                IPAddress ss;
                bool sendmsg = true;
                string tp = "";
                string sectp = "O";
                string ipstr = p.Split(new char[] { ':' })[0];
                if(IPAddress.TryParse(ipstr,out ss))
                {
                    if (p.Contains("127.0.0.1:8068"))
                    {
                        tp = "A#127.0.0.1#P";
                    }
                    else
                    {
                        sectp = "I";
                        tp = tp + "I#" + p;
                        string pp = CommFun.getRegEdit("USBPOXY");
                        if (pp != "0")
                        {
                            tp += "#P";
                        }
                        else
                        {
                            tp += "#N";
                        }
                    }
                }
                else
                {
                    sectp = "O";
                    tp = tp + "O#" + p + "#N";
                }
                if (sendmsg)
                {
                    // Two routes exist. If the "EVCon" flag is 1 and a KeySock socket is stored,
                    // the command goes straight over that socket; otherwise it goes over the
                    // network to the paired device ID. A missing "EVCon" entry makes the int cast
                    // throw, which the outer catch reports as an unknown error.
                    Socket KeySock = Application.Current.Properties["KeySock"] as Socket;
                    if ((int)Application.Current.Properties["EVCon"] == 1 && KeySock != null)
                    {
                        // The server host (the text before ':') must answer a ping within 720 ms
                        // before anything is sent. Ping also resolves domain names.
                        Ping pingsend = new Ping();
                        PingReply reply = pingsend.Send(ipstr, 720);
                        pingsend.Dispose();
                        if (reply.Status == IPStatus.Success)
                        {
                            // A device name is required only for the "I" (IP server) form; the
                            // other forms may send an empty name.
                            if (EquNameInput.Text == "" && sectp == "I")
                            {
                                MessageBox.Show("请输入这个设备的名称");
                            }
                            else
                            {
                                if ((int)Application.Current.Properties["EVCon"] == 1)
                                {
                                    Socket KeyHelpSock = Application.Current.Properties["KeySock"] as Socket;
                                    string SRVIPCMD = "CFG#" + tp + "#" + EquNameInput.Text;
                                    // The command is sent as UTF-8 bytes in a single Send call,
                                    // with no terminator added.
                                    byte[] SRVOUTB = System.Text.Encoding.UTF8.GetBytes(SRVIPCMD);
                                    Console.WriteLine("配置字串：" + SRVIPCMD);
                                    KeyHelpSock.Send(SRVOUTB);
                                    MessageBox.Show("配置成功，评价器即将重启，请不要退出客户端，稍候，待评价器重启完毕再进行其它操作。");
                                    if (needreboot)
                                    {
                                        needreboot = false;
                                    }
                                }
                                else
                                {
                                    MessageBox.Show("设备尚未连接，请稍候再试。");
                                }
                            }
                        }
                        else
                        {
                            MessageBox.Show("无法连接到服务器，请检查网络是否正常，IP地址是否输入正确，并确保服务器已经开机");
                        }
                    }
                    else
                    {
                        string str = CommFun.getRegEdit("Address");
                        if (str == "")
                        {
                            MessageBox.Show("电脑无法连接到评价器，请检查USB电缆是否接好，或稍后再试");
                        }
                        else
                        {
                            if (EquNameInput.Text == "" && sectp == "I")
                            {
                                MessageBox.Show("请输入这个设备的名称");
                            }
                            else
                            {
                                Ping pingsend = new Ping();
                                PingReply reply = pingsend.Send(ipstr, 720);
                                pingsend.Dispose();
                                if (reply.Status == IPStatus.Success)
                                {
                                    string SRVIPCMD = "CFG#" + tp + "#" + EquNameInput.Text;
                                    // Newlines are stripped before the command goes through
                                    // mwin.netKeyCmd. The paired device ID is read from storage,
                                    // and only a reply of exactly "OK" counts as success.
                                    SRVIPCMD = SRVIPCMD.Replace("\n", "");
                                    Console.WriteLine("配置字串：" + SRVIPCMD);
                                    string devid = CommFun.getRegEdit("WifiDevID");
                                    string back=  mwin.netKeyCmd(devid, SRVIPCMD);
                                    if (back == "OK") { MessageBox.Show("配置成功，评价器即将重启，请不要退出客户端，稍候，待评价器重启完毕再进行其它操作。"); }
                                    else { MessageBox.Show("设备离线，配置信息未发送。"); }
                                    if (needreboot)
                                    {
                                        needreboot = false;
                                    }
                                }
                                else
                                {
                                    MessageBox.Show("服务器未开机，无法发送配置信息");
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception kk)
            {
                MessageBox.Show("未知错误，请稍后重试."+kk.Message);
            }
        }
        private void Button_Click_5(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("当前版本不支持这个功能");
        }
        /// <summary>
        /// After the first render the window is shifted 100 pixels left of where it was placed.
        /// </summary>
        private void Window_ContentRendered_1(object sender, EventArgs e)
        {
            this.Left -= 100;
        }
        private void ShowLogon_Checked(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Turning the log option off also clears AUTOLOG and ShowInit. Together with
        /// ShowInit_Click, this keeps the rule that ShowInit is "1" only while ShowLog is "1".
        /// </summary>
        private void ShowLogon_Click(object sender, RoutedEventArgs e)
        {
            if (ShowLogon.IsChecked.Value)
            {
                CommFun.regEditSave("1", "ShowLog");
            }
            else
            {
                CommFun.regEditSave("0", "ShowLog");
                CommFun.regEditSave("0", "AUTOLOG");
                CommFun.regEditSave("0", "ShowInit");
                ShowInit.IsChecked = false;
            }
        }
        private void ShowInit_Click(object sender, RoutedEventArgs e)
        {
            // Turning ShowInit on forces ShowLog on as well, both in storage and in the box.
            if (ShowInit.IsChecked.Value)
            {
                CommFun.regEditSave("1", "ShowInit");
                CommFun.regEditSave("1", "ShowLog");
                ShowLogon.IsChecked = true;
            }
            else
            {
                CommFun.regEditSave("0", "ShowInit");
            }
        }
        private void SrcMon_Click(object sender, RoutedEventArgs e)
        {
            if (SrcMon.IsChecked.Value)
            {
                CommFun.regEditSave("1", "SrcMon");
            }
            else
            {
                CommFun.regEditSave("0", "SrcMon");
            }
        }

        /// <summary>
        /// The new value takes effect only after a restart. The handler saves it, starts reboot.vbs
        /// through CommFun.ExecuteFast, closes the main window's client socket, and then shuts the
        /// application down.
        /// </summary>
        private void HideIF_Click(object sender, RoutedEventArgs e)
        {

            if (HideIF.IsChecked.Value)
            {
                CommFun.regEditSave("1", "HideIF");
            }
            else
            {
                CommFun.regEditSave("0", "HideIF");
            }
            MessageBox.Show("新的配置将在重启应用程序后生效,点击确认重启客户端");
            CommFun.ExecuteFast(@"reboot.vbs");
            mwin.CloseClientSocket();
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Relies on "SerialEv" being present. The constructor checked this before showing the menu
        /// item that opens this panel.
        /// </summary>
        private void Button_Click_6(object sender, RoutedEventArgs e)
        {
            TFT43 ssev = (TFT43)Application.Current.Properties["SerialEv"];
            ssev.onBtnPress("refresh");
        }

        private void config_model_Click(object sender, RoutedEventArgs e)
        {
            // The checked states are handed over as they are, without the inversion used when the
            // boxes were filled. saveNewMask writes them to ModLoad.ini and returns the text shown
            // to the user.
            mwin.ModelShield.new_CardScan = this.CardScan_check.IsChecked.Value;
            mwin.ModelShield.new_HotKey = this.HotKey_check.IsChecked.Value;
            mwin.ModelShield.new_ADB = this.ADB_check.IsChecked.Value;
            mwin.ModelShield.new_UDP = this.UDP_check.IsChecked.Value;
            mwin.ModelShield.new_ScreenThrow = this.ScreenThrow_check.IsChecked.Value;
            mwin.ModelShield.new_WebPrx= this.WebPrx_check.IsChecked.Value;
            string rust = mwin.ModelShield.saveNewMask(@"ModLoad.ini");
            MessageBox.Show(rust);
        }
        /// <summary>
        /// The first checked plug-in wins and overwrites cur.dll, then the client restarts. With
        /// nothing checked, cur.dll is deleted (File.Delete does not throw for a missing file) and
        /// no restart happens.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            string tcjpath = "";
            foreach (PlusIn p in PlusList) 
            { 
                if(p.Cnk)
                {
                    tcjpath = p.path;
                    break;
                }
            }
            string curpath = @".\plusin\cur.dll";
            if (tcjpath == "")
            {
                File.Delete(curpath);
                MessageBox.Show("未选择插件");
            }
            else 
            {
                File.Copy(tcjpath, curpath,true);
                MessageBox.Show("插件更改，客户端需重新启动");
                CommFun.ExecuteFast(@"reboot.vbs");
                mwin.CloseClientSocket();
                Application.Current.Shutdown();
            }
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Searches the local server for an evaluator by full or partial serial number; empty,
        /// cloud and loopback addresses are refused first. After quotes are stripped, the reply
        /// splits on '#'. For example, "1#A12#Room" is a single match that stores ID "A12" and name
        /// "Room". "3##" means three candidates, so the user is asked for more digits. "0##" means
        /// nothing matched. Fewer than three fields, or a non-numeric count, is shown as a server
        /// error.
        /// </summary>
        private void Button_Click_7(object sender, RoutedEventArgs e)
        {
            string Address = CommFun.getRegEdit("Address");
            if (Address == "")
            {
                MessageBox.Show("请先设置服务器地址");
            }
            else if (Address.Contains("cylaria.cn"))
            {
                MessageBox.Show("该功能仅适用于本地服务器,而当前使用的是云平台模式");
            }
            else if (Address.Contains("127.0.0.1"))
            {
                MessageBox.Show("该功能仅适用于本地服务器，而当前使用的是无服务器模式");
            }
            else if (this.PadSNInput.Text == "")
            {
                MessageBox.Show("请输入多媒体评价器的串号或其中的几个数字，重启评价器可以看到该串号");
            }
            else 
            {
                string url = Address + "/xb/android/getPadNum.php?mech=10001&dev=" + this.PadSNInput.Text;
                string back = HttpAJAX.RequestByGet(url);
                back=back.Replace("\"", "");
                string[] vlds=back.Split(new char[] { '#' });
                if (vlds.Length<3) { MessageBox.Show("服务器返回错误"); return; }
                if (vlds[0] == "1")
                {
                    this.MatchDevID.Content = "      匹配结果：" + vlds[2] + "(" + vlds[1] + ")";
                    WifiDevID = vlds[1];
                    WifiDevName = vlds[2];
                }
                else 
                {
                    try 
                    {
                        int count=Convert.ToInt32(vlds[0]);
                        if (count > 1)
                        {
                            MessageBox.Show("模糊查找发现了" + vlds[0] + "个设备，请多输入几位串号数字，以缩小搜索范围");
                            return;
                        }
                        else
                        {
                            MessageBox.Show("没有找到匹配的设备，请确定输入的串号是否正确。");
                        }
                    }
                    catch 
                    {
                        MessageBox.Show("服务器返回错误");
                    }
                }
            }
        }
        /// <summary>
        /// Result of the last successful search. Pairing reads it, and clearing a pairing empties
        /// the ID.
        /// </summary>
        private string WifiDevID = "";
        private string WifiDevName = "";
        /// <summary>
        /// Pairs with the last search result. The ID and name are stored, mwin.netModeStatu is
        /// called, and then the client restarts the same way as the other restart paths.
        /// </summary>
        private void Button_Click_8(object sender, RoutedEventArgs e)
        {
            if (WifiDevID == "")
            {
                MessageBox.Show("没有匹配设备，请先执行查找。");
            }
            else 
            {
                if (MessageBox.Show("配对成功后客户端需要重启，您确定要进行配对吗？", "提示：", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    CommFun.regEditSave(WifiDevID, "WifiDevID");
                    CommFun.regEditSave(WifiDevName, "WifiDevName");
                    string wifiid = WifiDevID;
                    string wifiname = WifiDevName;
                    CurWifi.Text = wifiname + "(" + wifiid + ")";
                    mwin.netModeStatu(WifiDevID);
                    MessageBox.Show("已完成与'" + WifiDevName + "'的配对,客户端将自动重启。");
                    CommFun.ExecuteFast(@"reboot.vbs");
                    mwin.CloseClientSocket();
                    Application.Current.Shutdown();
                }

            }
        }

        /// <summary>
        /// The stored ID is handed to mwin.clearModeStatu before both pairing keys are emptied, so
        /// the main window still receives the old ID.
        /// </summary>
        private void Button_Click_9(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("清除配后客户端需要重启，您确定要清除配对吗？", "提示：", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                string regidstr = CommFun.getRegEdit("WifiDevID");
                mwin.clearModeStatu(regidstr);
                CurWifi.Text = "未配对";
                MessageBox.Show("已清除配对");
                WifiDevID = "";
                CommFun.regEditSave("", "WifiDevName");
                CommFun.regEditSave("", "WifiDevID");
                mwin.CloseClientSocket();
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Sends "HI_PAD" so the device identifies itself. The stored pairing takes priority over
        /// an unsaved search result, and any reply other than "OK" is reported as a server or
        /// network problem.
        /// </summary>
        private void Button_Click_10(object sender, RoutedEventArgs e)
        {
            string regidstr = CommFun.getRegEdit("WifiDevID");
            if (regidstr == "" && WifiDevID == "")
            {
                MessageBox.Show("没有发现匹配设备，请先进行设备查找。");
            }
            else
            {
                string back= "";
                if (regidstr != "")
                {
                    back=mwin.netKeyCmd(regidstr, "HI_PAD");
                }
                else if (WifiDevID != "")
                {
                    back = mwin.netKeyCmd(WifiDevID, "HI_PAD");
                }
                if (back != "OK")
                {
                    MessageBox.Show("服务器没有开机，或网络连接错误，请先确保可访问服务器。"); 
                }
                else 
                {
                    MessageBox.Show("PAD已发出声光信号，请确认这是您需要配对的设备。");
                }
            }
        }

        /// <summary>
        /// Switching to USB clears an existing pairing only if the user confirms, and then
        /// restarts. If the user cancels, the pairing stays stored while the panel text still
        /// changes to USB.
        /// </summary>
        private void EquUsbCon_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.EquSearch.Visibility = Visibility.Collapsed;
                string regid = CommFun.getRegEdit("WifiDevID");
                if (regid != "")
                {
                    if (MessageBox.Show("此操作将清除已有网络配对，操作完成后客户端将自动重启，您确定要清除配对吗？", "提示：", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    {
                        string regidstr = CommFun.getRegEdit("WifiDevID");
                        mwin.clearModeStatu(regidstr);
                        CurWifi.Text = "未配对";
                        MessageBox.Show("已切换到USB连接方式，客户端将自动重启");
                        WifiDevID = "";
                        CommFun.regEditSave("", "WifiDevName");
                        CommFun.regEditSave("", "WifiDevID");
                        CommFun.ExecuteFast(@"reboot.vbs");
                        mwin.CloseClientSocket();
                        Application.Current.Shutdown();
                    }
                }
                this.equintroline1.Text = "客户端与评价器通过USB电缆连接。";
                this.equintroline2.Text = "请使用原装USB电缆以保证通讯质量";
            }
            catch { }
        }

        /// <summary>
        /// Only changes what is shown. The pairing itself happens through search and
        /// Button_Click_8.
        /// </summary>
        private void EquNetCon_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.EquSearch.Visibility = Visibility.Visible;
                this.equintroline1.Text = "客户端与评价器通过网络连接。";
                this.equintroline2.Text = "按下方提示完成配对后将自动建立连接";
            }
            catch { }
        }

        /// <summary>
        /// User mode unlocks the input and reloads the stored address; nothing is saved until
        /// Button_Click_3 runs.
        /// </summary>
        private void RadioButton_Click_user(object sender, RoutedEventArgs e)
        {
            RadioButton rdbtn = sender as RadioButton; 
            if (rdbtn.IsChecked.Value)
            {
                this.IPInput.IsEnabled = true;
                string curip = CommFun.getRegEdit("Address");
                IPInput.Text = curip;
            }
        }

        /// <summary>
        /// The placeholder text is replaced by the first address in this host's DNS entry, with
        /// port 8068. If that list is empty, the placeholder stays. PC proxying is switched on, and
        /// the value is saved only by Button_Click_3.
        /// </summary>
        private void RadioButton_Click_local(object sender, RoutedEventArgs e)
        {
            RadioButton rdbtn = sender as RadioButton;
            if (rdbtn.IsChecked.Value)
            {
                this.IPInput.IsEnabled = false;
                this.IPInput.Text = "http://127.0.0.2:8068";
                string hostName = System.Net.Dns.GetHostName();
                IPHostEntry ipEntry = Dns.GetHostByName(hostName);
                foreach (System.Net.IPAddress ip in ipEntry.AddressList)
                {
                    string sip = ip.ToString();
                    this.IPInput.Text = "http://" +sip + ":8068";
                    break;
                }
                PorxybyPc.IsChecked = true;
            }
        }

        /// <summary>
        /// PC proxying is switched off even when this handler leaves the radio unchecked, because
        /// that line sits outside the if.
        /// </summary>
        private void RadioButton_Click_cylaria(object sender, RoutedEventArgs e)
        {
            RadioButton rdbtn = sender as RadioButton;
            if (rdbtn.IsChecked.Value)
            {
                this.IPInput.IsEnabled = false;
                this.IPInput.Text = "https://www.cylaria.cn";
            }
            PorxybyPc.IsChecked = false;
        }

        private void RadioButton_Click_noserver(object sender, RoutedEventArgs e)
        {
            RadioButton rdbtn = sender as RadioButton;
            if (rdbtn.IsChecked.Value)
            {
                this.IPInput.IsEnabled = false;
                this.IPInput.Text = "http://127.0.0.1:8068";
            }
        }
        /// <summary>
        /// Re-syncs the radios and the input from the stored address. Unlike the constructor, it
        /// recognizes the second loopback address as local mode instead of reading the LocalIP
        /// flag. It then stops dispatcherTimer, so the sync runs once per start of the timer.
        /// </summary>
        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            string ip = CommFun.getRegEdit("Address");
            if (ip == "https://www.cylaria.cn")
            {
                this.RadioCylaria.IsChecked = true;
                this.IPInput.IsEnabled = false;
                this.IPInput.Text = "https://www.cylaria.cn";
            }
            else if (ip == "http://127.0.0.1:8068")
            {
                this.IPInput.IsEnabled = false;
                this.IPInput.Text = "http://127.0.0.1:8068";
                this.RadioNoserver.IsChecked = true;
            }
            else if (ip == "http://127.0.0.2:8068")
            {
                this.RadioLocal.IsChecked = true;
                this.IPInput.IsEnabled = false;
                this.IPInput.Text = "http://127.0.0.2:8068";
            }
            else
            {
                this.RadioUser.IsChecked = true;
                string curip = CommFun.getRegEdit("Address");
                IPInput.Text = curip;
            }
            dispatcherTimer.Stop();
        }
        private DispatcherTimer dispatcherTimer = null;
        private void Button_Click_11(object sender, RoutedEventArgs e)
        {
        }

        private void RadioLocal_Checked(object sender, RoutedEventArgs e)
        {

        }
    }
}
