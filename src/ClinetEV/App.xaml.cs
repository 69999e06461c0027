/*
 * Starts the WPF application as a single instance. Before any check it copies .\plusin\cur.dll
 * over .\CoustomAPI.dll. It then claims a named system mutex, and only the process that gets it
 * goes on with startup, log initialization and logging of unhandled dispatcher exceptions. A later
 * process shows a message and shuts down. When the Windows session ends, the user is asked to
 * confirm.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Threading;
using System.IO;
using System.Net.Sockets;
using System.Windows.Forms;
using ClinetEV;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZXing;
using HttpInterface;
namespace ClinetEV
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : System.Windows.Application
    {
        private sequlist Eqlist = null;
        private string IpInput = null;
        private int EVCon = 0;  // 0--关闭链接尝试 1-- 已连接
        private Socket KeySock = null;
        private string[] MulName = null;

        private System.IO.StreamWriter sw = null;
        private bool ScreenPause = false;

        private TFT43 SerialEv = null;

        private HttpInterface.HttpServer ApiIF=null;

        /// <summary>
        /// Static so the Mutex object stays referenced for the life of the process, keeping the
        /// named mutex held while this instance runs.
        /// </summary>
        static Mutex mutex;
        private string DeviceID = "";
        private long ShowRegMsg = 0;
        protected override void OnStartup(StartupEventArgs e)
        {
            // This runs before the single-instance check, so a second launch also overwrites the
            // DLL when the source exists. Both relative paths resolve against the current working
            // directory.
            copyPlusin();
            // Created with initial ownership. In the first process WaitOne(0) succeeds at once on
            // the owning thread. A later process does not get ownership, and its WaitOne(0)
            // returns false immediately.
            mutex = new Mutex(true, "OnlyRun_CRNS");
            //判断是否已经打开一个实例
            if (mutex.WaitOne(0, false))
            {
                base.OnStartup(e);
                CommFun.consoleFileInit();

                //捕获异常
                this.DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(this.App_DispatcherUnhandledException);


                CommFun.consoleFile("异常捕获开启成功");
            }
            else
            {
                System.Windows.MessageBox.Show("程序已经在运行！", "提示");
                CommFun.consoleFile("程序的另一个副本已经在运行");
                Shutdown();
            }



        }

        private void copyPlusin()
        {
            string src =  ".\\plusin\\cur.dll";
            string nsrc =  ".\\CoustomAPI.dll";
            if (File.Exists(src))
            {
                File.Copy(src,nsrc,true);
            }
        }

        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
                // e.Handled is left false, so after the log line WPF goes on with its default
                // handling of the exception.
                CommFun.consoleFile("未知异常:"+e.Exception);
        }
        /// <summary>
        /// 维持全局变量运行
        /// </summary>
        private void vir()
        {
            // Only reads the fields. It prints them when EVCon is 0, the four references are set
            // and ShowRegMsg is nonzero.
            if (EVCon == 0)
                if (KeySock != null)
                    if (sw != null)
                        if (SerialEv != null)
                            if (ApiIF != null)
                                if (ShowRegMsg != 0)
                                {

                                    Console.WriteLine(Eqlist.count.ToString() + IpInput);
                                    Console.WriteLine(MulName);
                                    Console.WriteLine(ScreenPause);
                                    Console.WriteLine(DeviceID);
                                }
        }

        private void Application_Startup_1(object sender, StartupEventArgs e)
        {

        }

        private void App_SessionEnding(object sender, SessionEndingCancelEventArgs e)
        {
            // Choosing No sets Cancel, which asks Windows to stop the logoff or shutdown.
            MessageBoxResult result = System.Windows.MessageBox.Show("退出CEV程序吗", "系统即将关机", MessageBoxButton.YesNo);
            //取消关机  
            if (result == MessageBoxResult.No)
                e.Cancel = true;
        }
    }
}
