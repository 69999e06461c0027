/*
 * Drives the client's login window: it switches between a connecting view that lists startup
 * messages and a credentials view, and turns a logon click into a command for whichever device
 * link is active. Button_Click_1 tries the serial device first, then a local user.ini when the
 * stored address is loopback, then the wired socket or the Wi-Fi device; the serial, wired and
 * Wi-Fi paths check the password with logonCheckPW against a per-worker MD5 file in the Documents
 * folder. MangerLogon holds the view state shared by the menu toggle, CreateInstance and the
 * Activated handler, and m_Instance keeps a single window until it closes. Exiting releases the
 * serial port, the proxy and the sockets before shutting the application down.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.IO;
using Microsoft.Win32;

namespace ClinetEV
{
    /// <summary>
    /// logon.xaml 的交互逻辑
    /// </summary>
    public partial class Window1 : Window
    {

        /// <summary>
        /// The window handed out by CreateInstance; the Closing and Closed handlers reset it to
        /// null, so the next call builds a fresh window.
        /// </summary>
        private static Window1 m_Instance;
        /// <summary>
        /// View state: 0 means the credentials view is still to be shown on activation, with
        /// auto-login; 1 means the connecting view is up; 2 means the credentials view has already
        /// been shown.
        /// </summary>
        int MangerLogon = 0;
        private List<Socket> LisenSockets = new List<Socket>();

        /// <summary>
        /// Socket given to the constructor; CloseClientSocket shuts it down and sets it to null
        /// when the application exits.
        /// </summary>
        private Socket KSK;
        /// <summary>
        /// Static so that CreateInstance can refresh it before reusing an existing window; used for
        /// logon replies, sign-out and exit clean-up.
        /// </summary>
        static MainWindow mwin;

        /// <summary>
        /// Menu toggle: from state 0 or 2 it shows the connecting view, and from 1 it returns to
        /// the credentials view, which also runs auto-login again through setLognType(0).
        /// </summary>
        private void MenuItem_Click_3(object sender, RoutedEventArgs e)
        {
            if (MangerLogon == 0)
            {
                setLognType(1);
                MangerLogon = 1;
            }
            else if (MangerLogon == 2)
            {
                setLognType(1);
                MangerLogon = 1;
            }
            else
            {
                setLognType(0);
                MangerLogon = 0;
            }


        }
         /// <summary>
         /// 0 shows the credential fields and reloads the auto-login checkbox from the registry; 1
         /// hides them and shows the message log and connecting indicator; any other value changes
         /// nothing.
         /// </summary>
         private void setLognType(int n)
        {
            if (n==0)// 图形界面
            {
                 string autolog = CommFun.getRegEdit("AUTOLOG");
                 if (autolog != "0")
                 {
                     autologbox.IsChecked = true;
                 }
                 else
                 {
                     autologbox.IsChecked = false;
                 }
                 MessageShowBlock.Visibility = System.Windows.Visibility.Hidden;
                 ConnectingLable.Visibility = System.Windows.Visibility.Hidden;
                 Connecting.Visibility = System.Windows.Visibility.Hidden;
                 UserNameLable.Visibility = System.Windows.Visibility.Visible;
                 UserNameInput.Visibility = System.Windows.Visibility.Visible;
                 userico.Visibility = System.Windows.Visibility.Visible;
                 LogonBtn.Visibility = System.Windows.Visibility.Visible;
                 PassInput.Visibility = System.Windows.Visibility.Visible;
                 PassLable.Visibility = System.Windows.Visibility.Visible;
                 autologbox.Visibility = System.Windows.Visibility.Visible;
                 // Because auto-login runs here, every switch to view 0 can submit stored
                 // credentials straight away.
                 actAutoLog();

            }
            else  if (n == 1)// 连接界面
            {
                UserNameLable.Visibility = System.Windows.Visibility.Hidden;
                UserNameInput.Visibility = System.Windows.Visibility.Hidden;
                userico.Visibility = System.Windows.Visibility.Hidden;
                LogonBtn.Visibility = System.Windows.Visibility.Hidden;
                PassInput.Visibility = System.Windows.Visibility.Hidden;
                PassLable.Visibility = System.Windows.Visibility.Hidden;
                autologbox.Visibility = System.Windows.Visibility.Hidden;
                MessageShowBlock.Visibility = System.Windows.Visibility.Visible;
                ConnectingLable.Visibility = System.Windows.Visibility.Visible;
                Connecting.Visibility = System.Windows.Visibility.Visible;
                
            }

        }
         /// <summary>
         /// Fills the fields from the registry and raises the logon button's Click, so auto-login
         /// follows the same Button_Click_1 path as a manual click. It does nothing when AUTOLOG is
         /// "0" or no worker number is stored; any other AUTOLOG value counts as enabled.
         /// </summary>
         private void actAutoLog()
        {
            string autolog = CommFun.getRegEdit("AUTOLOG");
            if (autolog != "0")
            {
                string m = CommFun.getRegEdit("mannum");
                string pwd = CommFun.getRegEdit("password");
                if (m != "")
                {
                    this.UserNameInput.Text = m;
                    this.PassInput.Password = pwd;
                    this.LogonBtn.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                }
            }
         }
        /// <summary>
        /// T picks the first view, so T = 0 can already attempt auto-login before the window is
        /// shown. The message list gets its seed entry here, which reShowInitMsgStr needs because
        /// it reads the last entry.
        /// </summary>
        public Window1(int T, Socket KS, MainWindow m)
        {
            InitializeComponent();
            mwin = m;
            setLognType(T);
            MessageList.Add("正在初始化...");
            VerTxt.Content = "版本:" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            this.KSK = KS;
           

        }
        /// <summary>
        /// Runs after a successful logon. A ticked box stores the worker number and password for
        /// actAutoLog, and AUTOLOG is written as "1" or "0" either way; unticking leaves the old
        /// credentials stored, but actAutoLog then skips them.
        /// </summary>
        private void saveAutoLogCheck(string num, string pas)
        {
            string autolog = "1";
            if (autologbox.IsChecked.Value)
            {
                CommFun.regEditSave(num, "mannum");
                CommFun.regEditSave(pas, "password");
            }
            else
            {
                autolog = "0";
            }
            CommFun.regEditSave(autolog, "AUTOLOG");
        }
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            
            string m = this.UserNameInput.Text;
            // 串口模式
            TFT43 SV = ((TFT43)System.Windows.Application.Current.Properties["SerialEv"]);
            if (SV != null)
            {
                if (SV.isOnline())
                {
                    if (!logonCheckPW(m, this.PassInput.Password))
                    {
                        MessageBox.Show("工号或密码错误，请核对。");
                        return;
                    }
                    // onLogon returns an empty string on success; any other text is an error, and
                    // it is shown as it is.
                    string ret = SV.onLogon(m);
                    if (ret != "")
                    {
                        MessageBox.Show(ret);
                        return;
                    }
                    else
                    {
                        saveAutoLogCheck(m, this.PassInput.Password);

                        return;
                    }
                }
            }

            string ip = CommFun.getRegEdit("Address");
            // Programming mode reads the worker from user.ini instead of asking a device and
            // passes an OKLOG# or ERRWKER string to mwin.NetDataAnaly. If user.ini does not exist,
            // the click does nothing.
            if (ip.Contains("127.0.0.1"))//编程模式
            {
                string manname = "";
                string mannum = "";
                string orgname = "";
                string mp = "";
                if (File.Exists("user.ini"))
                {
                    string user = CommFun.TextFileRead("user.ini");
                    string[] sArray = user.Split('\n');
                    foreach (string i in sArray)
                    {
                        // Spaces are removed from the whole line, so values lose their inner
                        // spaces too: "name = A B" yields "AB".
                        string user1 = i.Replace(" ", "");
                        user1 = user1.Replace("\r", "");
                        // orgname has to be tested before name, because "orgname" also contains
                        // "name" and would otherwise overwrite the worker name.
                        if (user1.Contains("orgname"))
                        {
                            orgname = user1.Split('=')[1].Trim();
                        }
                        else if (user1.Contains("name"))
                        {
                            manname = user1.Split('=')[1];
                        }
                        else if (user1.Contains("num"))
                        {
                            mannum = user1.Split('=')[1].Trim();
                        }
                        
                    }

                    if (mannum == m)
                    {
                        // Example: num=1024, name=AB and orgname=QA give "OKLOG#AB#1024#QA".
                        // URL-encoding stops a '#' or a non-ASCII character in a name from
                        // splitting or corrupting the '#'-separated fields.
                        mp = "OKLOG#" + System.Web.HttpUtility.UrlEncode(manname) + "#" + mannum + "#" + System.Web.HttpUtility.UrlEncode(orgname);
                    }
                    else
                    {
                        mp = "ERRWKER";
                    }
                    mwin.NetDataAnaly(mp);
                }
            }
            else if ((int)System.Windows.Application.Current.Properties["EVCon"] == 1)// 有线模式
            {
                if (logonCheckPW(this.UserNameInput.Text, this.PassInput.Password))
                {
                    Socket KeyReaderSocket = (Socket)System.Windows.Application.Current.Properties["KeySock"];
                    // Example: worker 1024 sends the 8 ASCII bytes "LOG#1024". Any character
                    // outside ASCII becomes '?'.
                    string ipstr = "LOG#" + m ;

                    byte[] ipstrbyte = Encoding.ASCII.GetBytes(ipstr);
                    // ScreenPause stays true from 100 ms before the send until 100 ms after it.
                    // These sleeps block the UI thread for about 200 ms.
                    System.Windows.Application.Current.Properties["ScreenPause"] = true;
                    Thread.Sleep(100);

                    KeyReaderSocket.Send(ipstrbyte);
                    Thread.Sleep(100);
                    System.Windows.Application.Current.Properties["ScreenPause"] = false;
                    saveAutoLogCheck(m, this.PassInput.Password);
                    return;

                }
                else
                {
                    MessageBox.Show("工号或密码错误，请核对。");
                    // A failed password check in wired mode, as in Wi-Fi mode, also calls
                    // SignOutEarseUser on the main window.
                    mwin.SignOutEarseUser();
                   
                }
            }
            else
            {
                // Wi-Fi mode needs a device id in the registry. netKeyCmd must answer "OK" for the
                // logon to count; any other reply is reported as the device not being connected.
                string WIFIDEV = CommFun.getRegEdit("WifiDevID");
                if (WIFIDEV == "")
                {
                    MessageBox.Show("设备尚未连接，无法登录，请稍候再试。");
                    return;
                }

                if (logonCheckPW(this.UserNameInput.Text, this.PassInput.Password))
                {

                    string logonstr = "LOG#" + m;
                    string ret = mwin.netKeyCmd(WIFIDEV, logonstr);
                    if (ret != "OK")
                    {
                        MessageBox.Show("设备尚未连接，无法登录，请稍候再试。");
                        return;
                    }
                    else
                    {

                        saveAutoLogCheck(m, this.PassInput.Password);
                        return;
                    }
                }
                else
                {
                    MessageBox.Show("工号或密码错误，请核对。");
                    mwin.SignOutEarseUser();

                }

            }


        }

        /// <summary>
        /// True when either pattern matches. The patterns are not anchored and the scheme is
        /// optional, so any text that contains a dotted, host-like token matches: "abc.de" and "see
        /// abc.de now" pass, while "localhost" fails.
        /// </summary>
        public  static bool CheckIsUrl(string url)
        {
            if (CheckIsUrlFormat(url))
                return true;
            else
                if (CheckIsUrlFormatHttps(url))
                    return true;
                else
                    return false;

        }
        private static string urlAddHttp(string url)
        {
            string uarr = "http://" + url;
            if (CheckIsUrl(uarr))
                return uarr;
            return "";
        }
         public static bool CheckIsUrlFormat(string strValue)
        {
            return CheckIsFormat("(http://)?([\\w-]+\\.)+[\\w-]+(/[\\w- ./?%&=]*)?", strValue);
        }
        public static bool CheckIsUrlFormatHttps(string strValue)
        {
            return CheckIsFormat("(https://)?([\\w-]+\\.)+[\\w-]+(/[\\w- ./?%&=]*)?", strValue);
        }
        public static bool CheckIsFormat(string strRegex, string strValue)
        {
            // Null, empty or whitespace-only input returns false without running the regex; every
            // call builds a new Regex.
            if (strValue != null && strValue.Trim() != "")
            {
                System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex(strRegex);
                if (re.IsMatch(strValue))
                    return true;
                else
                    return false;

            }
            else
                return false;
        }
        /// <summary> 
        /// 获取小写的MD5签名结果 
        /// </summary> 
        private string Md5Hash(string input)
        {
            System.Security.Cryptography.MD5CryptoServiceProvider md5Hasher = new System.Security.Cryptography.MD5CryptoServiceProvider();
            // Encoding.Default uses the system ANSI code page, so a non-ASCII password hashes to a
            // value that depends on that code page.
            byte[] data = md5Hasher.ComputeHash(Encoding.Default.GetBytes(input));
            StringBuilder sBuilder = new StringBuilder();
            for (int i = 0; i < data.Length; i++)
            {
                // Each of the 16 hash bytes becomes two lowercase hex digits, giving a
                // 32-character string.
                sBuilder.Append(data[i].ToString("x2"));
            }
            return sBuilder.ToString();
        }

       

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            
        }
        /// <summary>
        /// Creates the two-level subkey path under HKLM\SOFTWARE and then writes the value. Any
        /// exception, such as a lack of write access, is swallowed.
        /// </summary>
        private bool regEditSave(string str, string key)
        {
            try
            {
                RegistryKey HKLM = Registry.LocalMachine;
                RegistryKey HKLMSoftware = HKLM.OpenSubKey("SOFTWARE", true);
                HKLMSoftware.CreateSubKey("CYLARIA1").CreateSubKey("CEVClient");
                RegistryKey software = HKLM.OpenSubKey(@"SOFTWARE\CYLARIA1\CEVClient", true);
                software.SetValue(key, str);
            }
            catch
            {
               
            }
            return true;
            
        }
        /// <summary>
        /// Returns "" when the key or the value is missing: GetValue yields null, ToString then
        /// throws, and the catch keeps the default.
        /// </summary>
        private string getRegEdit(string Key)
        {
            
            string Rstr = "";
             
            RegistryKey HKLM = Registry.LocalMachine;
            
           
                
            try
            {
                
                RegistryKey software = HKLM.OpenSubKey(@"SOFTWARE\CYLARIA1\CEVClient");
                Rstr = software.GetValue(Key).ToString();
            }
            catch 
            {
                
            }
            
            return Rstr;
          
        }

        private void MenuItem_Click_1(object sender, RoutedEventArgs e)
        {
            
        }

        private void MenuItem_Click_2(object sender, RoutedEventArgs e)
        {
            // Closes the window that hosts this element rather than a fixed window.
            Window win = Window.GetWindow(this);
            win.Close();
        }
        /// <summary>
        /// Reuses the open login window when there is one and switches its view. n is also stored
        /// as MangerLogon, so n = 0 makes the next activation show the credentials view and attempt
        /// auto-login. KS only reaches a newly built window.
        /// </summary>
        public static Window1 CreateInstance(int n, ref Socket KS, MainWindow m)
        {
            mwin = m;
            if (m_Instance != null)
            {
                m_Instance.setLognType(n);
            }
            else
            {
                m_Instance = new Window1(n, KS, mwin); 
            }
            m_Instance.MangerLogon = n;
            return m_Instance;
        }
        private void LogOnBox_Closed(object sender, EventArgs e)
        {

            // Clearing the instance on close forces CreateInstance to build a new window next
            // time.
            m_Instance = null;
        }



        /// <summary>
        /// The first activation in state 0 shows the credentials view, which also triggers
        /// auto-login.
        /// </summary>
        private void LogOnBox_Activated(object sender, EventArgs e)
        {
            if (MangerLogon == 0)
            {
                setLognType(0);
                MangerLogon = 2;//2：图形界面已显示，再次激活时不再自动登录
            }
            
        }
        private List<string> MessageList = new List<string>();
        /// <summary>
        /// Appends a startup line to the connecting view's log, skipping a repeat of the last line
        /// and keeping at most 7 lines: adding an eighth removes the oldest.
        /// </summary>
        public void  reShowInitMsgStr(string str)
        {
            // Last() does not throw because the constructor adds the first entry.
            if (MessageList.Last() != str)
            {
                MessageList.Add(str);
                if (MessageList.Count >= 8)
                {
                    MessageList.RemoveAt(0);
                }
                string tstr = "";
                foreach (string i in MessageList)
                {
                    tstr += i + "\n";
                }
                
                // WPF throws when this control is touched from a thread other than the UI thread;
                // such errors are only written to the console.
                try
                {
                    MessageShowBlock.Text = tstr;
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine("显示错误：" + ex.Message);
                }
            }

           
            
        }


        /// <summary>
        /// Also clears the instance during Closing, so a CreateInstance call made while the window
        /// is closing builds a new one.
        /// </summary>
        private void LogOnBox_Closing(object sender, CancelEventArgs e)
        {
            m_Instance = null;
        }

        private void LogOnBox_ContentRendered(object sender, EventArgs e)
        {
            // Puts the cursor in the worker number field once the window has been drawn.
            UserNameInput.Focus();
           
        }

        private void imgExit_MouseEnter(object sender, MouseEventArgs e)
        {
            BitmapImage logo = new BitmapImage();
            logo.BeginInit();
            // The relative URIs resolve against the application's base address, so the IMG folder
            // has to be present there.
            logo.UriSource = new Uri("./IMG/exit1.png", UriKind.Relative);
            logo.EndInit();
            imgExit.Source = logo;
        }

        private void imgExit_MouseLeave(object sender, MouseEventArgs e)
        {
            BitmapImage logo = new BitmapImage();
            logo.BeginInit();
            logo.UriSource = new Uri("./IMG/exit.png", UriKind.Relative);
            logo.EndInit();
            imgExit.Source = logo;
        }
         

        private void imgConfig_MouseEnter(object sender, MouseEventArgs e)
        {
            BitmapImage logo = new BitmapImage();
            logo.BeginInit();
            logo.UriSource = new Uri("./IMG/config1.png", UriKind.Relative);
            logo.EndInit();
            imgConfig.Source = logo;
        }

        private void imgConfig_MouseLeave(object sender, MouseEventArgs e)
        {
            BitmapImage logo = new BitmapImage();
            logo.BeginInit();
            logo.UriSource = new Uri("./IMG/config.png", UriKind.Relative);
            logo.EndInit();
            imgConfig.Source = logo;
        }

        private void EnterConfig_MouseEnter(object sender, MouseEventArgs e)
        {
            // Full opacity on hover, and 0.7 when the pointer leaves.
            EnterConfig.Opacity = 1;
        }

        private void EnterConfig_MouseLeave(object sender, MouseEventArgs e)
        {
            EnterConfig.Opacity = 0.7;
        }

        private void imgExit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The script runs before the confirmation, so it also runs when the user then answers
            // No.
            if (File.Exists(".\\evtimer\\stoptim.vbs"))
            {
                CommFun.Execute(".\\evtimer\\stoptim.vbs", 1000);
            }

            MessageBoxResult r = System.Windows.MessageBox.Show("您确定要关闭应用程序吗", "退出确认", MessageBoxButton.YesNo);
            if (r == MessageBoxResult.No)
            {
                return;
            }
            // Clean-up order: serial port, proxy, both sockets, and then Shutdown.
            TFT43 SV = ((TFT43)System.Windows.Application.Current.Properties["SerialEv"]);
            if (SV != null)
            {
                SV.Dispose();//释放串口
            }
            // The proxy is stopped here only when WebPrx is false.
            if (!mwin.ModelShield.WebPrx)
            {
                if (mwin.prx != null)
                {
                    mwin.prx.Stop();
                }
            }

            this.CloseClientSocket();
            
            System.Windows.Application.Current.Shutdown();
        }

        private void Grid_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws if the left button is no longer pressed; the empty catch ignores
                // this.
                DragMove();
            }
            catch
            { 

            }
        }

        private void imgConfig_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Both settings dialogs are modal, so the login window waits until they close.
            SetupA SU = new SetupA(mwin);
            SU.ShowDialog();
        }

        private void EnterConfig_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ReSetPW SU = new ReSetPW();
            SU.ShowDialog();
        }

        /// <summary>
        /// Closes each non-null socket in the list, then forces a full garbage collection and waits
        /// for finalizers.
        /// </summary>
        public void CloseAllSockets()
        {
            foreach (Socket i in LisenSockets)
            {
                if (i != null)
                    i.Close();
            }

            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
        /// <summary>
        /// Every Shutdown and Close has its own try, so a socket that is already closed or was
        /// never connected is still closed. Both this window's socket and the shared KeySock are
        /// released and the property is cleared; the thread then waits 1 s under a wait cursor.
        /// </summary>
        private void CloseClientSocket()
        {
            this.Cursor = Cursors.Wait;
            try
            {
                this.KSK.Shutdown(System.Net.Sockets.SocketShutdown.Both);
                
            }
            catch
            {
                
            }
            try
            {
                this.KSK.Close();
            }
            catch
            {


            }
            this.KSK = null;
            Socket KS = (Socket)Application.Current.Properties["KeySock"];
            try
            {
                KS.Shutdown(System.Net.Sockets.SocketShutdown.Both);

            }
            catch
            {

            }

            try
            {
                KS.Close();

            }
            catch
            {

            }
           
            KS = null;
            Application.Current.Properties["KeySock"] = null;
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Thread.Sleep(1000);
        }

        private bool logonCheckPW(string worker , string pw)
        {
            // GetInvalidFileNameChars includes path separators, so an id such as "..\x" is
            // rejected and the lookup stays a single file name in the Documents folder.
            if (worker.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                return false;
            }
            string userdoc = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // Example: worker 1024 is checked against <Documents>\1024.txt, which holds the
            // 32-character MD5 hex of the password.
            string filename = userdoc + "\\" + worker + ".txt";
            if (File.Exists(filename))
            {
                string data = System.IO.File.ReadAllText(filename);
                // All whitespace is removed, so a trailing newline in the file does not break the
                // comparison.
                data = data.Replace("\n", "").Replace(" ", "").Replace("\t", "").Replace("\r", "");
                if (CommFun.Md5Hash(pw) == data)
                {
                    return true;
                }
                else
                {
                    // An empty file accepts only an empty password.
                    if ((data == "") && (pw == ""))
                    {
                        return true;
                    }
                    return false;
                }
            }
            else
            {
                // With no file, the default password 123456 is accepted.
                if (pw == "123456")
                {
                    return true;
                }
                return false;
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Enter in the worker field moves to the password box; Enter in the password box
            // raises the logon button's Click, the same path as a mouse click.
            if (e.Key == Key.Enter)
            { // Call Enter to move focus.
                TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next);
                UIElement elementWithFocus = Keyboard.FocusedElement as UIElement;
                if (UserNameInput.IsFocused)
                {
                    PassInput.Focus();
                }
                else if (PassInput.IsFocused)
                {
                    LogonBtn.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    
                   

                }

                // Mark the event as handled so the KeyDown event doesn't get raised again
                // by the element we just sent focus to.
                e.Handled = true;
            }
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Each toggle saves only the AUTOLOG flag. The worker number and password are stored later
        /// by saveAutoLogCheck after a successful logon.
        /// </summary>
        private void autologbox_Click(object sender, RoutedEventArgs e)
        {
            string autolog = "1";
            if (autologbox.IsChecked.Value)
            {
               
            }
            else
            {
                autolog = "0";
            }
            CommFun.regEditSave(autolog, "AUTOLOG");
        }
    }
}
