using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace ClinetEV.Tests
{
    public class HttpAJAXTests
    {
        private static int freePort()
        {
            // Port 0 lets the system choose. The port is only known to be free at the moment the
            // listener stops.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        //本机监听一次请求，回显方法与请求体
        private static Thread echoOnce(HttpListener listener)
        {
            Thread t = new Thread(() =>
            {
                // Serves exactly one request, so each call below needs its own echoOnce.
                HttpListenerContext ctx = listener.GetContext();
                string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                byte[] b = Encoding.UTF8.GetBytes(ctx.Request.HttpMethod + " " + ctx.Request.Url.PathAndQuery + " " + body);
                ctx.Response.OutputStream.Write(b, 0, b.Length);
                ctx.Response.Close();
            });
            t.Start();
            return t;
        }

        [Fact]
        public void GetAndPostReachTheServerAndReturnItsAnswer()
        {
            string url = "http://127.0.0.1:" + freePort() + "/";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            try
            {
                Thread t = echoOnce(listener);
                // The trailing space is the empty body of the GET.
                Assert.Equal("GET /xb/android/login.php?ManID=1001 ", HttpAJAX.RequestByGet(url + "xb/android/login.php?ManID=1001"));
                // Join makes sure the handler has finished before the next listener thread starts.
                t.Join();
                t = echoOnce(listener);
                Assert.Equal("POST /xb/android/GBNet.PHP {\"DEV\":\"评价器\"}", HttpAJAX.RequestA("{\"DEV\":\"评价器\"}", url + "xb/android/GBNet.PHP", "POST"));
                t.Join();
            }
            finally
            {
                listener.Close();
            }
        }

        [Fact]
        public void RefusedAddressGivesCode2()
        {
            string url = "http://127.0.0.1:" + freePort() + "/x";
            // Nothing listens on this port, so the refused connection must come back as JSON with
            // code 2 rather than an exception.
            Assert.Contains("\"code\":2", HttpAJAX.RequestByGet(url));
            Assert.Contains("\"code\":2", HttpAJAX.Request("a=1", url, "POST"));
        }

        [Fact]
        public void FailedDownloadLeavesTheFileFree()
        {
            string dir = Path.Combine(Path.GetTempPath(), System.Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            string tmp = System.Environment.GetEnvironmentVariable("TMP");
            // HttpDownload is expected to write under TMP, so the file lands in the temporary
            // folder.
            System.Environment.SetEnvironmentVariable("TMP", dir);
            try
            {
                Assert.False(HttpAJAX.HttpDownload("http://127.0.0.1:" + freePort() + "/skin.txt", "cevskin.txt"));
                // FileMode.Open needs the file to exist, and FileShare.None fails while the
                // download still holds a handle.
                using (new FileStream(dir + "\\cevskin.txt", FileMode.Open, FileAccess.Read, FileShare.None))
                {
                }
            }
            finally
            {
                System.Environment.SetEnvironmentVariable("TMP", tmp);
                Directory.Delete(dir, true);
            }
        }
    }
}
