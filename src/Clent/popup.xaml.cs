/*
 * A floating menu window tied to the main window, kept as a single instance in a static field. Its
 * menu items call the main window's file display, quit and screen-capture start/stop methods.
 * Capture start and stop run only when the registry value WifiDevID is empty, which the code
 * treats as the USB connection. The exit image closes the window and clears the static field, so
 * the next CreateInstance builds a fresh window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Net.Sockets;
using ClinetEV;

namespace Clent
{
    /// <summary>
    /// popup.xaml 的交互逻辑
    /// </summary>
    public partial class popup : Window
    {
        /// <summary>
        /// Shared instance; null means no popup is open.
        /// </summary>
        static popup m_Instance;

        MainWindow mwin;

        public popup(MainWindow parent)
        {
            mwin = parent;
            InitializeComponent();

        }

        /// <summary>
        /// The parent is used only when a new window is built; while one exists, later calls return
        /// it with its first parent and ignore the argument.
        /// </summary>
        public static popup CreateInstance(MainWindow parent)
        {
            if (m_Instance == null)
            {
                m_Instance = new popup(parent);
            }
            return m_Instance;
        }

        private void Window_LostFocus_1(object sender, RoutedEventArgs e)
        {
        }

        private void imgExit_MouseEnter(object sender, MouseEventArgs e)
        {
            BitmapImage bi = new BitmapImage(new Uri("./IMG/exit1.png", UriKind.Relative));
            imgExit.Source = bi;
        }

        private void imgExit_MouseLeave(object sender, MouseEventArgs e)
        {
            BitmapImage bi = new BitmapImage(new Uri("./IMG/exit.png", UriKind.Relative));
            imgExit.Source = bi;
        }

        private void imgExit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A closed WPF window cannot be shown again, so the field is cleared and
            // CreateInstance makes a new one next time.
            m_Instance.Close();
            m_Instance = null;
        }

        private void MenuItem_Click_1(object sender, RoutedEventArgs e)
        {
            mwin.padShowFile();
        }

        //退出软件
        private void MenuItem_Click_2(object sender, RoutedEventArgs e)
        {
            mwin.quitsystem();
        }
        //停止摄像头投屏
        private void MenuItem_Click_3(object sender, RoutedEventArgs e)
        {
            // An empty WifiDevID means USB mode, and only then does capture stop; any other value
            // shows the USB-only message.
            string Zsocket_ip = CommFun.getRegEdit("WifiDevID");
            if (Zsocket_ip == "")//如果是USB方式下才能进行投屏
            {
                mwin.tScreen.StopCap();

            }
            else {
                MessageBox.Show("投屏功能需在USB方式下使用。");
            }
        }

        //打开摄像头
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Same USB check as the stop item; start runs only when WifiDevID is empty.
            string Zsocket_ip = CommFun.getRegEdit("WifiDevID");
            if (Zsocket_ip == "")//如果是USB方式下才能进行投屏
            {
                mwin.tScreen.StartCap();

            }
            else
            {
                MessageBox.Show("投屏功能需在USB方式下使用。");
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try 
            {
                // DragMove throws when the left button is no longer pressed, and the empty catch
                // ignores that.
                this.DragMove();
            }
            catch
            {

            }
        }
    }
    }
