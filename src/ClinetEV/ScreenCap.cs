using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Timers;

namespace ClinetEV
{
    /// <summary>
    /// 投屏：定时截取电脑屏幕区域，以 JPEG 经 USB 连接（KeySock）发给评价器，每帧为 "SCRJPG#base64\n"。
    /// 其它指令发送期间（ScreenPause 为 true）不发帧。
    /// </summary>
    public class ScreenCap : IDisposable
    {
        private MainWindow mwin;
        private Timer timer = new Timer(500);
        private Rectangle area;
        private long quality = 50;
        public bool capaturing = false;

        public ScreenCap(MainWindow win)
        {
            mwin = win;
            // With AutoReset off, sendFrame re-arms the timer itself, so frames never overlap. The
            // gap between frames is 500 ms plus capture and send time.
            timer.AutoReset = false;
            timer.Elapsed += sendFrame;
        }

        //全屏投屏
        public void StartCap()
        {
            Rectangle b = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
            // Uses the primary screen only, at quality 50.
            StartCap(b.X, b.Y, b.Width, b.Height, 50);
        }

        public void StartCap(int x, int y, int w, int h, int q)
        {
            area = new Rectangle(x, y, w, h);
            quality = q;
            capaturing = true;
            timer.Start();
            showStatu("投屏");
        }

        public void StopCap()
        {
            capaturing = false;
            timer.Stop();
            showStatu("空闲");
        }

        private void showStatu(string txt)
        {
            mwin.Dispatcher.BeginInvoke(new Action(() => mwin.setEVStatuTxt(txt)));
        }

        private void sendFrame(object source, ElapsedEventArgs e)
        {
            try
            {
                object pause = App.Current.Properties["ScreenPause"];
                Socket sock = App.Current.Properties["KeySock"] as Socket;
                // A missing socket or a true ScreenPause skips only this frame. The timer is still
                // re-armed below.
                if (sock != null && !(pause is bool && (bool)pause))
                {
                    using (Bitmap bmp = new Bitmap(area.Width, area.Height))
                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (Graphics g = Graphics.FromImage(bmp))
                        {
                            g.CopyFromScreen(area.Location, Point.Empty, area.Size);
                        }
                        EncoderParameters ep = new EncoderParameters(1);
                        ep.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                        bmp.Save(ms, ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid), ep);
                        // Base64 never contains "\n", so the newline marks the end of each frame.
                        sock.Send(Encoding.ASCII.GetBytes("SCRJPG#" + Convert.ToBase64String(ms.ToArray()) + "\n"));
                    }
                }
            }
            catch (Exception er)
            {
                // Any capture or send error is logged, and capture goes on with the next tick.
                CommFun.consoleFile("投屏出错：" + er.Message);
            }
            if (capaturing)
            {
                timer.Start();
            }
        }

        public void Dispose()
        {
            // This is cleared first, so a tick that finishes after this does not call Start.
            capaturing = false;
            timer.Dispose();
        }
    }
}
