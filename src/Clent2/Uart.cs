/*
 * A static serial-port helper that finds a device by probing every COM port at 115200 baud, 8 data
 * bits, no parity and one stop bit with a two-byte handshake. The port that answers stays open in
 * the shared uart field. The Send methods write fixed frames beginning 0x73 straight to that port.
 * The Get...Dat methods only build frames into an out array for the caller. AnalyReciveDat parses
 * reply bytes. UartInit must find a device before any Send call, because the Send methods write to
 * the port in whatever state it is.
 */
using System;
using System.Text;
using System.IO.Ports;
using System.Threading;


namespace Clent2
{
    //串口类
    class Uart
    {
        //设备类型
        public static string DeviceType()
        {
            return "TFT_BMP";
        }

        /// <summary>
        /// Every method shares this port. UartInit sets its name and settings and leaves it open
        /// only on the port that answers.
        /// </summary>
        internal static System.IO.Ports.SerialPort uart = new System.IO.Ports.SerialPort();
        //初始化串口
        public static byte UartInit()
        {
            // Probe frame; a device counts as found when its first two reply bytes are 0x55 0xC0.
            byte[] ReadDat = new byte[2] { 0x73, 0x40 };
            byte[] revDat = new byte[2];
            String[] ObjPortName = SerialPort.GetPortNames();
            if (ObjPortName == null) return 0;
            foreach (String i in ObjPortName)
            {
                // PortName cannot be changed while the port is open, so any port left open by the
                // last candidate is closed first.
                if (uart.IsOpen) uart.Close();
                try
                {
                    uart.PortName = i;
                    uart.BaudRate = 115200;
                    uart.DataBits = 8;
                    uart.Parity = Parity.None;
                    uart.StopBits = StopBits.One;
                    uart.Open();
                    uart.DiscardInBuffer();
                    uart.DiscardOutBuffer();
                    uart.Write(ReadDat, 0, 2);
                    // Each port gets up to three 300 ms waits, about 900 ms in all, to deliver at
                    // least two bytes; only those first two bytes are compared.
                    for (byte t = 0; t < 3; t++)
                    {
                        System.Threading.Thread.Sleep(300);
                        if (uart.BytesToRead > 1)
                        {
                            uart.Read(revDat, 0, 2);
                            // 0xff reports success with the port left open; 0 at the end means no
                            // port answered.
                            if (revDat[0] == 0x55 && revDat[1] == 0xC0) return 0xff;
                        }
                    }
                    uart.Close();
                }
                catch { }

            }
            return 0;
        }
        public static void SendLogout()
        {

            byte[] WriteDat = new byte[2] { 0x73, 0x42 };
            uart.Write(WriteDat, 0, WriteDat.Length);
        }
        public static void SendWelcome()
        {


            byte[] WriteDat = new byte[2] { 0x73, 0x43 };
            uart.Write(WriteDat, 0, WriteDat.Length);
        }
        public static void SendWait()
        {
            byte[] WriteDat = new byte[2] { 0x73, 0x44 };
            uart.Write(WriteDat, 0, WriteDat.Length);
        }
                 public static void SendPause()
        {
            // A new byte array is zero-filled, so this writes two zero bytes.
            byte[] WriteDat = new byte[2];
            uart.Write(WriteDat, 0, WriteDat.Length);
        }
        public static void SendEvaluate()
        {
            byte[] WriteDat = new byte[] { 0x73, 0x45 };
            uart.Write(WriteDat, 0, WriteDat.Length);
        }
        public static void SendCancelEvaluate()
        {
            byte[] WriteDat = new byte[] { 0x73, 0x49 };
            uart.Write(WriteDat, 0, WriteDat.Length);
        }
        
        public static void GetNoEvaWaitTime(byte time)       ///设置评价等待时间
        {
            byte[] WriteDat = new byte[] { 0x73, 0x48, time };

            uart.Write(WriteDat, 0, WriteDat.Length);
        }
        /// <summary>
        /// Builds a 12-byte frame: two header bytes, bytes 0 to 3 of staffid, bytes 0 to 4 of
        /// staffname, then 0x0d. Shorter arrays throw IndexOutOfRangeException, and extra bytes are
        /// dropped.
        /// </summary>
        public static void CheckLogin(byte[] staffid, byte[] staffname)
        {
            byte i = 0;
            byte[] WriteDat = new byte[12];
            WriteDat[0] = 0x73;
            WriteDat[1] = 0x41;
            for (i = 0; i < 4; i++)
            {
                WriteDat[2 + i] = staffid[i];
            }
            for (i = 0; i < 5; i++)
            {
                WriteDat[6 + i] = staffname[i];
            }
            WriteDat[11] = 0x0d;
            uart.Write(WriteDat, 0, WriteDat.Length);
        }
        public static void GetCheckAdvDat(out byte[] dat, string advmd5)
        {
            byte i = 0;
            dat = new byte[34];
            // The string is encoded with the system default code page and must yield at least 32
            // bytes; only the first 32 go into the 34-byte frame.
            byte[] md5 = System.Text.Encoding.Default.GetBytes(advmd5);
            dat[0] = 0x73;
            dat[1] = 0x6f;
            for (i = 0; i < 32; i++) dat[i + 2] = md5[i];

        }
        //设置广告的播放规则
        public static void GetSetAdvModelDat(out byte[] dat, string model)
        {
            // A model other than "0", "1" or "2" leaves the third byte at 0.
            dat = new byte[3] { 0x73, 0x6e, 0 }; //115，110,00
            if (model == "0")
            {
                dat[2] = 0;
            }
            else if (model == "1")
            {
                dat[2] = 1;
            }
            else if (model == "2")
            {
                dat[2] = 2;
            }

        }

        /// <summary>
        /// The frame length is the index of the first zero in time plus 3: two header bytes, the
        /// copied bytes and a closing zero. For example, time {5, 9, 0, ...} stops at i=2, so i
        /// becomes 5 and dat is {0x73, 0x6d, 5, 9, 0}. A zero must appear within the first 100
        /// bytes of time.
        /// </summary>
        public static void GetSetAdvTimeDat(out byte[] dat, byte[] time)
        {
            byte i = 0;
            byte j = 0;
            for (i = 0; i < 100; i++)
            {
                if (time[i] == 0)
                {
                    i = (byte)(i + 3);
                    break;
                }
            }
            dat = new byte[i];
            dat[0] = 0x73;
            dat[1] = 0x6d;
            for (j = 0, i = 2; j < 100; i++, j++)
            {
                if (time[j] != 0)
                {
                    dat[i] = time[j];
                }
                else
                {
                    dat[i] = 0;
                    break;
                }
            }
        }

        /// <summary>
        /// Scans for 0x55 followed by 0xC5 and returns the next byte as "0" to "4". A third byte
        /// outside that range lets the scan go on. Running past the end throws, and the catch turns
        /// that into "none", which is also the result when no match is found.
        /// </summary>
        public static string AnalyReciveDat(byte[] rdat)
        {
            int readlen = rdat.Length;
            int i = 0;
            try
            {
                while (readlen > i)
                {
                    if (rdat[i] == 0x55)
                    {
                        i++;
                        if (rdat[i] == 0xc5)
                        {
                            i++;
                            switch (rdat[i])
                            {
                                case 0x00: //没按键
                                    return "0";
                                case 0x01: //非常满意
                                    return "1";
                                case 0x02: //满意
                                    return "2";
                                case 0x03: //一般
                                    return "3";
                                case 0x04: //不满意
                                    return "4";
                            }
                        }
                    }
                    i++;
                }
            }
            catch { }
            return "none";
        }
    }

}
