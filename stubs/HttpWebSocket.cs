// 替身：套接字 HTTP 库 NetSocketLib 的替代实现（本机没有该库）。
// 从指定的本机端口发出一次 HTTP 请求：没有请求体时用 GET，否则用 POST，
// 内容类型按 "text"、"form"、"json" 选择；返回响应体。
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace NetSocketLib
{
    public class HttpWebSocket
    {
        private int localPort;
        private string type;

        public HttpWebSocket(int localPort, string type)
        {
            this.localPort = localPort;
            this.type = type;
        }

        public string GetHtmlUseSocket(string url, string body)
        {
            Uri u = new Uri(url);
            string ctype = type == "json" ? "application/json" : type == "form" ? "application/x-www-form-urlencoded" : "text/plain;charset=UTF-8";
            byte[] data = Encoding.UTF8.GetBytes(body ?? "");
            string head = (body == null ? "GET " : "POST ") + u.PathAndQuery + " HTTP/1.0\r\nHost: " + u.Authority + "\r\nConnection: close\r\n";
            if (body != null)
            {
                head += "Content-Type: " + ctype + "\r\nContent-Length: " + data.Length + "\r\n";
            }
            head += "\r\n";
            using (Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                s.Bind(new IPEndPoint(IPAddress.Any, localPort));
                s.Connect(u.Host, u.Port);
                s.Send(Encoding.ASCII.GetBytes(head));
                s.Send(data);
                MemoryStream ms = new MemoryStream();
                byte[] buf = new byte[8192];
                int n;
                while ((n = s.Receive(buf)) > 0)
                {
                    ms.Write(buf, 0, n);
                }
                string res = Encoding.UTF8.GetString(ms.ToArray());
                int i = res.IndexOf("\r\n\r\n");
                return i < 0 ? "" : res.Substring(i + 4);
            }
        }
    }
}
