/*
 * Drives an evaluation terminal from a small floating desktop window and a local HTTP API. The
 * terminal is reached through a serial TFT43 object, through a TCP socket that adb
 * reverse-forwards from a USB device, or through a server relay that is used when the registry
 * holds a WifiDevID. The constructor reads evsystem.ini and ModLoad.ini, starts the HTTP server,
 * the cloud link, TCP listeners, a UDP broadcast and a 30-second watchdog, then opens a login
 * window. Worker threads and timers wrap their events in NetMessage objects and Post them to the
 * captured SynchronizationContext, where onNetMessage hands each text line to NetDataAnaly and
 * serial text reaches TFTInfo. Most commands try an online serial device first and then choose the
 * relay or the socket, while App.Current.Properties shares KeySock, EVCon, SerialEv, ScreenPause
 * and MulName with other classes.
 */
namespace ClinetEV
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using System.Runtime.CompilerServices;
    using System.Runtime.Versioning;
    using System.Text;
    using System.Threading;
    using System.Timers;
    using System.Web;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Imaging;
    using System.Windows.Media.TextFormatting;
    using Org.Mentalis.Proxy;

    public partial class MainWindow : Window, IDisposable, IComponentConnector
    {
        /// <summary>
        /// Captured once in the constructor from the thread that builds the window. Listener
        /// threads, timers and showInitMessage post NetMessage objects through it, so onNetMessage
        /// and onSerialMessage run on that thread. It is assigned before the constructor's first
        /// showInitMessage call, and any Post made while it is still null would throw.
        /// </summary>
        private SynchronizationContext ThreadSynContext;
        /// <summary>
        /// GetTimeStamp seconds of the last heartbeat byte received on any listener, or of the
        /// startup broadcast. theout treats a gap of more than 35 seconds as a dead link and keeps
        /// reporting it on every tick until a new heartbeat moves this value forward.
        /// </summary>
        private long SockLiveStamp;
        /// <summary>
        /// 0 until a login banner is shown. OKLOG/RELOG, MULEV and the ShowLog logout paths set it
        /// to 1. Only a CLS for the current KeySock resets it to 0. Hover handlers, the menu button
        /// and the EVING/EVPASS/EVEND status updates act only while it is 1.
        /// </summary>
        private int MyStatu;
        /// <summary>
        /// Link to the cloud gateway. Connect is called with a host, port, MGN field and PC id,
        /// GateLive on every watchdog tick, Gate_Close when the key socket goes away, and
        /// sendToCloud for results of server-issued commands.
        /// </summary>
        private proxyNet CloudSocket;
        /// <summary>
        /// Sockets that CloseAllSockets closes one by one; null entries are skipped there.
        /// </summary>
        private List<System.Net.Sockets.Socket> LisenSockets;
        /// <summary>
        /// Comma-separated field received in login, logout and MULEV messages. Once split, its
        /// entries are passed to CloudSocket.Connect in the order index 1, 2, 0, 3, so it needs at
        /// least four parts.
        /// </summary>
        private string Dev_MGN;
        /// <summary>
        /// Listener bound to the loopback address, which is where adb reverse delivers USB traffic;
        /// StartServerThread stores it when it binds that address.
        /// </summary>
        private System.Net.Sockets.Socket USBServer;
        /// <summary>
        /// Names from a MULEV message, split on commas; the same array is published as
        /// App.Current.Properties["MulName"] to switch the evaluate button into multi-person mode.
        /// </summary>
        private string[] MulPerson;
        /// <summary>
        /// Organisation field of the last login, stored as received rather than URL-decoded. The
        /// signature dialog refuses to open while it is empty, and logout clears it.
        /// </summary>
        private string UserOrgNum;
        private string UserStaffNum;
        /// <summary>
        /// Screen capture helper. StartCap and StopCap follow the SrcMon registry value and
        /// autothrow, and its capaturing flag decides whether the status label shows the casting
        /// text or the idle text.
        /// </summary>
        public ScreenCap tScreen;
        /// <summary>
        /// Local HTTP API server. WriteRespone answers the request currently being handled.
        /// NetDataAnaly checks its bool result to decide whether an error should appear in a
        /// message box instead.
        /// </summary>
        private HttpInterface.HttpServer ApiIF;
        /// <summary>
        /// "staffnumber,name" of the logged-in user, or empty. getEquSt splits it on the comma, so
        /// a name that contains a comma shifts the reported fields.
        /// </summary>
        private string logonstr;
        /// <summary>
        /// Base folder on the USB device. It is taken from any incoming message field that carries
        /// the A34671A marker, and while it is empty getAndroidpath makes every pushFileUsb call
        /// fail with an empty result.
        /// </summary>
        private string AndroidPath;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private Clent.popup PopMenu;
        private Clent.pausemenu pauseMenu;
        private Cloud2CAPI.C2CApi c2cObj;
        public CoustomAPI.API CAPI;
        /// <summary>
        /// Window label passed to CAPI.onEVEnd. It starts as the constructor's default text and
        /// takes the decoded organisation only on a login while MyStatu is 0.
        /// </summary>
        private string ppwin;
        private string ppname;
        /// <summary>
        /// Receives values from TFTInfo's PROGRESS messages; while it is null the call throws and
        /// the exception is logged.
        /// </summary>
        public Clent.ProgressShow progressDlg;
        /// <summary>
        /// Current user record. The interface methods fill name and num, socketCmdAnaly compares
        /// num to detect a user switch, and latenum holds a delayed login number for logonlate.
        /// </summary>
        public logonInfo LogOnStatu;
        /// <summary>
        /// Text returned by the plugin's whoimI, or the fallback text when that call throws.
        /// </summary>
        public string CoustomApiInfo;
        /// <summary>
        /// Local web proxy started when the WebPrx module is enabled; it is null when startup
        /// failed. quitsystem and closeall_quit stop it.
        /// </summary>
        public Org.Mentalis.Proxy.Proxy prx;
        private System.Windows.Forms.NotifyIcon notifyIcon;
        /// <summary>
        /// Port from the apiport line of evsystem.ini; -1 means none was given, so the constructor
        /// falls back to 10791.
        /// </summary>
        private int HttpApiPort;
        /// <summary>
        /// Milliseconds since the epoch of the last accepted command. UI clicks need more than 1500
        /// ms since it, API calls more than 3000 ms. All of them share this one value, so a click
        /// can block an API call and the reverse.
        /// </summary>
        private long KeyTime;
        /// <summary>
        /// Backing store for localp.
        /// </summary>
        private int bz;

        /// <summary>
        /// Port read from the localport line. 0 keeps apiSendHttp on plain HTTP requests; any other
        /// value routes every request through HttpAJAX.portWebSocketA with this port.
        /// </summary>
        public int localp { get { return bz; } set { bz = value; } }

        /// <summary>
        /// Scans evsystem.ini for a localport line and stores its number in localp. The read itself
        /// is outside the try block, so a failure in TextFileRead reaches the caller.
        /// </summary>
        public void HttpPortGet()
        {
            string text = CommFun.TextFileRead("evsystem.ini");
            string[] array = text.Split('\n');
            // Reset first, so a file without a localport line leaves localp at 0 rather than at a
            // value from an earlier call.
            localp = 0;
            foreach (string str in array)
            {
                string trimStr = str;

                // Spaces and CR are removed before matching. ' localport = 8080\r' becomes
                // 'localport=8080', Split('=')[1] is '8080', and localp becomes 8080.
                trimStr = trimStr.Replace(" ", "");
                trimStr = trimStr.Replace("\r", "");
                if (trimStr.Contains("localport"))
                {
                    try
                    {
                        // A matching line without '=' or with a non-numeric value throws here and
                        // is ignored, keeping the previous value. If several lines match, the last
                        // one that parses wins.
                        localp = Convert.ToInt32((trimStr.Split('='))[1]);
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Creates the tray icon. The Uri for 500762.ico is only printed; the icon actually used is
        /// the logo2.ico application resource. Must run before contextMenu and balloonMessage,
        /// which both use notifyIcon.
        /// </summary>
        public void SetNotifyIcon()
        {
            this.notifyIcon = new System.Windows.Forms.NotifyIcon();

            this.notifyIcon.Text = "CEV客户端";

            System.Console.WriteLine("当前目录：" + Environment.CurrentDirectory);
            Uri uri = new Uri("500762.ico", UriKind.Relative);
            System.Console.WriteLine(uri.ToString());

            System.Drawing.Icon icon = new System.Drawing.Icon(Application.GetResourceStream(new Uri("logo2.ico", UriKind.Relative)).Stream);
            this.notifyIcon.Icon = icon;

            this.notifyIcon.Visible = true;
            // Startup balloon telling the user a connection to the device is under way.
            this.notifyIcon.ShowBalloonTip(20, "程序启动", "CEV客户端正在连接评价器", System.Windows.Forms.ToolTipIcon.Info);
        }
        /// <summary>
        /// Shows a tray balloon with the given text; notifyIcon must already exist, so this only
        /// works after SetNotifyIcon.
        /// </summary>
        public void balloonMessage(string text)
        {
            this.notifyIcon.ShowBalloonTip(20, "评价器客户端", text, System.Windows.Forms.ToolTipIcon.Info);
        }

        /// <summary>
        /// Can be called from any thread. It wraps serial text in a "TFT" NetMessage and posts it,
        /// so TFTInfo runs on the window's thread; the string TFTInfo returns is discarded on this
        /// path.
        /// </summary>
        public void threadTFTInfo(string str)
        {
            NetMessage o = new NetMessage();
            o.type = "TFT";
            o.sock = null;
            o.msg = str;
            ThreadSynContext.Post(this.onSerialMessage, o);
        }

        /// <summary>
        /// Posted callback for threadTFTInfo. Only the "TFT" type reaches TFTInfo; a null type or
        /// any other type is ignored.
        /// </summary>
        private void onSerialMessage(object state)
        {
            NetMessage message = (NetMessage)state;
            string type = message.type;
            if (type != null)
            {
                if (!(type == "TFT")) return;
                TFTInfo(message.msg);
            }
        }

        /// <summary>
        /// Builds the tray right-click menu, Settings first and Exit second. Both items call the
        /// same methods as the window's own buttons, so both confirmations and dialogs appear here
        /// too.
        /// </summary>
        private void contextMenu()
        {
            System.Windows.Forms.ContextMenuStrip strip = new System.Windows.Forms.ContextMenuStrip();
            this.notifyIcon.ContextMenuStrip = strip;
            System.Windows.Forms.ToolStripMenuItem item = new System.Windows.Forms.ToolStripMenuItem();
            item.Text = "退出";
            item.Click += new EventHandler(this.exitMenuItem_Click);
            System.Windows.Forms.ToolStripMenuItem item2 = new System.Windows.Forms.ToolStripMenuItem();
            item2.Text = "设置";
            item2.Click += new EventHandler(setupItem_Click);
            strip.Items.Add(item2);
            strip.Items.Add(item);
        }
        private void exitMenuItem_Click(object sender, EventArgs e)
        {
            quitsystem();
        }

        private void setupItem_Click(object sender, EventArgs e)
        {
            configsystem();
        }

        /// <summary>
        /// Lets other code raise onNetMessage events with a chosen type. Only STR, SHOW, CON, CLS
        /// and SERCLS do anything there. Because sock is null, STR and CLS match only while KeySock
        /// is also null.
        /// </summary>
        public void serialSysInfo(string str, string type)
        {
            NetMessage o = new NetMessage();
            o.type = type;
            o.sock = null;
            o.msg = str;
            ThreadSynContext.Post(this.onNetMessage, o);
        }

        /// <summary>
        /// Applies evsystem.ini. If the file cannot be read the method returns with nothing
        /// changed. Lines starting with ';' are skipped, and every key is found by a
        /// case-insensitive substring test on the whole line.
        /// </summary>
        public void analyIniFile(string filename)
        {
            string txt = "";
            try
            {
                txt = CommFun.TextFileRead(filename);
            }
            catch
            {
                return;
            }

            string[] rows = txt.Split('\n');
            foreach (var onerow in rows)
            {
                if (onerow.Length < 1) continue;
                // The first character is tested on the raw line, so a comment indented with spaces
                // is not treated as a comment.
                string N0 = onerow.Substring(0, 1);
                if (N0 == ";") continue;
                if (onerow.ToLower().Contains("defaultsever"))
                {
                    string tmp = "";
                    try
                    {
                        // The text after the first '=' with CR/LF removed. A line with no '='
                        // throws, leaves tmp empty and changes nothing.
                        tmp = (onerow.Split('='))[1];
                        tmp = tmp.Replace("\n", "").Replace("\r", "");
                    }
                    catch
                    {

                    }
                    if (tmp != "")
                    {
                        // The ini value replaces the registry Address only when an Address already
                        // exists, so on a fresh install this line has no effect. It runs after
                        // resetLocalIP, so it overrides an address that resetLocalIP has just
                        // written.
                        var tstr = CommFun.getRegEdit("Address");
                        if (tstr != "")
                        {
                            CommFun.regEditSave(tmp, "Address");

                        }
                    }
                }

                if (onerow.ToLower().Contains("apiport"))
                {
                    string tmp = "";
                    int iport = -1;
                    try
                    {
                        tmp = (onerow.Split('='))[1];
                        // Only LF is removed here. The trailing CR is still allowed because
                        // int.Parse accepts trailing white space, so 'apiport=9000\r' gives 9000.
                        tmp = tmp.Replace("\n", "");
                        iport = int.Parse(tmp);

                    }
                    catch
                    {

                    }
                    // -1 doubles as the parse-failure marker, so an explicit apiport of -1 is
                    // treated as missing.
                    if (iport != -1)
                    {
                        this.HttpApiPort = iport;

                    }
                }

                if (onerow.ToLower().Contains("autothrow"))
                {

                    // The flag follows only from the word being present; the value after '=' is
                    // never read, so any line that mentions autothrow turns it on. The same holds
                    // for the two flags below.
                    autothrow = "yes";

                }

                if (onerow.ToLower().Contains("workclockshow"))
                {
                    workclockshow = "yes";
                }

                if (onerow.ToLower().Contains("saveservicetime"))
                {
                    saveservicetime = "yes";
                }
            }
        }

        /// <summary>
        /// Startup sequence; later steps depend on the order here. Fields are set first, then the
        /// controls and tray icon are built, the ini file and the module mask are loaded, the
        /// synchronization context is captured, the HTTP API is started and the login window is
        /// shown. After that the device transport is chosen, timers, listeners and plugins are
        /// started, and the window optionally moves straight to the logged-in layout.
        /// </summary>
        public MainWindow()
        {
            this.SockLiveStamp = 0L;
            this.KeySock = null;

            this.MyStatu = 0;
            this.m_Hwnd = new IntPtr();
            this.LisenSockets = new List<System.Net.Sockets.Socket>();
            this.Dev_MGN = string.Empty;
            this.USBServer = null;
            this.UserOrgNum = "";
            this.UserStaffNum = "";
            this.logonstr = "";
            this.AndroidPath = "";
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.ppwin = "默认窗口";
            this.ppname = "";
            this.LogOnStatu = new logonInfo();
            this.notifyIcon = null;

            this.HttpApiPort = -1;
            this.DirectionName = null;
            this.autothrow = "no";
            this.workclockshow = "no";
            this.saveservicetime = "no";
            this.ServiceStartTime = 0;
            this.KeyTime = 0;

            // Flat table of error code and message pairs. Even indexes hold codes and the
            // following odd index holds the text shown for it, which is why the lookups step by
            // two and read i + 1.
            this.ERRMsgTable = new string[] {
                "ERRST", "设备工作模式并不需要签到",
                "ERRID", "工号格式错误",
                "ERRWKER", "本部门没有这个工号",
                "ERRNET", "没有工号或网络错误",
                "ERROTHER", "登录失败",
                "ERRSPK", "正在显示提示窗口，请稍候再试",
                "ERREVING", "正在等待客户评价，请稍候",
                "ERRNOLOG", "客户端未登录，无需签退",
                "ERRLOGOUT", "尚未登录，请先进行登录操作",
                "ERRSET", "网络模式切换，请稍候",
                "ERRFILE","文件格式或传输错误，请检查后再试"
            };


            CommFun.consoleFile("主启动");
            // Must run before anything below touches mainImg, EQUStatu or the other named
            // controls.
            this.InitializeComponent();
            SetNotifyIcon();
            contextMenu();
            this.tScreen = new ScreenCap(this);
            // Runs before analyIniFile, so with LocalIP set to yes the local address is written
            // first and a defaultsever line in the ini can still replace it.
            this.resetLocalIP();
            CommFun.consoleFile("系统初始化完成");

            this.analyIniFile("evsystem.ini");

            // The module mask must exist before the first ModelShield check below. A flag that
            // reads false means the module is enabled.
            this.ModelShield = new ModelMask("ModLoad.ini");
            CommFun.consoleFile("模块管理完成");


            this.CloudSocket = new proxyNet(this);
            CommFun.consoleFile("代理加载完成");


            // Captures the current thread's context, so posted callbacks run on the thread that
            // created the window. Every Post in this class depends on this field, and the first
            // one happens just below at showInitMessage.
            this.ThreadSynContext = SynchronizationContext.Current;
            CommFun.consoleFile("线程加载完成");

            // API port: the apiport value from the ini when one was parsed, otherwise 10791.
            this.ApiIF = new HttpInterface.HttpServer(this);
            if (this.HttpApiPort < 0)
            {
                this.ApiIF.Setup(10791);
            }
            else
            {
                this.ApiIF.Setup(this.HttpApiPort);
            }


            CommFun.consoleFile("API端口建立");

            // Reads the localport setting, which decides how apiSendHttp sends its requests.
            this.HttpPortGet();

            // Published so other classes can reach the HTTP server.
            App.Current.Properties["ApiIF"] = this.ApiIF;
            // MyStatu was just set to 0, so a normal start creates the login window here. Later
            // showInitMessage text appears in this window while WinLogin is non-null.
            if (this.MyStatu == 0)
            {
                CommFun.consoleFile("准备显示登录窗口");
                this.WinLogin = Window1.CreateInstance(1, ref this.KeySock, this);
                if (!this.WinLogin.IsVisible)
                {
                    CommFun.consoleFile("显示登录窗口");
                    this.WinLogin.Show();
                }
                else
                {
                    CommFun.consoleFile("激活登录窗口");
                    this.WinLogin.Activate();
                }
                showInitMessage("启动网络连接");
            }

            // Serial being false means the Serial module is listed in ModLoad.ini or the file is
            // missing. Only then is a TFT43 created and stored; otherwise SerialEv stays unset and
            // every "(TFT43)Properties[...]" cast elsewhere yields null.
            if (!ModelShield.Serial)
            {
                TFT43 serialEv = new TFT43(this);
                App.Current.Properties["SerialEv"] = serialEv;
                App.Current.Properties["DeviceID"] = serialEv.GetDeviceIDStr();
            }

            try
            {
                // Stored as a boxed int because callers unbox it with (int). The CON handler sets
                // it to 1 and CLS sets it back to 0.
                App.Current.Properties["EVCon"] = 0;
                string DeviceID = CommFun.getRegEdit("WifiDevID");
                string DeviceName = CommFun.getRegEdit("WifiDevName");
                // An empty WifiDevID selects USB mode through adb; any other value selects relay
                // mode through the server at the registry Address.
                if (DeviceID == "")
                {
                    showInitMessage("当前连接模式为USB连接");
                    CommFun.consoleFile("启动ADB连接");
                    if (!ModelShield.ADB)
                    {
                        // InitADB runs only when the ADB module is enabled. Its result, including
                        // -1 for an exception, does not stop startup.
                        if (this.InitADB() == -1)
                        {

                        }
                    }
                }
                else
                {

                    showInitMessage("当前连接模式为网络连接");
                    showInitMessage("正在连接设备：" + DeviceName);

                    var ad = CommFun.getRegEdit("Address");
                    if (ad != "")
                    {
                        string mhost;
                        mhost = ad;
                        if (mhost == "")
                        {
                            mhost = null;
                        }
                        else
                        {
                            if (mhost.ToLower().Contains("cylaria.cn"))
                            {
                                mhost = "203.0.113.10";
                            }
                            else
                            {
                                mhost = mhost.ToLower().Replace("http://", "").Replace("https://", "");
                            }
                            mhost = mhost.Split(':')[0];
                        }

                        // Fixed port and MGN strings for the cloud link; the last argument is the
                        // PC id from CommFun.
                        string mport = "8282";
                        string mmgn = "99999X8";

                        this.CloudSocket.Connect(mhost, mport, mmgn, CommFun.getPCID());

                        // Posts a wifigetst query for this device and PC to the relay server.
                        var netst = netModeStatu(DeviceID);
                    }


                }



            }
            catch (System.Exception er)
            {
                CommFun.consoleFile("一般性错误2：" + er.Message);
            }
            // The watchdog fires every 30 seconds on a thread-pool thread. theout therefore posts
            // UI changes, sends on the socket and may upload offline data.
            System.Timers.Timer aTimer = new System.Timers.Timer(30000);
            aTimer.Elapsed += new ElapsedEventHandler(theout);
            aTimer.AutoReset = true;
            aTimer.Enabled = true;


            string myid = CommFun.getRegEdit("DeviceID");
            CommFun.consoleFile("设备ID" + myid);
            // The UDP module is enabled when this flag is false. The listeners and the broadcast
            // start only when the registry also holds a DeviceID.
            if (!ModelShield.UDP)
            {
                var tip = getRegEdit("LocalIP");
                if (myid != "")
                {
                    ReceivedServer();
                    Console.WriteLine("启动时的UDP广播");
                    // Broadcasts the DeviceID from every local address. Send sleeps 2 seconds
                    // after each address, so startup pauses that long per address.
                    Send(myid);
                    // Starting the live stamp now gives the device 35 seconds to send its first
                    // heartbeat before theout reports a timeout.
                    SockLiveStamp = GetTimeStamp();
                }
            }
            if (!ModelShield.ScreenThrow)
            {
                var str = CommFun.getRegEdit("SrcMon");
                if (str == "1")
                {

                    // With SrcMon set to 1, capture starts once, 5 seconds after startup, from a
                    // one-shot timer.
                    System.Timers.Timer StartScr = new System.Timers.Timer(5000);
                    StartScr.Elapsed += new ElapsedEventHandler(ScreenT);
                    StartScr.AutoReset = false;
                    StartScr.Enabled = true;
                }
            }
            CommFun.consoleFile("身份证模块加载");
            CommFun.consoleFile("身份证模块加载完毕");




            CommFun.consoleFile("C2CDLL");
            this.c2cObj = new Cloud2CAPI.C2CApi(this);


            CommFun.consoleFile("C2CDLLOK");



            this.CAPI = new CoustomAPI.API();
            CommFun.consoleFile("用户APIOK");

            // whoimI is treated as optional: any exception leaves a fallback text instead of
            // stopping startup.
            try
            {
                this.CoustomApiInfo = CAPI.whoimI();
            }
            catch
            {
                this.CoustomApiInfo = "无法使用";
                CommFun.consoleFile("插件信息接口不存在");
            }

            // Starts the local web proxy only when the WebPrx module is enabled; prx stays null if
            // that fails.
            if (!ModelShield.WebPrx)
            {
                prx = startWebProxy();
            }
            // Unless ShowInit is 1, the constructor ends here and the login window stays open.
            // With 1, the window jumps to an empty logged-in layout and closes the login window.
            string showinit = CommFun.getRegEdit("ShowInit");
            if (showinit != "1")
            {
                return;
            }
            string HideIF = CommFun.getRegEdit("HideIF");
            this.ShowIdelInterface();
            // HideIF equal to 1 selects the tiny transparent banner instead of the full banner.
            if (HideIF != "1")
            {
                this.ShowLogonInterface("", "", "");
            }
            else
            {
                this.ShowMiniLogonInterface("", "", "");
            }
            if (this.WinLogin != null)
            {
                this.WinLogin.Close();
                this.WinLogin = null;
            }






        }

        /// <summary>
        /// Starts the Org.Mentalis.Proxy Proxy from config.xml in the current directory. Any
        /// exception, such as a missing file or a busy port, returns null after a console message.
        /// </summary>
        private Org.Mentalis.Proxy.Proxy startWebProxy()
        {
            try
            {
                string dir = Environment.CurrentDirectory;
                // Adds a trailing backslash when the directory lacks one, so the file name is
                // appended as a path segment rather than glued onto the folder name.
                if (!dir.Substring(dir.Length - 1, 1).Equals("\\")) dir += "\\";
                Org.Mentalis.Proxy.Proxy webProxy = new Org.Mentalis.Proxy.Proxy(dir + "config.xml");
                webProxy.Start();
                return webProxy;
            }
            catch
            {
                Console.WriteLine("The program ended abnormally!");
                return null;
            }
        }

        /// <summary>
        /// One-shot timer callback that starts screen capture; it runs on a thread-pool thread.
        /// </summary>
        public void ScreenT(object source, System.Timers.ElapsedEventArgs e)
        {
            tScreen.StartCap();
        }

        /// <summary>
        /// Resets adb, lists attached devices, starts the loopback listener on 8287 and
        /// reverse-forwards each device's TCP port 8282 to it. Returns 1 when at least one reverse
        /// command printed nothing, 0 when no device was found or every reverse printed something,
        /// and -1 on any exception.
        /// </summary>
        public int InitADB()
        {
            try
            {
                Console.WriteLine("ADB中断");
                this.showInitMessage("检测USB连接");
                // The existing reverses are removed and the server is killed first, so each call
                // starts from a clean adb state.
                CommFun.Execute("adb reverse --remove-all", 16000);
                CommFun.Execute("adb kill-server", 16000);
                string adbret = CommFun.Execute("ADB devices", 16000);

                // Takes the text after 'attached'. If the word is missing, IndexOf gives -1 and
                // the cut starts at index 7; output shorter than that throws and the method
                // returns -1.
                int index = adbret.IndexOf("attached") + "attached".Length;
                string newIP = adbret.Substring(index);
                string[] rows = newIP.Split('\n');
                List<string> res = new List<string>();
                foreach (var row in rows)
                {
                    string tmp = row;
                    tmp = tmp.Replace("\n", "");
                    tmp = tmp.Replace("\r", "");
                    tmp = tmp.Replace("\t", "");
                    tmp = tmp.Replace(" ", "");
                    // Each row is stripped of every kind of whitespace and of the word 'device'.
                    // For example 'SERIAL01\tdevice\r' becomes 'SERIAL01', and blank rows drop
                    // out.
                    tmp = tmp.Replace("device", "");
                    if (tmp.Length > 0)
                    {
                        res.Add(tmp);
                    }
                }
                if (res.Count < 1)
                {
                    this.showInitMessage("未发现USB设备");
                    Console.WriteLine("ADB无设备，返回");
                    UsbDeviceS = null;
                    return 0;
                }
                int chs = 0;
                string[] ss = res.ToArray();
                this.showInitMessage("正在建立USB通讯");
                // One listener thread is started per call. If an earlier listener still holds port
                // 8287, the new thread fails to bind, shows a message and exits, while the old one
                // keeps serving.
                StartServerThread(IPAddress.Parse("127.0.0.1"), 8287);
                foreach (string sstr in ss)
                {
                    // Half a second between devices, with each reverse allowed 3.5 seconds.
                    Thread.Sleep(500);
                    this.showInitMessage("发现USB设备：" + sstr);
                    Console.WriteLine("初始化USB设备：" + sstr);
                    Console.WriteLine("发现目标设备，进一步初始化");
                    adbret = CommFun.Execute("ADB -s " + sstr.Trim() + " reverse tcp:8282 tcp:8287", 3500);
                    Console.WriteLine("反向连接返回值：" + adbret);
                    // An empty reply from adb reverse is counted as success; any text is shown as
                    // the error.
                    if (adbret == "")
                    {
                        chs += 1;
                        this.showInitMessage("USB通讯初始化成功");
                    }
                    else
                    {
                        this.showInitMessage("USB通讯初始化错误：" + adbret);
                    }
                    // The proxy settings commands are run without -s, so they go to adb's default
                    // target rather than to the device named in sstr.
                    if (!ModelShield.WebPrx)
                    {
                        this.showInitMessage("开启代理");
                        Console.WriteLine("设置代理地址");
                        // The device's global HTTP proxy points at its own port 1100, and the
                        // reverse below carries that port back to the local proxy.
                        adbret = CommFun.Execute("adb shell settings put global http_proxy 127.0.0.1:1100", 3500);
                        Console.WriteLine("设置链接" + adbret);
                        adbret = CommFun.Execute("adb reverse tcp:1100 tcp:1100", 3500);
                    }
                    else
                    {
                        this.showInitMessage("关闭代理");
                        Console.WriteLine("设置代理地址");
                        // With the proxy module disabled, all three global proxy settings are
                        // deleted on the device.
                        adbret = CommFun.Execute("adb shell settings delete global http_proxy", 3500);
                        adbret = CommFun.Execute("adb shell settings delete global global_http_proxy_host", 3500);
                        adbret = CommFun.Execute("adb shell settings delete global global_http_proxy_port", 3500);
                    }
                }
                // Serials of the devices found in this pass; it is set to null when none were
                // found.
                UsbDeviceS = ss;
                Console.WriteLine("ADB新加入设备：" + chs);
                if (chs > 0)
                {
                    return 1;
                }
                return 0;

            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Timer handler that only writes a console line.
        /// </summary>
        public void createUsbCon(object source, System.Timers.ElapsedEventArgs e)
        {
            Console.WriteLine("定时启动启动新ADB侦听");
        }

        /// <summary>
        /// Timer handler scheduled by WndProc after a device change. It runs a full InitADB on the
        /// timer thread, then schedules a one-shot 65-second timer whose handler only logs.
        /// </summary>
        public void timerInitAdb(object source, System.Timers.ElapsedEventArgs e)
        {
            Console.WriteLine("定时启动启动新ADB初始化");
            InitADB();
            System.Timers.Timer aTimer = new System.Timers.Timer(65000);
            aTimer.Elapsed += new ElapsedEventHandler(timerInitAdbAgain);
            aTimer.AutoReset = false;
            aTimer.Enabled = true;
        }
        /// <summary>
        /// Handler of the follow-up timer; it only logs.
        /// </summary>
        public void timerInitAdbAgain(object source, System.Timers.ElapsedEventArgs e)
        {
            Console.WriteLine("定时启动启动新ADB初始化");
        }

        /// <summary>
        /// Runs every 30 seconds. After more than 35 seconds without a heartbeat it drops the USB
        /// socket and shows a reconnect hint. It then sends a newline keepalive, pings the cloud
        /// link and uploads offline data while a serial device is online.
        /// </summary>
        public void theout(object source, System.Timers.ElapsedEventArgs e)
        {
            if (this.GetTimeStamp() - this.SockLiveStamp > 35L)
            {
                var DeviceId = CommFun.getRegEdit("WifiDevID");
                if (DeviceId == "")
                {
                    // Only in USB mode. KeySock is cleared before the CLS is posted, and the
                    // message's sock stays null, so the CLS handler's "sock == KeySock" test still
                    // matches unless a new CON arrived in between.
                    if (((this.KeySock != null)))
                    {
                        Console.WriteLine("超时断开键盘链接");
                        this.KeySock.Close();
                        this.KeySock = null;
                        NetMessage o = new NetMessage();
                        o.type = "CLS";
                        o.msg = "连接已经超时";
                        ThreadSynContext.Post(this.CEVUsbMain.onNetMessage, o);
                    }

                }

                // The hint depends on the mode; in relay mode the link itself is not touched here.
                if (DeviceId == "")
                {
                    showInitMessage("连接中,如本提示多次出现，请尝试插拔USB电缆");
                }
                else
                {
                    showInitMessage("连接中,如本提示多次出现，请检查评价器及服务器连接");
                }


            }
            // Keepalive newline on every tick while a socket exists, 100 ms after the check. Send
            // failures are ignored and the receive loop notices the broken link.
            if (this.KeySock != null)
            {
                string sendStr = "\n";
                byte[] bs = Encoding.ASCII.GetBytes(sendStr);
                Thread.Sleep(100);
                try
                {
                    KeySock.Send(bs);
                }
                catch
                {

                }
            }
            // Called on every tick whatever the mode.
            CloudSocket.GateLive();

            try
            {
                // Offline evaluations are uploaded only while a serial device is online.
                // offLineDataUpload can throw, for example on an empty Address, and the catch here
                // absorbs it.
                var ser = (TFT43)App.Current.Properties["SerialEv"];
                if (ser != null && ser.isOnline())
                {
                    offLineDataUpload();
                }
            }
            catch { }
        }







        /// <summary>
        /// Lets the borderless window be dragged. DragMove throws when the button is no longer
        /// pressed, and that exception is ignored.
        /// </summary>
        private void Window_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch { }
        }

        private void main_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Starts a TCP listener on port 8285 for every address the host name resolves to. Each
        /// runs on its own thread, and a thread that fails to bind reports it and exits.
        /// </summary>
        public void ReceivedServer()
        {
            string hostName = Dns.GetHostName();
            IPHostEntry hostByName = Dns.GetHostByName(hostName);
            foreach (IPAddress address in hostByName.AddressList)
            {
                Console.WriteLine("网段名：" + address.ToString());
                try
                {
                    this.StartServerThread(address, 8285);
                }
                catch { }
            }
        }

        /// <summary>
        /// Runs on the window's thread for every posted NetMessage. STR carries socket text, SHOW
        /// carries status text for the login window, CON and CLS report a socket opening and
        /// closing, and SERCLS dims the window.
        /// </summary>
        public void onNetMessage(object state)
        {

            NetMessage message = (NetMessage)state;
            string type = message.type;
            if (type != null)
            {
                string[] rw;
                int j;
                switch (type)
                {
                    case "STR":
                        // Only text from the current key socket is handled; data from any other
                        // accepted socket is dropped.
                        if (message.sock == KeySock)
                        {
                            // One receive may hold several commands, so the text is split on
                            // newlines. Each non-empty line goes to NetDataAnaly, and a non-empty
                            // reply is sent back on the same socket as UTF-8.
                            rw = message.msg.Split('\n');
                            for (j = 0; j < rw.Length; j++)
                            {
                                string RecStr = rw[j];
                                if (RecStr != "")
                                {
                                    try
                                    {
                                        string SrvRes = "";
                                        SrvRes = NetDataAnaly(RecStr);
                                        if (SrvRes != "")
                                        {
                                            byte[] sb = Encoding.UTF8.GetBytes(SrvRes);
                                            message.sock.Send(sb);

                                        }
                                    }
                                    catch (System.Exception er)
                                    {
                                        Console.WriteLine(er.Message);
                                        CommFun.consoleFile("未处理错误：" + er.Message);
                                    }

                                }

                            }
                        }
                        return;

                    case "SHOW":
                        if (this.WinLogin != null) this.WinLogin.reShowInitMsgStr(message.msg);
                        return;

                    case "CON":
                        // The first connection wins. While KeySock is set, a CON from another
                        // socket is ignored, although that socket's thread keeps reading.
                        if (this.KeySock == null)
                        {
                            KeySock = message.sock;

                            // Shared copies used by the senders elsewhere; EVCon 1 marks the USB
                            // link as up.
                            App.Current.Properties["KeySock"] = KeySock;
                            App.Current.Properties["EVCon"] = 1;
                            BitmapImage bi3 = new BitmapImage(new Uri("CEVUsb.png", UriKind.Relative));
                            this.mainImg.Source = bi3;
                            string sendStr = "\n";
                            byte[] bs = Encoding.ASCII.GetBytes(sendStr);
                            // After 100 ms a newline is sent as the first keepalive on the new
                            // link.
                            Thread.Sleep(100);
                            try
                            {
                                KeySock.Send(bs);
                            }
                            catch
                            {

                            }
                        }
                        return;

                    case "CLS":
                        // State is reset only when the closed socket is the current one. With
                        // MyStatu 1 the window is first dimmed, or a balloon is shown, and MyStatu
                        // drops back to 0.
                        if (message.sock == KeySock)
                        {
                            string name = CommFun.getRegEdit("WifiDevID");
                            if (this.MyStatu == 0)
                            {
                                KeySock = null;

                                App.Current.Properties["EVCon"] = 0;

                                App.Current.Properties["KeySock"] = null;
                                BitmapImage bi4 = new BitmapImage(new Uri("CEVUsb1.png", UriKind.Relative));
                                this.mainImg.Source = bi4;
                                // In USB mode the cloud gate closes along with the socket.
                                if (name == "")
                                {
                                    CloudSocket.Gate_Close();
                                }
                            }
                            else
                            {
                                ShowIdelInterfaceA();
                                this.MyStatu = 0;
                                KeySock = null;

                                App.Current.Properties["EVCon"] = 0;

                                App.Current.Properties["KeySock"] = null;
                                BitmapImage bi4 = new BitmapImage(new Uri("CEVUsb1.png", UriKind.Relative));
                                this.mainImg.Source = bi4;
                                if (name == "")
                                {
                                    CloudSocket.Gate_Close();
                                }
                            }
                        }
                        // Runs for every CLS, including sockets that are not KeySock, so any
                        // disconnect closes the gate.
                        CloudSocket.Gate_Close();
                        return;

                    // Server-side close: only the dim or balloon step, with no change to KeySock
                    // or MyStatu.
                    case "SERCLS":
                        ShowIdelInterfaceA();
                        return;


                }
            }
        }

        /// <summary>
        /// Returns the URL-decoded text after the first occurrence of the A34671A marker in any
        /// field, or "" when no field has it. For example the field 'xA34671A%2Fsdcard%2Fev' gives
        /// '/sdcard/ev'.
        /// </summary>
        private string getNetUsbPath(string[] strs)
        {
            for (int i = 0; i < strs.Length; i++)
            {
                string str2 = "A34671A";
                int index = strs[i].IndexOf(str2);
                if (index != -1)
                {
                    string str = strs[i].Substring(index + str2.Length);
                    return HttpUtility.UrlDecode(str);
                }
            }
            return "";
        }
        /// <summary>
        /// Handles one '#'-separated line from the USB device and returns the reply to write back
        /// on the socket, or "" for none. Many commands also answer the pending HTTP API request
        /// through ApiIF. Field counts are trusted, so a short line throws on an index, and
        /// onNetMessage catches that.
        /// </summary>
        public string NetDataAnaly(string str)
        {
            Console.WriteLine("收到信息：" + str);
            string[] sp = str.Split('#');
            Console.WriteLine("指令内容：" + sp[0]);
            string strPath;
            // Any message carrying the marker updates AndroidPath, whatever its command.
            strPath = this.getNetUsbPath(sp);
            if (strPath != "")
            {
                this.AndroidPath = strPath;
            }
            // A command shorter than three characters makes Substring throw. ERREVING is excluded,
            // does not match any case below and so returns "".
            if ((sp[0].Substring(0, 3) == "ERR") && (sp[0] != "ERREVING"))
            {
                string stre = "未知错误信息";
                // Codes are compared after Trim on both sides; an unknown code keeps the generic
                // text.
                for (int i = 0; i < ERRMsgTable.Length; i += 2)
                {
                    if (ERRMsgTable[i].Trim() == sp[0].Trim())
                    {
                        stre = ERRMsgTable[i + 1];
                        break;
                    }
                }
                // Any device error clears the saved staff number and password in the registry.
                SignOutEarseUser();
                if (!this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":\"9\",\"text\":\"" + stre + "\"}"))
                {
                    MessageBox.Show(stre);
                }
            }
            else
            {
                Console.WriteLine(sp[0]);
                switch (sp[0])
                {
                    case "DEVINF":
                        {
                        if (sp.Length > 1)
                        {
                            string ad = HttpUtility.UrlDecode(sp[1]);
                            var tstr = CommFun.getRegEdit("Address");
                            tstr = tstr.Replace("https://", "");
                            tstr = tstr.Replace("http://", "");
                            ad = ad.Replace("https://", "");
                            ad = ad.Replace("http://", "");
                            ad = ad.Replace("\n", "");
                            if (tstr != ad)
                            {
                                if (ad == "www.cylaria.cn")
                                {
                                    ad = "https://www.cylaria.cn";
                                }
                                else { ad = "http://" + ad; }
                                CommFun.regEditSave(ad, "Address");
                                CommFun.consoleFile("已按评价器存储的配置内容调整了本机的服务器IP");
                            }

                        }
                        break;
                    }
                    case "VNET":
                        return "";
                    case "DOWN":
                        {
                        string li = Uincode2HZ(sp[2]);
                        Uri u = new Uri(li);
                        string host = u.Host;
                        Ping p = new Ping();
                        PingReply pr;
                        // Reachability check with a 320 ms ping. A ping failure skips the transfer
                        // and returns "", while an unresolvable host throws out to onNetMessage.
                        pr = p.Send(host, 320);
                        if (pr.Status == IPStatus.Success)
                        {
                            Console.WriteLine("下载字串：" + str);
                            string skey = sp[1];
                            string SrvPath = Uincode2HZ(sp[3]);
                            string PadTarPath = Uincode2HZ(sp[4]);
                            string fname = System.IO.Path.GetFileName(PadTarPath);
                            string padpath = PadTarPath.Replace("fs://", SrvPath + "/");
                            Console.WriteLine("HTTP下载代理：" + padpath + " url:" + li);
                            if (HttpAJAX.HttpDownload(li, fname))
                            {
                                // The downloaded file is then pushed from %TMP% under the file
                                // name of the target path.
                                string srvtmpfile = System.Environment.GetEnvironmentVariable("TMP") + "\\" + fname;
                                string adbret = CommFun.Execute("ADB push " + quoteCmdArg(srvtmpfile) + " " + quoteCmdArg(padpath), 3500);
                                // adb push counts as successful when its output shows a transfer
                                // rate or is empty. The device then gets 'BACK#key#'.
                                if (adbret.IndexOf("KB/s") >= 0 || adbret == "")
                                {
                                    string h = "BACK#" + skey + "#";
                                    return h;
                                }

                            }
                        }
                        break;
                    }
                    case "DOCPUSH":
                        {
                        // Fields: 1 local document path, 2 device folder, both URL-decoded. The
                        // device name is always 'docpush' plus the original extension, so
                        // 'C:\x\report.pdf' with folder '/d' goes to '/d/docpush.pdf'.
                        string docpath = System.Web.HttpUtility.UrlDecode(sp[1]);

                        docpath = docpath.Replace("\"", "");
                        string PadSaveDir = System.Web.HttpUtility.UrlDecode(sp[2]);
                        string fndoc = System.IO.Path.GetFileName(docpath);
                        string docextp = System.IO.Path.GetExtension(docpath);
                        fndoc = "docpush" + docextp;
                        PadSaveDir = PadSaveDir + "/" + fndoc;
                        string adbret = CommFun.Execute("ADB push " + quoteCmdArg(docpath) + " " + quoteCmdArg(PadSaveDir), 3500);
                        if (adbret.IndexOf("KB/s") >= 0 || adbret == "")
                        {
                            string h = "SHOWDOC#" + HttpUtility.UrlDecode(fndoc);

                            return h;
                        }
                        break;
                    }
                    case "JPGPUSH":
                        {
                        // Fields: 1 local path or URL, 2 device folder. A URL is pinged,
                        // downloaded and then taken from %TMP%; if the download returns false,
                        // filepath keeps the URL and the hashing below runs on it.
                        string filepath = System.Web.HttpUtility.UrlDecode(sp[1]);
                        string filename;
                        Uri u;
                        string host;
                        Ping p;
                        PingReply pr;
                        string path;
                        if (!CommFun.isLocalFile(filepath))
                        {
                            string li = filepath;
                            u = new Uri(li);
                            host = u.Host;
                            p = new Ping();
                            pr = p.Send(host, 320);
                            if (pr.Status == IPStatus.Success)
                            {
                                path = u.LocalPath;
                                string downfilename;
                                downfilename = System.IO.Path.GetFileName(path);
                                if (HttpAJAX.HttpDownload(li, downfilename))
                                {
                                    filepath = System.Environment.GetEnvironmentVariable("TMP") + "\\" + downfilename;
                                }
                            }
                            else
                            {

                                this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":8,\"text\":\"获取网络文件失败。\"}");
                                return "";
                            }
                        }
                        string fname = System.Web.HttpUtility.UrlDecode(sp[2]);
                        filename = System.IO.Path.GetFileName(filepath);
                        string imgextp = System.IO.Path.GetExtension(filepath);

                        // Device file names are the content hash plus the extension, so pushing
                        // the same image twice reuses one name.
                        filename = CommFun.GetMD5HashFromFile(filepath) + imgextp;
                        fname = fname + "/" + filename;
                        string adbret = CommFun.Execute("ADB push " + quoteCmdArg(filepath) + " " + quoteCmdArg(fname), 3500);
                        if (adbret.IndexOf("KB/s") >= 0 || adbret == "")
                        {
                            // The reply tells the device to show the pushed image by its hashed
                            // name.
                            string h = "SHOWJPG#" + HttpUtility.UrlDecode(filename);
                            return h;
                        }
                        break;
                    }
                    case "JPGPUSHT":
                        {
                        // Same transfer as JPGPUSH, but the reply also carries field 3 and, when
                        // the line has at least five fields, field 4.
                        string filepath = System.Web.HttpUtility.UrlDecode(sp[1]);
                        string filename;
                        if (!CommFun.isLocalFile(filepath))
                        {
                            string li = filepath;
                            Uri u = new Uri(li);
                            string host = u.Host;
                            Ping p = new Ping();
                            PingReply pr;
                            pr = p.Send(host, 320);
                            if (pr.Status == IPStatus.Success)
                            {
                                string path;
                                path = u.LocalPath;
                                string downfilename;
                                downfilename = System.IO.Path.GetFileName(path);
                                if (HttpAJAX.HttpDownload(li, downfilename))
                                {
                                    filepath = System.Environment.GetEnvironmentVariable("TMP") + "\\" + downfilename;
                                }
                            }
                            else
                            {

                                this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":8,\"text\":\"获取网络文件失败。\"}");
                                return "";
                            }
                        }
                        string fname = System.Web.HttpUtility.UrlDecode(sp[2]);
                        filename = System.IO.Path.GetFileName(filepath);
                        string imgextp = System.IO.Path.GetExtension(filepath);

                        filename = CommFun.GetMD5HashFromFile(filepath) + imgextp;
                        fname = fname + "/" + filename;

                        string adbret = CommFun.Execute("ADB push " + quoteCmdArg(filepath) + " " + quoteCmdArg(fname), 3500);
                        if (adbret.IndexOf("KB/s") >= 0 || adbret == "")
                        {
                            string h = "SHOWJPGT#" + HttpUtility.UrlDecode(filename) + "#" + sp[3];
                            if (sp.Length >= 5)
                            {
                                h = h + "#" + sp[4];
                            }
                            return h;
                        }
                        break;
                    }
                    case "LGBPUSH":
                        {
                        // Fields 1 to 7 are passed back unchanged; field 8 is the photo path or
                        // URL and field 9 the device folder. Quote characters are removed from the
                        // path before use.
                        string filepath = System.Web.HttpUtility.UrlDecode(sp[8]);
                        filepath = filepath.Replace("\"", "");
                        string filename;
                        if (!CommFun.isLocalFile(filepath))
                        {
                            string li = filepath;
                            Uri u = new Uri(li);
                            string host = u.Host;
                            Ping p = new Ping();
                            PingReply pr;
                            pr = p.Send(host, 320);
                            if (pr.Status == IPStatus.Success)
                            {
                                string path;
                                path = u.LocalPath;
                                string downfilename;
                                downfilename = System.IO.Path.GetFileName(path);
                                if (HttpAJAX.HttpDownload(li, downfilename))
                                {
                                    filepath = System.Environment.GetEnvironmentVariable("TMP") + "\\" + downfilename;
                                }
                            }
                            else
                            {

                                this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":8,\"text\":\"获取网络文件失败。\"}");
                                return "";
                            }
                        }
                        filename = CommFun.GetMD5HashFromFile(filepath);
                        string fname = System.Web.HttpUtility.UrlDecode(sp[9]);
                        string imgextp = System.IO.Path.GetExtension(filepath);
                        filename = filename + imgextp;
                        fname = fname + "/" + filename;
                        string adbret = CommFun.Execute("ADB push " + quoteCmdArg(filepath) + " " + quoteCmdArg(fname), 3500);
                        if (adbret.IndexOf("KB/s") >= 0 || adbret == "")
                        {
                            // The reply repeats fields 1 to 7 and appends the hashed photo name in
                            // place of the original path.
                            string nh = "LGBFILE#" + sp[1] + "#" + sp[2] + "#" + sp[3] + "#" + sp[4] + "#" + sp[5] + "#" + sp[6] + "#" + sp[7] + "#" + filename;
                            return nh;
                        }
                        break;

                    }
                    case "SIGNOK":
                        {
                        // The device has saved a signature image. It is pulled from the decoded
                        // device path to %TMP%\sign.png, overwriting any earlier one, and its path
                        // is returned in the API response with backslashes doubled for JSON.
                        string path = HttpUtility.UrlDecode(sp[1]);

                        string ffname = System.Environment.GetEnvironmentVariable("TMP") + "\\sign.png";
                        string adbret = CommFun.Execute("ADB pull " + quoteCmdArg(path) + " " + quoteCmdArg(ffname), 3500);
                        if (adbret.IndexOf("KB/s") >= 0 || adbret == "")
                        {
                            this.ApiIF.WriteRespone("{\"rst\":\"OK\",\"code\":1,\"file\":\"" + ffname.Replace("\\", "\\\\") + "\",\"text\":\"获取文件成功。\"}");
                        }
                        else
                        {
                            this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":3,\"text\":\"获取文件失败。\"}");
                        }
                        break;
                    }
                    case "SNPOK":
                        {
                        // Same as SIGNOK, for a snapshot saved to %TMP%\snp.png.
                        string path = HttpUtility.UrlDecode(sp[1]);

                        string ffname = System.Environment.GetEnvironmentVariable("TMP") + "\\snp.png";
                        string adbret = CommFun.Execute("ADB pull " + quoteCmdArg(path) + " " + quoteCmdArg(ffname), 3500);
                        if (adbret.IndexOf("KB/s") >= 0 || adbret == "")
                        {
                            this.ApiIF.WriteRespone("{\"rst\":\"OK\",\"code\":1,\"file\":\"" + ffname.Replace("\\", "\\\\") + "\",\"text\":\"获取文件成功。\"}");
                        }
                        else
                        {
                            this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":3,\"text\":\"获取文件失败。\"}");
                        }
                        break;
                    }

                    case "SKSET":
                        {
                        // Acknowledgements from the device, passed on as API responses; nothing is
                        // sent back on the socket.
                        this.ApiIF.WriteRespone("{\"rst\":\"OK\",\"code\":0,\"text\":\"设置模板成功。\"}");
                        break;
                    }
                    case "SPSET":
                        {
                        this.ApiIF.WriteRespone("{\"rst\":\"OK\",\"code\":0,\"text\":\"导入个性化内容成功，如果您导入的是新文件，系统将在30秒后重启，然后应用新的设置显示。\"}");
                        break;
                    }
                    case "AJAX":
                        {
                        // Fields: 1 reply key, 2 method, 3 URL, which is pinged, 4 request body.
                        // Only POST and GET are sent; any other method returns an empty body in
                        // 'BACK#key#'.
                        string li = Uincode2HZ(sp[3]);
                        Uri u = new Uri(li);
                        string host = u.Host;
                        Ping p = new Ping();
                        PingReply pr;
                        pr = p.Send(host, 320);
                        if (pr.Status == IPStatus.Success)
                        {
                            string skey = sp[1];
                            string meth = Uincode2HZ(sp[2]);
                            string url = Uincode2HZ(sp[4]);
                            string retstr = string.Empty;
                            if (meth == "POST")
                            {
                                retstr = HttpAJAX.Request(url, li, "POST");
                            }
                            else if (meth == "GET")
                            {
                                retstr = HttpAJAX.RequestByGet(li);
                            }
                            string h = "BACK#" + skey + "#" + retstr;
                            return h;
                        }
                        break;
                    }
                    case "OKLOG":
                    case "RELOG":
                        {
                        // OKLOG with at least five fields first downloads the skin file named in
                        // field 4 and replaces cevskin.txt in the working folder. Any error there
                        // is ignored so the login still completes.
                        if (sp[0] == "OKLOG")
                        {
                            if (sp.Length >= 5)
                            {
                                string SKpath = sp[4];
                                string url = getadvurl(SKpath);
                                Uri u = new Uri(url);
                                string host = u.Host;
                                Ping p = new Ping();
                                try
                                {
                                    PingReply pr;
                                    pr = p.Send(host, 320);
                                    if (pr.Status == IPStatus.Success)
                                    {
                                        if (HttpAJAX.HttpDownload(url, "cevskin.txt"))
                                        {
                                            string tmppath = System.Environment.GetEnvironmentVariable("TMP") + "\\" + "cevskin.txt";
                                            if (System.IO.File.Exists("cevskin.txt"))
                                            {
                                                System.IO.File.Delete("cevskin.txt");
                                            }
                                            System.IO.File.Copy(tmppath, "cevskin.txt");
                                        }
                                    }
                                }
                                catch { }     
                            }

                        }

                        // Pause directions are reloaded from cevskin.txt on every login; null
                        // means no direction menu.
                        DirectionName = this.getDirectionTxt();
                        string HideIF = CommFun.getRegEdit("HideIF");

                        Console.WriteLine("收到登录信息了");
                        this.ApiIF.WriteRespone("{\"rst\":\"OK\",\"code\":1,\"text\":\"登录成功。\"}");

                        // A first login stores the decoded organisation as the window label, while
                        // a re-login first resets the layout and keeps the label. The literal
                        // 'undefinded' in field 3 stands for no organisation.
                        if (this.MyStatu == 0)
                        {
                            string name = Uincode2HZ(sp[1]);
                            string org = sp[3] == "undefinded" ? "" : Uincode2HZ(sp[3]);
                            this.ppwin = org;
                            this.ppname = name;
                            this.logonstr = sp[2] + "," + name;
                            this.MyStatu = 1;
                            if (HideIF != "1")
                            {
                                this.ShowLogonInterface(name, sp[2], org);
                            }
                            else
                            {
                                this.ShowMiniLogonInterface(name, sp[2], org);
                            }
                        }
                        else
                        {
                            this.ShowIdelInterface();
                            string name = Uincode2HZ(sp[1]);
                            string org = sp[3] == "undefinded" ? "" : Uincode2HZ(sp[3]);
                            this.logonstr = sp[2] + "," + name;
                            this.MyStatu = 1;
                            if (HideIF != "1")
                            {
                                this.ShowLogonInterface(name, sp[2], org);
                            }
                            else
                            {
                                this.ShowMiniLogonInterface(name, sp[2], org);
                            }
                        }

                        this.UserOrgNum = sp[3];
                        this.UserStaffNum = sp[2];

                        // With at least six fields, field 4 is also read as the comma-separated
                        // Dev_MGN. In USB mode it reconnects the cloud link. For OKLOG this is the
                        // same field used above as the skin path.
                        if (sp.Length >= 6)
                        {
                            this.Dev_MGN = sp[4];
                            string[] dmgn1 = this.Dev_MGN.Split(',');
                            string DeviceId = CommFun.getRegEdit("WifiDevID");
                            if (DeviceId == "")
                            {
                                CloudSocket.Connect(dmgn1[1], dmgn1[2], dmgn1[0], dmgn1[3]);
                            }

                        }
                        // A single-user login leaves multi-person mode.
                        App.Current.Properties["MulName"] = null;

                        if (this.WinLogin != null)
                        {
                            this.WinLogin.Close();
                            this.WinLogin = null;
                        }

                        // Capture follows SrcMon again after each login.
                        var sttr = CommFun.getRegEdit("SrcMon");
                        if (sttr == "1")
                        {
                            tScreen.StartCap();
                        }
                        else
                        {
                            tScreen.StopCap();
                        }
                        Console.WriteLine("发送登录成功消息");
                        // Pushes local skin archives when the server is the local one; see
                        // initSkin.
                        initSkin();
                        // With workclockshow on, an existing stoptim.vbs is run with a one-second
                        // limit after every login.
                        if (workclockshow == "yes")
                        {
                            if (File.Exists(".\\evtimer\\stoptim.vbs"))
                            {
                                CommFun.Execute(".\\evtimer\\stoptim.vbs", 1000);
                            }
                        }
                        break;
                    }
                    case "LOGOUT":
                        {
                        Console.WriteLine("接到未登录指令");
                        string ShowLog = CommFun.getRegEdit("ShowLog");
                        string HideIF = CommFun.getRegEdit("HideIF");
                        this.logonstr = "";
                        // ShowLog other than 1 returns to the icon and reopens the login window.
                        // With ShowLog 1 the empty banner stays up and MyStatu stays 1, so the
                        // menu still works without a user.
                        if (ShowLog != "1")
                        {
                            try
                            {
                                this.ShowIdelInterface();

                                this.WinLogin = Window1.CreateInstance(0, ref this.KeySock, this);
                                if (!this.WinLogin.IsVisible)
                                {
                                    Console.WriteLine("显示窗体");
                                    this.WinLogin.Show();
                                }
                                else
                                {
                                    Console.WriteLine("重新激活窗体");
                                    this.WinLogin.Activate();
                                }
                                this.UserOrgNum = "";
                                this.UserStaffNum = "";
                                // At least three fields: field 2 carries Dev_MGN, which in USB
                                // mode reconnects the cloud link.
                                if (sp.Length >= 3)
                                {
                                    this.Dev_MGN = sp[2];
                                    string[] dmgn1 = this.Dev_MGN.Split(',');
                                    string DeviceId = CommFun.getRegEdit("WifiDevID");
                                    if (DeviceId == "")
                                    {
                                        CloudSocket.Connect(dmgn1[1], dmgn1[2], dmgn1[0], dmgn1[3]);
                                    }

                                }
                            }
                            catch (Exception er)
                            {
                                System.Console.WriteLine(er.Message);
                            }
                            // MulWin may be null or already closed; the exception is ignored.
                            try
                            {
                                this.MulWin.Close();
                            }
                            catch { }
                            var sttr = CommFun.getRegEdit("SrcMon");
                            if (sttr == "1")
                            {
                                tScreen.StartCap();
                            }
                            else
                            {
                                tScreen.StopCap();
                            }
                        }
                        else
                        {
                            if (HideIF != "1")
                            {
                                try
                                {
                                    this.ShowIdelInterface();
                                    this.MyStatu = 1;
                                    this.ShowLogonInterface("", "", "");
                                    if (this.WinLogin != null)
                                    {
                                        this.WinLogin.Close();
                                        this.WinLogin = null;
                                    }
                                    this.UserOrgNum = "";
                                    this.UserStaffNum = "";
                                    if (sp.Length >= 3)
                                    {
                                        this.Dev_MGN = sp[2];
                                        string[] dmgn1 = this.Dev_MGN.Split(',');
                                        string DeviceId = CommFun.getRegEdit("WifiDevID");
                                        if (DeviceId == "")
                                        {
                                            CloudSocket.Connect(dmgn1[1], dmgn1[2], dmgn1[0], dmgn1[3]);
                                        }
                                    }
                                }
                                catch
                                {
                                }
                                try
                                {
                                    this.MulWin.Close();
                                }
                                catch { }
                                var sttr = CommFun.getRegEdit("SrcMon");
                                if (sttr == "1")
                                {
                                    tScreen.StartCap();
                                }
                                else
                                {
                                    tScreen.StopCap();
                                }
                            }
                            else
                            {
                                try
                                {
                                    this.ShowIdelInterface();

                                    this.MyStatu = 1;
                                    this.ShowMiniLogonInterface("", "", "");
                                    if (this.WinLogin != null)
                                    {
                                        this.WinLogin.Close();
                                        this.WinLogin = null;
                                    }
                                    this.UserOrgNum = "";
                                    this.UserStaffNum = "";
                                    if (sp.Length >= 3)
                                    {
                                        this.Dev_MGN = sp[2];
                                        string[] dmgn1 = this.Dev_MGN.Split(',');
                                        string DeviceId = CommFun.getRegEdit("WifiDevID");
                                        if (DeviceId == "")
                                        {
                                            CloudSocket.Connect(dmgn1[1], dmgn1[2], dmgn1[0], dmgn1[3]);
                                        }
                                    }
                                }
                                catch (Exception er)
                                {
                                    System.Console.WriteLine(er.Message);
                                }
                                try
                                {
                                    this.MulWin.Close();
                                }
                                catch { }
                                var sttr = CommFun.getRegEdit("SrcMon");
                                if (sttr == "1")
                                {
                                    tScreen.StartCap();
                                }
                                else
                                {
                                    tScreen.StopCap();
                                }
                            }
                        }

                        // Answers the API and runs initSkin and stoptim.vbs on every path of the
                        // logout.
                        this.ApiIF.WriteRespone("{\"rst\":\"OK\",\"code\":1,\"text\":\"签退成功。\"}");
                        initSkin();

                        if (workclockshow == "yes")
                        {
                            if (File.Exists(".\\evtimer\\stoptim.vbs"))
                            {
                                CommFun.Execute(".\\evtimer\\stoptim.vbs", 1000);
                            }
                        }
                        break;
                    }

                    case "EVING":
                        // Status label switches to the evaluating text while a user is shown.
                        if (this.MyStatu == 1)
                        {
                            TimeSpan TS1 = DateTime.Now - (new DateTime(1970, 1, 1, 0, 0, 0, 0));
                            string stmp = Convert.ToInt64(TS1.TotalSeconds).ToString();
                            this.EQUStatu.Text = "评价";
                        }

                        break;
                    case "EVPASS":
                        if (this.MyStatu == 1)
                        {
                            if (this.tScreen.capaturing)
                            {
                                this.EQUStatu.Text = "投屏";
                            }
                            else
                            {
                                this.EQUStatu.Text = "空闲";
                            }
                        }

                        // The API always gets data 0 here. The plugin then receives '1' and
                        // '501,502' as fixed arguments, and its ref outputs select URL, body,
                        // content type and method for apiSendHttp.
                        this.ApiIF.WriteRespone(("{\"rst\":\"OK\",\"code\":1,\"data\":0}"));
                        if (CAPI != null)
                        {
                            string retsring = "";
                            string retspring2 = "";
                            string retstrtype = "text";
                            string retmeth = "POST";
                            this.CAPI.onEVEnd("1", "501,502", "", this.ppwin, this.ManNameLale.Text, ref retsring, ref retspring2, ref retstrtype, ref retmeth);
                            this.apiSendHttp(retsring, retspring2, retstrtype, retmeth);
                        }
                        break;

                    case "CANDID":
                        // Fields: 1 URL, URL-decoded, 2 file name, 3 folder name, 4 device path of
                        // the base64 image.
                        this.sendCandidPic(HttpUtility.UrlDecode(sp[1]), sp[3], sp[2], sp[4]);
                        break;
                    case "EVEND":
                        CommFun.consoleFile("收到评价数据:" + str);
                        if (this.MyStatu == 1)
                        {

                            if (this.tScreen.capaturing)
                            {
                                this.EQUStatu.Text = "投屏";
                            }
                            else
                            {
                                this.EQUStatu.Text = "空闲";
                            }

                        }
                        // With exactly two fields, field 1 is the result. The plugin is called
                        // without the null check used in the branch below.
                        if (sp.Length == 2)
                        {
                            this.ApiIF.WriteRespone("{\"rst\":\"OK\",\"code\":1,\"data\":\"" + sp[1] + "\"}");
                            CommFun.consoleFile("准备数据合成");
                            {
                                string retsring = "";
                                string retspring2 = "";
                                string retstrtype = "text";
                                string retmeth = "POST";

                                this.CAPI.onEVEnd(sp[1], "", "", this.ppwin, this.ManNameLale.Text, ref retsring, ref retspring2, ref retstrtype, ref retmeth);
                                CommFun.consoleFile("合成结果" + retspring2);
                                this.apiSendHttp(retsring, retspring2, retstrtype, retmeth);
                            }

                        }
                        else if (sp.Length >= 2)
                        {
                            CommFun.consoleFile("进入评价发送");
                            this.ApiIF.WriteRespone("{\"rst\":\"OK\",\"code\":1,\"data\":\"" + sp[1] + "#" + sp[2] + "\"}");

                            if (CAPI != null)
                            {
                                string[] midstr;
                                string midss;
                                midstr = sp[2].Split('*');
                                midss = "";
                                if (midstr.Length > 1)
                                {
                                    midss = HttpUtility.UrlDecode(midstr[1]);
                                }
                                string retsring = "";
                                string retspring2 = "";
                                string retstrtype = "text";
                                string retmeth = "POST";
                                CommFun.consoleFile("准备数据合成");
                                this.CAPI.onEVEnd(sp[1], midstr[0], midss, this.ppwin, this.ManNameLale.Text, ref retsring, ref retspring2, ref retstrtype, ref retmeth);
                                CommFun.consoleFile("合成结果" + retspring2);
                                this.apiSendHttp(retsring, retspring2, retstrtype, retmeth);
                            }

                        }
                        break;
                    case "MULEV":
                        // Both branches end with MyStatu 1 and the multi-person banner; only a
                        // logged-in window is reset first.
                        if (this.MyStatu == 1)
                        {
                            this.ShowIdelInterface();
                            this.MyStatu = 1;
                            this.ShowLogonInterface("多人模式", "", "");
                        }
                        else
                        {
                            this.MyStatu = 1;
                            this.ShowLogonInterface("多人模式", "", "");
                        }
                        string ms = Uincode2HZ(sp[1]);
                        Console.WriteLine("多人名单：" + ms);
                        // Names are URL-decoded from field 1 and split on commas. Publishing them
                        // in MulName makes the evaluate button open the picker.
                        this.MulPerson = ms.Split(',');
                        App.Current.Properties["MulName"] = MulPerson;
                        if (sp.Length >= 3)
                        {
                            this.Dev_MGN = sp[2];
                            string[] dmgn1 = this.Dev_MGN.Split(',');
                            string DeviceId = CommFun.getRegEdit("WifiDevID");
                            if (DeviceId == "")
                            {
                                CloudSocket.Connect(dmgn1[1], dmgn1[2], dmgn1[0], dmgn1[3]);
                            }

                        }
                        // The login window is closed without a null check.
                        this.WinLogin.Close();
                        this.WinLogin = null;
                        break;
                }

            }
            return "";
        }

        /// <summary>
        /// Pulls a base64 text file from the device, deletes the local copy and POSTs it as JSON
        /// {AB, name, data} to the given URL. Values are placed into the template as they are, and
        /// the server's reply is not examined.
        /// </summary>
        public void sendCandidPic(string url, string dir, string name, string padpath)
        {
            string tmppath = System.Environment.GetEnvironmentVariable("TMP") + "\\" + "candid.txt";
            string adbret = CommFun.Execute("ADB pull " + quoteCmdArg(HttpUtility.UrlDecode(padpath)) + " " + quoteCmdArg(tmppath), 3500);

            string base64txt = CommFun.TextFileRead(tmppath);
            System.IO.File.Delete(tmppath);

            string retconent = "{\"AB\":\"%dirname%\",\"name\":\"%filename%\",\"data\":\"%content%\"}";
            retconent = retconent.Replace("%dirname%", dir);
            retconent = retconent.Replace("%filename%", name);
            retconent = retconent.Replace("%content%", base64txt);
            string retStr;
            retStr = HttpAJAX.RequestA(retconent, url, "POST");

        }

        /// <summary>
        /// Changes the status label only from the idle or casting text, so an evaluating status is
        /// never overwritten here. Any exception, for example from a call on another thread, is
        /// ignored.
        /// </summary>
        public void setEVStatuTxt(string str)
        {
            try
            {
                var EVS = this.EQUStatu.Text;
                if (EVS != str)
                {
                    if (EVS == "空闲" || EVS == "投屏")
                    {
                        this.EQUStatu.Text = str;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Queues a thread-pool loop that binds ip:port and serves one client at a time. If Accept
        /// fails, the listener is rebuilt and bound again; if Bind fails, the thread reports it and
        /// ends. Each event reaches the window thread as a posted NetMessage.
        /// </summary>
        public void StartServerThread(IPAddress ip, int port)
        {
            ThreadPool.QueueUserWorkItem(x =>
            {
                while (true)
                {
                    System.Net.Sockets.Socket socketwatch = null;
                    socketwatch = new System.Net.Sockets.Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    IPAddress address = ip;
                    EndPoint localEP = new IPEndPoint(address, port);
                    try
                    {

                        socketwatch.Bind(localEP);
                        // Backlog of one: the receive loop below blocks, so a second client waits
                        // until the first one disconnects.
                        socketwatch.Listen(1);
                        string wm = ip.ToString();
                        if (wm == "127.0.0.1")
                        {
                            this.USBServer = socketwatch;
                        }
                    }
                    catch
                    {
                        this.showInitMessage("端口被占用或网络未打开");
                        return;
                    }

                    Console.WriteLine("开始监听");
                    this.showInitMessage("启动侦听成功");
                    while (true)
                    {
                        System.Net.Sockets.Socket ServerSock;
                        try
                        {
                            // An exception, for example after the listening socket is closed,
                            // breaks to the outer loop, which creates and binds a new socket.
                            ServerSock = socketwatch.Accept();
                        }
                        catch
                        {
                            break;
                        }


                        Console.WriteLine("PAD已经链接成功");
                        showInitMessage("多媒体评价器已连接");
                        NetMessage o = new NetMessage();
                        o.type = "CON";
                        o.sock = ServerSock;
                        // Every accepted client is reported as CON, but onNetMessage adopts it
                        // only while no KeySock is set.
                        ThreadSynContext.Post(this.CEVUsbMain.onNetMessage, o);

                        for (; ; )
                        {
                            // Up to 8192 bytes per Receive; a longer command arrives split across
                            // two STR messages.
                            byte[] recbyte = new byte[8192];

                            int len = 0;


                            try
                            {
                                len = ServerSock.Receive(recbyte);
                            }
                            catch
                            {
                                break;
                            }

                            Console.WriteLine("收到数据长度" + len);
                            showInitMessage("收到数据长度：" + len);
                            if (len > 0)
                            {

                                // A first byte of 0x0A marks the whole buffer as a heartbeat, even
                                // if other bytes follow. The live stamp is refreshed and 0x10 is
                                // sent back, with ScreenPause raised from 100 ms before until 100
                                // ms after.
                                if (recbyte[0] == 0x0A)
                                {
                                    Console.WriteLine("收到并返回心跳");
                                    SockLiveStamp = GetTimeStamp();
                                    App.Current.Properties["ScreenPause"] = true;
                                    Thread.Sleep(100);
                                    byte[] Heart = { 0x10 };
                                    try
                                    {
                                        ServerSock.Send(Heart);
                                    }
                                    catch
                                    {

                                    }
                                    Thread.Sleep(100);
                                    App.Current.Properties["ScreenPause"] = false;
                                }
                                else
                                {
                                    NetMessage n = new NetMessage();
                                    n.type = "STR";
                                    n.sock = ServerSock;
                                    // Decoded with Encoding.Default, the system ANSI code page,
                                    // while replies from onNetMessage are sent as UTF-8.
                                    n.msg = Encoding.Default.GetString(recbyte, 0, len);
                                    ThreadSynContext.Post(this.CEVUsbMain.onNetMessage, n);
                                }
                            }
                            else
                            {
                                // Zero bytes means the peer closed the connection.
                                break;
                            }
                        }
                        Console.WriteLine("PAD链接中断");
                        ServerSock.Close();
                        // The closed socket is posted as CLS so the window thread can clear
                        // KeySock if it was this one.
                        NetMessage n2 = new NetMessage();
                        n2.type = "CLS";
                        n2.msg = "连接已经中断";
                        n2.sock = ServerSock;
                        ThreadSynContext.Post(this.CEVUsbMain.onNetMessage, n2);
                    }
                }
            });
        }

        /// <summary>
        /// Closes every socket in LisenSockets, then forces a collection and waits for finalizers;
        /// the caller's thread blocks until they finish.
        /// </summary>
        public void CloseAllSockets()
        {
            foreach (System.Net.Sockets.Socket byeSock in this.LisenSockets)
            {
                if (byeSock != null)
                {
                    byeSock.Close();
                }
            }
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
        /// <summary>
        /// Accept loop that reads each client's remote address and port into locals and keeps
        /// waiting. It returns when Accept throws; accepted sockets are left open.
        /// </summary>
        private static void watchconnecting(System.Net.Sockets.Socket socketwatch)
        {
            System.Net.Sockets.Socket s = null;
            while (true)
            {
                try
                {
                    s = socketwatch.Accept();
                }
                catch (Exception err)
                {
                    Console.WriteLine(err.Message);
                    return;
                }
                IPAddress ip = ((s.RemoteEndPoint as IPEndPoint).Address);
                int remotePort = (s.RemoteEndPoint as IPEndPoint).Port;
                string str = "连接服务端成功！\r\n本地IP:" + ip.ToString() + "，本地端口" + remotePort.ToString();
                IPEndPoint endPoint = s.RemoteEndPoint as IPEndPoint;
            }
        }

        /// <summary>
        /// Whole seconds from the epoch moved eight hours later to local now, rounded by
        /// Convert.ToInt64. theout only subtracts two results, so the fixed offset cancels there.
        /// </summary>
        public long GetTimeStamp()
        {
            return Convert.ToInt64((DateTime.Now - new DateTime(1970, 1, 1, 8, 0, 0, 0)).TotalSeconds);
        }




        /// <summary>
        /// Reads a value under a fixed HKLM subkey. A missing key or value makes OpenSubKey or
        /// GetValue give null, the ToString call throws, and the method returns "".
        /// </summary>
        private string getRegEdit(string Key)
        {
            string str = "";
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine;
            try
            {
                Microsoft.Win32.RegistryKey key2 = key.OpenSubKey(@"SOFTWARE\CYLARIA1\CEVClient");
                str = key2.GetValue(Key).ToString();
            }
            catch
            {
            }
            return str;
        }


        /// <summary>
        /// File-based variant: returns the whole text of 'ClientCfg' + Key + '.txt' read with the
        /// ANSI code page, or "" when the file cannot be opened.
        /// </summary>
        private string getRegEditA(string Key)
        {
            string filename = "ClientCfg" + Key + ".txt";
            try
            {
                StreamReader sr = new StreamReader(filename, Encoding.Default);

                string sp = "";
                while (!sr.EndOfStream)
                {
                    sp += sr.ReadToEnd();
                }
                sr.Close();


                return sp;
            }
            catch
            {
                return "";
            }
        }




        /// <summary>
        /// Broadcasts content from every local address, sleeping 2 seconds after each one, so the
        /// caller blocks for that long.
        /// </summary>
        public void Send(string content)
        {

            string hostName = Dns.GetHostName();
            IPHostEntry hostByName = Dns.GetHostByName(hostName);
            foreach (IPAddress address in hostByName.AddressList)
            {
                this.SendIP(content, address);
                Thread.Sleep(2000);
            }

        }

        public void SendFrom(string content)
        {
        }
        /// <summary>
        /// Sends one UDP broadcast to port 9285 from the given local address, with the payload
        /// 'content#address'. Errors such as an address that cannot be bound are swallowed.
        /// </summary>
        public void SendIP(string content, IPAddress IP)
        {
            try
            {
                System.Net.Sockets.Socket s = new System.Net.Sockets.Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                IPEndPoint INP = new IPEndPoint(IP, 0); //本机预使用的IP和端口  
                s.Bind(INP);
                IPEndPoint sendPoint = new IPEndPoint(IPAddress.Parse("255.255.255.255"), 9285);
                byte[] sendbuffer = System.Text.Encoding.ASCII.GetBytes(content + "#" + IP);
                s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
                s.SendTo(sendbuffer, sendPoint);

                s.Close();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Only URL-decodes, so 'a%2Fb+c' becomes 'a/b c'.
        /// </summary>
        public string Uincode2HZ(string rawstr)
        {
            string deUrl = HttpUtility.UrlDecode(rawstr);
            return deUrl;
        }

        /// <summary>
        /// Returns to the 48×48 icon-only window with the menus hidden, and clears LogOnStatu so
        /// socketCmdAnaly sees no user.
        /// </summary>
        public void ShowIdelInterface()
        {
            LogOnStatu.name = "";
            LogOnStatu.num = "";
            HiddenMenuBar();
            ManNameLale.Text = "";
            ManNameLale.Visibility = Visibility.Hidden;
            EQUStatu.Visibility = Visibility.Hidden;
            mainImg.Width = 48;
            mainImg.Height = 48;
            BitmapImage bi3 = new BitmapImage(new Uri("CEVUsb.png", UriKind.Relative));
            this.mainImg.Source = bi3;
            mainImg.SetValue(Canvas.LeftProperty, (double)0);
            mainImg.Opacity = 1;
            this.Width = 48;
            this.Height = 48;
        }
        /// <summary>
        /// Signals a lost device: with the normal banner the window drops to half opacity, and with
        /// HideIF 1 a tray balloon appears instead.
        /// </summary>
        public void ShowIdelInterfaceA()
        {
            string HideIF = CommFun.getRegEdit("HideIF");
            if (HideIF != "1")
            {
                this.Opacity = 0.5;
            }
            else
            {
                balloonMessage("评价器连接已断开");
            }

        }
        /// <summary>
        /// Full 218×57 logged-in banner. Names longer than four characters are cut to four. The
        /// status label starts at casting or idle depending on capture, and the menu bar is shown
        /// at once.
        /// </summary>
        public void ShowLogonInterface(string name, String num, string org)
        {
            this.Width = 218;
            this.Height = 57;
            this.Opacity = 1;

            LogOnStatu.name = name;
            LogOnStatu.num = num;
            if (name.Length > 4)
            {
                ManNameLale.Text = name.Substring(0, 4);
            }
            else { ManNameLale.Text = name; }
            ManNameLale.Visibility = Visibility.Visible;
            if (this.tScreen.capaturing)
            {
                this.EQUStatu.Text = "投屏";
            }
            else
            {
                this.EQUStatu.Text = "空闲";
            }
            EQUStatu.Visibility = Visibility.Visible;

            
            BannerImg.Width = 218;
            BannerImg.Height = 57;
            BannerImg.Opacity = 1;
            ShowMenuBar();

        }

        /// <summary>
        /// Hidden-interface variant. The window shrinks to 57×20 and becomes fully transparent, and
        /// a tray balloon announces the connection, while the same user fields are set.
        /// </summary>
        public void ShowMiniLogonInterface(string name, String num, string org)
        {
            balloonMessage("评价器已连接");
            this.Width = 57;
            this.Height = 20;
            this.Opacity = 0;

            LogOnStatu.name = name;
            LogOnStatu.num = num;

            if (name.Length > 4)
            {
                ManNameLale.Text = name.Substring(0, 4);
            }
            else { ManNameLale.Text = name; }
            ManNameLale.Visibility = Visibility.Visible;
            if (this.tScreen.capaturing)
            {
                this.EQUStatu.Text = "投屏";
            }
            else
            {
                this.EQUStatu.Text = "空闲";
            }
            EQUStatu.Visibility = Visibility.Visible;

            MiniBannerImg.Width = 57;
            MiniBannerImg.Height = 20;
            BannerImg.Opacity = 1;
            ShowMenuBar();

        }




        private void mainImg_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Hovering the icon opens the menu only while a user or empty banner is shown (MyStatu 1).
        /// </summary>
        private void mainImg_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.MyStatu == 1)
            {
                ShowMenuBar();
            }
        }

        private void CEVUsbMain_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        private void CEVUsbMain_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        private void ManNameLale_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.MyStatu == 1)
            {
                ShowMenuBar();
            }
        }
        /// <summary>
        /// Shows the buttons of the current layout. HideIF 1 shows only the mini banner with its
        /// quit and config buttons, otherwise the full button row, and the icon moves 60 pixels
        /// right in both layouts.
        /// </summary>
        private void ShowMenuBar()
        {
            string showLog=CommFun.getRegEdit("ShowLog");
            string hideIf = CommFun.getRegEdit("HideIF");
            if (hideIf != "1")
            {
                mainImg.SetValue(Canvas.LeftProperty, (double)60);
                mainImg.Opacity = 1;
                BannerImg.Visibility = Visibility.Visible;
                EvBtnImg.Visibility = Visibility.Visible;
                WelcomImg.Visibility = Visibility.Visible;
                WaitImg.Visibility = Visibility.Visible;
                PauseImg.Visibility = Visibility.Visible;
                SignOut.Visibility = Visibility.Visible;
                MenuClick.Visibility = Visibility.Visible;

                EvBtnBack.Visibility = Visibility.Visible;
                WelcomBack.Visibility = Visibility.Visible;
                WaitBack.Visibility = Visibility.Visible;
                PauseBack.Visibility = Visibility.Visible;
                SysQuit.Visibility = Visibility.Visible;
                imgConfig.Visibility = Visibility.Visible;
                SignTxt.Visibility = Visibility.Visible;
            }
            else
            {
                mainImg.SetValue(Canvas.LeftProperty, (double)60);
                mainImg.Opacity = 0;
                MiniBannerImg.Visibility = Visibility.Visible;

                MiniSysQuit.Visibility = Visibility.Visible;
                MiniImgConfig.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Hides the controls of both layouts, since either may be visible.
        /// </summary>
        private void HiddenMenuBar()
        {
            BannerImg.Visibility = Visibility.Hidden;

            EvBtnImg.Visibility = Visibility.Hidden;
            WelcomImg.Visibility = Visibility.Hidden;
            WaitImg.Visibility = Visibility.Hidden;
            PauseImg.Visibility = Visibility.Hidden;
            SignOut.Visibility = Visibility.Hidden;
            MenuClick.Visibility = Visibility.Hidden;

            EvBtnBack.Visibility = Visibility.Hidden;
            WelcomBack.Visibility = Visibility.Hidden;
            WaitBack.Visibility = Visibility.Hidden;
            PauseBack.Visibility = Visibility.Hidden;
            SysQuit.Visibility = Visibility.Hidden;
            imgConfig.Visibility = Visibility.Hidden;
            SignTxt.Visibility = Visibility.Hidden;


            MiniBannerImg.Visibility = Visibility.Hidden;

            MiniSysQuit.Visibility = Visibility.Hidden;
            MiniImgConfig.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Clears the automatic-login flag before asking the user to sign out, so the flag stays
        /// cleared even if the user then cancels.
        /// </summary>
        private void SignOut_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CommFun.regEditSave("0", "AUTOLOG");
            Net_SignOut();
        }

        /// <summary>
        /// Blanks the stored staff number and password.
        /// </summary>
        public void SignOutEarseUser()
        {
            CommFun.regEditSave("", "mannum");
            CommFun.regEditSave("", "password");
        }

        /// <summary>
        /// User sign-out. stoptim.vbs runs before the confirmation, so it runs even when the user
        /// answers No. The route is an online serial device first, then the USB socket when EVCon
        /// is 1, then the relay. The stored credentials are cleared only on the serial and socket
        /// routes.
        /// </summary>
        private void Net_SignOut()
        {
            if (workclockshow == "yes")
            {
                if (File.Exists(".\\evtimer\\stoptim.vbs"))
                {
                    CommFun.Execute(".\\evtimer\\stoptim.vbs", 1000);
                }
            }
            MessageBoxResult cf1 = MessageBox.Show("您确定要签退吗", "签退确认", System.Windows.MessageBoxButton.YesNo);
            if (cf1 == MessageBoxResult.No)
            {
                return;
            }


            TFT43 ser1 = (TFT43)App.Current.Properties["SerialEv"];
            if (ser1 != null && ser1.isOnline())
            {
                SignOutEarseUser();
                ser1.onBtnPress("logout");
                return;
            }
            else
            {
                if ((int)App.Current.Properties["EVCon"] == 1)
                {
                    SignOutEarseUser();
                    System.Net.Sockets.Socket KeySock = (System.Net.Sockets.Socket)App.Current.Properties["KeySock"];
                    string sendStr = "QUIT";
                    byte[] bs = Encoding.ASCII.GetBytes(sendStr);
                    // ScreenPause is true from 100 ms before the write until 100 ms after it,
                    // around every socket command in this class.
                    App.Current.Properties["ScreenPause"] = true;
                    Thread.Sleep(100);
                    KeySock.Send(bs);
                    Thread.Sleep(100);
                    App.Current.Properties["ScreenPause"] = false;
                }
                else
                {
                    string DeviceId = CommFun.getRegEdit("WifiDevID");
                    if (DeviceId == "")
                    {
                        MessageBox.Show("设备尚未连接，无法发送指令，请稍候再试。");
                    }
                    else
                    {
                        string stre = netKeyCmd(DeviceId, "QUIT");
                        if (stre != "OK")
                        {
                            MessageBox.Show("设备尚未连接，无法发送指令，请稍候再试。");
                        }

                    }
                }
            }
        }
        /// <summary>
        /// API sign-out. It checks the relay before the socket, the reverse of Net_SignOut.
        /// Successful serial, relay and socket sends write no API response; only failures do.
        /// </summary>
        public void apiSignOut()
        {
            TFT43 ser1 = (TFT43)App.Current.Properties["SerialEv"];
            if (ser1 != null && ser1.isOnline())
            {
                ser1.onBtnPress("logout");
                SignOutEarseUser();
            }
            else
            {

                string DeviceId = CommFun.getRegEdit("WifiDevID");
                if (DeviceId != "")
                {

                    string stre = netKeyCmd(DeviceId, "QUIT");
                    if (stre != "OK")
                    {
                        this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":4,\"text\":\"服务器未连接，请检查。\"}");
                    }
                }
                else
                {

                    if ((int)App.Current.Properties["EVCon"] == 1)
                    {
                        System.Net.Sockets.Socket KeySock = (System.Net.Sockets.Socket)App.Current.Properties["KeySock"];
                        string sendStr = "QUIT";
                        byte[] bs = Encoding.ASCII.GetBytes(sendStr);
                        App.Current.Properties["ScreenPause"] = true;
                        Thread.Sleep(100);
                        KeySock.Send(bs);
                        Thread.Sleep(100);
                        App.Current.Properties["ScreenPause"] = false;

                        SignOutEarseUser();
                    }
                    else
                    {
                        this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":2,\"text\":\"设备尚未连接，无法签退，请稍候再试。\"}");
                    }
                }
            }
        }


        /// <summary>
        /// Hover highlight: the backing image goes to 0.4 opacity on enter and back to 0 on leave.
        /// The handlers below do the same for their buttons.
        /// </summary>
        private void EvBtnImg_MouseEnter(object sender, MouseEventArgs e)
        {
            this.EvBtnBack.Opacity = 0.4;
        }

        private void EvBtnImg_MouseLeave(object sender, MouseEventArgs e)
        {
            this.EvBtnBack.Opacity = 0;
        }

        private void WelcomImg_MouseEnter(object sender, MouseEventArgs e)
        {
            this.WelcomBack.Opacity = 0.4;
        }

        private void WelcomImg_MouseLeave(object sender, MouseEventArgs e)
        {
            this.WelcomBack.Opacity = 0;
        }

        private void WaitImg_MouseEnter(object sender, MouseEventArgs e)
        {
            this.WaitBack.Opacity = 0.4;
        }

        private void WaitImg_MouseLeave(object sender, MouseEventArgs e)
        {
            this.WaitBack.Opacity = 0;
        }

        private void PauseImg_MouseEnter(object sender, MouseEventArgs e)
        {
            this.PauseBack.Opacity = 0.4;
        }

        private void PauseImg_MouseLeave(object sender, MouseEventArgs e)
        {
            this.PauseBack.Opacity = 0;
        }

        private void SysQuit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            quitsystem();
            
        }

        /// <summary>
        /// Asks for confirmation, then disposes the serial device, stops the proxy and closes the
        /// sockets before shutting the application down. CloseClientSocket sleeps one second, and
        /// adb is not reset on this path.
        /// </summary>
        public void quitsystem()
        {
            if (workclockshow == "yes")
            {
                if (File.Exists(".\\evtimer\\stoptim.vbs"))
                {
                    CommFun.Execute(".\\evtimer\\stoptim.vbs", 1000);
                }
            }
            MessageBoxResult cf1 = MessageBox.Show("您确定要关闭应用程序吗", "退出确认", System.Windows.MessageBoxButton.YesNo);
            if (cf1 == MessageBoxResult.No)
            {
                return;
            }
            TFT43 ser2 = (TFT43)App.Current.Properties["SerialEv"];
            if (ser2 != null)
            {
                ser2.Dispose();
            }
            if (!ModelShield.WebPrx)
            {
                if (prx != null)
                {
                    prx.Stop();
                }
            }
            CloseClientSocket();
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Shutdown cleanup that stops the proxy and resets adb, allowing up to 16 seconds per
        /// command. Each adb output is written to the log.
        /// </summary>
        public void closeall_quit()
        {
            CommFun.consoleFile("关机函数入口");
            if (!ModelShield.WebPrx)
            {
                if (prx != null)
                {
                    prx.Stop();
                }
            }

            CommFun.consoleFile("准备ADB操作");
            string adbret = CommFun.ExecuteA("adb reverse --remove-all", 16000);
            CommFun.consoleFile("关机退出：" + adbret);
            adbret = CommFun.ExecuteA("adb kill-server", 16000);
            CommFun.consoleFile("关机退出：" + adbret);
            adbret = CommFun.ExecuteA("adb devices", 16000);
            CommFun.consoleFile("关机退出：" + adbret);
        }

        /// <summary>
        /// Single-user mode sends an evaluate command. In multi-person mode a name picker opens 330
        /// pixels left of and 500 pixels above the cursor, or the open one is brought forward.
        /// </summary>
        private void EvBtnImg_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (workclockshow == "yes")
            {
                if (File.Exists(".\\evtimer\\stoptim.vbs"))
                {
                    CommFun.Execute(".\\evtimer\\stoptim.vbs", 1000);
                }
            }
            if (App.Current.Properties["MulName"] == null)
            {
                NetCommad_EV();
            }
            else
            {
                ScrMulSel muls = ScrMulSel.CreateInstance(0);
                if (!muls.IsVisible)
                {
                    POINT xy;
                    NativeMethods.getCursorPos(out xy);
                    muls.Left = xy.X - 330;
                    muls.Top = xy.Y - 500;
                    muls.Show();
                    this.MulWin = muls;
                }
                else
                {
                    muls.Activate();
                }

            }
        }

        /// <summary>
        /// "SERIAL" while a serial device is online, "NORMAL" for the other transports.
        /// </summary>
        public string getDeviceType()
        {
            TFT43 ser = (TFT43)App.Current.Properties["SerialEv"];
            if (ser != null && ser.isOnline())
            {
                return "SERIAL";
            }
            else
            {
                return "NORMAL";
            }

        }


        /// <summary>
        /// Evaluate button. On serial, a device already in the "evalue" state gets a cancel ("uev")
        /// after confirmation, otherwise a start ("ev"). Over USB it stops auto-casting, optionally
        /// adds the service time, and sends NETEV three times at 100 ms intervals.
        /// </summary>
        private void NetCommad_EV()
        {
            TFT43 ser = (TFT43)App.Current.Properties["SerialEv"];
            if (ser != null && ser.isOnline())
            {
                if (ser.getDeviceType() == "evalue")
                {
                    MessageBoxResult cf = MessageBox.Show("正在等待顾客评价，您确定要取消这次评价吗", "取消评价确认", System.Windows.MessageBoxButton.YesNo);
                    if (cf == MessageBoxResult.No)
                    {
                        return;
                    }
                    ser.onBtnPress("uev");
                }
                else
                {
                    ser.onBtnPress("ev");
                }
                return;
            }
            else
            {
                if ((int)App.Current.Properties["EVCon"] == 1)
                {
                    string sermess = "";
                    stopThrow();
                    if (saveservicetime == "yes")
                    {
                        // Service time: (now − ServiceStartTime) / 1000, so the stamps are treated
                        // as milliseconds. A start at 1000000 and a press at 1095000 give 95
                        // seconds for toClockFormat. Resetting the start to 0 means each welcome
                        // is timed once.
                        if (this.ServiceStartTime > 0)
                        {
                            long timestamp = CommFun.GetTimeStamp();
                            long timeout = 0;
                            timeout = (timestamp - this.ServiceStartTime) / 1000;
                            this.ServiceStartTime = 0;
                            sermess = CommFun.toClockFormat((int)timeout);

                        }
                    }

                    System.Net.Sockets.Socket KeySock = (System.Net.Sockets.Socket)App.Current.Properties["KeySock"];
                    string sendStr = "NETEV";
                    if (sermess != "")
                    {
                        sendStr = sendStr + "#" + HttpUtility.UrlEncode(sermess);
                    }
                    byte[] bs = Encoding.ASCII.GetBytes(sendStr);
                    App.Current.Properties["ScreenPause"] = true;
                    Thread.Sleep(100);
                    KeySock.Send(bs);
                    Thread.Sleep(100);

                    KeySock.Send(bs);
                    Thread.Sleep(100);

                    KeySock.Send(bs);
                    App.Current.Properties["ScreenPause"] = false;
                }
                else
                {
                    // Relay mode, reached only when EVCon is not 1. The two messages differ by 1
                    // and 2 so it is clear which step failed.
                    string DeviceId = CommFun.getRegEdit("WifiDevID");
                    if (DeviceId == "")
                    {
                        MessageBox.Show("设备尚未连接1，无法发送指令，请稍候再试。");
                    }
                    else
                    {

                        string stre = netKeyCmd(DeviceId, "NETEV");
                        if (stre != "OK")
                        {
                            MessageBox.Show("设备尚未连接2，无法发送指令，请稍候再试。");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Answers the API with login 0, or with login 1 plus number and name taken from logonstr.
        /// For example '1001,NAME' gives num 1001 and name NAME.
        /// </summary>
        public void getEquSt()
        {
            string stre = "{\"rst\":\"OK\",\"login\":0,\"code\":0,\"text\":\"状态获取成功\"}";
            if (this.logonstr != "")
            {
                string[] spstr = this.logonstr.Split(',');
                stre = "{\"rst\":\"OK\",\"login\":1,\"num\":\"" + spstr[0] + "\",\"name\":\"" + spstr[1] + "\",\"code\":0,\"text\":\"状态获取成功\"}";
            }
            this.ApiIF.WriteRespone(stre);
        }

        private void resetLocalIP()
        {
            var str = CommFun.getRegEdit("LocalIP");
            if (str == "yes")
            {
                string localurl = "";
                string hostName = Dns.GetHostName();
                IPHostEntry hostByName = Dns.GetHostByName(hostName);
                foreach (IPAddress address in hostByName.AddressList)
                {
                    string IPT = address.ToString();
                    localurl = "http://" + IPT + ":8068";
                    break;
                }
                if (localurl != "")
                {
                    CommFun.regEditSave(localurl, "Address");
                }
            }
        }

        private void WelcomImg_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Net_Welcom();
        }

        /// <summary>
        /// Welcome button. The timer script and the service start time are updated before the 1500
        /// ms debounce, so a rejected click still resets them. After a USB send, auto-casting may
        /// start.
        /// </summary>
        private void Net_Welcom()
        {
            if (workclockshow == "yes")
            {
                CommFun.Execute(".\\evtimer\\runtim.vbs", 1000);
            }
            if (saveservicetime == "yes")
            {
                this.ServiceStartTime = CommFun.GetTimeStamp();
            }
            TimeSpan ts = DateTime.Now - (new DateTime(1970, 1, 1, 0, 0, 0, 0));
            long ms = Convert.ToInt64(ts.TotalMilliseconds);
            // The debounce shares KeyTime with every command. If KeyTime is 10000 and the click
            // comes at 11200, the 1200 ms gap is not over 1500 and the click is dropped.
            if ((ms - this.KeyTime) > 1500)
            {

            }
            else
            {
                return;
            }
            this.KeyTime = ms;
            TFT43 ser = (TFT43)App.Current.Properties["SerialEv"];
            if (ser != null && ser.isOnline())
            {
                ser.onBtnPress("welcom");
                return;
            }
            else
            {
                if ((int)App.Current.Properties["EVCon"] == 1)
                {
                    System.Net.Sockets.Socket KeySock = (System.Net.Sockets.Socket)App.Current.Properties["KeySock"];
                    string sendStr = "NETWEL";
                    byte[] bs = Encoding.ASCII.GetBytes(sendStr);
                    App.Current.Properties["ScreenPause"] = true;
                    Thread.Sleep(100);
                    KeySock.Send(bs);
                    Thread.Sleep(100);
                    App.Current.Properties["ScreenPause"] = false;
                    this.startThrow();
                }
                else
                {
                    string DeviceId = CommFun.getRegEdit("WifiDevID");
                    if (DeviceId == "")
                    {
                        MessageBox.Show("设备尚未连接，无法发送指令，请稍候再试。");
                    }
                    else
                    {

                        string stre = netKeyCmd(DeviceId, "NETWEL");
                        if (stre != "OK")
                        {
                            MessageBox.Show("设备尚未连接，无法发送指令，请稍候再试。");
                        }
                    }


                }
            }
        }

        /// <summary>
        /// Starts or stops capture only when autothrow is on and the USB transport is in use.
        /// </summary>
        private void startThrow()
        {
            if (autothrow == "yes")
            {
                string DeviceId = CommFun.getRegEdit("WifiDevID");
                if (DeviceId == "")
                {
                    this.tScreen.StartCap();
                }
            }
        }
        private void stopThrow()
        {
            if (autothrow == "yes")
            {
                string DeviceId = CommFun.getRegEdit("WifiDevID");
                if (DeviceId == "")
                {
                    this.tScreen.StopCap();
                }
            }
        }

        /// <summary>
        /// API welcome with a 3-second debounce. The relay is used before the socket, and each path
        /// writes a response.
        /// </summary>
        public void apiWelcome()
        {
            TimeSpan ts = DateTime.Now - (new DateTime(1970, 1, 1, 0, 0, 0, 0));
            long ms = Convert.ToInt64(ts.TotalMilliseconds);
            if ((ms - this.KeyTime) > 3000)
            {

            }
            else
            {
                this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":3,\"text\":\"指令发送密度过快，请稍候再试。\"}");
                return;
            }
            this.KeyTime = ms;
            TFT43 ser = (TFT43)App.Current.Properties["SerialEv"];
            if (ser != null && ser.isOnline())
            {
                ser.onBtnPress("welcom");
                return;
            }
            else
            {
                string DeviceId = CommFun.getRegEdit("WifiDevID");
                if (DeviceId != "")
                {

                    string stre = netKeyCmd(DeviceId, "NETWEL");
                    if (stre != "OK")
                    {
                        this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":4,\"text\":\"服务器未连接，请检查。\"}");
                    }
                    else
                    {
                        this.ApiIF.WriteRespone("{\"rst\":\"OK\",\"code\":0,\"text\":\"欢迎，指令成功发送。\"}");
                    }
                }
                else
                {
                        if ((int)App.Current.Properties["EVCon"] == 1)
                        {
                            System.Net.Sockets.Socket KeySock = (System.Net.Sockets.Socket)App.Current.Properties["KeySock"];
                            string sendStr = "NETWEL";
                            byte[] bs = Encoding.ASCII.GetBytes(sendStr);
                            App.Current.Properties["ScreenPause"] = true;
                            Thread.Sleep(100);
                            KeySock.Send(bs);
                            Thread.Sleep(100);
                            App.Current.Properties["ScreenPause"] = false;
                            this.ApiIF.WriteRespone("{\"rst\":\"OK\",\"code\":0,\"text\":\"欢迎，指令成功发送。\"}");
                        }
                        else
                        {
                            this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":3,\"text\":\"指令发送密度过快，请稍候再试。\"}");
                        }

                }


            }
        }

        private void WaitImg_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Net_Waiting();
        }

        /// <summary>
        /// Wait button: 1500 ms debounce, then serial "wait", the USB NETWAIT, or the relay.
        /// </summary>
        private void Net_Waiting()
        {
            TimeSpan ts = DateTime.Now - (new DateTime(1970, 1, 1, 0, 0, 0, 0));
            long ms = Convert.ToInt64(ts.TotalMilliseconds);
            if ((ms - this.KeyTime) > 1500)
            {

            }
            else
            {
                return;
            }
            this.KeyTime = ms;
            TFT43 ser = (TFT43)App.Current.Properties["SerialEv"];
            if (ser != null && ser.isOnline())
            {
                ser.onBtnPress("wait");
            }
            else
            {
                if ((int)App.Current.Properties["EVCon"] == 1)
                {
                    System.Net.Sockets.Socket KeySock = (System.Net.Sockets.Socket)App.Current.Properties["KeySock"];
                    string sendStr = "NETWAIT";
                    byte[] bs = Encoding.ASCII.GetBytes(sendStr);
                    App.Current.Properties["ScreenPause"] = true;
                    Thread.Sleep(100);
                    KeySock.Send(bs);
                    Thread.Sleep(100);
                    App.Current.Properties["ScreenPause"] = false;
                }
                else
                {
                    string DeviceId = CommFun.getRegEdit("WifiDevID");
                    if (DeviceId == "")
                    {
                        MessageBox.Show("设备尚未连接，无法发送指令，请稍候再试。");
                    }
                    else
                    {

                        string stre = netKeyCmd(DeviceId, "NETWAIT");
                        if (stre != "OK")
                        {
                            MessageBox.Show("设备尚未连接，无法发送指令，请稍候再试。");
                        }
                    }

                }

            }
        }

        /// <summary>
        /// API counterpart of Net_Waiting with a 3-second debounce and a response on every
        /// non-serial path.
        /// </summary>
        public void apiWaiting()
        {
            TimeSpan ts = DateTime.Now - (new DateTime(1970, 1, 1, 0, 0, 0, 0));
            long ms = Convert.ToInt64(ts.TotalMilliseconds);
            if ((ms - this.KeyTime) > 3000)
            {

            }
            else
            {
                this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":3,\"text\":\"指令发送密度过快，请稍候再试。\"}");
                return;
            }
            this.KeyTime = ms;
            TFT43 ser = (TFT43)App.Current.Properties["SerialEv"];
            if (ser != null && ser.isOnline())
            {
                ser.onBtnPress("wait");
                return;
            }
            else
            {
                string DeviceId = CommFun.getRegEdit("WifiDevID");
                if (DeviceId != "")
                {

                    string stre = netKeyCmd(DeviceId, "NETWAIT");
                    if (stre != "OK")
                    {
                        this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":4,\"text\":\"服务器未连接，请检查。\"}");
                    }
                    else
                    {
                        this.ApiIF.WriteRespone("{\"rst\":\"OK\",\"code\":0,\"text\":\"等待，指令成功发送。\"}");
                    }

                }
                else
                {

                    if ((int)App.Current.Properties["EVCon"] == 1)
                    {
                        System.Net.Sockets.Socket KeySock = (System.Net.Sockets.Socket)App.Current.Properties["KeySock"];
                        string sendStr = "NETWAIT";
                        byte[] bs = Encoding.ASCII.GetBytes(sendStr);
                        App.Current.Properties["ScreenPause"] = true;
                        Thread.Sleep(100);
                        KeySock.Send(bs);
                        Thread.Sleep(100);
                        App.Current.Properties["ScreenPause"] = false;
                        this.ApiIF.WriteRespone("{\"rst\":\"OK\",\"code\":0,\"text\":\"等待，指令成功发送。\"}");
                    }
                    else
                    {
                        this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":3,\"text\":\"指令发送密度过快，请稍候再试。\"}");
                    }

                }

            }
        }

        private void PauseImg_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Net_Pause();
        }

        /// <summary>
        /// Pause button. Over USB, if any direction text is non-blank, the modal pause menu opens
        /// with those texts instead of sending NEPAUSE; the relay always sends NEPAUSE.
        /// </summary>
        private void Net_Pause()
        {
            TimeSpan ts = DateTime.Now - (new DateTime(1970, 1, 1, 0, 0, 0, 0));
            long ms = Convert.ToInt64(ts.TotalMilliseconds);
            if ((ms - this.KeyTime) > 1500)
            {

            }
            else
            {
                return;
            }
            this.KeyTime = ms;
            TFT43 ser = (TFT43)App.Current.Properties["SerialEv"];
            if (ser != null && ser.isOnline())
            {
                ser.onBtnPress("pause");
                return;
            }
            else
            {
                if ((int)App.Current.Properties["EVCon"] == 1)
                {
                    int havdr = 0;
                    if (this.DirectionName != null)
                    {
                        foreach (string k in this.DirectionName)
                        {
                            if (k.Trim() != "")
                            {
                                havdr = 1;
                                break;
                            }
                        }
                    }
                    if (havdr == 1)
                    {
                        this.pauseMenu = new Clent.pausemenu(this, this.DirectionName);
                        pauseMenu.ShowDialog();
                    }
                    else
                    {
                        System.Net.Sockets.Socket KeySock = (System.Net.Sockets.Socket)App.Current.Properties["KeySock"];
                        string sendStr = "NEPAUSE";
                        byte[] bs = Encoding.ASCII.GetBytes(sendStr);
                        App.Current.Properties["ScreenPause"] = true;
                        Thread.Sleep(100);
                        KeySock.Send(bs);
                        Thread.Sleep(100);
                        App.Current.Properties["ScreenPause"] = false;
                    }

                }
                else
                {
                    string DeviceId = CommFun.getRegEdit("WifiDevID");
                    if (DeviceId == "")
                    {
                        MessageBox.Show("设备尚未连接，无法发送指令，请稍候再试。");
                    }
                    else
                    {

                        string stre = netKeyCmd(DeviceId, "NEPAUSE");
                        if (stre != "OK")
                        {
                            MessageBox.Show("设备尚未连接，无法发送指令，请稍候再试。");
                        }
                    }


                }

            }
        }

        /// <summary>
        /// API pause with a 3-second debounce; it never opens the direction menu.
        /// </summary>
        public void apiPause()
        {
            TimeSpan ts = DateTime.Now - (new DateTime(1970, 1, 1, 0, 0, 0, 0));
            long ms = Convert.ToInt64(ts.TotalMilliseconds);
            if ((ms - this.KeyTime) > 3000)
            {

            }
            else
            {
                this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":3,\"text\":\"指令发送密度过快，请稍候再试。\"}");
                return;
            }
            this.KeyTime = ms;
            TFT43 ser = (TFT43)App.Current.Properties["SerialEv"];
            if (ser != null && ser.isOnline())
            {
                ser.onBtnPress("pause");
                return;
            }
            else
            {
                string DeviceId = CommFun.getRegEdit("WifiDevID");
                if (DeviceId != "")
                {

                    string stre = netKeyCmd(DeviceId, "NEPAUSE");
                    if (stre != "OK")
                    {
                        this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":4,\"text\":\"服务器未连接，请检查。\"}");
                    }
                    else
                    {
                        this.ApiIF.WriteRespone("{\"rst\":\"OK\",\"code\":0,\"text\":\"暂停，指令成功发送。\"}");
                    }

                }
                else
                {

                    if ((int)App.Current.Properties["EVCon"] == 1)
                    {
                        System.Net.Sockets.Socket KeySock = (System.Net.Sockets.Socket)App.Current.Properties["KeySock"];
                        string sendStr = "NEPAUSE";
                        byte[] bs = Encoding.ASCII.GetBytes(sendStr);
                        App.Current.Properties["ScreenPause"] = true;
                        Thread.Sleep(100);
                        KeySock.Send(bs);
                        Thread.Sleep(100);
                        App.Current.Properties["ScreenPause"] = false;
                        this.ApiIF.WriteRespone("{\"rst\":\"OK\",\"code\":0,\"text\":\"暂停,指令成功发送。\"}");
                    }
                    else
                    {
                        this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":3,\"text\":\"设备尚未连接，无法发送指令，请稍候再试。。\"}");
                    }

                }

            }
        }

        /// <summary>
        /// Voice playback is not offered for serial devices. The text is URL-encoded into
        /// NETVOICE#, which keeps the ASCII encoding used for the send lossless.
        /// </summary>
        public void apiVoicePlay(string voice)
        {
            TimeSpan ts = DateTime.Now - (new DateTime(1970, 1, 1, 0, 0, 0, 0));
            long ms = Convert.ToInt64(ts.TotalMilliseconds);
            if ((ms - this.KeyTime) > 3000)
            {

            }
            else
            {
                this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":3,\"text\":\"指令发送密度过快，请稍候再试。\"}");
                return;
            }
            this.KeyTime = ms;
            TFT43 ser = (TFT43)App.Current.Properties["SerialEv"];
            if (ser != null && ser.isOnline())
            {
                this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":6,\"text\":\"当前设备不支持此功能。\"}");
                return;
            }
            else
            {
                string DeviceId = CommFun.getRegEdit("WifiDevID");
                if (DeviceId != "")
                {

                    string stre = netKeyCmd(DeviceId, "NETVOICE#" + HttpUtility.UrlEncode(voice));
                    if (stre != "OK")
                    {
                        this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":4,\"text\":\"服务器未连接，请检查。\"}");
                    }
                    else
                    {
                        this.ApiIF.WriteRespone("{\"rst\":\"OK\",\"code\":0,\"text\":\"语音播放，指令成功发送。\"}");
                    }

                }
                else
                {

                    if ((int)App.Current.Properties["EVCon"] == 1)
                    {
                        System.Net.Sockets.Socket KeySock = (System.Net.Sockets.Socket)App.Current.Properties["KeySock"];
                        string sendStr = "NETVOICE#" + HttpUtility.UrlEncode(voice);
                        byte[] bs = Encoding.ASCII.GetBytes(sendStr);
                        App.Current.Properties["ScreenPause"] = true;
                        Thread.Sleep(100);
                        KeySock.Send(bs);
                        Thread.Sleep(100);
                        App.Current.Properties["ScreenPause"] = false;
                        this.ApiIF.WriteRespone("{\"rst\":\"OK\",\"code\":0,\"text\":\"语音播放,指令成功发送。\"}");
                    }
                    else
                    {
                        this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":3,\"text\":\"设备尚未连接，无法发送指令，请稍候再试。。\"}");
                    }

                }

            }
        }

        /// <summary>
        /// Broadcast text, URL-encoded into NETMSGBR#; serial devices answer code 6.
        /// </summary>
        public void apiLocalMsg(string msg)
        {
            TimeSpan ts = DateTime.Now - (new DateTime(1970, 1, 1, 0, 0, 0, 0));
            long ms = Convert.ToInt64(ts.TotalMilliseconds);
            if ((ms - this.KeyTime) > 3000)
            {

            }
            else
            {
                this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":3,\"text\":\"指令发送密度过快，请稍候再试。\"}");
                return;
            }
            this.KeyTime = ms;
            TFT43 ser = (TFT43)App.Current.Properties["SerialEv"];
            if (ser != null && ser.isOnline())
            {
                this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":6,\"text\":\"当前设备不支持此功能。\"}");
                return;
            }
            else
            {
                string DeviceId = CommFun.getRegEdit("WifiDevID");
                if (DeviceId != "")
                {

                    string stre = netKeyCmd(DeviceId, "NETMSGBR#" + HttpUtility.UrlEncode(msg));
                    if (stre != "OK")
                    {
                        this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":4,\"text\":\"服务器未连接，请检查。\"}");
                    }
                    else
                    {
                        this.ApiIF.WriteRespone("{\"rst\":\"OK\",\"code\":0,\"text\":\"信息播报，指令成功发送。\"}");
                    }

                }
                else
                {

                    if ((int)App.Current.Properties["EVCon"] == 1)
                    {
                        System.Net.Sockets.Socket KeySock = (System.Net.Sockets.Socket)App.Current.Properties["KeySock"];
                        string sendStr = "NETMSGBR#" + HttpUtility.UrlEncode(msg);
                        byte[] bs = Encoding.ASCII.GetBytes(sendStr);
                        App.Current.Properties["ScreenPause"] = true;
                        Thread.Sleep(100);
                        KeySock.Send(bs);
                        Thread.Sleep(100);
                        App.Current.Properties["ScreenPause"] = false;
                        this.ApiIF.WriteRespone("{\"rst\":\"OK\",\"code\":0,\"text\":\"信息播报,指令成功发送。\"}");
                    }
                    else
                    {
                        this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":3,\"text\":\"设备尚未连接，无法发送指令，请稍候再试。。\"}");
                    }

                }

            }
        }
        /// <summary>
        /// The text goes into NETMTXT# as it is. Encoding.ASCII turns any non-ASCII character into
        /// '?', so callers must pass ASCII text, for example already URL-encoded.
        /// </summary>
        public void apiLocalMTxt(string msg)
        {
            TimeSpan ts = DateTime.Now - (new DateTime(1970, 1, 1, 0, 0, 0, 0));
            long ms = Convert.ToInt64(ts.TotalMilliseconds);
            if ((ms - this.KeyTime) > 3000)
            {

            }
            else
            {
                this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":3,\"text\":\"指令发送密度过快，请稍候再试。\"}");
                return;
            }
            this.KeyTime = ms;
            TFT43 ser = (TFT43)App.Current.Properties["SerialEv"];
            if (ser != null && ser.isOnline())
            {
                this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":6,\"text\":\"当前设备不支持此功能。\"}");
                return;
            }
            else
            {
                string DeviceId = CommFun.getRegEdit("WifiDevID");
                if (DeviceId != "")
                {

                    string stre = netKeyCmd(DeviceId, "NETMTXT#" + msg);
                    if (stre != "OK")
                    {
                        this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":4,\"text\":\"服务器未连接，请检查。\"}");
                    }
                    else
                    {
                        this.ApiIF.WriteRespone("{\"rst\":\"OK\",\"code\":0,\"text\":\"信息播报，指令成功发送。\"}");
                    }

                }
                else
                {

                    if ((int)App.Current.Properties["EVCon"] == 1)
                    {
                        System.Net.Sockets.Socket KeySock = (System.Net.Sockets.Socket)App.Current.Properties["KeySock"];
                        string sendStr = "NETMTXT#" + msg;
                        byte[] bs = Encoding.ASCII.GetBytes(sendStr);
                        App.Current.Properties["ScreenPause"] = true;
                        Thread.Sleep(100);
                        KeySock.Send(bs);
                        Thread.Sleep(100);
                        App.Current.Properties["ScreenPause"] = false;
                        this.ApiIF.WriteRespone("{\"rst\":\"OK\",\"code\":0,\"text\":\"信息播报,指令成功发送。\"}");
                    }
                    else
                    {
                        this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":3,\"text\":\"设备尚未连接，无法发送指令，请稍候再试。。\"}");
                    }

                }

            }
        }
        /// <summary>
        /// Same as apiLocalMTxt with the NETLTXT# command.
        /// </summary>
        public void apiLocalLeftMTxt(string msg)
        {
            TimeSpan ts = DateTime.Now - (new DateTime(1970, 1, 1, 0, 0, 0, 0));
            long ms = Convert.ToInt64(ts.TotalMilliseconds);
            if ((ms - this.KeyTime) > 3000)
            {

            }
            else
            {
                this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":3,\"text\":\"指令发送密度过快，请稍候再试。\"}");
                return;
            }
            this.KeyTime = ms;
            TFT43 ser = (TFT43)App.Current.Properties["SerialEv"];
            if (ser != null && ser.isOnline())
            {
                this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":6,\"text\":\"当前设备不支持此功能。\"}");
                return;
            }
            else
            {
                string DeviceId = CommFun.getRegEdit("WifiDevID");
                if (DeviceId != "")
                {

                    string stre = netKeyCmd(DeviceId, "NETLTXT#" + msg);
                    if (stre != "OK")
                    {
                        this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":4,\"text\":\"服务器未连接，请检查。\"}");
                    }
                    else
                    {
                        this.ApiIF.WriteRespone("{\"rst\":\"OK\",\"code\":0,\"text\":\"信息播报，指令成功发送。\"}");
                    }

                }
                else
                {

                    if ((int)App.Current.Properties["EVCon"] == 1)
                    {
                        System.Net.Sockets.Socket KeySock = (System.Net.Sockets.Socket)App.Current.Properties["KeySock"];
                        string sendStr = "NETLTXT#" + msg;
                        byte[] bs = Encoding.ASCII.GetBytes(sendStr);
                        App.Current.Properties["ScreenPause"] = true;
                        Thread.Sleep(100);
                        KeySock.Send(bs);
                        Thread.Sleep(100);
                        App.Current.Properties["ScreenPause"] = false;
                        this.ApiIF.WriteRespone("{\"rst\":\"OK\",\"code\":0,\"text\":\"信息播报,指令成功发送。\"}");
                    }
                    else
                    {
                        this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":3,\"text\":\"设备尚未连接，无法发送指令，请稍候再试。。\"}");
                    }

                }

            }
        }
        /// <summary>
        /// Sends HANDCLOSE over USB only. In relay mode the response is rst OK with code 4 and a
        /// message that the function is not available.
        /// </summary>
        public void apiCloseHandSign()
        {
            TimeSpan ts = DateTime.Now - (new DateTime(1970, 1, 1, 0, 0, 0, 0));
            long ms = Convert.ToInt64(ts.TotalMilliseconds);
            if ((ms - this.KeyTime) > 3000)
            {

            }
            else
            {
                this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":\"3\",\"text\":\"指令发送密度过快，请稍候再试。\"}");
                return;
            }
            this.KeyTime = ms;
            TFT43 ser = (TFT43)App.Current.Properties["SerialEv"];
            if (ser != null && ser.isOnline())
            {
                this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":6,\"text\":\"当前设备不支持此功能。\"}");
                return;
            }
            else
            {
                string DeviceId = CommFun.getRegEdit("WifiDevID");
                if (DeviceId != "")
                {
                    this.ApiIF.WriteRespone("{\"rst\":\"OK\",\"code\":4,\"text\":\"该功能暂不支持。\"}");
                }
                else
                {

                    if ((int)App.Current.Properties["EVCon"] == 1)
                    {
                        System.Net.Sockets.Socket KeySock = (System.Net.Sockets.Socket)App.Current.Properties["KeySock"];
                        string sendStr = "HANDCLOSE";
                        byte[] bs = Encoding.ASCII.GetBytes(sendStr);
                        App.Current.Properties["ScreenPause"] = true;
                        Thread.Sleep(100);
                        KeySock.Send(bs);
                        Thread.Sleep(100);
                        App.Current.Properties["ScreenPause"] = false;
                        this.ApiIF.WriteRespone("{\"rst\":\"OK\",\"code\":0,\"text\":\"关闭签名,指令成功发送。\"}");
                    }
                    else
                    {
                        this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":3,\"text\":\"设备尚未连接，无法发送指令，请稍候再试。。\"}");
                    }

                }
            }
        }
        /// <summary>
        /// Sends the chosen direction text, URL-encoded, on the shared socket without checking that
        /// a device is connected.
        /// </summary>
        public void sendDirectionTxt(string txt)
        {
            System.Net.Sockets.Socket KeySock = (System.Net.Sockets.Socket)App.Current.Properties["KeySock"];
            string sendStr = "DIRT#" + HttpUtility.UrlEncode(txt);
            byte[] bs = Encoding.ASCII.GetBytes(sendStr);
            App.Current.Properties["ScreenPause"] = true;
            Thread.Sleep(100);
            KeySock.Send(bs);
            Thread.Sleep(100);
            App.Current.Properties["ScreenPause"] = false;
        }

        /// <summary>
        /// Sends NETHAND# with the raw text over USB. A successful send writes no API response;
        /// only the refusals and the disconnected case do.
        /// </summary>
        public void apiShowHandSign(string text)
        {
            TimeSpan ts = DateTime.Now - (new DateTime(1970, 1, 1, 0, 0, 0, 0));
            long ms = Convert.ToInt64(ts.TotalMilliseconds);
            if ((ms - this.KeyTime) > 3000)
            {

            }
            else
            {
                this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":3,\"text\":\"指令发送密度过快，请稍候再试。\"}");
                return;
            }
            this.KeyTime = ms;
            TFT43 ser = (TFT43)App.Current.Properties["SerialEv"];
            if (ser != null && ser.isOnline())
            {
                this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":6,\"text\":\"当前设备不支持此功能。\"}");
                return;
            }
            else
            {
                string DeviceId = CommFun.getRegEdit("WifiDevID");
                if (DeviceId != "")
                {
                    this.ApiIF.WriteRespone("{\"rst\":\"OK\",\"code\":4,\"text\":\"该功能暂不支持。\"}");
                }
                else
                {

                    if ((int)App.Current.Properties["EVCon"] == 1)
                    {
                        System.Net.Sockets.Socket KeySock = (System.Net.Sockets.Socket)App.Current.Properties["KeySock"];
                        string sendStr = "NETHAND#" + text;
                        byte[] bs = Encoding.ASCII.GetBytes(sendStr);
                        App.Current.Properties["ScreenPause"] = true;
                        Thread.Sleep(100);
                        KeySock.Send(bs);
                        Thread.Sleep(100);
                        App.Current.Properties["ScreenPause"] = false;
                    }
                    else
                    {
                        this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":3,\"text\":\"设备尚未连接，无法发送指令，请稍候再试。。\"}");
                    }

                }
            }
        }

        /// <summary>
        /// Sends NETDOC# with the given text over USB. An online serial device returns without
        /// writing a response, and relay mode is refused with code 4.
        /// </summary>
        public void apiShowDoc(string msg)
        {
            TimeSpan ts = DateTime.Now - (new DateTime(1970, 1, 1, 0, 0, 0, 0));
            long ms = Convert.ToInt64(ts.TotalMilliseconds);
            if ((ms - this.KeyTime) > 3000)
            {

            }
            else
            {
                this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":3,\"text\":\"指令发送密度过快，请稍候再试。\"}");
                return;
            }
            this.KeyTime = ms;
            TFT43 ser = (TFT43)App.Current.Properties["SerialEv"];
            if (ser != null && ser.isOnline())
            {

                return;
            }
            else
            {
                string DeviceId = CommFun.getRegEdit("WifiDevID");
                if (DeviceId != "")
                {
                    this.ApiIF.WriteRespone("{\"rst\":\"OK\",\"code\":4,\"text\":\"网络连接，请通过服务器实现播放功能。\"}");
                }
                else
                {

                    if ((int)App.Current.Properties["EVCon"] == 1)
                    {
                        System.Net.Sockets.Socket KeySock = (System.Net.Sockets.Socket)App.Current.Properties["KeySock"];
                        string sendStr = "NETDOC#" + msg;
                        byte[] bs = Encoding.ASCII.GetBytes(sendStr);
                        App.Current.Properties["ScreenPause"] = true;
                        Thread.Sleep(100);
                        KeySock.Send(bs);
                        Thread.Sleep(100);
                        App.Current.Properties["ScreenPause"] = false;
                        this.ApiIF.WriteRespone("{\"rst\":\"OK\",\"code\":0,\"text\":\"信息播报播放,指令成功发送。\"}");
                    }
                    else
                    {
                        this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":3,\"text\":\"设备尚未连接，无法发送指令，请稍候再试。。\"}");
                    }

                }

            }
        }

        /// <summary>
        /// Sends one combined refresh in the order 'NETJPGT#' + msg + '#' + txt + '#' + ttxt, which
        /// is not the order of the parameters.
        /// </summary>
        public void apiCommadEZ(string txt, string msg, string ttxt)
        {
            TimeSpan ts = DateTime.Now - (new DateTime(1970, 1, 1, 0, 0, 0, 0));
            long ms = Convert.ToInt64(ts.TotalMilliseconds);
            if ((ms - this.KeyTime) > 3000)
            {

            }
            else
            {
                this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":3,\"text\":\"指令发送密度过快，请稍候再试。\"}");
                return;
            }
            this.KeyTime = ms;
            TFT43 ser = (TFT43)App.Current.Properties["SerialEv"];
            if (ser != null && ser.isOnline())
            {

                return;
            }
            else
            {
                string DeviceId = CommFun.getRegEdit("WifiDevID");
                if (DeviceId != "")
                {
                    this.ApiIF.WriteRespone("{\"rst\":\"OK\",\"code\":4,\"text\":\"网络连接，请通过服务器实现播放功能。\"}");
                }
                else
                {

                    if ((int)App.Current.Properties["EVCon"] == 1)
                    {
                        System.Net.Sockets.Socket KeySock = (System.Net.Sockets.Socket)App.Current.Properties["KeySock"];
                        string sendStr = "NETJPGT#" + msg + "#" + txt + "#" + ttxt;
                        byte[] bs = Encoding.ASCII.GetBytes(sendStr);
                        Console.WriteLine("发送内容：" + sendStr + " 长度：" + bs.Length);
                        App.Current.Properties["ScreenPause"] = true;
                        Thread.Sleep(100);
                        KeySock.Send(bs);
                        Thread.Sleep(100);
                        App.Current.Properties["ScreenPause"] = false;
                        this.ApiIF.WriteRespone("{\"rst\":\"OK\",\"code\":0,\"text\":\"综合信息刷新,指令成功发送。\"}");
                    }
                    else
                    {
                        this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":3,\"text\":\"设备尚未连接，无法发送指令，请稍候再试。。\"}");
                    }

                }

            }
        }

        /// <summary>
        /// Sends NETJPG# with the given text over USB; the serial and relay cases are handled as in
        /// apiShowDoc.
        /// </summary>
        public void apiShowJPG(string msg)
        {
            TimeSpan ts = DateTime.Now - (new DateTime(1970, 1, 1, 0, 0, 0, 0));
            long ms = Convert.ToInt64(ts.TotalMilliseconds);
            if ((ms - this.KeyTime) > 3000)
            {

            }
            else
            {
                this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":3,\"text\":\"指令发送密度过快，请稍候再试。\"}");
                return;
            }
            this.KeyTime = ms;
            TFT43 ser = (TFT43)App.Current.Properties["SerialEv"];
            if (ser != null && ser.isOnline())
            {

                return;
            }
            else
            {
                string DeviceId = CommFun.getRegEdit("WifiDevID");
                if (DeviceId != "")
                {
                    this.ApiIF.WriteRespone("{\"rst\":\"OK\",\"code\":4,\"text\":\"网络连接，请通过服务器实现播放功能。\"}");
                }
                else
                {

                    if ((int)App.Current.Properties["EVCon"] == 1)
                    {
                        System.Net.Sockets.Socket KeySock = (System.Net.Sockets.Socket)App.Current.Properties["KeySock"];
                        string sendStr = "NETJPG#" + msg;
                        byte[] bs = Encoding.ASCII.GetBytes(sendStr);
                        App.Current.Properties["ScreenPause"] = true;
                        Thread.Sleep(100);
                        KeySock.Send(bs);
                        Thread.Sleep(100);
                        App.Current.Properties["ScreenPause"] = false;
                        this.ApiIF.WriteRespone("{\"rst\":\"OK\",\"code\":0,\"text\":\"局部图像显示,指令成功发送。\"}");
                    }
                    else
                    {
                        this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":3,\"text\":\"设备尚未连接，无法发送指令，请稍候再试。。\"}");
                    }

                }

            }
        }

        private void CEVUsbMain_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Win32 device-change message and the event codes that WndProc compares against msg and
        /// wParam. Only code 7 starts work; arrival and removal only log. The session messages are
        /// declared but never compared.
        /// </summary>
        public const int WM_DEVICE_CHANGE = 0x219;
        public const int WM_QUERYENDSESSION = 0x0011;
        public const int WM_ENDSESSION = 0x0016;
        public const int DBT_DEVICEARRIVAL = 0x8000;
        public const int DBT_DEVICE_REMOVE_COMPLETE = 0x8004;
        public const int DBT_ADBDEVICE_CHANGE = 0x7;
        public const uint DBT_DEVTYP_PORT = 3;
        /// <summary>
        /// Window hook. When a device change with wParam 7 arrives in USB mode, it schedules one
        /// InitADB five seconds later on a timer. handled is never set, so WPF still processes
        /// every message.
        /// </summary>
        private System.IntPtr WndProc(System.IntPtr hwnd, int msg, System.IntPtr wParam, System.IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case WM_DEVICE_CHANGE:
                    int wp = wParam.ToInt32();
                    switch (wp)
                    {
                        case DBT_ADBDEVICE_CHANGE:
                            var str = CommFun.getRegEdit("WifiDevID");
                            if (str == "")
                            {
                                System.Timers.Timer StartAdb = new System.Timers.Timer(5000);
                                StartAdb.Elapsed += new ElapsedEventHandler(timerInitAdb);
                                StartAdb.AutoReset = false;
                                StartAdb.Enabled = true;
                            }
                            break;
                        case DBT_DEVICE_REMOVE_COMPLETE:
                            System.Console.WriteLine("USB拔出");
                            break;
                        case DBT_DEVICEARRIVAL:
                            System.Console.WriteLine("USB插入");
                            break;
                    }
                    break;
            }
            return System.IntPtr.Zero;
        }

        /// <summary>
        /// The window handle exists only once the source is initialized, so the hook is attached
        /// here rather than in the constructor.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            this.m_Hwnd = new WindowInteropHelper(this).Handle;
            HwndSource source = HwndSource.FromHwnd(this.m_Hwnd);
            if (source != null) source.AddHook(new HwndSourceHook(this.WndProc));
        }

        /// <summary>
        /// Native handle of this window, obtained when the hook is installed.
        /// </summary>
        private IntPtr m_Hwnd;
        /// <summary>
        /// Serials found by the last InitADB, or null when none were attached.
        /// </summary>
        private string[] UsbDeviceS;

        /// <summary>
        /// Can be called from any thread. It posts a SHOW message so the login window, if open,
        /// shows the text.
        /// </summary>
        public void showInitMessage(string txt)
        {
            NetMessage o = new NetMessage();
            o.type = "SHOW";
            o.msg = txt;
            ThreadSynContext.Post(this.CEVUsbMain.onNetMessage, o);
        }

        private void CEVUsbMain_Closed(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Shuts down and closes both the field KeySock and the shared Properties copy, usually the
        /// same socket, and closes the cloud gate, ignoring every error. It then forces a
        /// collection and sleeps one second, blocking the calling thread. The cursor stays on Wait
        /// afterwards.
        /// </summary>
        public void CloseClientSocket()
        {
            this.Cursor = System.Windows.Input.Cursors.Wait;
            try
            {
                this.KeySock.Shutdown(SocketShutdown.Both);
            }
            catch { }
            try
            {
                this.KeySock.Close();
            }
            catch { }
            this.KeySock = null;
            System.Net.Sockets.Socket XSK = (System.Net.Sockets.Socket)App.Current.Properties["KeySock"];
            try
            {
                XSK.Shutdown(SocketShutdown.Both);
            }
            catch { }
            try
            {
                XSK.Close();
            }
            catch { }
            try
            {
                CloudSocket.Gate_Close();
            }
            catch { }
            XSK = null;
            App.Current.Properties["KeySock"] = null;
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Thread.Sleep(1000);
        }

        /// <summary>
        /// The connected device socket. The first CON sets it, and CLS, the watchdog and
        /// CloseClientSocket clear it. Most senders use the Properties["KeySock"] copy, but
        /// api_SkinSet, the file and mode setters and logonlate use this field.
        /// </summary>
        private System.Net.Sockets.Socket KeySock;
        /// <summary>
        /// Login window. While it is non-null it receives SHOW text; login, MULEV and ShowInit
        /// close it and set it to null.
        /// </summary>
        private Window1 WinLogin;
        /// <summary>
        /// Open multi-person picker; logout closes it inside try blocks because it may be null.
        /// </summary>
        private ScrMulSel MulWin;


        private void imgConfig_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            configsystem();
        }

        /// <summary>
        /// Opens the settings dialog modally and, after it closes, makes capture follow the
        /// possibly changed SrcMon value.
        /// </summary>
        public void configsystem()
        {
            
            SetupA setupApp = new SetupA(this);
            setupApp.ShowDialog();

            var str = CommFun.getRegEdit("SrcMon");
            if (str == "1")
            {
                tScreen.StartCap();
            }
            else
            {
                tScreen.StopCap();
            }
        }

        /// <summary>
        /// Places the signature dialog near the cursor: left by 350 when X &gt; 450, otherwise
        /// right by 150, and the same rule for Y with 350 and 50. A cursor at (800, 300) puts it at
        /// Left 450, Top 350. It opens only for a single logged-in user.
        /// </summary>
        private void SignTxt_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            POINT xy;
            xy = new POINT();
            NativeMethods.getCursorPos(out xy);
            SignTxt SignTxtApp = new SignTxt();

            if (xy.X > 450) SignTxtApp.Left = xy.X - 350; else SignTxtApp.Left = xy.X + 150;
            if (xy.Y > 450) SignTxtApp.Top = xy.Y - 350; else SignTxtApp.Top = xy.Y + 50;
            if (App.Current.Properties["MulName"] != null)
            {
                MessageBox.Show("多人模式不能设置个性签名");
            }
            else
            {
                if (UserOrgNum == "")
                {
                    MessageBox.Show("请先登录再设置签名");
                }
                else
                {
                    SignTxtApp.SetOrg(UserOrgNum, UserStaffNum);
                    SignTxtApp.ShowDialog();
                }

            }
        }
        /// <summary>
        /// Entry point for scanned ID card text; the text goes to the device as an IDCARD command.
        /// </summary>
        public void onCardScan(string str)
        {
            Console.WriteLine(str);
            Net_IDCard(str);
        }
        /// <summary>
        /// Sends 'IDCARD#' + card text as UTF-8, unlike the ASCII used by most commands, after a
        /// 1500 ms debounce. Only the USB socket is supported.
        /// </summary>
        private void Net_IDCard(string cardinfo)
        {
            TimeSpan ts = DateTime.Now - (new DateTime(1970, 1, 1, 0, 0, 0, 0));
            long ms = Convert.ToInt64(ts.TotalMilliseconds);
            if ((ms - this.KeyTime) > 1500)
            {

            }
            else
            {
                return;
            }
            this.KeyTime = ms;
            if ((int)App.Current.Properties["EVCon"] == 1)
            {
                System.Net.Sockets.Socket KeySock = (System.Net.Sockets.Socket)App.Current.Properties["KeySock"];
                string sendStr = "IDCARD#" + cardinfo;
                byte[] bs = Encoding.UTF8.GetBytes(sendStr);
                App.Current.Properties["ScreenPause"] = true;
                Thread.Sleep(100);
                KeySock.Send(bs);
                Thread.Sleep(100);
                App.Current.Properties["ScreenPause"] = false;
            }
            else
            {
                MessageBox.Show("设备尚未连接，无法发送指令，请稍候再试。");
            }
        }

        /// <summary>
        /// Makes a local copy named by content hash for a photo given as a local path or URL. The
        /// result is '%TMP%\' + hash + extension, overwritten if it exists. An unreachable host
        /// writes error code 8 and returns "".
        /// </summary>
        private string apiPhotoDown(string path)
        {

            string filepath = System.Web.HttpUtility.UrlDecode(path);
            filepath = filepath.Replace("\"", "");
            if (!CommFun.isLocalFile(filepath))
            {
                string li = filepath;
                Uri u = new Uri(li);
                string host = u.Host;
                Ping p = new Ping();
                PingReply pr;
                pr = p.Send(host, 320);
                if (pr.Status == IPStatus.Success)
                {
                    string path1;
                    path1 = u.LocalPath;
                    string downfilename;
                    downfilename = System.IO.Path.GetFileName(path1);
                    if (HttpAJAX.HttpDownload(li, downfilename))
                    {
                        filepath = System.Environment.GetEnvironmentVariable("TMP") + "\\" + downfilename;
                    }
                }
                else
                {

                    this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":8,\"text\":\"获取网络文件失败。\"}");
                    return "";
                }
            }

            string imgextp = System.IO.Path.GetExtension(filepath);
            string filename = CommFun.GetMD5HashFromFile(filepath);
            string tmpname = filename + imgextp;

            string tarpath = System.Environment.GetEnvironmentVariable("TMP") + "\\" + tmpname;
            System.IO.File.Copy(filepath, tarpath, true);

            return tarpath;
        }

        /// <summary>
        /// Builds the download URL for a skin file from the registry Address, saving a default when
        /// it is empty. If the host part is an IP address, the result is the address +
        /// '/file/adv0001/' + filename; otherwise the fixed content-host URL in baidu is used,
        /// followed by '/' + filename.
        /// </summary>
        public string getadvurl(string filename)
        {
            string default_adv = "adv0001";
            string baidu = "http://" + default_adv + ".cdn.files.example/";
            string url = CommFun.getRegEdit("Address");
            if (url == "")
            {
                CommFun.regEditSave("https://www.cylaria.cn", "Address");
                url = "https://www.cylaria.cn";
            }





            string baseUrl = url;
            // Splits off the scheme at the first '//'. An Address with no '//' yields one part,
            // the index below throws, and url stays the raw Address.
            string[] simpleUri = baseUrl.Split(new string[] { "//" }, 2, StringSplitOptions.RemoveEmptyEntries);





            bool lock_tigger = false;

            try
            {
                var meg = simpleUri[1];
                if (meg == "127.0.0.1:8068")
                {
                    lock_tigger = true;
                }
                else if (meg == "0.0.0.0:8068")
                {
                    meg = "127.0.0.1:8068";
                }
                var meg1 = meg.Split(':')[0];
                System.Net.IPAddress ip;
                if (IPAddress.TryParse(meg1, out ip))
                {
                    url = simpleUri[0] + "//" + simpleUri[1] + "/file/" + default_adv;
                }
                else
                {
                    url = baidu;
                }
            }
            catch
            {

            }






            string filename1 = (url + "/" + filename);
            return filename1;
        }

        /// <summary>
        /// Same host test as getadvurl but without the /file suffix. An IP host keeps the registry
        /// address, and anything else becomes the built-in default address, both followed by '/' +
        /// filename.
        /// </summary>
        public string getbaseurl(string filename)
        {
            string default_adv = "adv0001";
            string baidu = "https://www.cylaria.cn";
            string url = CommFun.getRegEdit("Address");
            if (url == "")
            {
                CommFun.regEditSave("https://www.cylaria.cn", "Address");
                url = "https://www.cylaria.cn";
            }





            string baseUrl = url;
            string[] simpleUri = baseUrl.Split(new string[] { "//" }, 2, StringSplitOptions.RemoveEmptyEntries);





            bool lock_tigger = false;

            try
            {
                var meg = simpleUri[1];
                if (meg == "127.0.0.1:8068")
                {
                    lock_tigger = true;
                }
                else if (meg == "0.0.0.0:8068")
                {
                    meg = "127.0.0.1:8068";
                }
                var meg1 = meg.Split(':')[0];
                System.Net.IPAddress ip;
                if (IPAddress.TryParse(meg1, out ip))
                {
                    url = simpleUri[0] + "//" + simpleUri[1];
                }
                else
                {
                    url = baidu;
                }
            }
            catch
            {

            }






            string filename1 = (url + "/" + filename);
            return filename1;
        }


        /// <summary>
        /// Handles a '#'-separated message from the serial device and returns the reply text. That
        /// is a temp path for PATH and DOWN and a response body for AJAX; every other case returns
        /// "". Unlike NetDataAnaly, error codes are matched without trimming and always shown in a
        /// message box.
        /// </summary>
        public string TFTInfo(string str)
        {
            string retstr = "";
            string[] sp = str.Split('#');

            if ((sp[0].Substring(0, 3) == "ERR"))
            {
                string stre = "未知错误信息";
                for (int i = 0; i < ERRMsgTable.Length; i += 2)
                {
                    if (ERRMsgTable[i] == sp[0])
                    {
                        stre = ERRMsgTable[i + 1];
                        break;
                    }
                }
                System.Windows.MessageBox.Show(stre);
            }
            else
            {
                string back_url = CommFun.getRegEdit("Address");
                // Saves the built-in default address when none is configured, so the URL cases
                // below always have a base.
                if (back_url == "")
                {
                    CommFun.regEditSave("https://www.cylaria.cn", "Address");
                    back_url = "https://www.cylaria.cn";
                }
                switch (sp[0])
                {
                    case "APILOG":
                        {
                            // Needs at least nine fields. Fields 1 to 7 are URL-decoded with '}'
                            // removed and passed to api_LogOnB in position order, and field 8, the
                            // photo, is passed raw.
                            if (sp.Length >= 9)
                            {
                                string jnumber = HttpUtility.UrlDecode(sp[1]).Replace("}", "");
                                string mechanum = HttpUtility.UrlDecode(sp[2]).Replace("}", "");
                                string manid = HttpUtility.UrlDecode(sp[3]).Replace("}", "");
                                string orgnum = HttpUtility.UrlDecode(sp[4]).Replace("}", "");
                                string weburl = HttpUtility.UrlDecode(sp[5]).Replace("}", "");
                                string postcome = HttpUtility.UrlDecode(sp[6]).Replace("}", "");
                                string projectname = HttpUtility.UrlDecode(sp[7]).Replace("}", "");
                                string photo = sp[8];
                                api_LogOnB(jnumber, mechanum, manid, orgnum, weburl, postcome, projectname, photo);
                            }
                            break;
                        }
                    case "PROGRESS":
                        {
                            try
                            {
                                // A bad number or a missing progress dialog throws here, and the
                                // error is only logged.
                                progressDlg.setProgress(Convert.ToDouble(sp[1]));
                            }
                            catch
                            {
                                CommFun.consoleFile("进度条参数错");
                                Console.WriteLine("进度条参数错");
                            }
                            break;
                        }
                    case "PATH":
                        {
                            string tmppath = System.Environment.GetEnvironmentVariable("TMP");
                            retstr = tmppath;
                            break;
                        }
                    case "DOWN":
                        {
                            // Fields: 1 'PHOTO' or another kind, 2 file path. With an IP-address
                            // server the source is the server's /file/photo9002 or /file/adv0001
                            // folder, otherwise one of these fixed URLs.
                            string url = "http://adv0001.cdn.files.example/";
                            string photourl = "http://photo9002.cdn.files.example/";
                            string li = back_url;

                            string[] simpleUri = li.Split(new string[] { "//" }, 2, StringSplitOptions.RemoveEmptyEntries);
                            bool lock_tigger = false;
                            try
                            {
                                var meg = simpleUri[1];
                                if (meg == "127.0.0.1:8068")
                                {
                                    lock_tigger = true;
                                }
                                else if (meg == "0.0.0.0:8068")
                                {
                                    meg = "127.0.0.1:8068";
                                }
                                var meg1 = meg.Split(':')[0];
                                System.Net.IPAddress ip;
                                if (IPAddress.TryParse(meg1, out ip))
                                {
                                    string ID;
                                    if (sp[1] == "PHOTO")
                                    {
                                        ID = "photo9002";
                                    }
                                    else
                                    {
                                        ID = "adv0001";
                                    }
                                    li = simpleUri[0] + "//" + simpleUri[1] + "/file/" + ID;
                                }
                                else
                                {
                                    if (sp[1] == "PHOTO") { li = photourl; } else { li = url; }
                                }
                            }
                            catch
                            { }

                            // A server on the local port-8068 address sets lock_tigger. A photo is
                            // then resolved through apiPhotoDown, and other files are copied from
                            // .\skin by their last path segment into %TMP%.
                            if (lock_tigger)
                            {
                                if (sp[1] == "PHOTO")
                                {
                                    retstr = apiPhotoDown(HttpUtility.UrlDecode(sp[2]));
                                    break;
                                }
                                string[] tfn = sp[2].Split('/');
                                string photoname = tfn[tfn.Length - 1];
                                if (File.Exists(".\\skin\\" + photoname))
                                {
                                    System.IO.File.Copy(".\\skin\\" + photoname, System.Environment.GetEnvironmentVariable("TMP") + "\\" + photoname, true);
                                    if (File.Exists(System.Environment.GetEnvironmentVariable("TMP") + "\\" + photoname))
                                    {
                                        string url1 = (System.Environment.GetEnvironmentVariable("TMP") + "\\" + photoname);
                                        retstr = url1;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // Remote case: downloads the base plus '/' plus the decoded path,
                                // saves it under the last segment of the raw path, and returns its
                                // %TMP% path. Any failure leaves "".
                                li = li + "/" + this.Uincode2HZ(sp[2]);
                                Uri u = new Uri(li);
                                string host = u.Host;
                                Ping p = new Ping();
                                PingReply pr;
                                try
                                {
                                    pr = p.Send(host, 320);
                                    if (pr.Status == IPStatus.Success)
                                    {
                                        string[] tfn = sp[2].Split('/');
                                        string photoname = tfn[tfn.Length - 1];
                                        if (HttpAJAX.HttpDownload(li, photoname))
                                        {
                                            string url1 = (System.Environment.GetEnvironmentVariable("TMP") + "\\" + photoname);
                                            retstr = url1;
                                            break;
                                        }
                                    }
                                }
                                catch
                                {
                                    CommFun.consoleFile("下载期间出现异常：" + li);
                                }
                            }
                            break;
                        }
                    case "AJAX":
                        {
                            // Field 1 is the method and field 2 a path appended to the server
                            // address. A ping failure returns a code 2 JSON, an exception a code 3
                            // JSON, and the decoded path is also passed as the POST body.
                            string li = back_url;
                            li = li + "/" + this.Uincode2HZ(sp[2]);
                            Uri u = new Uri(li);
                            string host = u.Host;
                            Ping p = new Ping();
                            PingReply pr;
                            try
                            {
                                pr = p.Send(host, 320);
                                if (pr.Status == IPStatus.Success)
                                {
                                    string meth = this.Uincode2HZ(sp[1]);
                                    string url1 = this.Uincode2HZ(sp[2]);
                                    string retstrs = string.Empty;
                                    if (meth == "POST")
                                    {
                                        retstrs = HttpAJAX.Request(url1, li, "POST");
                                    }
                                    else if (meth == "GET")
                                    {
                                        retstrs = HttpAJAX.RequestByGet(li);
                                    }
                                    string h = retstrs;
                                    retstr = h;
                                    break;
                                }
                                retstr = "{\"code\":2,\"msg\":\"网络响应异常，请检查网址\"}";
                            }
                            catch
                            {
                                retstr = "{\"code\":3,\"msg\":\"网卡异常，请检查硬件\"}";
                            }
                            break;
                        }
                    case "OKLOG":
                    case "RELOG":
                        {
                            // Same login handling as in NetDataAnaly, without the skin download,
                            // Dev_MGN, capture or initSkin steps.
                            string HideIF = CommFun.getRegEdit("HideIF");

                            Console.WriteLine("收到登录信息了");
                            this.ApiIF.WriteRespone("{\"rst\":\"OK\",\"code\":1,\"text\":\"登录成功。\"}");
                            if (this.MyStatu == 0)
                            {
                                string name = this.Uincode2HZ(sp[1]);
                                string org = sp[3] == "undefinded" ? "" : this.Uincode2HZ(sp[3]);
                                this.ppwin = org;
                                this.ppname = name;
                                this.logonstr = sp[2] + "," + name;
                                this.MyStatu = 1;
                                if (HideIF != "1")
                                {
                                    this.ShowLogonInterface(name, sp[2], org);
                                }
                                else
                                {
                                    this.ShowMiniLogonInterface(name, sp[2], org);
                                }
                            }
                            else
                            {
                                this.ShowIdelInterface();
                                string name = Uincode2HZ(sp[1]);
                                string org = sp[3] == "undefinded" ? "" : Uincode2HZ(sp[3]);
                                this.logonstr = sp[2] + "," + name;
                                this.MyStatu = 1;
                                if (HideIF != "1")
                                {
                                    this.ShowLogonInterface(name, sp[2], org);
                                }
                                else
                                {
                                    this.ShowMiniLogonInterface(name, sp[2], org);
                                }
                            }
                            this.UserOrgNum = sp[3];
                            this.UserStaffNum = sp[2];
                            App.Current.Properties["MulName"] = null;

                            try
                            {
                                this.WinLogin.Close();
                                this.WinLogin = null;
                            }
                            catch { }

                            if (workclockshow == "yes")
                            {
                                if (File.Exists(".\\evtimer\\stoptim.vbs"))
                                {
                                    CommFun.Execute(".\\evtimer\\stoptim.vbs", 1000);
                                }
                            }

                            break;
                        }
                    // Same logout handling as in NetDataAnaly, minus the initSkin call.
                    case "LOGOUT":
                        {
                            Console.WriteLine("接到未登录指令");
                            string ShowLog = CommFun.getRegEdit("ShowLog");
                            string HideIF = CommFun.getRegEdit("HideIF");
                            this.logonstr = "";
                            if (ShowLog != "1")
                            {
                                try
                                {
                                    this.ShowIdelInterface();

                                    this.WinLogin = Window1.CreateInstance(0, ref this.KeySock, this);
                                    if (!this.WinLogin.IsVisible)
                                    {
                                        Console.WriteLine("显示窗体");
                                        this.WinLogin.Show();
                                    }
                                    else
                                    {
                                        Console.WriteLine("重新激活窗体");
                                        this.WinLogin.Activate();
                                    }
                                    this.UserOrgNum = "";
                                    this.UserStaffNum = "";
                                    if (sp.Length >= 3)
                                    {
                                        this.Dev_MGN = sp[2];
                                        string[] dmgn1 = this.Dev_MGN.Split(',');
                                        string DeviceId = CommFun.getRegEdit("WifiDevID");
                                        if (DeviceId == "")
                                        {
                                            CloudSocket.Connect(dmgn1[1], dmgn1[2], dmgn1[0], dmgn1[3]);
                                        }

                                    }
                                }
                                catch (Exception er)
                                {

                                    System.Console.WriteLine(er.Message);
                                }
                                try
                                {
                                    this.MulWin.Close();
                                }
                                catch { }
                                var sttr = CommFun.getRegEdit("SrcMon");
                                if (sttr == "1")
                                {
                                    this.tScreen.StartCap();
                                }
                                else
                                {
                                    this.tScreen.StopCap();
                                }
                            }
                            else
                            {
                                if (HideIF != "1")
                                {
                                    try
                                    {
                                        this.ShowIdelInterface();
                                        this.MyStatu = 1;
                                        this.ShowLogonInterface("", "", "");
                                        if (this.WinLogin != null)
                                        {
                                            this.WinLogin.Close();
                                            this.WinLogin = null;
                                        }
                                        this.UserOrgNum = "";
                                        this.UserStaffNum = "";
                                        if (sp.Length >= 3)
                                        {
                                            this.Dev_MGN = sp[2];
                                            string[] dmgn1 = this.Dev_MGN.Split(',');
                                            string DeviceId = CommFun.getRegEdit("WifiDevID");
                                            if (DeviceId == "")
                                            {
                                                CloudSocket.Connect(dmgn1[1], dmgn1[2], dmgn1[0], dmgn1[3]);
                                            }
                                        }
                                    }
                                    catch
                                    {
                                    }
                                    try
                                    {
                                        this.MulWin.Close();
                                    }
                                    catch { }
                                    var sttr = CommFun.getRegEdit("SrcMon");
                                    if (sttr == "1")
                                    {
                                        this.tScreen.StartCap();
                                    }
                                    else
                                    {
                                        this.tScreen.StopCap();
                                    }
                                }
                                else
                                {
                                    try
                                    {
                                        this.ShowIdelInterface();

                                        this.MyStatu = 1;
                                        this.ShowMiniLogonInterface("", "", "");
                                        if (this.WinLogin != null)
                                        {
                                            this.WinLogin.Close();
                                            this.WinLogin = null;
                                        }
                                        this.UserOrgNum = "";
                                        this.UserStaffNum = "";
                                        if (sp.Length >= 3)
                                        {
                                            this.Dev_MGN = sp[2];
                                            string[] dmgn1 = this.Dev_MGN.Split(',');
                                            string gateaddress = CommFun.getRegEdit("WifiDevID");
                                            if (gateaddress == "")
                                            {
                                                CloudSocket.Connect(dmgn1[1], dmgn1[2], dmgn1[0], dmgn1[3]);
                                            }
                                        }
                                    }
                                    catch (Exception er)
                                    {
                                        System.Console.WriteLine(er.Message);
                                    }
                                    try
                                    {
                                        this.MulWin.Close();
                                    }
                                    catch { }
                                    var sttr = CommFun.getRegEdit("SrcMon");
                                    if (sttr == "1")
                                    {
                                        this.tScreen.StartCap();
                                    }
                                    else
                                    {
                                        this.tScreen.StopCap();
                                    }
                                }
                            }

                            this.ApiIF.WriteRespone("{\"rst\":\"OK\",\"code\":1,\"text\":\"签退成功。\"}");

                            if (workclockshow == "yes")
                            {
                                if (File.Exists(".\\evtimer\\stoptim.vbs"))
                                {
                                    CommFun.Execute(".\\evtimer\\stoptim.vbs", 1000);
                                }
                            }

                            break;
                        }
                    case "INFO":
                        {
                            // Field 1 is shown as status text in the login window.
                            string msg = sp[1];
                            showInitMessage(msg);
                            break;
                        }
                    case "EVING":
                        if (this.MyStatu == 1)
                        {
                            TimeSpan TS1 = DateTime.Now - (new DateTime(1970, 1, 1, 0, 0, 0, 0));
                            String nums = Convert.ToInt64(TS1.TotalSeconds).ToString();
                            this.EQUStatu.Text = "评价";
                        }
                        break;
                    case "SMPEV":
                        break;
                    case "LOGOL":
                        break;
                    case "DATAOL":
                        break;
                    case "EVPASS":
                        if (this.MyStatu == 1)
                        {
                            if (this.tScreen.capaturing)
                            {
                                this.EQUStatu.Text = "投屏";
                            }
                            else
                            {
                                this.EQUStatu.Text = "空闲";
                            }
                        }

                        break;
                    case "EVEND":
                        // This path sets the idle text directly, without checking capture.
                        if (this.MyStatu == 1)
                        {

                            this.EQUStatu.Text = "空闲";

                        }
                        if (sp.Length > 1)
                        {
                            if (CAPI != null)
                            {
                                string retsring = "";
                                string retspring2 = "";
                                string retstrtype = "text";
                                string retmeth = "POST";
                                CommFun.consoleFile("准备数据合成");
                                this.CAPI.onEVEnd(sp[1], "", "", this.ppwin, this.ManNameLale.Text, ref retsring, ref retspring2, ref retstrtype, ref retmeth);
                                // A 'repeat' result from the plugin means the evaluation is
                                // answered with the plugin's text and not uploaded. Otherwise the
                                // API gets the result, c2cObj records it and apiSendHttp forwards
                                // the plugin's request.
                                if (retsring == "repeat")
                                {
                                    this.ApiIF.WriteRespone(retspring2);
                                }
                                else
                                {
                                    this.ApiIF.WriteRespone("{\"rst\":\"OK\",\"code\":1,\"data\":\"" + sp[1] + "\"}");
                                    c2cObj.EVEnd(sp[1], "");
                                    this.apiSendHttp(retsring, retspring2, retstrtype, retmeth);
                                }
                                CommFun.consoleFile("合成结果" + retspring2);
                            }
                            else
                            {
                                this.ApiIF.WriteRespone("{\"rst\":\"OK\",\"code\":1,\"data\":\"" + sp[1] + "\"}");
                                c2cObj.EVEnd(sp[1], "");
                            }

                        }
                        break;
                }
            }
            return retstr;

        }


        /// <summary>
        /// API login by staff number. It goes to the serial device, then the relay as 'LOG#number',
        /// then the USB socket. A request within 3 seconds of the last command gets a message box
        /// on the desktop rather than an API response.
        /// </summary>
        public void api_LogOn(string UserNum)
        {
            TimeSpan ts = DateTime.Now - (new DateTime(1970, 1, 1, 0, 0, 0, 0));
            long ms = Convert.ToInt64(ts.TotalMilliseconds);
            if ((ms - this.KeyTime) > 3000)
            {

            }
            else
            {
                System.Windows.MessageBox.Show("指令发送密度过快，请稍候再试。");
                return;
            }
            this.KeyTime = ms;
            TFT43 ser = (TFT43)App.Current.Properties["SerialEv"];
            if (ser != null && ser.isOnline())
            {
                ser.onLogon(UserNum);
                return;
            }
            string DeviceId = CommFun.getRegEdit("WifiDevID");
            if (DeviceId != "")
            {
                string stre = "LOG#" + UserNum;
                stre = netKeyCmd(DeviceId, stre);

                if (stre != "OK")
                {
                    this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":2,\"text\":\"设备尚未连接，无法登录，请稍候再试。\"}");
                    return;
                }
                else
                {
                    return;
                }

            }
            if ((int)App.Current.Properties["EVCon"] == 1)
            {
                System.Net.Sockets.Socket KeySock = (System.Net.Sockets.Socket)App.Current.Properties["KeySock"];
                string sendStr = "LOG#" + UserNum;
                byte[] bs = Encoding.ASCII.GetBytes(sendStr);
                App.Current.Properties["ScreenPause"] = true;
                Thread.Sleep(100);
                KeySock.Send(bs);
                Thread.Sleep(100);
                App.Current.Properties["ScreenPause"] = false;
            }
            else
            {
                this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":2,\"text\":\"设备尚未连接，无法登录，请稍候再试。\"}");
            }
        }

        /// <summary>
        /// Resolves a photo for the serial device. A reachable URL is downloaded and the
        /// URL-encoded %TMP% path is returned; a local path, an unreachable host or a failed
        /// download returns the input unchanged.
        /// </summary>
        private string serialPhotoDown(string photo)
        {


            string filepath = System.Web.HttpUtility.UrlDecode(photo);
            if (!CommFun.isLocalFile(filepath))
            {
                string li = filepath;
                Uri u = new Uri(li);
                string host = u.Host;
                Ping p = new Ping();
                PingReply pr;
                pr = p.Send(host, 320);
                if (pr.Status == IPStatus.Success)
                {
                    string path1;
                    path1 = u.LocalPath;
                    string downfilename;
                    downfilename = System.IO.Path.GetFileName(path1);
                    if (HttpAJAX.HttpDownload(li, downfilename))
                    {
                        return System.Web.HttpUtility.UrlEncode(System.Environment.GetEnvironmentVariable("TMP") + "\\" + downfilename);
                    }
                }
            }
            return photo;
        }

        /// <summary>
        /// Extended login with profile fields. Serial devices first get local ads prepared and the
        /// photo resolved, and the fields are passed with pos before name and star before inf.
        /// Relay mode is refused. Over USB, the six text fields are URL-encoded into LGB# while
        /// star and photo are passed as they are.
        /// </summary>
        public void api_LogOnB(string UserNum,string name,string pos,string equ,string org,string inf,string star,string  photo)
        {
            TFT43 ser = (TFT43)App.Current.Properties["SerialEv"];
            if (ser != null && ser.isOnline())
            {
                try
                {
                    this.initLocalAdv();
                }
                catch 
                {
                    CommFun.consoleFile("4.3寸本地广告解析失败");
                }
                photo = this.serialPhotoDown(photo);
                ser.onLogonB(UserNum,pos,name,equ,org,star,inf,photo);
                return;
            }
            string DeviceId = CommFun.getRegEdit("WifiDevID");
            if (DeviceId != "")
            {
                this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":3,\"text\":\"网络连接，请使用登录A。\"}");
                return;

            }
            if ((int)App.Current.Properties["EVCon"] == 1)
            {
                System.Net.Sockets.Socket KeySock = (System.Net.Sockets.Socket)App.Current.Properties["KeySock"];
                string sendStr = "LGB#" +
                    System.Web.HttpUtility.UrlEncode(UserNum) + "#" +
                    System.Web.HttpUtility.UrlEncode(name) + "#" +
                    System.Web.HttpUtility.UrlEncode(pos) + "#" +
                    System.Web.HttpUtility.UrlEncode(equ) + "#" +
                    System.Web.HttpUtility.UrlEncode(org) + "#" +
                    System.Web.HttpUtility.UrlEncode(inf) + "#"
                    + star + "#"
                    + photo;
                byte[] bs = Encoding.ASCII.GetBytes(sendStr);
                App.Current.Properties["ScreenPause"] = true;
                Thread.Sleep(100);
                KeySock.Send(bs);
                Thread.Sleep(100);
                App.Current.Properties["ScreenPause"] = false;
            }
            else
            {
                this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":2,\"text\":\"设备尚未连接，无法登录，请稍候再试。\"}");
            }
        }

        /// <summary>
        /// Sends 'SKCFG#skin#btns#type' on the KeySock field. A successful send writes no response,
        /// and relay mode is not checked.
        /// </summary>
        public void api_SkinSet(string skin, string btns, string type)
        {
            TFT43 ser = (TFT43)App.Current.Properties["SerialEv"];
            if (ser != null && ser.isOnline())
            {
                this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":6,\"text\":\"当前设备不支持此功能。\"}");
                return;

            }
            if ((int)App.Current.Properties["EVCon"] == 1)
            {
                string sendStr = "SKCFG#" + skin + "#" + btns + "#" + type;
                byte[] bs = Encoding.ASCII.GetBytes(sendStr);
                App.Current.Properties["ScreenPause"] = true;
                Thread.Sleep(100);
                KeySock.Send(bs);
                Thread.Sleep(100);
                App.Current.Properties["ScreenPause"] = false;
            }
            else
            {
                this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":2,\"text\":\"设备尚未连接，请稍候再试。\"}");
            }
        }

        /// <summary>
        /// Pushes a personal settings file into the device's adv folder and sends 'SPFILE#' +
        /// pushed name + '#' + original base name + '.txt'. 'C:\s\blue.zip' gives
        /// 'SPFILE#&lt;hash&gt;.zip#blue.txt'. An unknown AndroidPath or a failed push returns
        /// error code 5.
        /// </summary>
        public void api_PersonFileSet(string fileuri)
        {
            TFT43 ser = (TFT43)App.Current.Properties["SerialEv"];
            if (ser != null && ser.isOnline())
            {
                this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":6,\"text\":\"当前设备不支持此功能。\"}");
                return;

            }
            string DeviceId = CommFun.getRegEdit("WifiDevID");
            if (DeviceId != "")
            {

                this.ApiIF.WriteRespone("{\"rst\":\"OK\",\"code\":4,\"text\":\"网络连接模式，请使用服务器完成个性配置。\"}");
                return;

            }
            if ((int)App.Current.Properties["EVCon"] == 1)
            {
                string filepath = System.Web.HttpUtility.UrlDecode(fileuri);
                filepath = filepath.Replace("\"", "");
                string srvfilename;
                srvfilename = pushFileUsb(filepath, "adv");

                string savefilename = System.IO.Path.GetFileNameWithoutExtension(filepath);
                string smallname = savefilename + ".txt";

                if (srvfilename == "")
                {
                    this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":5,\"text\":\"文件未找到或传输错误。\"}");
                    return;
                }

                string sendStr = "SPFILE#" + srvfilename + "#" + smallname;
                byte[] bs = Encoding.ASCII.GetBytes(sendStr);
                App.Current.Properties["ScreenPause"] = true;
                Thread.Sleep(100);
                KeySock.Send(bs);
                Thread.Sleep(100);
                App.Current.Properties["ScreenPause"] = false;
            }
            else
            {
                this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":2,\"text\":\"设备尚未连接，请稍候再试。\"}");
            }
        }

        /// <summary>
        /// Same push as api_PersonFileSet without the relay check, with the SYNCPFILE command and
        /// its own error text; initSkin uses it.
        /// </summary>
        public void sync_PersonFileSet(string fileuri)
        {
            TFT43 ser = (TFT43)App.Current.Properties["SerialEv"];
            if (ser != null && ser.isOnline())
            {
                this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":6,\"text\":\"当前设备不支持此功能。\"}");
                return;

            }
            if ((int)App.Current.Properties["EVCon"] == 1)
            {
                string filepath = System.Web.HttpUtility.UrlDecode(fileuri);
                filepath = filepath.Replace("\"", "");
                string srvfilename;
                srvfilename = pushFileUsb(filepath, "adv");

                string savefilename = System.IO.Path.GetFileNameWithoutExtension(filepath);
                string smallname = savefilename + ".txt";

                if (srvfilename == "")
                {
                    this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":5,\"text\":\"文件未找到或传输错误。\"}");
                    return;
                }

                string sendStr = "SYNCPFILE#" + srvfilename + "#" + smallname;
                byte[] bs = Encoding.ASCII.GetBytes(sendStr);
                App.Current.Properties["ScreenPause"] = true;
                Thread.Sleep(100);
                KeySock.Send(bs);
                Thread.Sleep(100);
                App.Current.Properties["ScreenPause"] = false;
            }
            else
            {
                this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":2,\"text\":\"自动同步个性设置失败，因为设备尚未连接。\"}");
            }
        }


        /// <summary>
        /// Pushes a template archive into the device's MSG folder and sends
        /// 'SKFILE#skin#btns#type#' + pushed name. Relay mode is refused with code 4.
        /// </summary>
        public void api_SkinFileSet(string skin, string btns, string type, string file)
        {
            TFT43 ser = (TFT43)App.Current.Properties["SerialEv"];
            if (ser != null && ser.isOnline())
            {
                this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":6,\"text\":\"当前设备不支持此功能。\"}");
                return;

            }
            string DeviceId = CommFun.getRegEdit("WifiDevID");
            if (DeviceId != "")
            {

                this.ApiIF.WriteRespone("{\"rst\":\"OK\",\"code\":4,\"text\":\"网络连接模式，请使用服务器完成界面配置。\"}");
                return;

            }
            if ((int)App.Current.Properties["EVCon"] == 1)
            {
                string srvfilename;
                srvfilename = pushFileUsb(file, "MSG");
                if (srvfilename == "")
                {
                    this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":5,\"text\":\"文件未找到或传输错误。\"}");
                    return;
                }

                string sendStr = "SKFILE#" + skin + "#" + btns + "#" + type + "#" + srvfilename;
                byte[] bs = Encoding.ASCII.GetBytes(sendStr);
                App.Current.Properties["ScreenPause"] = true;
                Thread.Sleep(100);
                KeySock.Send(bs);
                Thread.Sleep(100);
                App.Current.Properties["ScreenPause"] = false;
            }
            else
            {
                this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":2,\"text\":\"尝试写入模板，但设备尚未连接。\"}");
            }
        }

        /// <summary>
        /// Relay-agnostic version of api_SkinFileSet that sends SYNCFILE; initSkin uses it with the
        /// local temp.zip.
        /// </summary>
        public void sync_SkinFileSet(string skin, string btns, string type, string file)
        {
            TFT43 ser = (TFT43)App.Current.Properties["SerialEv"];
            if (ser != null && ser.isOnline())
            {
                this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":6,\"text\":\"当前设备不支持此功能。\"}");
                return;

            }
            if ((int)App.Current.Properties["EVCon"] == 1)
            {
                string srvfilename;
                srvfilename = pushFileUsb(file, "MSG");
                if (srvfilename == "")
                {
                    this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":5,\"text\":\"文件未找到或传输错误。\"}");
                    return;
                }

                string sendStr = "SYNCFILE#" + skin + "#" + btns + "#" + type + "#" + srvfilename;
                byte[] bs = Encoding.ASCII.GetBytes(sendStr);
                App.Current.Properties["ScreenPause"] = true;
                Thread.Sleep(100);
                KeySock.Send(bs);
                Thread.Sleep(100);
                App.Current.Properties["ScreenPause"] = false;
            }
            else
            {
                this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":2,\"text\":\"自动写入模板失败，因为设备尚未连接。\"}");
            }
        }

        /// <summary>
        /// Sends a fixed mode configuration string to the USB device and reports that it was sent.
        /// </summary>
        public void api_SetBMode()
        {
            TFT43 ser = (TFT43)App.Current.Properties["SerialEv"];
            if (ser != null && ser.isOnline())
            {
                this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":6,\"text\":\"当前设备不支持此功能。\"}");
                return;

            }
            if ((int)App.Current.Properties["EVCon"] == 1)
            {
                string sendStr = "CFG#A#127.0.0.1#P";
                byte[] bs = Encoding.ASCII.GetBytes(sendStr);
                App.Current.Properties["ScreenPause"] = true;
                Thread.Sleep(100);
                KeySock.Send(bs);
                Thread.Sleep(100);
                App.Current.Properties["ScreenPause"] = false;
                this.ApiIF.WriteRespone("{\"rst\":\"OK\",\"code\":1,\"text\":\"模式配置指令已发送。\"}");
            }
            else
            {
                this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":2,\"text\":\"设备尚未连接，请稍候再试。\"}");
            }
        }

        /// <summary>
        /// Joins the device base folder with a subfolder, so base 'BASE' and 'adv' give 'BASE/adv'.
        /// It returns "" while the base is still unknown.
        /// </summary>
        private string getAndroidpath(string sub)
        {
            string path = "";
            if (this.AndroidPath == "")
            {
                return "";
            }
            path = this.AndroidPath + "/" + sub;
            return path;
        }

        /// <summary>
        /// Only the exact value 'run' sends THROW#1; anything else sends THROW#0.
        /// </summary>
        public void api_ScreenThrow(string act)
        {
            TFT43 ser = (TFT43)App.Current.Properties["SerialEv"];
            if (ser != null && ser.isOnline())
            {
                this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":6,\"text\":\"当前设备不支持此功能。\"}");
                return;
            }

            if ((int)App.Current.Properties["EVCon"] == 1)
            {
                string sendStr = "THROW#0";
                if (act == "run")
                {
                    sendStr = "THROW#1";
                }
                byte[] bs = Encoding.ASCII.GetBytes(sendStr);
                App.Current.Properties["ScreenPause"] = true;
                Thread.Sleep(100);
                KeySock.Send(bs);
                Thread.Sleep(100);
                App.Current.Properties["ScreenPause"] = false;
                this.ApiIF.WriteRespone("{\"rst\":\"OK\",\"code\":1,\"text\":\"投屏配置指令已发送。\"}");
            }
            else
            {
                this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":2,\"text\":\"设备尚未连接，请稍候再试。\"}");
            }
        }

        /// <summary>
        /// Starts capture of the given region and quality, or stops it for any act other than
        /// 'run'. Only the serial case is refused, and the connection state is not checked.
        /// </summary>
        public void api_ScreenCap(string act, int x, int y, int w, int h, int q)
        {
            TFT43 ser = (TFT43)App.Current.Properties["SerialEv"];
            if (ser != null && ser.isOnline())
            {
                this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":6,\"text\":\"当前设备不支持此功能。\"}");
                return;
            }

            if (act == "run")
            {
                this.tScreen.StartCap(x, y, w, h, q);
                this.ApiIF.WriteRespone("{\"rst\":\"OK\",\"code\":1,\"text\":\"投屏指令已执行。\"}");
            }
            else
            {
                this.tScreen.StopCap();
                this.ApiIF.WriteRespone("{\"rst\":\"OK\",\"code\":1,\"text\":\"投屏指令已执行。\"}");
            }


        }

        /// <summary>
        /// Lets the user pick a text or PDF file; FilterIndex 2 preselects PDF. The file's local
        /// path is sent URL-encoded in NETDOC, without pushing the file. Always returns "".
        /// </summary>
        public string padShowFile()
        {
            TFT43 ser = (TFT43)App.Current.Properties["SerialEv"];
            if (ser != null && ser.isOnline())
            {
                MessageBox.Show("目前连接的设备类型不支持此功能");
                return "";
            }
            this.openFileDialog1.InitialDirectory = "c:\\";
            this.openFileDialog1.Filter = "文本 (*.txt)|*.txt|PDF 文件 (*.pdf)|*.pdf";
            this.openFileDialog1.FilterIndex = 2;
            this.openFileDialog1.RestoreDirectory = true;
            if (this.openFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string fname = openFileDialog1.FileName;
                Encoding code = Encoding.UTF8;
                string txt = HttpUtility.UrlEncode(fname, code);



                if ((int)App.Current.Properties["EVCon"] == 1)
                {

                    System.Net.Sockets.Socket KeySock = (System.Net.Sockets.Socket)App.Current.Properties["KeySock"];
                    string sendStr = "NETDOC#" + txt;
                    byte[] bs = Encoding.ASCII.GetBytes(sendStr);
                    App.Current.Properties["ScreenPause"] = true;
                    Thread.Sleep(100);
                    KeySock.Send(bs);
                    Thread.Sleep(100);
                    App.Current.Properties["ScreenPause"] = false;
                }
                else
                {
                    MessageBox.Show("设备尚未连接，无法执行，请稍候再试。");
                }
            }
            return "";

        }

        private void WaitBack_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// While a banner is shown, opens the popup menu 330 pixels left of and 500 pixels above
        /// the cursor, or activates the open one.
        /// </summary>
        private void MenuClick_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.MyStatu == 1)
            {
                PopMenu = Clent.popup.CreateInstance(this);
                if (!PopMenu.IsVisible)
                {
                    POINT xy;
                    NativeMethods.getCursorPos(out xy);
                    PopMenu.Left = xy.X - 330;
                    PopMenu.Top = xy.Y - 500;
                    PopMenu.Show();
                }
                else
                {
                    PopMenu.Activate();
                }
            }
        }

        /// <summary>
        /// Wraps an argument in double quotes after deleting any quotes inside it, so 'my "x".png'
        /// becomes '"my x.png"' and stays one argument on the adb command line. null becomes an
        /// empty quoted argument.
        /// </summary>
        private static string quoteCmdArg(string arg)
        {
            if (arg == null) return "\"\"";
            return "\"" + arg.Replace("\"", "") + "\"";
        }

        /// <summary>
        /// Pushes a local file to AndroidPath/targ under its content hash plus extension and
        /// returns that name. It returns "" when the base folder is unknown or adb's output shows
        /// neither a transfer rate nor nothing at all.
        /// </summary>
        private string pushFileUsb(string fileuri, string targ)
        {
            string filepath = System.Web.HttpUtility.UrlDecode(fileuri);
            filepath = filepath.Replace("\"", "");
            string filename = CommFun.GetMD5HashFromFile(filepath);
            string imgextp = System.IO.Path.GetExtension(filepath);
            string tmpname = filename + imgextp;
            string path = this.getAndroidpath(targ);

            if (path == "") return "";
            string tarpath = path + "/" + tmpname;
            string adbret = CommFun.Execute("ADB push " + quoteCmdArg(filepath) + " " + quoteCmdArg(tarpath), 3500);
            if (adbret.IndexOf("KB/s") >= 0 || adbret == "")
            {
                return tmpname;
            }
            else return "";
        }
        /// <summary>
        /// Same push under a caller-chosen target name, which is returned on success.
        /// </summary>
        private string pushFileUsb(string fileuri, string targ, string tarname)
        {
            string filepath = System.Web.HttpUtility.UrlDecode(fileuri);
            filepath = filepath.Replace("\"", "");
            string filename = CommFun.GetMD5HashFromFile(filepath);
            string path = this.getAndroidpath(targ);

            if (path == "") return "";
            string tarpath = path + "/" + tarname;
            string adbret = CommFun.Execute("ADB push " + quoteCmdArg(filepath) + " " + quoteCmdArg(tarpath), 3500);
            if (adbret.IndexOf("KB/s") >= 0 || adbret == "")
            {
                return tarname;
            }
            else return "";
        }

        /// <summary>
        /// Appends one CSV line 'DeviceID,manid,OrgNum,MechNum,EV,stamp,' to OfflineData.txt. The
        /// field order differs from the parameter order. The stamp is CommFun's current value minus
        /// 28800 seconds, and write errors are ignored.
        /// </summary>
        public void offLineSavData(string DeviceID, string EV, string manid, string MechNum, string OrgNum)
        {
            long ttamps;
            ttamps = CommFun.getNowTimeStamp() - 28800;
            string dstr = DeviceID + "," + manid + "," + OrgNum + "," + MechNum + "," + EV + "," + ttamps.ToString() + ",";
            string filename = "OfflineData.txt";
            try
            {
                System.IO.FileStream fs = new System.IO.FileStream(filename, System.IO.FileMode.Append);
                System.IO.StreamWriter sd = new System.IO.StreamWriter(fs, Encoding.UTF8);
                sd.WriteLine(dstr);
                sd.Close();
            }
            catch
            {

            }
        }

        /// <summary>
        /// POSTs the whole offline file to the server's MovmentResume.php and deletes the file only
        /// when the reply is exactly 'OK'. A failed read or ping returns, and an empty Address
        /// makes new Uri throw out to the caller.
        /// </summary>
        private void offLineDataUpload()
        {
            string filename = "OfflineData.txt";
            if (System.IO.File.Exists(filename))
            {
                string nbstr = "";
                try
                {
                    nbstr = CommFun.TextFileRead("OfflineData.txt");
                }
                catch
                {
                    return;
                }
                string staturl = CommFun.getRegEdit("Address");
                string url1 = staturl + "/xb/android/MovmentResume.php";
                Uri u = new Uri(url1);
                string host = u.Host;
                Ping p = new Ping();
                PingReply pr;
                try
                {
                    pr = p.Send(host, 320);
                }
                catch
                {
                    return;
                }
                if (pr.Status == IPStatus.Success)
                {
                    string retspr;
                    retspr = HttpAJAX.Request(nbstr, url1, "POST");
                    if (retspr == "OK")
                    {
                        System.IO.File.Delete("OfflineData.txt");
                    }
                }
            }
        }

        /// <summary>
        /// Keeps one cached login result per staff number: older lines for the number are removed
        /// before 'num@logret' is appended.
        /// </summary>
        public void localSaveUser(string num, string logret)
        {
            string filename = "OfflineUser.txt";
            this.localRemoveUser(num);
            try
            {
                System.IO.FileStream fs = new System.IO.FileStream(filename, System.IO.FileMode.Append);
                System.IO.StreamWriter sd = new System.IO.StreamWriter(fs, Encoding.UTF8);
                string dstr = num + "@" + logret;
                sd.WriteLine(dstr);
                sd.Close();
            }
            catch
            {

            }
        }
        /// <summary>
        /// Rewrites OfflineUser.txt keeping only non-empty lines whose text before the first '@'
        /// differs from num. The file is rewritten even when nothing matched, and an unreadable
        /// file is left alone.
        /// </summary>
        public void localRemoveUser(string num)
        {
            string filename = "OfflineUser.txt";
            string fli;
            try
            {
                fli = CommFun.TextFileRead(filename);
            }
            catch
            {
                return;
            }
            List<string> aset = new List<string>(fli.Split('\n'));
            List<string> bset = new List<string>();
            for (int i = 0; i < aset.Count; i++)
            {
                string tmpstr = aset[i].Replace("\r", "");
                string[] sts = tmpstr.Split('@');
                if (sts[0] == num)
                {

                }
                else
                {
                    if (tmpstr != "")
                    {
                        bset.Add(tmpstr);
                    }
                }
            }
            string[] res = bset.ToArray();
            File.WriteAllLines(filename, res, Encoding.UTF8);
        }
        /// <summary>
        /// Returns the cached login text for a number, or 'err'. The line is split on '@', so only
        /// the text up to a second '@' is returned. A read failure is outside the try and reaches
        /// the caller.
        /// </summary>
        public string localLogon(string num)
        {
            string filename = "OfflineUser.txt";
            string fli;
            fli = CommFun.TextFileRead(filename);

            List<string> aset = new List<string>(fli.Split('\n'));
            try
            {
                for (int i = 0; i < aset.Count; i++)
                {
                    string tmpstr = aset[i].Replace("\r", "");
                    string[] sts = tmpstr.Split('@');
                    if (sts.Length > 1)
                    {
                        if (sts[0] == num)
                        {
                            return sts[1];
                        }
                    }
                }
            }
            catch
            {
                return "err";
            }
            return "err";
        }
        /// <summary>
        /// Handles a logon or logout command given as a flat JSON body without its opening brace.
        /// '"cmd":"logon","num":"1001"}' gives cmd 'logon' and num '1001'. Only the serial and USB
        /// transports are handled.
        /// </summary>
        public void socketCmdAnaly(string cmdstr)
        {
            string cmdwork = "{" + cmdstr;
            string cmd = readPrgA("cmd", cmdwork);
            string num = readPrgA("num", cmdwork);



            TFT43 ser = (TFT43)App.Current.Properties["SerialEv"];
            if (cmd == "logon")
            {
                if (ser != null && ser.isOnline())
                {
                    // A different logged-in number is signed out on the device before the new
                    // login. The number is recorded only when onLogon returns "".
                    if (LogOnStatu.num != "")
                    {
                        if (num != LogOnStatu.num)
                        {
                            ser.onBtnPress("logout");
                        }
                    }
                    string ret = ser.onLogon(num);
                    if (ret == "")
                    {
                        LogOnStatu.num = num;
                    }
                    return;
                }
                else
                {
                    if ((int)App.Current.Properties["EVCon"] == 1)
                    {
                        bool haslogout = false;
                        System.Net.Sockets.Socket KeySock = (System.Net.Sockets.Socket)App.Current.Properties["KeySock"];
                        if (LogOnStatu.num != "")
                        {
                            if (num != LogOnStatu.num)
                            {
                                string sendStr1 = "QUIT";
                                byte[] bs1 = Encoding.ASCII.GetBytes(sendStr1);
                                App.Current.Properties["ScreenPause"] = true;
                                Thread.Sleep(100);
                                KeySock.Send(bs1);
                                Thread.Sleep(100);
                                App.Current.Properties["ScreenPause"] = false;

                                // Over USB, switching users sends QUIT now and leaves the new LOG
                                // to logonlate 1.5 seconds later. Sending both at once is avoided.
                                haslogout = true;
                            }

                        }
                        if (!haslogout)
                        {
                            string sendStr = "LOG#" + num;
                            byte[] bs = Encoding.ASCII.GetBytes(sendStr);
                            App.Current.Properties["ScreenPause"] = true;
                            Thread.Sleep(100);
                            KeySock.Send(bs);
                            Thread.Sleep(100);
                            App.Current.Properties["ScreenPause"] = false;

                        }
                        else
                        {
                            LogOnStatu.latenum = num;
                            System.Timers.Timer aTimer = new System.Timers.Timer(1500);
                            aTimer.Elapsed += new ElapsedEventHandler(logonlate);
                            aTimer.AutoReset = false;
                            aTimer.Enabled = true;

                        }

                        return;
                    }
                }






            }
            if (cmd == "logout")
            {

                if (ser != null && ser.isOnline())
                {
                    ser.onBtnPress("logout");
                    LogOnStatu.num = "";
                    return;
                }
                else
                {
                    if ((int)App.Current.Properties["EVCon"] == 1)
                    {
                        System.Net.Sockets.Socket KeySock = (System.Net.Sockets.Socket)App.Current.Properties["KeySock"];
                        string sendStr = "QUIT";
                        byte[] bs = Encoding.ASCII.GetBytes(sendStr);
                        App.Current.Properties["ScreenPause"] = true;
                        Thread.Sleep(100);
                        KeySock.Send(bs);
                        Thread.Sleep(100);
                        App.Current.Properties["ScreenPause"] = false;
                        return;

                    }
                }
            }
        }

        /// <summary>
        /// Timer callback, run on a thread-pool thread, that sends the pending delayed login once
        /// and clears it, so a second firing does nothing.
        /// </summary>
        public void logonlate(object source, System.Timers.ElapsedEventArgs e)
        {
            if (this.LogOnStatu.latenum == "") return;
            string sendStr = "LOG#" + LogOnStatu.latenum;
            LogOnStatu.latenum = "";
            byte[] bs = Encoding.ASCII.GetBytes(sendStr);
            App.Current.Properties["ScreenPause"] = true;
            Thread.Sleep(100);
            KeySock.Send(bs);
            Thread.Sleep(100);
            App.Current.Properties["ScreenPause"] = false;
        }
        /// <summary>
        /// Handles a server-issued command. The plugin's result, when a plugin exists, replaces
        /// c2cObj's. The reply is wrapped as a 'doret' JSON line with msgid and data inserted raw,
        /// so both must already be valid JSON values.
        /// </summary>
        public void serNetWorCmd(string cmdstr, string msgid)
        {
            string resstr = "";
            string ret;
            string retstr = "";
            ret = c2cObj.startEV(cmdstr);
            if (CAPI != null)
            {
                string resultstr = "";
                string fuc1 = "";
                string fuc2 = "";
                bool hasapi = CAPI.urlContentAnaly(cmdstr, msgid, ref fuc2, ref fuc1, ref resultstr, ref retstr);
                ret = resultstr;
            }
            resstr = "{\"type\":\"doret\",\"token\":\"\",\"SN\":\"\",\"MGN\":\"\",\"msgid\":" + msgid + ",\"data\":" + ret + "}\n";
            CloudSocket.sendToCloud(resstr);
            Console.WriteLine(resstr);
        }

        /// <summary>
        /// Lets the plugin interpret a server command. It may run a device command through
        /// apiPublicCmd, return a result to the cloud, and give a questionnaire URL whose JSON list
        /// is saved to %TEMP%\question.txt and pushed to the device's UBP folder.
        /// </summary>
        public void serNetWorCmdServer(string cmdstr, string msgid)
        {
            if (CAPI != null)
            {
                string resultstr = "";
                string fuc1 = "";
                string fuc2 = "";
                string retstr = "";
                string questurl = "";
                bool hasapi = CAPI.urlContentAnaly(cmdstr, msgid, ref fuc2, ref fuc1, ref resultstr, ref questurl);
                if (hasapi)
                {
                    // Both command names must be non-empty: fuc2 is used as the serial button name
                    // and fuc1 as the network command.
                    if (fuc1 != "" && fuc2 != "")
                    {
                        apiPublicCmd(fuc2, fuc1);
                    }
                    if (resultstr != "")
                    {
                        Console.WriteLine(resultstr);
                        string resstr = "{\"type\":\"doret\",\"token\":\"\",\"SN\":\"\",\"MGN\":\"\",\"msgid\":" + msgid + ",\"data\":" + resultstr + "}\n";
                        CloudSocket.sendToCloud(resstr);
                    }

                }
                Console.WriteLine(retstr);
                if (questurl != "")
                {
                    try
                    {
                        string questret = HttpAJAX.Request("{}", questurl, "POST");
                        if (questret != "")
                        {
                            string quesret = "";
                            if (CAPI.getJosnArr(questret, ref quesret))
                            {
                                Console.WriteLine(quesret);
                                string tempfolder = System.Environment.GetEnvironmentVariable("TEMP");
                                string savequespath = tempfolder + "\\question.txt";
                                try
                                {
                                    CommFun.TextFileWrite(savequespath, quesret);
                                    pushFileUsb(savequespath, "UBP", "question.txt");
                                    CommFun.consoleFile("推送问卷文件完毕");
                                }
                                catch
                                {
                                    CommFun.consoleFile("推送问卷文件失败");
                                }

                            }
                            else
                            {
                                CommFun.consoleFile("问卷信息格式错误");
                            }





                        }
                    }
                    catch (Exception er)
                    {
                        CommFun.consoleFile("获取问卷出错：" + er.Message);
                    }
                }
            }
            else
            {
                // Without a plugin the cloud only gets a generic client error.
                CloudSocket.sendToCloud("{\"code\":\"2\",\"text\":\"client err\"}");
            }
        }








        /// <summary>
        /// Minimal reader for one field of a flat JSON object. CR, LF and backslashes are removed,
        /// the text between the first '{' and the next '}' is split on ',' and then ':', and the
        /// value is returned with its quotes removed. Values that contain commas or colons are cut
        /// at those characters.
        /// </summary>
        private string readPrgA(string prg, string content)
        {
            content = content.Replace("\r", "");
            content = content.Replace("\n", "");
            content = content.Replace("\\", "");
            content = content.Trim();
            int index = content.IndexOf('{');
            if (index == -1)
            {
                return "";
            }
            content = content.Substring(index + 1, content.Length - 1 - index);

            int index2 = content.IndexOf('}');
            // If no '}' follows, IndexOf gives -1 and Substring throws to the caller.
            content = content.Substring(0, index2);

            int index2A = content.IndexOf("[");
            int index2B = content.IndexOf("]");
            string outtxt = "";
            if (index2A != -1 && index2B != -1)
            {
                // The first '[...]' span in the object, returned as it is for any field whose
                // value starts with '['.
                outtxt = content.Substring(index2A, index2B - index2A + 1);
            }


            Console.WriteLine(content);
            string[] rows = content.Split(',');
            foreach (var r in rows)
            {
                string[] re = r.Split(':');
                if (re.Length < 2)
                {

                }
                else if (re[0].Trim() == prg.Trim() || re[0].Trim() == ("\"" + prg.Trim() + "\""))
                {
                    // A key followed by an empty value makes Substring(0, 1) throw.
                    if (re[1].Trim().Substring(0, 1) == "[")
                    {
                        return outtxt;
                    }
                    string rstr = re[1].Trim();
                    rstr = rstr.Replace("\"", "");
                    return rstr;
                }
            }





            return "";
        }
        /// <summary>
        /// Returns "" for any input.
        /// </summary>
        private string selfDoit(string file)
        {
            return "";
        }

        /// <summary>
        /// Runs only when the registry Address points at the local port-8068 server and
        /// .\skin\temp.zip exists. It pushes temp.zip as the template, with keynum from
        /// evsystem.ini or 5 by default, then the first other .zip in .\skin as the personal
        /// settings file.
        /// </summary>
        private void initSkin()
        {
            string server = CommFun.getRegEdit("Address");
            if (!server.Contains("127.0.0.1:8068"))
            {
                return;
            }

            bool hasSkin = false;
            if (System.IO.Directory.Exists(".\\skin"))
            {
                if (System.IO.File.Exists(".\\skin\\temp.zip"))
                {
                    hasSkin = true;
                }
            }
            if (hasSkin)
            {
                string filedir = CommFun.TextFileRead("evsystem.ini");
                string[] comrows = filedir.Split('\n');
                string keynum = "5";
                foreach (var o in comrows)
                {
                    string line = o.Replace(" ", "");
                    line = line.Replace("\r", "");
                    if (line.Contains("keynum"))
                    {
                        // The last keynum line wins; a line without '=' throws out of this method.
                        keynum = (line.Split('='))[1];
                    }
                    else
                    {
                        continue;
                    }
                }

                sync_SkinFileSet("0", keynum, "1", ".\\skin\\temp.zip");
                string[] files = System.IO.Directory.GetFiles(".\\skin", "*.zip");
                string sfer = "";
                foreach (var f in files)
                {
                    // GetFiles returns paths with the same '.\skin\' prefix, so the lowercased
                    // compare skips temp.zip itself.
                    if (f.ToLower().Trim() != ".\\skin\\temp.zip")
                    {
                        sfer = f;
                        break;
                    }
                }
                if (sfer != "")
                {
                    sync_PersonFileSet(sfer);
                }
            }
        }

        /// <summary>
        /// Prepares local ads for a serial device. Every entry in .\skin\adv.txt whose file exists
        /// in .\skin is copied to a content-hash name and its path rewritten to match. The updated
        /// list goes to .\skin\abv.txt and a copy named by that file's hash.
        /// </summary>
        private void initLocalAdv()
        {
            string cfp = ".\\skin\\adv.txt";
            if (System.IO.File.Exists(cfp))
            {
                string txt = CommFun.TextFileRead(cfp);
                advline[] adlist = ((List<advline>)JsonArrConvert(txt)).ToArray();

                
                for (int i = 0; i < adlist.Length; i++)
                {
                    advline av = adlist[i];
                    string advpath = av.path;
                    string filename = advpath.Substring(advpath.LastIndexOf('/') + 1);
                    string extpath = System.IO.Path.GetExtension(filename);
                    // The folder part of the entry path, so 'res/a.png' keeps 'res/' and becomes
                    // 'res/' + hash + '.png'. Entries whose file is missing keep their original
                    // path.
                    string nums = advpath.Replace(filename, "");
                    advpath = ".\\skin\\" + filename;
                    if (System.IO.File.Exists(advpath))
                    {
                        string tmdmd5 = CommFun.GetMD5HashFromFile(advpath);
                        tmdmd5 = tmdmd5 + extpath;
                        string savepath = ".\\skin\\" + tmdmd5;
                        adlist[i].path = nums + tmdmd5;
                        
                        System.IO.File.Copy(advpath, savepath,true);
                    }
                }

                string content = Newtonsoft.Json.JsonConvert.SerializeObject(adlist);
                CommFun.TextFileWrite(".\\skin\\abv.txt",content);
                string advfile=".\\skin\\abv.txt";
                string md5name = CommFun.GetMD5HashFromFile(advfile);
                md5name = md5name + ".txt";
                System.IO.File.Copy(advfile, ".\\skin\\" + md5name,true);
            }
        }

        #region Convert
        /// <summary>
        /// Parses a JSON array into advline objects with Newtonsoft.Json; text that is not an array
        /// makes JArray.Parse throw.
        /// </summary>
        public static object JsonArrConvert(string jsonstr)
        {
            Newtonsoft.Json.Linq.JArray jarr = Newtonsoft.Json.Linq.JArray.Parse(jsonstr);
            List<advline> baseJson = jarr.ToObject<List<advline>>();
            return baseJson;
        }

        #endregion







        /// <summary>
        /// Pause direction texts from cevskin.txt, or null when the file is missing or the
        /// direction flag is not 1.
        /// </summary>
        private string[] DirectionName;
        /// <summary>
        /// "yes" or "no" flags set from evsystem.ini. autothrow ties capture to the welcome and
        /// evaluate buttons, workclockshow runs the evtimer scripts, and saveservicetime sends the
        /// elapsed service time with NETEV.
        /// </summary>
        public string autothrow;
        public string workclockshow;
        public string saveservicetime;
        /// <summary>
        /// Start of the current service period from CommFun.GetTimeStamp; 0 means none is running.
        /// </summary>
        private long ServiceStartTime;
        /// <summary>
        /// Returns the txt entries of direction_mul from cevskin.txt when its direction field is
        /// '1', otherwise null. The file is read as UTF-8.
        /// </summary>
        private string[] getDirectionTxt()
        {
            if (File.Exists("cevskin.txt"))
            {
                string mtd;
                mtd = CommFun.TextFileReadUTF8("cevskin.txt");
                string matt;
                matt = CommFun.getJsonRow(mtd, "direction");
                if (matt == "1")
                {
                    string[] directions;
                    directions = CommFun.getJsonArr(mtd, "direction_mul", "txt");
                    Console.WriteLine("数组长度：" + directions.Length);
                    return directions;
                }
            }
            return null;
        }




        /// <summary>
        /// Disposes the HTTP server, file dialog, capture helper and tray icon only when called
        /// with true; the false path does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.ApiIF.Dispose();
                this.openFileDialog1.Dispose();
                this.tScreen.Dispose();
                notifyIcon.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// Sends a plugin-built request. An empty URL returns a notice. A leading '#' is removed
        /// and skips the reachability check, although the ping is still sent and an unresolvable
        /// host throws. Non-POST methods use GET, and POST picks its sender by content type 'text',
        /// 'form' or anything else as JSON.
        /// </summary>
        public string apiSendHttp(string rurl, string json, string head, string meth)
        {
            string url = rurl;
            if (rurl == "")
            {
                return "发送参数为空，无需发送，或配置参数出错";
            }
            bool skiptest = false;
            if (url.Substring(0,1) == "#")
            {
                skiptest = true;
                url = rurl.Substring(1);
            }
            System.Uri u = null;
            try
            {
                u = new Uri(url);
            }
            catch (Exception)
            {
                Console.WriteLine("err url format");
                return "err url format";
            }
            CommFun.consoleFile("准备连接URL:" + url);
            string host = u.Host;
            Ping p = new Ping();
            PingReply pr;
            // A 1720 ms ping; without '#' an unreachable host makes the method return "".
            pr = p.Send(host, 1720);
            if (!skiptest)
            {
                if (pr.Status == IPStatus.Success)
                {
                    CommFun.consoleFile("服务器接通");
                }
                else
                {
                    CommFun.consoleFile("服务器未联通:" + host.ToString());
                    return "";
                }
            }
            else
            {
                CommFun.consoleFile("不要求连通检查，直接发送请求");
            }
            string sendstr = json;
            string res = string.Empty;
            if (meth != "POST")
            {
                CommFun.consoleFile("GET请求："+url);
                // localp non-zero sends every request through portWebSocketA on that port instead
                // of a direct HTTP call.
                if (this.localp == 0)
                {
                    res = HttpAJAX.RequestByGet(url);
                }
                else
                {
                    res = HttpAJAX.portWebSocketA(url, this.localp);
                }
            }
            else
            {
                if (head == "text")
                {
                    if (this.localp == 0)
                    {
                        res = HttpAJAX.RequestA(sendstr, url, meth);
                    }
                    else
                    {
                        res = HttpAJAX.portWebSocketA(url, sendstr, "text", this.localp);
                    }
                }
                else if (head == "form")
                {
                    if (this.localp == 0)
                    {
                        res = HttpAJAX.RequestC(sendstr, url, meth);
                    }
                    else
                    {
                        res = HttpAJAX.portWebSocketA(url, sendstr, "form", this.localp);
                    }
                }
                else
                {
                    if (localp == 0)
                    {
                        res = HttpAJAX.RequestB(sendstr, url, meth);
                    }
                    else
                    {
                        res = HttpAJAX.portWebSocketA(url, sendstr, "json", this.localp);
                    }
                }
            }
            CommFun.consoleFile("字串：" + sendstr);
            CommFun.consoleFile(res);
            return res;
        }

        /// <summary>
        /// Sends a plugin-chosen command: the serial button name to a serial device, otherwise the
        /// network command through the relay or over USB. Only failures write an API response.
        /// </summary>
        public void apiPublicCmd(string serialcmd, string netcmd)
        {
            TFT43 ser = (TFT43)App.Current.Properties["SerialEv"];
            if (ser != null && ser.isOnline())
            {
                ser.onBtnPress(serialcmd);
                return;
            }
            string DeviceId = CommFun.getRegEdit("WifiDevID");
            if (DeviceId != "")
            {
                string sendStr = netcmd;
                string stre = netKeyCmd(DeviceId, sendStr);
                if (stre != "OK")
                {
                    this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":2,\"text\":\"服务器未连接，无法发送指令，请稍候再试。\"}");
                }
                return;
            }
            if ((int)App.Current.Properties["EVCon"] == 1)
            {
                System.Net.Sockets.Socket KeySock = (System.Net.Sockets.Socket)App.Current.Properties["KeySock"];
                string sendStr = netcmd;
                byte[] bs = Encoding.ASCII.GetBytes(sendStr);
                App.Current.Properties["ScreenPause"] = true;
                Thread.Sleep(100);
                KeySock.Send(bs);
                Thread.Sleep(100);
                App.Current.Properties["ScreenPause"] = false;
            }
            else
            {
                this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":2,\"text\":\"设备尚未连接，无法发送指令，请稍候再试。\"}");
            }
        }

        /// <summary>
        /// API evaluate start. The relay is tried before USB, and a successful send writes no
        /// response.
        /// </summary>
        public void apiCommadEV()
        {
            TFT43 ser = (TFT43)App.Current.Properties["SerialEv"];
            if (ser != null && ser.isOnline())
            {
                ser.onBtnPress("ev");
                return;
            }

            string DeviceId = CommFun.getRegEdit("WifiDevID");
            if (DeviceId != "")
            {
                string stre = netKeyCmd(DeviceId, "NETEV");
                if (stre != "OK")
                {
                    this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":4,\"text\":\"服务器未连接，请检查。\"}");
                }
                return;
            }
            if ((int)App.Current.Properties["EVCon"] == 1)
            {
                System.Net.Sockets.Socket KeySock = (System.Net.Sockets.Socket)App.Current.Properties["KeySock"];
                string sendStr = "NETEV";
                byte[] bs = Encoding.ASCII.GetBytes(sendStr);
                App.Current.Properties["ScreenPause"] = true;
                Thread.Sleep(100);
                KeySock.Send(bs);
                Thread.Sleep(100);
                App.Current.Properties["ScreenPause"] = false;
            }
            else
            {
                this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":2,\"text\":\"设备尚未连接，无法发送指令，请稍候再试。\"}");
            }
        }
        /// <summary>
        /// Serial devices get 'es'. Relay mode is refused with a pointer to the other start
        /// command, and USB gets NETEB with no response on success.
        /// </summary>
        public void apiCommadEVB()
        {
            TFT43 ser = (TFT43)App.Current.Properties["SerialEv"];
            if (ser != null && ser.isOnline())
            {
                ser.onBtnPress("es");
                return;
            }

            string DeviceId = CommFun.getRegEdit("WifiDevID");
            if (DeviceId != "")
            {

                this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":4,\"text\":\"网络连接模式，请使用启动评价A。\"}");
                return;

            }
            if ((int)App.Current.Properties["EVCon"] == 1)
            {
                System.Net.Sockets.Socket KeySock = (System.Net.Sockets.Socket)App.Current.Properties["KeySock"];
                string sendStr = "NETEB";
                byte[] bs = Encoding.ASCII.GetBytes(sendStr);
                App.Current.Properties["ScreenPause"] = true;
                Thread.Sleep(100);
                KeySock.Send(bs);
                Thread.Sleep(100);
                App.Current.Properties["ScreenPause"] = false;
                return;

            }
            else
            {
                this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":2,\"text\":\"设备尚未连接，无法发送指令，请稍候再试。\"}");
            }
        }
        /// <summary>
        /// Same sends as apiCommadEVB, but a successful USB send writes a response with rst 'err'
        /// and code 0.
        /// </summary>
        public void apiCommadEU()
        {
            TFT43 ser = (TFT43)App.Current.Properties["SerialEv"];
            if (ser != null && ser.isOnline())
            {
                ser.onBtnPress("es");
                return;
            }

            string DeviceId = CommFun.getRegEdit("WifiDevID");
            if (DeviceId != "")
            {

                this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":4,\"text\":\"网络连接模式，请使用启动评价A。\"}");
                return;

            }
            if ((int)App.Current.Properties["EVCon"] == 1)
            {
                System.Net.Sockets.Socket KeySock = (System.Net.Sockets.Socket)App.Current.Properties["KeySock"];
                string sendStr = "NETEB";
                byte[] bs = Encoding.ASCII.GetBytes(sendStr);
                App.Current.Properties["ScreenPause"] = true;
                Thread.Sleep(100);
                KeySock.Send(bs);
                Thread.Sleep(100);
                App.Current.Properties["ScreenPause"] = false;
                this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":0,\"text\":\"发送指令成功。\"}");
                return;

            }
            else
            {
                this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":2,\"text\":\"设备尚未连接，无法发送指令，请稍候再试。\"}");
            }
        }

        /// <summary>
        /// Cancels an evaluation: serial 'uev' or USB NETEVR, with relay mode refused.
        /// </summary>
        public void apiCommadEVR()
        {
            TFT43 ser = (TFT43)App.Current.Properties["SerialEv"];
            if (ser != null && ser.isOnline())
            {
                ser.onBtnPress("uev");
                return;
            }

            string DeviceId = CommFun.getRegEdit("WifiDevID");
            if (DeviceId != "")
            {

                this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":4,\"text\":\"网络连接模式，请使用启动评价A。\"}");
                return;

            }
            if ((int)App.Current.Properties["EVCon"] == 1)
            {
                System.Net.Sockets.Socket KeySock = (System.Net.Sockets.Socket)App.Current.Properties["KeySock"];
                string sendStr = "NETEVR";
                byte[] bs = Encoding.ASCII.GetBytes(sendStr);
                App.Current.Properties["ScreenPause"] = true;
                Thread.Sleep(100);
                KeySock.Send(bs);
                Thread.Sleep(100);
                App.Current.Properties["ScreenPause"] = false;
                return;

            }
            else
            {
                this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":2,\"text\":\"设备尚未连接，无法发送指令，请稍候再试。\"}");
            }
        }
        /// <summary>
        /// Closes the evaluation after the given delay: 'NETEVC#' + delay over USB, 'uev' on
        /// serial, relay refused.
        /// </summary>
        public void apiCommadEVClose(string delay)
        {
            TFT43 ser = (TFT43)App.Current.Properties["SerialEv"];
            if (ser != null && ser.isOnline())
            {
                ser.onBtnPress("uev");
                return;
            }

            string DeviceId = CommFun.getRegEdit("WifiDevID");
            if (DeviceId != "")
            {

                this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":4,\"text\":\"网络连接模式，请使用启动评价A。\"}");
                return;

            }
            if ((int)App.Current.Properties["EVCon"] == 1)
            {
                System.Net.Sockets.Socket KeySock = (System.Net.Sockets.Socket)App.Current.Properties["KeySock"];
                string sendStr = "NETEVC#" + delay;
                byte[] bs = Encoding.ASCII.GetBytes(sendStr);
                App.Current.Properties["ScreenPause"] = true;
                Thread.Sleep(100);
                KeySock.Send(bs);
                Thread.Sleep(100);
                App.Current.Properties["ScreenPause"] = false;
                this.ApiIF.WriteRespone("{\"rst\":\"OK\",\"code\":0,\"text\":\"关闭指令发送成功。\"}");
                return;

            }
            else
            {
                this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":2,\"text\":\"设备尚未连接，无法发送指令，请稍候再试。\"}");
            }
        }

        /// <summary>
        /// Snapshot command NETSNP over USB. Serial devices get 'uev', and relay mode is refused.
        /// </summary>
        public void apiCommadSNP()
        {
            TFT43 ser = (TFT43)App.Current.Properties["SerialEv"];
            if (ser != null && ser.isOnline())
            {
                ser.onBtnPress("uev");
                return;
            }

            string DeviceId = CommFun.getRegEdit("WifiDevID");
            if (DeviceId != "")
            {

                this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":4,\"text\":\"网络连接模式，请使用启动评价A。\"}");
                return;

            }
            if ((int)App.Current.Properties["EVCon"] == 1)
            {
                System.Net.Sockets.Socket KeySock = (System.Net.Sockets.Socket)App.Current.Properties["KeySock"];
                string sendStr = "NETSNP";
                byte[] bs = Encoding.ASCII.GetBytes(sendStr);
                App.Current.Properties["ScreenPause"] = true;
                Thread.Sleep(100);
                KeySock.Send(bs);
                Thread.Sleep(100);
                App.Current.Properties["ScreenPause"] = false;
                return;

            }
            else
            {
                this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":2,\"text\":\"设备尚未连接，无法发送指令，请稍候再试。\"}");
            }
        }


        /// <summary>
        /// Sends 'NETEC#' + text over USB or 'es' to a serial device, without checking relay mode
        /// first.
        /// </summary>
        public void apiCommadEVC(string txt)
        {

            TFT43 ser = (TFT43)App.Current.Properties["SerialEv"];
            if (ser != null && ser.isOnline())
            {
                ser.onBtnPress("es");
                return;
            }

            if ((int)App.Current.Properties["EVCon"] == 1)
            {
                System.Net.Sockets.Socket KeySock = (System.Net.Sockets.Socket)App.Current.Properties["KeySock"];
                string sendStr = "NETEC#" + txt;
                byte[] bs = Encoding.ASCII.GetBytes(sendStr);
                App.Current.Properties["ScreenPause"] = true;
                Thread.Sleep(100);
                KeySock.Send(bs);
                Thread.Sleep(100);
                App.Current.Properties["ScreenPause"] = false;
                return;

            }
            else
            {
                this.ApiIF.WriteRespone("{\"rst\":\"err\",\"code\":2,\"text\":\"设备尚未连接，无法发送指令，请稍候再试。\"}");
            }
        }

        /// <summary>
        /// Variant for c2cObj that returns its status instead of writing an API response: 'OK'
        /// after the serial or USB send, otherwise the not-connected text.
        /// </summary>
        public string c2cCommadEVB()
        {
            TFT43 ser = (TFT43)App.Current.Properties["SerialEv"];
            if (ser != null && ser.isOnline())
            {
                ser.onBtnPress("es");
                return "OK";
            }

            if ((int)App.Current.Properties["EVCon"] == 1)
            {
                System.Net.Sockets.Socket KeySock = (System.Net.Sockets.Socket)App.Current.Properties["KeySock"];
                string sendStr = "NETEC";
                byte[] bs = Encoding.ASCII.GetBytes(sendStr);
                App.Current.Properties["ScreenPause"] = true;
                Thread.Sleep(100);
                KeySock.Send(bs);
                Thread.Sleep(100);
                App.Current.Properties["ScreenPause"] = false;
                return "OK";
            }
            else
            {
                return "设备尚未连接，无法发送指令，请稍候再试。";
            }
        }

        /// <summary>
        /// POSTs a wifigetst query carrying the device id and this PC's id to the server's
        /// GBNet.PHP. It returns the reply with double quotes removed, or "" when no Address is
        /// set.
        /// </summary>
        public string netModeStatu(string deviceid)
        {
            string baseurl = CommFun.getRegEdit("Address");
            if (baseurl == "") return "";
            string clientID = CommFun.getPCID();
            string jsonstr = "{\"DEV\":\"" + deviceid + "\",\"type\":\"wifigetst\",\"data\":\"" + clientID + "\"}";
            string url = baseurl + "/xb/android/GBNet.PHP";
            string retst;
            retst = HttpAJAX.RequestA(jsonstr, url, "POST");
            retst = retst.Replace("\"", "");
            return retst;
        }

        /// <summary>
        /// Same request with data 'clear' instead of the PC id.
        /// </summary>
        public string clearModeStatu(string deviceid)
        {
            string baseurl = CommFun.getRegEdit("Address");
            if (baseurl == "") return "";
            string clientID = CommFun.getPCID();
            string jsonstr = "{\"DEV\":\"" + deviceid + "\",\"type\":\"wifigetst\",\"data\":\"clear\"}";
            string url = baseurl + "/xb/android/GBNet.PHP";
            string retst;
            retst = HttpAJAX.RequestA(jsonstr, url, "POST");
            retst = retst.Replace("\"", "");
            return retst;

        }

        /// <summary>
        /// Relay transport. It POSTs a wificmd with the command to GBNet.PHP and returns the reply
        /// without quotes or newlines. Callers treat anything but 'OK' as failure, including the ""
        /// returned when no Address is set. cmdstr goes into a JSON string unescaped, so it must
        /// not contain quotes or backslashes.
        /// </summary>
        public string netKeyCmd(string deviceid, string cmdstr)
        {
            string baseurl = CommFun.getRegEdit("Address");
            baseurl = baseurl.Replace("\n", "");
            if (baseurl == "") return "";
            string jsonstr = "{\"DEV\":\"" + deviceid + "\",\"type\":\"wificmd\",\"data\":\"" + cmdstr + "\"}";
            string url = baseurl + "/xb/android/GBNet.PHP";
            string retst;
            retst = HttpAJAX.RequestA(jsonstr, url, "POST");
            retst = retst.Replace("\"", "");
            retst = retst.Replace("\n", "");
            return retst;
        }

        /// <summary>
        /// Module switches from ModLoad.ini, where true means the module is off. Each switch starts
        /// true and turns false when an uncommented line contains its name in any case. A missing
        /// file turns every module on. A file listing only 'ADB' and ';UDP' enables ADB and keeps
        /// UDP off.
        /// </summary>
        public class ModelMask
        {
            public bool CardScan = true;
            public bool HotKey = true;
            public bool ADB = true;
            public bool Serial = true;
            public bool UDP = true;
            public bool ScreenThrow = true;
            public bool WebPrx = true;


            /// <summary>
            /// Staged choices for the next start, written by saveNewMask: true writes the name
            /// uncommented, which the constructor reads back as the module enabled.
            /// </summary>
            public bool new_CardScan = true;
            public bool new_HotKey = true;
            public bool new_ADB = true;
            public bool new_Serial = true;
            public bool new_UDP = true;
            public bool new_ScreenThrow = true;
            public bool new_WebPrx = true;
            public ModelMask(string filename)
            {
                string txt = "";
                try
                {
                    txt = CommFun.TextFileRead(filename);
                }
                catch
                {
                    CardScan = false;
                    HotKey = false;
                    ADB = false;
                    Serial = false;
                    UDP = false;
                    ScreenThrow = false;
                    WebPrx = false;
                }
                // After a failed read txt is "", which splits into one empty row that is skipped,
                // so the all-false state stands.
                string[] rows = txt.Split('\n');
                foreach (var row in rows)
                {
                    if (row.Length < 1) continue;
                    string trow1;
                    trow1 = row.Substring(0, 1);
                    if (trow1 == ";") continue;
                    if (row.ToLower().Contains("cardscan"))
                    {
                        CardScan = false;
                    }
                    if (row.ToLower().Contains("hotkey"))
                    {
                        HotKey = false;
                    }
                    if (row.ToLower().Contains("adb"))
                    {
                        ADB = false;
                    }
                    if (row.ToLower().Contains("serial"))
                    {
                        Serial = false;
                    }
                    if (row.ToLower().Contains("udp"))
                    {
                        UDP = false;
                    }
                    if (row.ToLower().Contains("screenthrow"))
                    {
                        ScreenThrow = false;
                    }
                    if (row.ToLower().Contains("webproxy"))
                    {
                        WebPrx = false;
                    }
                }

            }
            /// <summary>
            /// Writes a header comment and one line per module, with a ';' prefix for each staged
            /// false. Returns the confirmation text, or a failure text when writing throws; the new
            /// values apply only at the next start.
            /// </summary>
            public string saveNewMask(string filename)
            {
                string retstr = ";本文件为CEVClient的功能模块控制文件\r\n\r\n";
                retstr = retstr + (new_CardScan ? "" : ";") + "CardScan\r\n";
                retstr = retstr + (new_HotKey ? "" : ";") + "HotKey\r\n";
                retstr = retstr + (new_ADB ? "" : ";") + "ADB\r\n";
                retstr = retstr + (new_Serial ? "" : ";") + "Serial\r\n";
                retstr = retstr + (new_UDP ? "" : ";") + "UDP\r\n";
                retstr = retstr + (new_ScreenThrow ? "" : ";") + "ScreenThrow\r\n";
                retstr = retstr + (new_WebPrx ? "" : ";") + "WebProxy\r\n";
                try
                {
                    CommFun.TextFileWrite(filename, retstr);
                    return "新设置已保存，下次启动应用生效";
                }
                catch
                {
                    return "写入失败";
                }

            }
        }
        /// <summary>
        /// Module switches loaded at startup; a false field means that module's startup branch
        /// runs.
        /// </summary>
        public ModelMask ModelShield;//设置

        /// <summary>
        /// Code and message pairs used by NetDataAnaly and TFTInfo.
        /// </summary>
        private string[] ERRMsgTable;

        /// <summary>
        /// Same three fields as the Win32 DEV_BROADCAST_HDR header that accompanies device-change
        /// notifications.
        /// </summary>
        private struct DEV_BROADCAST_HDR
        {
            public uint dbch_size;
            public uint dbch_devicetype;
            public uint dbch_reserved;
        }

        /// <summary>
        /// The fixed leading fields of a Win32 port broadcast structure, without its
        /// variable-length name.
        /// </summary>
        protected struct DEV_BROADCAST_PORT_Fixed
        {
            public uint dbcp_size;
            public uint dbcp_devicetype;
            public uint dbcp_reserved;
        }
    }
}
