using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Web;
using ClinetEV;

namespace HttpInterface
{
    /// <summary>
    /// 本机 HTTP 接口：路径为 MainWindow 的接口方法名（如 /apiWelcome、/api_LogOn?UserNum=1001），
    /// 参数按方法的参数名取自查询串或表单；其它路径交给插件 CAPI。请求等待 WriteRespone 的应答，
    /// 超时则返回错误。请求逐个处理。
    /// </summary>
    public class HttpServer : IDisposable
    {
        /// <summary>
        /// Only these names reach MainWindow through reflection. Each must match a public method
        /// with a single overload, or the lookup fails into the error reply.
        /// </summary>
        private static readonly string[] Routes = {
            "api_LogOn", "api_LogOnB", "apiSignOut", "getEquSt", "apiWelcome", "apiWaiting", "apiPause",
            "apiVoicePlay", "apiLocalMsg", "apiLocalMTxt", "apiLocalLeftMTxt", "apiCloseHandSign",
            "apiShowHandSign", "apiShowDoc", "apiCommadEZ", "apiShowJPG", "api_SkinSet", "api_PersonFileSet",
            "api_SkinFileSet", "api_SetBMode", "api_ScreenThrow", "api_ScreenCap", "apiCommadEV",
            "apiCommadEVB", "apiCommadEU", "apiCommadEVR", "apiCommadEVClose", "apiCommadSNP", "apiCommadEVC"
        };
        //评价要等顾客按键，应答等待上限
        private const int AnswerTimeout = 120000;

        private MainWindow mwin;
        private TcpListener listener = null;
        /// <summary>
        /// busy makes requests run one at a time, so only one can wait on answered. WriteRespone
        /// therefore always answers that one.
        /// </summary>
        private object busy = new object();
        private ManualResetEvent answered = new ManualResetEvent(false);
        private bool waiting = false;
        private string answer = null;

        public HttpServer(MainWindow win)
        {
            mwin = win;
        }

        public void Setup(int port)
        {
            try
            {
                listener = new TcpListener(IPAddress.Loopback, port);
                listener.Start();
            }
            catch (Exception e)
            {
                CommFun.consoleFile("API端口建立失败：" + e.Message);
                return;
            }
            Thread t = new Thread(() =>
            {
                // Stopping the listener in Dispose makes AcceptTcpClient throw, which ends this
                // loop quietly.
                try
                {
                    while (true)
                    {
                        TcpClient c = listener.AcceptTcpClient();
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

        //应答正在等待的请求；没有请求在等时返回 false
        public bool WriteRespone(string json)
        {
            lock (answered)
            {
                if (!waiting) return false;
                waiting = false;
                answer = json;
                answered.Set();
                return true;
            }
        }

        private void serve(TcpClient c)
        {
            try
            {
                using (c)
                {
                    NetworkStream ns = c.GetStream();
                    MemoryStream hs = new MemoryStream();
                    string head = "";
                    // The header is read one byte at a time so that no body bytes are taken before
                    // Content-Length is known.
                    while (!head.EndsWith("\r\n\r\n"))
                    {
                        int b = ns.ReadByte();
                        if (b < 0) return;
                        hs.WriteByte((byte)b);
                        head = Encoding.UTF8.GetString(hs.ToArray());
                    }
                    // For the request line "GET /apiWelcome?x=1 HTTP/1.1", url is
                    // "/apiWelcome?x=1".
                    string url = head.Split(' ')[1];
                    int len = 0;
                    foreach (string line in head.Split('\n'))
                    {
                        // "content-length:" is 15 characters, and Trim drops the space and the
                        // trailing \r. Without this header the body is empty.
                        if (line.ToLower().StartsWith("content-length:")) len = int.Parse(line.Substring(15).Trim());
                    }
                    byte[] body = new byte[len];
                    for (int n = 0; n < len; )
                    {
                        int r = ns.Read(body, n, len - n);
                        if (r <= 0) break;
                        n += r;
                    }
                    string res;
                    lock (busy)
                    {
                        res = call(url, Encoding.UTF8.GetString(body));
                    }
                    byte[] rb = Encoding.UTF8.GetBytes(res);
                    // The status is always 200 because failures are reported in the JSON. Each
                    // connection carries one request.
                    byte[] hb = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: application/json; charset=utf-8\r\nContent-Length: " + rb.Length + "\r\nConnection: close\r\n\r\n");
                    ns.Write(hb, 0, hb.Length);
                    ns.Write(rb, 0, rb.Length);
                }
            }
            catch (Exception e)
            {
                CommFun.consoleFile("API请求出错：" + e.Message);
            }
        }

        private string call(string url, string body)
        {
            lock (answered)
            {
                // waiting is set before the call runs, so an answer written during the call is
                // kept rather than dropped.
                waiting = true;
                answer = null;
                answered.Reset();
            }
            string path = url.Split('?')[0];
            string name = path.TrimStart('/');
            NameValueCollection prms = HttpUtility.ParseQueryString(url.Contains("?") ? url.Substring(url.IndexOf('?') + 1) : "");
            // Body values are added after query values, so a name present in both reads as "1,2"
            // and fails conversion to int.
            prms.Add(HttpUtility.ParseQueryString(body));
            string err = null;
            try
            {
                if (Routes.Contains(name))
                {
                    MethodInfo m = typeof(MainWindow).GetMethod(name);
                    // A missing int parameter becomes 0 and any other missing one an empty string.
                    // A value that cannot convert throws into the catch below.
                    object[] args = m.GetParameters().Select(p => Convert.ChangeType(prms[p.Name] ?? (p.ParameterType == typeof(int) ? "0" : ""), p.ParameterType)).ToArray();
                    mwin.Dispatcher.Invoke(new Action(() => m.Invoke(mwin, args)));
                }
                else
                {
                    string serialcmd = "", netcmd = "", retstr = "", question = "";
                    bool known = false;
                    mwin.Dispatcher.Invoke(new Action(() =>
                    {
                        known = mwin.CAPI.urlContentAnaly(url, body, ref serialcmd, ref netcmd, ref retstr, ref question);
                        if (known) mwin.apiPublicCmd(serialcmd, netcmd);
                    }));
                    if (!known)
                    {
                        err = "{\"rst\":\"err\",\"code\":7,\"text\":\"接口不存在。\"}";
                    }
                    else if (retstr != "" && retstr != "non")
                    {
                        WriteRespone(retstr);
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions from the invoked method arrive wrapped, which is why InnerException
                // is used. Double quotes become single quotes so the message stays inside the JSON
                // string.
                err = "{\"rst\":\"err\",\"code\":7,\"text\":\"接口调用出错：" + (e.InnerException ?? e).Message.Replace("\"", "'") + "\"}";
            }
            if (err == null && answered.WaitOne(AnswerTimeout))
            {
                return answer;
            }
            // An answer that arrives between the timeout and this lock is still returned.
            lock (answered)
            {
                waiting = false;
                if (answer != null) return answer;
            }
            return err ?? "{\"rst\":\"err\",\"code\":10,\"text\":\"等待设备应答超时。\"}";
        }

        public void Dispose()
        {
            if (listener != null)
            {
                listener.Stop();
            }
        }
    }
}
