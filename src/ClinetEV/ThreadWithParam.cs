/*
 * Runs a blocking receive loop for one socket, meant for a worker thread. Each received chunk
 * becomes a UTF-8 "STR" NetMessage, posted to proxyNet.onNetMessage through the given
 * SynchronizationContext so the handler runs on that context's thread. The loop ends silently when
 * proxyNet.useSocket rejects the socket. It ends with a "CLS" message when the peer closes or any
 * error occurs.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using System.Windows;

namespace ClinetEV
{
    class ThreadWithParam
    {
        private Socket client;

        SynchronizationContext ThreadSynContext;

        private proxyNet ma;

        public ThreadWithParam(Socket msk, SynchronizationContext TC,  proxyNet mat)
        {
            client = msk;
            ThreadSynContext = TC;
            ma = mat;
        }

        public void ReceiveMsg() {
            while (true)
            {
                try
                {
                    // Up to 1 MiB is read per Receive, and each read is posted as one message,
                    // whatever the sender's message boundaries.
                    byte[] header = new byte[1024 * 1024];
                    int recByteCount = client.Receive(header);

                    if (recByteCount > 0)
                    {
                        NetMessage msg = new NetMessage();
                        // Checked on every read, so a socket that is no longer wanted stops the
                        // loop without any CLS message.
                        if (ma.useSocket(client)==true)
                        {

                            msg.type = "STR";
                            msg.sock = client;
                            msg.msg = System.Text.Encoding.UTF8.GetString(header, 0, recByteCount);
                            ThreadSynContext.Post(new System.Threading.SendOrPostCallback(ma.onNetMessage), msg);
                        }
                        else {
                            
                            break;
                        }
                        
                    }
                    else
                    {
                        // 0 bytes: the relay server closed the link, reported as below.
                        throw new SocketException((int)SocketError.ConnectionReset);
                    }
                }

                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    NetMessage nm = new NetMessage();
                    nm.type = "CLS";
                    nm.msg = "连接已经中断";
                    nm.sock = client;
                    ThreadSynContext.Post(new System.Threading.SendOrPostCallback(ma.onNetMessage), nm);
                    break;
                }
                    
            }
        }
    }
}
