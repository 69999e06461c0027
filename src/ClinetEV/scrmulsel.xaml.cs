/*
 * A window with one button per entry of the string array stored in Application.Current.Properties
 * under "MulName". Clicking a button sends the ASCII text "MULEV#" plus that button's zero-based
 * index over the socket stored under "KeySock". A static m_Instance from CreateInstance keeps a
 * single window, and Window_Closed_1 clears it.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Net.Sockets;

namespace ClinetEV
{
    /// <summary>
    /// scrmulsel.xaml 的交互逻辑
    /// </summary>
    public partial class ScrMulSel : Window
    {
        static ScrMulSel m_Instance;


        
        public ScrMulSel()
        {
            InitializeComponent();

            
        }

        private void Window_Loaded_1(object sender, RoutedEventArgs e)
        {


            //初始化按键显示
            NameList.Children.Clear();
            // "MulName" must hold a string[] before the window loads; if it is missing, the cast
            // yields null and reading Length throws.
            string[] mulname = (string[])Application.Current.Properties["MulName"];
            
            for (int i = 0; i < mulname.Length; i++)
            {
                string ch = mulname[i];
                nameButtonAdd(ch, i);
            }

        }
        
        /// <summary>
        /// 每个工号增加一个按钮
        /// </summary>
        /// <param name="Name"></param>
        private void nameButtonAdd(string Name, int N)
        {


            Button button = new Button();
            // The index is kept in the button's Name so SendEVMsg can recover it; the third name
            // becomes "MULBTN_2".
            button.Name = "MULBTN_" + N;
            button.Content = Name;
            button.SetResourceReference(Button.StyleProperty, "NamesBtn");
            button.Click += SendEVMsg;
            NameList.Children.Add(button);

        }

        private void SendEVMsg(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            string myID_Name = button.Name;
            //获取第几个人
            string myID=(myID_Name.Split('_'))[1];;
            Console.WriteLine("按钮序号：" + myID_Name.Split('_')[1]);

            Socket s = (Socket)Application.Current.Properties["KeySock"];
            // A missing socket and a failed Send both show the same message, and nothing is
            // retried.
            if (s != null)
            {
                string SumID = "MULEV#" + myID;
                byte[] msgTosend = Encoding.ASCII.GetBytes(SumID);
                try
                {
                    s.Send(msgTosend);
                }
                catch
                {
                    MessageBox.Show("连接已中断，请检查后重试");
                }


            }
            else
            {
                MessageBox.Show("连接已中断，请检查后重试");
            }
        }

        /// <summary>
        /// Returns the open window while one exists; n is not passed on.
        /// </summary>
        public static ScrMulSel CreateInstance(int n)
        {
            if (m_Instance == null)
            {
                m_Instance = new ScrMulSel();
            }
          
            
            return m_Instance;
        }

        private void Window_Closed_1(object sender, EventArgs e)
        {
            // Clearing the field lets CreateInstance build a new window after this one closes.
            m_Instance = null;
        }

        private void imgExit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void imgExit_MouseLeave(object sender, MouseEventArgs e)
        {
            BitmapImage bi = new BitmapImage(new Uri("./IMG/exit.png", UriKind.Relative));
            imgExit.Source = bi;
        }

        private void imgExit_MouseEnter(object sender, MouseEventArgs e)
        {
            BitmapImage bi = new BitmapImage(new Uri("./IMG/exit1.png", UriKind.Relative));
            imgExit.Source = bi;
        }

        private void Window_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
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
