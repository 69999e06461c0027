// 替身：Web 代理库 Org.Mentalis.Proxy 的替代实现（本机没有该库）。
// 在 config.xml 的 <listener address=".." port=".."/> 上做一个 HTTP 代理：普通请求转发到目标主机，
// CONNECT 建立隧道。评价器通过 adb reverse tcp:1100 使用它上网。
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;

namespace Org.Mentalis.Proxy
{
    public class Proxy
    {
        private TcpListener listener;

        public Proxy(string configFile)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(configFile);
            XmlElement l = (XmlElement)doc.SelectSingleNode("//listener");
            listener = new TcpListener(IPAddress.Parse(l.GetAttribute("address")), int.Parse(l.GetAttribute("port")));
        }

        public void Start()
        {
            listener.Start();
            Thread t = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        Socket c = listener.AcceptSocket();
                        ThreadPool.QueueUserWorkItem(x => serve(c));
                    }
                }
                catch
                {
                }
            });
            t.IsBackground = true;
            t.Start();
        }

        public void Stop()
        {
            listener.Stop();
        }

        private static void serve(Socket client)
        {
            Socket server = null;
            try
            {
                //读请求头
                byte[] buf = new byte[65536];
                int len = 0, end;
                while ((end = headEnd(buf, len)) < 0)
                {
                    int n = client.Receive(buf, len, buf.Length - len, SocketFlags.None);
                    if (n <= 0) throw new Exception("closed");
                    len += n;
                }
                string head = Encoding.ASCII.GetString(buf, 0, end);
                string[] first = head.Substring(0, head.IndexOf("\r\n")).Split(' ');
                server = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                if (first[0] == "CONNECT")
                {
                    string[] hp = first[1].Split(':');
                    server.Connect(hp[0], hp.Length > 1 ? int.Parse(hp[1]) : 443);
                    client.Send(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n"));
                    server.Send(buf, end, len - end, SocketFlags.None);
                }
                else
                {
                    //绝对地址改为路径后转给目标主机
                    Uri u = new Uri(first[1]);
                    server.Connect(u.Host, u.Port);
                    string line = first[0] + " " + u.PathAndQuery + " " + first[2];
                    server.Send(Encoding.ASCII.GetBytes(line + head.Substring(head.IndexOf("\r\n"))));
                    server.Send(buf, end, len - end, SocketFlags.None);
                }
                Socket s = server;
                ThreadPool.QueueUserWorkItem(x => pipe(s, client));
                pipe(client, server);
            }
            catch
            {
                client.Close();
                if (server != null) server.Close();
            }
        }

        //请求头结束位置（含空行），未收全时为 -1
        private static int headEnd(byte[] buf, int len)
        {
            for (int i = 3; i < len; i++)
            {
                if (buf[i - 3] == '\r' && buf[i - 2] == '\n' && buf[i - 1] == '\r' && buf[i] == '\n') return i + 1;
            }
            return -1;
        }

        private static void pipe(Socket from, Socket to)
        {
            byte[] b = new byte[65536];
            try
            {
                int n;
                while ((n = from.Receive(b)) > 0)
                {
                    to.Send(b, 0, n, SocketFlags.None);
                }
            }
            catch
            {
            }
            from.Close();
            to.Close();
        }
    }
}
