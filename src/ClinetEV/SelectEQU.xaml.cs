/*
 * Window for picking the device to connect to: it lists devices from the Eqlist application
 * property and this machine's addresses, broadcasts the chosen device id over UDP, then polls
 * until a connection appears. UseEquBtn_Click sends the broadcast and starts a 3200 ms timer.
 * showProgress posts each tick to the UI thread, where onTimerDo checks EVCon and the KeySock
 * socket and, on success, saves the id and name to the registry. The atimer field doubles as the
 * in-progress flag, so a new attempt is refused while it is non-null. The remaining handlers show
 * or hide the system menu, drag the window and highlight the hot-key image.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using System.Timers;

namespace ClinetEV
{
    public class EquView{
        public string Name;
        public string ID;
    }
    /// <summary>
    /// SelectEQU.xaml 的交互逻辑
    /// </summary>
    public partial class SelectEQU : System.Windows.Window, IDisposable
    {
        /// <summary>
        /// Must run on the UI thread, since timer ticks are handled on the context captured here.
        /// List items are anonymous objects whose Name, ID and IPSTR properties are read back by
        /// reflection in UseEquBtn_Click, so those names must stay in step.
        /// </summary>
        public SelectEQU()
        {
            InitializeComponent();
            sequlist sl=(sequlist)Application.Current.Properties["Eqlist"];
            ThreadSynContext =SynchronizationContext.Current;
            CurEquName.Content= CommFun.getRegEdit("DeviceName");
            CurEquID.Content = CommFun.getRegEdit("DeviceID");
            foreach (equdata ed in sl.data)
            {
                 EquListView.Items.Add(new{Name=ed.name,ID=ed.id});
            }
            

            String host = Dns.GetHostName();
            IPHostEntry ipE =System.Net.Dns.GetHostByName(host);
            foreach (IPAddress HostIpAdd in ipE.AddressList)
            {
               IPListView.Items.Add(new{IPSTR=HostIpAdd.ToString()});
            }

        }




        SynchronizationContext ThreadSynContext=null;
        System.Timers.Timer atimer;
        string CurID = null;
        string CurName = null;

        /// <summary>
        /// Keeps the listener loop in Received running.
        /// </summary>
        private bool connecting = true;
        /// <summary>
        /// Ticks counted without a connection; at 10 the attempt times out.
        /// </summary>
        int ProgressCount=0;


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the timer is owned here; it is disposed and cleared.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && atimer != null)
            {
                atimer.Dispose();
                atimer = null;
            }

        }


        string StrPad(string s,int n)
       {
           return s;
       
       }

        /// <summary>
        /// Forgets the current device: closes the KeySock socket, ignoring a missing one, and
        /// clears the saved id and name.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {

            try
            {

                ((Socket)Application.Current.Properties["KeySock"]).Close();
            }
            catch
            { 
            
            }

            CommFun.regEditSave("", "DeviceID");
            CommFun.regEditSave("", "DeviceName");
            CurEquName.Content = "";
            CurEquID.Content = "";

        }




      

        /// <summary>
        /// Listens for UDP datagrams on port 9274 on a pool thread. ReceiveFrom blocks, so
        /// connecting is rechecked only after each datagram arrives.
        /// </summary>
        public  void Received()
        {
            ThreadPool.QueueUserWorkItem(x =>
            {
                Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                IPEndPoint point = new IPEndPoint(IPAddress.Any, 9274);
                socket.Bind(point);
                EndPoint remote = point;

                Console.WriteLine("接听开启...");
                while (connecting)
                {
                    byte[] buffer = new byte[1024];
                    int length = socket.ReceiveFrom(buffer, ref remote);

                    string message = Encoding.ASCII.GetString(buffer, 0, length);
                }
                Console.WriteLine("接听关闭...");
                socket.Close();

            });
        }

        /// <summary>
        /// Broadcasts once from every address of this host, so the device can be reached whichever
        /// network it is on.
        /// </summary>
        public void Send(string content)
        {

             String host = Dns.GetHostName();
            IPHostEntry ipE =System.Net.Dns.GetHostByName(host);
            foreach (IPAddress HostIpAdd in ipE.AddressList)
            {
                SendIP(content, HostIpAdd);
            }
        
        
        }



         public void SendIP(string content,IPAddress IP)
        {
            Socket s = null;
            try
            {
                s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                IPEndPoint p = new IPEndPoint(IP, 0);
                s.Bind(p);

                IPEndPoint point = new IPEndPoint(IPAddress.Parse("255.255.255.255"), 9285);
                byte[] buffer = Encoding.ASCII.GetBytes(content+"#"+IP);
                s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
                s.SendTo(buffer, point);
                s.Close();
            }
            catch
            { 
                if (s != null) s.Close();
            }
        }




        /// <summary>
        /// With EVCon at 1, the user must confirm before the current socket is closed. A new
        /// attempt starts only with a device selected and no timer running. It broadcasts from the
        /// chosen address, or from all addresses when none is chosen.
        /// </summary>
        private void UseEquBtn_Click(object sender, RoutedEventArgs e)
        {
            Object ev = EquListView.SelectedItem;


            int c0=(int)Application.Current.Properties["EVCon"];

            if (c0 == 1)
            {
                //当前有连接
                MessageBoxResult mr = MessageBox.Show("已连接了评价器，是否断开当前连接，然后使用新的连接？", "用户确认", MessageBoxButton.YesNo);
                if (mr == MessageBoxResult.No) return;
                DependencyObject p = this.Parent;
                //断开当前连接，计时器等到新设备连上才算成功
                try
                {
                    ((Socket)Application.Current.Properties["KeySock"]).Close();
                }
                catch
                {
                }
            
            }



            if (ev != null)
            {
                if (atimer == null)
                {
                    ConnectProgress.Content = "连接中";
                    CurID = ev.GetType().GetProperty("ID").GetValue(ev, null).ToString();
                    CurName = ev.GetType().GetProperty("Name").GetValue(ev, null).ToString();
                   
                    Object ip = IPListView.SelectedItem;
                    if (ip == null)
                    {
                        Send(CurID);
                    }
                    else
                    {
                        string IV=ip.GetType().GetProperty("IPSTR").GetValue(ip, null).ToString();
                        SendIP(CurID,IPAddress.Parse(IV));
                    
                    
                    }


                    // Ticks every 3200 ms until onTimerDo stops it.
                    ProgressCount = 0;
                    atimer = new System.Timers.Timer(3200);

                    atimer.Elapsed += new ElapsedEventHandler(showProgress);
                    atimer.AutoReset = true;
                    atimer.Enabled = true;
                }
                else
                {
                    MessageBox.Show("正在连接，请等待连接完成");
                }
            }
            else 
            {
                MessageBox.Show("请先选择一个设备"); 
            }
        }


        /// <summary>
        /// Elapsed runs on a pool thread, so the work is posted to the UI context, where controls
        /// may be changed.
        /// </summary>
        public void showProgress(object source, ElapsedEventArgs e)
        {
            ThreadSynContext.Post(new SendOrPostCallback(onTimerDo), null);
 
        }


        /// <summary>
        /// Success needs EVCon at 1 and a KeySock socket; the timer is then stopped and cleared,
        /// and the device saved. Otherwise one '&gt;' is added per tick. The 11th failing tick,
        /// with ProgressCount at 10, gives up about 35 s (11 x 3.2 s) after the click.
        /// </summary>
        void onTimerDo(Object state)
        {
           
            Socket cs = (Socket)Application.Current.Properties["KeySock"];
            

            int c0 = (int)Application.Current.Properties["EVCon"];
            if (c0 == 1 && cs!=null)
            {
                atimer.Stop();
                atimer = null;

               IPEndPoint ipE = (IPEndPoint)(cs.LocalEndPoint);
               IPAddress ip=ipE.Address;


               string strip=ip.ToString();
              //连接成功
              MessageBox.Show("连接成功");
              ConnectProgress.Content = "";
              CommFun.regEditSave(CurID, "DeviceID");
              CommFun.regEditSave(CurName, "DeviceName");
              CurEquName.Content = CurName;
              CurEquID.Content = CurID;
              
            }
            else
            {
                if (ProgressCount >= 10)
                {
                    
                    atimer.Stop();
                    atimer = null;
                    ConnectProgress.Content = "";
                    MessageBoxResult mr = MessageBox.Show("连接超时，请确保评价器开机且正确连入网络,如果您的PC拥有多个网段，您可以在本机网段列表中选择有效网段后再试");
                }
                else
                {
                    ConnectProgress.Content += ">";
                    ProgressCount++;
                }
                
            }
 
        }
        
        
        /// <summary>
        /// Writes a string value under a subkey of HKEY_LOCAL_MACHINE\SOFTWARE, creating it as
        /// needed. Errors such as missing rights are swallowed, and the result is always true.
        /// </summary>
        private bool regEditSave(string str,string key)
        {
            try
            {

                Microsoft.Win32.RegistryKey local = Microsoft.Win32.Registry.LocalMachine;
                Microsoft.Win32.RegistryKey runs
                    = local.OpenSubKey("SOFTWARE", true);
                runs.CreateSubKey("CYLARIA1").CreateSubKey("CEVClient");
                Microsoft.Win32.RegistryKey key2
                    = local.OpenSubKey("SOFTWARE\\CYLARIA1\\CEVClient", true);
                key2.SetValue(key, str);
            }
            catch
            { 
            
            
            }
            return true;
        }


        /// <summary>
        /// Returns the stored value, or an empty string when the key or value is missing.
        /// </summary>
        private string getRegEdit(String Key)
        {
            string str = "";
            Microsoft.Win32.RegistryKey local = Microsoft.Win32.Registry.LocalMachine;
            try
            {

                Microsoft.Win32.RegistryKey key2
                    = local.OpenSubKey("SOFTWARE\\CYLARIA1\\CEVClient");
                object test = key2.GetValue(Key);
                str = test.ToString();

            }
            catch
            {

            }
            return str;
        }
        /// <summary>
        /// Deletes the value and always returns an empty string; a failure is reported only by a
        /// message box.
        /// </summary>
        private string delRegValue(String Key)
        {
            string str = "";
            Microsoft.Win32.RegistryKey local = Microsoft.Win32.Registry.LocalMachine;
            try
            {

                Microsoft.Win32.RegistryKey key2
                    = local.OpenSubKey("SOFTWARE\\CYLARIA1\\CEVClient", true);
                key2.DeleteValue(Key);

            }
            catch
            {
                MessageBox.Show("删除失败");
            }
            return str;
        }








        private void EquListView_Copy_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// The system menu appears on hover over, or a click on, the close area, and hides when the
        /// pointer leaves the menu.
        /// </summary>
        private void CloswWin_MouseEnter(object sender, MouseEventArgs e)
        {
            sysmenu.Visibility = Visibility.Visible;
        }

        private void sysmenu_MouseLeave(object sender, MouseEventArgs e)
        {
            sysmenu.Visibility = Visibility.Hidden;
        }

        private void CloswWin_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            sysmenu.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// DragMove throws unless the left button is down, so that exception is ignored.
        /// </summary>
        private void SelectEqu_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            sysmenu.Visibility = Visibility.Hidden;

            try
            {
                this.DragMove();
            }
            catch
            { 
            
            }

        }

        private void MenuItem_Click_1(object sender, RoutedEventArgs e)
        {
            // Closes whatever window hosts this one.
            Window win = Window.GetWindow(this);
            win.Close();
        }

        private void MenuItem_Click_2(object sender, RoutedEventArgs e)
        {
        }

        private void Grid_MouseEnter_1(object sender, MouseEventArgs e)
        {
            
        }

        /// <summary>
        /// The hot-key image is fully opaque under the pointer and 0.7 otherwise.
        /// </summary>
        private void Image_MouseEnter_1(object sender, MouseEventArgs e)
        {
            hotkeyimg.Opacity = 1.0;
        }

        private void hotkeyimg_MouseLeave(object sender, MouseEventArgs e)
        {
            hotkeyimg.Opacity = 0.7;
        }

        private void hotkeyimg_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            HotKeyConfig();
        }


        private void HotKeyConfig()
        {
        }

        private void MenuItem_Click_3(object sender, RoutedEventArgs e)
        {
            HotKeyConfig();
        }

        private void MenuItem_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {

        }
    }
    }
