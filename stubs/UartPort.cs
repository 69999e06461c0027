// 替身：评价器串口驱动 EvaDrive.UartPort 的替代实现（本机没有厂商驱动库）。
// 帧全部取自项目自己的 src/Clent2/Uart.cs：探测、按键、等待时间、广告规则与时间、登录帧，
// 回复由 Uart.AnalyReciveDat 解析。4.3寸机型（TFT43_BMP、TFT43_ICL）的图片与名单传输帧
// 没有任何文件给出：有评价器应答时本替身报告普通机型 "NORMAL"，不进入那些分支。
using System;
using System.IO.Ports;
using Clent2;

namespace EvaDrive
{
    public class UartPort : IDisposable
    {
        public delegate void ReturnEv(string ev);
        public delegate void Porgress(double jindu, string title);
        public delegate void OnlineStatu(string statu);

        public class LocalStatu
        {
            private bool noserver = false;
            private bool newstaff = false;

            public void serverConnected()
            {
                noserver = false;
            }

            public void noServer()
            {
                noserver = true;
            }

            public bool isNoServer()
            {
                return noserver;
            }

            public void staffNeedDown()
            {
                newstaff = true;
            }

            public bool isNewStaff()
            {
                return newstaff;
            }
        }

        public LocalStatu islocal = new LocalStatu();

        private ReturnEv returnEv;
        private OnlineStatu onlineStatu;
        private bool found = false;
        private byte[] rest = new byte[0];

        public UartPort(ReturnEv e, OnlineStatu m, Porgress h)
        {
            returnEv = e;
            onlineStatu = m;
        }

        //查找评价器所在串口，0xff 为找到
        public byte FindUart()
        {
            byte r = Uart.UartInit();
            found = (r == 0xff);
            if (found)
            {
                Uart.uart.DataReceived += onDataReceived;
            }
            return r;
        }

        private void onDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                //一帧可能分几次到达：未解析出结果时保留末尾两字节与下次数据拼接
                byte[] buf = new byte[rest.Length + Uart.uart.BytesToRead];
                Array.Copy(rest, buf, rest.Length);
                int n = rest.Length + Uart.uart.Read(buf, rest.Length, buf.Length - rest.Length);
                Array.Resize(ref buf, n);
                string k = Uart.AnalyReciveDat(buf);
                if (k != "none")
                {
                    rest = new byte[0];
                    returnEv(k);
                }
                else
                {
                    rest = new byte[Math.Min(2, n)];
                    Array.Copy(buf, n - rest.Length, rest, 0, rest.Length);
                }
            }
            catch
            {
                lost();
            }
        }

        private void lost()
        {
            if (found)
            {
                found = false;
                onlineStatu("SERCLS");
            }
        }

        private void send(Action a)
        {
            try
            {
                a();
            }
            catch
            {
                lost();
            }
        }

        public string GetDeviceType()
        {
            return found ? "NORMAL" : "FAIL";
        }

        public string getStatue()
        {
            return (found && Uart.uart.IsOpen) ? "open" : "close";
        }

        public void Dispose()
        {
            Uart.uart.DataReceived -= onDataReceived;
            found = false;
            if (Uart.uart.IsOpen)
            {
                Uart.uart.Close();
            }
        }

        public void SendLogout() { send(Uart.SendLogout); }
        public void SendWelcome() { send(Uart.SendWelcome); }
        public void SendWait() { send(Uart.SendWait); }
        public void SendPause() { send(Uart.SendPause); }
        public void SendEvaluate() { send(Uart.SendEvaluate); }
        public void SendCancelEvaluate() { send(Uart.SendCancelEvaluate); }

        public void SetNoEvaWaitTime(byte time)
        {
            send(() => Uart.GetNoEvaWaitTime(time));
        }

        public void SaveAdvModel(byte model)
        {
            byte[] dat;
            Uart.GetSetAdvModelDat(out dat, model.ToString());
            send(() => Uart.uart.Write(dat, 0, dat.Length));
        }

        //只发送广告播放时间帧，图片本身的传输帧没有给出
        public void DownAdvPic(byte[] time, byte[] name)
        {
            byte[] dat;
            Uart.GetSetAdvTimeDat(out dat, time);
            send(() => Uart.uart.Write(dat, 0, dat.Length));
        }

        //登录帧：前4字节为工号校验，后5字节为标识
        public void CheckLogin(byte[] mess)
        {
            byte[] id = new byte[4];
            byte[] name = new byte[5];
            Array.Copy(mess, 0, id, 0, 4);
            Array.Copy(mess, 4, name, 0, 5);
            send(() => Uart.CheckLogin(id, name));
        }

        //星级显示没有给出帧，普通机型不显示
        public void SetLedShow(string star) { }

        // 以下为4.3寸机型的校验与传输，没有给出帧：普通机型不会调用到，校验按未通过处理
        public byte CheckLogin1(byte[] mess) { return 0; }
        public byte CheckFunctionName(int n, byte[] name) { return 0; }
        public byte CheckAdvName(byte[] name) { return 0; }
        public void DownFunctionPic(int n, byte[] name) { }
        public void DownFunctionPic(byte[,] names) { }
        public void DownStaffPic(byte[] crc, byte[] name) { }
        public void DownStaffPic(byte[,] mess) { }
        public void downloadNamelist(byte[,] mess) { }
    }
}
