using System.Net.Sockets;

namespace ClinetEV
{
    /// <summary>
    /// 线程间传递的消息：type 为 STR、CON、CLS、SHOW、TFT 等，msg 为内容，sock 为来源连接。
    /// </summary>
    public class NetMessage
    {
        public string type;
        public string msg;
        public Socket sock;
    }
}
