/*
 * Keeps one TCP link from this client to a relay server and routes traffic between that server,
 * the main window and a local socket held in application properties. GateLive is the periodic
 * check: it decides from the serial device state, the registry and the EVCon flag whether a link
 * should exist. It sends a newline heartbeat, drops the link after a failed send or 60000 stamp
 * units of silence, and reconnects through Connect and Gate_Connect. Gate_Connect binds a socket
 * per local address, pings the server, connects, starts a receive thread, posts a CON event and
 * sends a JSON login line. onNetMessage, run on the captured SynchronizationContext, handles STR,
 * CON and CLS events. The client field is the shared state: useSocket claims it, and onNetMessage,
 * Close, Gate_Close and GateLive release it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Net.Sockets ;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.IO;
using System.Windows.Interop;

using System.Timers;
using Newtonsoft.Json.Linq;

namespace ClinetEV
{
    class proxyNet
    {
         
        /// <summary>
        /// Captured at construction and used to post NetMessage events back to that thread; if the
        /// object is built on a thread without a context it is null, and posting through it fails.
        /// </summary>
        SynchronizationContext ThreadSynContext;
        /// <summary>
        /// Target of every command dispatch in onNetMessage; the parameterless constructor leaves
        /// it null, so those paths need the window constructor.
        /// </summary>
        MainWindow mwin = null;


        /// <summary>
        /// Claims the shared client slot. The first socket offered is stored and accepted, and the
        /// same socket offered again is accepted. Any other socket is refused until the slot is set
        /// back to null by the CLS branch of onNetMessage, Close, Gate_Close or GateLive.
        /// </summary>
        public bool useSocket(Socket cs)
        {
            if (client == null)
            {
                client = cs;
                return true;
            }
            else
            {
                if (client == cs) return true;
                else return false;
            }
        }
        
        /// <summary>
        /// The one socket treated as the live server link; every cloud send goes through it, and
        /// null means not connected.
        /// </summary>
        Socket client = null;


        /// <summary>
        /// Relay settings: address, port, the MGN login value and the SN device id. Connect()
        /// rebuilds them when any of the first three is null, and GateLive treats all three
        /// non-null as ready to reconnect.
        /// </summary>
        string Gate_IP = null;
        string Gate_MGN = null;
        string Gate_Port = null;   
        string Gate_Dev = null;
        /// <summary>
        /// Stamp of the last connect or received message, from CommFun.getNowTimeStamp; GateLive
        /// drops the link when the gap exceeds 60000.
        /// </summary>
        long LastLiveStamp = 0;

        /// <summary>
        /// Create on the thread that should receive the posted events, normally the UI thread.
        /// </summary>
        public proxyNet(MainWindow win)
        {
            mwin = win;
            ThreadSynContext = SynchronizationContext.Current;  
        }


        public proxyNet()
         {
             ThreadSynContext = SynchronizationContext.Current;  
     

         }

   
        /// <summary>
        /// Expects '#'-separated fields with the command in the second one, so input without a '#'
        /// throws on garr[1]. Only DAT acts: 'x#DAT#payload' sends 'payload' to the cloud, and any
        /// fields after the third are dropped. The result is always an empty string.
        /// </summary>
        public String dataAnalysis(String dat)
        {
                String[] garr = dat.Split('#');
                String table = garr[1];
                switch (table)
                {
                    case "CON":break;
                    case "DAT":
                        if (garr.Length < 3) break;

                        sendToCloud(garr[2]);   
                        break;
                    case "CLOSE":break;
                }


                return "";
        }


        /// <summary>
        /// Writes the string as UTF-8 to the socket under the KeySock application property. A
        /// missing socket sends nothing and send errors are swallowed, so callers get no failure
        /// signal.
        /// </summary>
        private void SendToUsb(string str)
        {
            try
            {
                Socket usbclient=(Socket)Application.Current.Properties["KeySock"];


                if( usbclient!=null)
                {
                  byte[] bs = System.Text.Encoding.UTF8.GetBytes(str);
                   usbclient.Send(bs);
                }
                else
                {
                
                }
            }
            catch
            { 
            
            } 
        }





        #region "公共校验"

        /// <summary>
        /// A link is wanted when the serial device is online (which also allows deriving settings),
        /// when a WifiDevID is stored, or when EVCon is 1; otherwise any open link is closed. Any
        /// exception, including a missing EVCon property breaking the int cast, is swallowed so a
        /// later call tries again.
        /// </summary>
        public void GateLive()
        {
            
            Console.WriteLine("本地服务器心跳");
            
            bool needConnect = false;
            bool needReLog = false;
            try
            {
                TFT43 serev = (TFT43)Application.Current.Properties["SerialEv"];

                if (serev != null && serev.isOnline())
                {
                    needConnect = true;
                    needReLog = true;
                }
                else
                {
                    string wifiDevId = CommFun.getRegEdit("WifiDevID");
                    if (wifiDevId == "")
                    {
                        if ((int)Application.Current.Properties["EVCon"] == 1)
                            needConnect = true;
                    }
                    else
                    {
                        needConnect = true;
                    }
                }
              
                  
                
                if (needConnect)
              {
                  if (client != null)
                  {

                      Console.WriteLine("向服务器发送心跳");
                      // A bare newline is the heartbeat. A failed send means the socket is dead,
                      // so it is closed and released, and a later call takes the reconnect branch.
                      if (!sendToCloud("\n"))
                      {
                          try
                          {
                              client.Close();
                          }
                          catch
                          {

                              CommFun.consoleFile("连接未建立(161)" + Gate_IP);
                              Console.WriteLine("连接未建立(161)" + Gate_IP);
                          }
                          client = null;

                      }
                      else
                      {
                          //超时检查
                          if (CommFun.getNowTimeStamp() - LastLiveStamp > 60000)
                          {
                              // The send worked, but nothing has refreshed LastLiveStamp for over
                              // 60000, so the link is treated as stale and dropped; reconnecting
                              // waits for a later call that finds client null.
                              Console.WriteLine("超时关闭，等待下次重连");
                              client.Close();
                              client = null;
                          }
                      }

                  }
                  else
                  {

                      Console.WriteLine("本地服务器重试登录");
                      // With stored settings the reconnect goes ahead directly. Without them,
                      // Connect() can only derive settings when the serial device is online, which
                      // is what needReLog records.
                      if (Gate_IP != null && Gate_Port != null && Gate_MGN != null )
                      {
                          Console.WriteLine("执行登录" + Gate_IP.ToString() + ":" + Gate_Port);
                          Connect();

                      }
                      else
                      {
                              

                          if (needReLog)
                          {


                              Connect();
                          
                          }

                      
                      }
                  }


              }
              else
              {
                  Gate_Close();
              }

            }
            catch
            { 
            
                
            
            }

        }


        /// <summary>
        /// Stores new relay settings, then connects, or re-sends only the login line when a link is
        /// already open. For one fixed address it returns false without storing anything.
        /// </summary>
        public bool Connect(string IP, string port, string logstr, string ID)
        {


            if (IP == "203.0.113.10")
            {
                return false;
            }

            Gate_IP = IP;
            Gate_Port = port;
            Gate_MGN = logstr;
            Gate_Dev = ID;


            if (client == null)
                return Gate_Connect(IP, port, logstr);

            else
            {
                string logincodeStr = "{\"type\":\"login\",\"token\":\"\",\"SN\":\"" + Gate_Dev + "\",\"MGN\":\"" + Gate_MGN + "\"}\n";
                Console.WriteLine("重新登录：" + logincodeStr);
                return sendToCloud(logincodeStr);


            }
            
        }


        /// <summary>
        /// Reconnects from the stored settings, read into locals first. When any is missing and the
        /// serial device is online, they are rebuilt from the registry Address value, a fixed port
        /// and MGN, and the device's id. When the device is offline it only sends VNET#303 over an
        /// existing link, which returns false without one.
        /// </summary>
        private bool Connect()
        {
            

            
            string Gate_IP = this.Gate_IP;
            string Gate_Port = this.Gate_Port;
            string Gate_MGN=this.Gate_MGN;
           


            if (Gate_IP == null || Gate_Port == null || Gate_MGN == null  )
            {
                TFT43 serev = (TFT43)Application.Current.Properties["SerialEv"];

                if (serev != null && serev.isOnline())
                {

                    string Address = CommFun.getRegEdit("Address");
                    if (Address == "")
                    {

                    }

                    else
                    {
                        
                        if (Address.ToLower().Contains("cylaria.cn"))
                            Address = "203.0.113.10";
                        else
                            Address = Address.ToLower().Replace("http://", "").Replace("https://", "");


                        this.Gate_IP = Address.Split(':')[0];
                        
                    }
                    this.Gate_Port = "8282";
                    this.Gate_MGN = "00001X1";
                    Gate_Dev = serev.deviceId;
                    // The locals are refreshed so the checks below see the new values rather than
                    // the nulls read at the start.
                    Gate_IP = this.Gate_IP;
                    Gate_Port = this.Gate_Port;
                    Gate_MGN = this.Gate_MGN;
                    CommFun.consoleFile("网络信息生成："+Gate_IP+" "+Gate_Port);
                }
                else return sendToCloud("VNET#303");
            }

            if (Gate_IP == null || Gate_Port == null || Gate_MGN == null)
                return false;



            //是否已经登录连接
            if (client == null)
            {
                Console.WriteLine("没有原有连接");
                // No socket yet, so a full connect is needed, which also sends the login line.
                return Gate_Connect(Gate_IP, Gate_Port, Gate_MGN);

            }
            else
            {
                // An existing socket only needs the login line re-sent.
                Console.WriteLine("有原有连接");
                string logincodeStr = "{\"type\":\"login\",\"token\":\"\",\"SN\":\"" + Gate_Dev + "\",\"MGN\":\"" + Gate_MGN + "\"}\n";
                Console.WriteLine("重新登录：" + logincodeStr);
                return sendToCloud(logincodeStr);
            }
        }










        void GetNetWorkIFS()
        {

            System.Net.NetworkInformation.NetworkInterface[] networkInterfaces = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();

            // 检查所有接口
            foreach (System.Net.NetworkInformation.NetworkInterface adapter in networkInterfaces)
            {

                if (adapter.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Ethernet)
                {
                    System.Net.NetworkInformation.IPInterfaceProperties IPInterfaceProperties = adapter.GetIPProperties();
                    System.Net.NetworkInformation.UnicastIPAddressInformationCollection AddressInformation = IPInterfaceProperties.UnicastAddresses;
                    foreach (System.Net.NetworkInformation.UnicastIPAddressInformation ipAdd in AddressInformation)
                    {
                    }
                }

            }
            
        }

        public void Gate_Close()
        {
            if (client != null)
            {
                client.Close ();
                client = null;
            }
        }



        /// <summary>
        /// Tries to reach IP:port from each local address and returns true if any attempt
        /// connected. It binds one TCP socket per host address, closing any address that will not
        /// bind to an IPv4 socket. It then closes the current client, pings the server and connects
        /// each bound socket in turn. logstr is only logged; the login line uses the Gate_Dev and
        /// Gate_MGN fields.
        /// </summary>
        bool Gate_Connect(string IP,string port, string logstr )
        {
            List<Socket> loTcpConns = new List<Socket>();
            bool linked = false;
            try
            {
                #region "IP绑定"
               
                CommFun.consoleFile("准备连接中转服务器:" + IP + " " + port + " " + logstr);

                
                string host = Dns.GetHostName();
                IPHostEntry ipE = Dns.GetHostByName(host);
                foreach (IPAddress HostIpAdd in ipE.AddressList)
                {
                    Socket cs = new Socket(AddressFamily.InterNetwork, SocketType.Stream,ProtocolType.Tcp);
                    // A 1000 ms send timeout keeps a stalled server from blocking sends on this
                    // socket indefinitely.
                    cs.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout,1000);
                    IPAddress localipHost = HostIpAdd;
                    // Port 0 lets the system pick the local port; only the local address is fixed
                    // by the bind.
                    IPEndPoint localip = new IPEndPoint(localipHost, 0);
                    Console.WriteLine("绑定IP:" + localipHost);
                    try
                    {
                        cs.Bind(localip);
                        loTcpConns.Add(cs);
                    }
                    catch
                    { 
                        cs.Close();
                    }
                }
                
                #endregion

                // IP must be a literal address and port a number. A host name or bad port throws
                // here, and the outer catch closes every bound socket and returns false.
                IPAddress address = IPAddress.Parse(IP);
                IPEndPoint evaserverPoint = new IPEndPoint (address,int.Parse(port));
                
        
                #region "关闭中转连接"


                if (client != null)
                {
                    //当前有中转器登录
                    client.Close();
                
                }

                #endregion
                
                #region "PING"

                bool pingOk = false;

                System.Net.NetworkInformation.Ping pingTest = new System.Net.NetworkInformation.Ping();
                // One ping with a 720 ms timeout gates the whole attempt; a server that does not
                // answer ping counts as unreachable, and all bound sockets are closed.
                System.Net.NetworkInformation.PingReply PRet = pingTest.Send(IP, 720);
                pingTest.Dispose();
                Console.WriteLine("启动PING：" + IP.ToString() + " ");

                if (PRet.Status == System.Net.NetworkInformation.IPStatus.Success)
                {
                    pingOk = true;
                }

                CommFun.consoleFile("连通性验证通过");

                if (pingOk)
                {
                    int cn = 0;
                    // The loop carries on after a success, so every local address that connects
                    // gets its own receive thread and login line.
                    foreach (Socket localTcpconn in loTcpConns)
                    {
                        try
                        {
                            IAsyncResult result = localTcpconn.BeginConnect(address, int.Parse(port), null, null);
                            string localendpoint = (localTcpconn).LocalEndPoint.ToString();
                            cn++;
                            Console.WriteLine("开始连接服务器:" + localendpoint);
                            // Each connect gets 300 ms; one not done by then is closed and the
                            // next local address is tried.
                            result.AsyncWaitHandle.WaitOne(300, false);

                            if (!result.IsCompleted)
                            {
                                Console.WriteLine("连接失败,关闭CS");
                                CommFun.consoleFile("连接失败，关闭CS");
                                localTcpconn.Close();
                                continue;
                            }
                            else
                            {
                                // A connect that completed with an error throws here and is closed below.
                                localTcpconn.EndConnect(result);
                                Console.WriteLine("连接成功");
                                linked = true;
                                // A fresh stamp stops GateLive from treating the new link as stale
                                // straight away.
                                LastLiveStamp = CommFun.getNowTimeStamp();

                                NetMessage stnew = new NetMessage();
                                stnew.type = "CON";
                                stnew.msg = "连接已经建立";
                                stnew.sock = client;
    
                                // The CON event is handled on the captured context so onNetMessage
                                // can touch the window.
                                ThreadSynContext.Post(new SendOrPostCallback(onNetMessage), stnew);

                                // Reception runs on a background thread, so it never keeps the
                                // process alive; ThreadWithParam gets the socket, the context and
                                // this object.
                                ThreadWithParam p = new ThreadWithParam(localTcpconn, ThreadSynContext, this);
                                Thread CMDSerThread = new Thread(p.ReceiveMsg);
                                CMDSerThread.IsBackground = true;
                                CMDSerThread.Start();

                                //发送登录码
                                string logincodeStr = "{\"type\":\"login\",\"token\":\"\",\"SN\":\"" + Gate_Dev + "\",\"MGN\":\"" + Gate_MGN + "\"}\n";

                                // The login line is newline-terminated JSON with an empty token,
                                // SN from Gate_Dev and MGN from Gate_MGN. A failed send is only
                                // logged, and the socket stays connected.
                                Console.WriteLine("直接发送登录信息：" + logincodeStr);
                                CommFun.consoleFile("登录401");
                                try
                                {
                                    byte[] bs = System.Text.Encoding.UTF8.GetBytes(logincodeStr);
                                    localTcpconn.Send(bs);
                                }
                                catch (Exception logindevice)
                                {
                                    CommFun.consoleFile("发送异常407：" + logindevice.Message);
                                }
                            }


                        }
                        catch (Exception ex2)
                        {
                            Console.WriteLine("尝试连接出错了");
                            CommFun.consoleFile("发送异常416：" + ex2.Message);
                            localTcpconn.Close();
                        }
                    }
                }
                else
                {
                    Console.WriteLine("PING不通" + IP.ToString());
                    foreach (Socket cs in loTcpConns) cs.Close();
                }

                #endregion

            }
            catch (Exception e)
            {
                 Console.WriteLine("未捕捉到的异常："+e.Message);
                 foreach (Socket cs in loTcpConns) cs.Close();
            }

            return linked;
             
        }
        #endregion





        

        /// <summary>
        /// Timer Elapsed handler, so it runs on a timer thread. When all settings are present and a
        /// client exists it re-sends the login line; otherwise it does nothing.
        /// </summary>
        public void sendFirstLogon(object source, ElapsedEventArgs e)
        {
            string Gate_IP = this.Gate_IP;
            string Gate_Port = this.Gate_Port;
            string Gate_MGN = this.Gate_MGN;
            if (Gate_IP == null || Gate_Port == null || Gate_MGN == null )
            {

            }
            else
            {

                //如果连接建立
                if (client == null)
                {

                    return;
                }
                


                {
                    Console.WriteLine("连接正常");
                    string logincodeStr = "{\"type\":\"login\",\"token\":\"\",\"SN\":\"" + Gate_Dev + "\",\"MGN\":\"" + Gate_MGN + "\"}\n";
                    Console.WriteLine("第一次登录："+logincodeStr);
                    sendToCloud(logincodeStr);
                }
            }

        }






        #region "网络数据处理函数"

        /// <summary>
        /// Dispatches on NetMessage.type: STR carries received text in msg, CON reports a new
        /// connection, and CLS a closed socket. The local logincodeStr holds the WifiDevID registry
        /// value and only gates the window updates for CON and CLS.
        /// </summary>
        public void onNetMessage(object state)
        {


             NetMessage st=(NetMessage)state;
             String data = "";
             string logincodeStr=CommFun.getRegEdit("WifiDevID");
            if (st.type == "STR")
           {
               TFT43 serev = (TFT43)Application.Current.Properties["SerialEv"];
               // With the serial device online, only messages carrying a msgid are acted on,
               // though each non-empty message still refreshes LastLiveStamp.
               if (serev != null && serev.isOnline())
               {

                   if (st.msg != "")
                   {
                       Console.WriteLine("收到内容："+st.msg);  
                       LastLiveStamp = CommFun.getNowTimeStamp();
                       
                       string msgID = CommFun.getJsonRow(st.msg, "msgid");
                       if (msgID != "")
                       {
                           //有MSGID,返回信息
                           string GetMsg = st.msg.Replace(" ", "");
                           // Spaces are removed, the text is split on ':{', and only the piece
                           // after the first match goes to the window. Example:
                           // {"msgid":5,"cmd":{"a":1}} yields "a":1}}, and pieces after any
                           // further ':{' are dropped.
                           string[] msgcmd = System.Text.RegularExpressions.Regex.Split(GetMsg, ":{");
                           if (msgcmd.Length > 1)
                               mwin.serNetWorCmd(msgcmd[1],msgID);
                       }
                   }

                
               }
               else
               {
                   if (st.msg != "")
                   {
                       LastLiveStamp = CommFun.getNowTimeStamp();
                       Console.WriteLine("收到服务器消息：" + st.msg);

                       // Messages longer than five characters that start with WNET# are commands
                       // for this program. Every field equal to WNET is dropped and the rest
                       // rejoined, so 'WNET#A#B' reaches NetDataAnaly as 'A#B' and handling stops
                       // there. A bare 'WNET#' is too short and falls through.
                       if (st.msg.Length > 5)
                       {
                           if (st.msg.Substring(0, 5) == "WNET#")
                           {
                               //是本软件的指令
                               string[] cmdArr = st.msg.Split('#');
                               string fd = "";
                               foreach (string str in cmdArr)
                               {
                                   if (str != "WNET") fd += str+"#";
                               }
                               if (fd.Length > 0)
                               {
                                   fd = fd.Substring(0, fd.Length - 1);
                                   mwin.NetDataAnaly(fd);
                               }
                               return;
                           }
                       
                       }


                       

                       // Other messages are routed by JSON field: msgid goes to
                       // serNetWorCmdServer, otherwise cmdsocket goes to socketCmdAnaly, otherwise
                       // the text goes to the local socket with a VNET#103# prefix. A msgid
                       // message with no ':{' is forwarded the same way.
                       string msgID = CommFun.getJsonRow(st.msg, "msgid");
                       string msgsocketID = CommFun.getJsonRow(st.msg, "cmdsocket");
                       if (msgID != "")
                       {
                           Console.WriteLine("收到直传信息");
                           //有MSGID,返回信息
                           string GetMsg = st.msg.Replace(" ", "");
                           string[] msgcmd = System.Text.RegularExpressions.Regex.Split(GetMsg, ":{");
                           if (msgcmd.Length > 1)
                           {
                               mwin.serNetWorCmdServer(msgcmd[1], msgID);
                               string mmr="{\"type\":\"doret\",\"token\":\"\",\"SN\":\"\",\"MGN\":\"\",\"msgid\":" + msgID + ",\"data\":}\n";
                           }
                           else
                           {
                               data = "VNET#103#" + st.msg;
                               SendToUsb(data);
                           }
                       }
                       else if (msgsocketID != "")
                       {
                           string GetMsg = st.msg.Replace(" ", "");
                           string[] msgcmd = System.Text.RegularExpressions.Regex.Split(GetMsg, ":{");
                           if (msgcmd.Length > 1) 
                               mwin.socketCmdAnaly(msgcmd[1]);

                       }
                      
                      else
                       {
                           data = "VNET#103#" + st.msg;
                           SendToUsb(data);
                       }
                   }
               }
               return;
           }
           // A new connection updates the window only when a WifiDevID is stored.
           if (st.type == "CON")
           {
               //链接建立消息
               if (logincodeStr!="")
               {
                    mwin.ShowIdelInterface();
                   
               }
           }
           if (st.type == "CLS")
           {
               Console.WriteLine("服务器连接中断");
               // The closed socket leaves the client slot only if it is the current one, which
               // lets useSocket accept a new socket afterwards.
               st.sock.Close();
               if (client == st.sock)
               {
                   client = null;
               }
               if (logincodeStr != "")
               {
                   mwin.ShowIdelInterfaceA();
               }
                
             
           }
        }




        #endregion





        #region "清理析构"

        public bool isServerConned()
        {
            return client==null?false:true;
        }

        /// <summary>
        /// Closes the link on request; a later GateLive call that still wants a link will
        /// reconnect.
        /// </summary>
        public void Close()
        {
            if (client != null)
            {
                Console.WriteLine("主窗体主动关闭远程连接");
                client.Close();
                client = null;
            }
        }

        /// <summary>
        /// Returns true only when a client exists and the send did not throw. ScreenPause is set
        /// around the send and cleared again on failure. The 100 ms sleeps before and after the
        /// send block a successful call's thread for at least 200 ms.
        /// </summary>
        public bool sendToCloud(string Msg)
        {
            if (client != null)
            {
                try
                {
                    byte[] bs = System.Text.Encoding.UTF8.GetBytes(Msg);

             

                    Application.Current.Properties["ScreenPause"]=true;
                    Thread.Sleep(100);
                    client.Send(bs);
                    Thread.Sleep(100);
                    Application.Current.Properties["ScreenPause"] = false;

                    return true;
                }
                catch (Exception e)
                {
                    Application.Current.Properties["ScreenPause"] = false;
                    Console.WriteLine("Cloud发送错误:" + e.Message);
                }
            }

            return false;
        }
        #endregion
    }
}
