/*
 * A login window. It checks the admin name and server address, then posts them to the server's
 * device-list endpoint with an uppercase MD5 hex of the password. On code 0 it stores the parsed
 * list and address application-wide, saves the address to the registry through CommFun, closes
 * itself and opens SelectEQU. A static m_Instance, set by CreateInstance and cleared in
 * LogOnBox_Closed, keeps one window at a time. reShowInitMsgStr shows a rolling list of startup
 * messages. The class also has its own registry helpers under HKLM\SOFTWARE\YPJXT1\CEVClient.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Windows.Automation.Peers;
using System.Data;
using Newtonsoft.Json;
using System.Text.RegularExpressions;


namespace ClinetEV
{
    /// <summary>
    /// mlogon.xaml 的交互逻辑
    /// </summary>
    public partial class Window2 : Window
    {

        /// <summary>
        /// Single open instance; CreateInstance returns it until LogOnBox_Closed sets it back to
        /// null.
        /// </summary>
        static Window2 m_Instance;
        /// <summary>
        /// 加载界面用到的LIST
        /// </summary>
        private List<string> MessageList = new List<string>();
        public Window2()
        {
            InitializeComponent();
            // Prefills the address box from the registry value Address.
            IPInput.Text = CommFun.getRegEdit("Address");
            MessageList.Add("正在初始化...");

        }
        public Window2(int T)
        {
            InitializeComponent();
            IPInput.Text = CommFun.getRegEdit("Address");
            // The list never starts empty, which reShowInitMsgStr relies on when it calls Last().
            MessageList.Add("正在初始化...");

        }
        /// <summary>
        /// 点击设备查询
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            


            string mm = UserNameInput.Text; //获取账户
            string passwd = PassWordInput.Password;     //获取密码



            // First stage only validates. Each failed check throws with its own message, one catch
            // shows it, and ispass stays false so no request is sent. The password itself is not
            // checked.
            bool ispass = false;
            try
            {


                //判断非空
                if (mm == "")
                {
                    throw (new Exception("请输入管理员工号或昵称"));
                }
                else if (IPInput.Text == "")
                {
                    throw (new Exception("尚未设置服务器IP,请先输入服务器IP"));
                }
                else if (!CheckIsUrl(IPInput.Text))
                {
                    throw (new Exception("服务器地址格式不正确"));
                }
                ispass = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            if (ispass)
            {
                try
                {
                    string serverIP = IPInput.Text;
                    if (serverIP.Substring(0, 4) != "http")
                    {
                        serverIP = "http://" + serverIP;
                    }
                    //发送数据
                    string webstr = serverIP + "/xb/php/GetEqulist.php?M=" + System.Web.HttpUtility.UrlEncode(mm) + "&P=" + Md5Hash(passwd).ToUpper();

                    // The account is URL-encoded into the query and the password is sent only as
                    // its MD5 in uppercase hex.
                    string result = HttpAJAX.Request("", webstr, "POST");

                    //反序列化
                    sequlist shebei_list = null;
                    try
                    {
                        // A reply that is not valid JSON lands in the catch, and a JSON null
                        // leaves shebei_list null; both show the same message and stop.
                        shebei_list = JsonConvert.DeserializeObject<sequlist>(result);
                    }
                    catch
                    {
                        MessageBox.Show("管理员工号查询异常，请检查");
                        return;
                    }
                    if (shebei_list == null)
                    {
                        MessageBox.Show("管理员工号查询异常，请检查");
                        return;
                    }
                    // Code 0 is success; any other code shows the server's msg and leaves this
                    // window open.
                    if (shebei_list.code == 0)
                    {
                        // Stored under the keys Eqlist and IpInput. The address is stored as
                        // typed, without the added scheme.
                        Application.Current.Properties["Eqlist"] = shebei_list;

                        //设置全局变的IP地址
                        Application.Current.Properties["IpInput"] = IPInput.Text;

                        //存储IP地址
                        CommFun.regEditSave(IPInput.Text, "Address");

                        // The device window is created before this one closes and is shown after
                        // it.
                        SelectEQU eqwin = new SelectEQU();
                       
                        //获取当前窗口
                        Window CurWin = Window.GetWindow(this);

                        //关闭当前窗口
                        CurWin.Close();


                        eqwin.Show();

                    }
                    else
                    {
                        //显示错误信息
                        MessageBox.Show(shebei_list.msg);
                    }

                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }

        }


        
        /// <summary>
        /// 验证URL格式是否正确
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static bool CheckIsUrl(string url)
        {
            if (CheckIsUrlFormat(url))
            {
                return true;
            }
            else
            {
                if (CheckIsUrlFormatHttps(url)) return true;
                else return false;
            }
        }

        private static string urlAddHttp(string url)
        {
            // Returns the prefixed address when it passes CheckIsUrl, or "" when it does not.
            string tempURL = "http://" + url;
            if (CheckIsUrl(tempURL)) return tempURL;
            else return "";
        }

        /// <summary>
        /// 验证http地址格式是否正确
        /// </summary>
        /// <param name="strValue"></param>
        /// <returns></returns>
        public static bool CheckIsUrlFormat(string strValue)
        {
            return CheckIsFormat(@"^(http://)?([\w-]+\.)+[\w-]+(:\d+)?(/[\w- ./?%&=]*)?$", strValue);
        }

        public static bool CheckIsUrlFormatHttps(string strValue)
        {
            return CheckIsFormat(@"^(https://)?([\w-]+\.)+[\w-]+(:\d+)?(/[\w- ./?%&=]*)?$", strValue);
        }

        //验证是否匹配正则表达式
        public static bool CheckIsFormat(string strRegex, string strValue)
        {
            // Null, empty or whitespace-only input returns false without running the regex.
            if (strValue != null && strValue.Trim() != "")
            {
                Regex re = new Regex(strRegex);
                if (re.IsMatch(strValue))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
                return false;
        }

        private void PassWordInput_LostFocus(object sender, RoutedEventArgs e)
        {
            string mm = PassWordInput.Password;
        }
        /// <summary>
        /// MD5加密
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private string Md5Hash(string input)
        {
            // Encoding.Default is the system code page, so non-ASCII passwords hash to different
            // bytes on machines with different code pages. The result is 32 lowercase hex
            // characters, and the caller uppercases them.
            MD5CryptoServiceProvider md5Hasher = new MD5CryptoServiceProvider();
            // Convert the input string to a byte array and compute the hash.
            byte[] data = md5Hasher.ComputeHash(Encoding.Default.GetBytes(input));
            StringBuilder sBuilder = new StringBuilder();

            // Loop through each byte of the hashed data 
            // and format each one as a hexadecimal string.
            for (int i = 0; i < data.Length; i++)
            {
                sBuilder.Append(data[i].ToString("x2"));
            }
            // Return the hexadecimal string.
            return sBuilder.ToString();
        }




        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Writes under HKLM, which needs write access there. Any failure is swallowed, and the
        /// method returns true either way.
        /// </summary>
        private bool regEditSave(string str, string key)
        {
            try
            {
                RegistryKey registryHKLM = Registry.LocalMachine;
                RegistryKey myregist = registryHKLM.OpenSubKey("SOFTWARE", true);
                // Creates the YPJXT1\CEVClient key chain if it is missing, then reopens it
                // writable to set the value.
                myregist.CreateSubKey("YPJXT1").CreateSubKey("CEVClient");
                RegistryKey myskey = registryHKLM.OpenSubKey("SOFTWARE\\YPJXT1\\CEVClient", true);
                myskey.SetValue(key, str);
            }
            catch
            {
            }
            return true;
        }

        private string getRegEdit(string Key)
        {
            string Value = "";
            RegistryKey registryHKLM = Registry.LocalMachine;
            try
            {
                RegistryKey key = registryHKLM.OpenSubKey("SOFTWARE\\YPJXT1\\CEVClient");
                // A missing key or value causes a NullReferenceException that the catch absorbs,
                // so the method returns "".
                Value = key.GetValue(Key).ToString();
            }
            catch
            {
            }
            return Value;

        }

        private void Label_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            // Hover or click on the label shows the menu; leaving the menu hides it again.
            logonmenu.Visibility = Visibility.Visible;
        }

        private void logonmenu_MouseLeave(object sender, MouseEventArgs e)
        {
            logonmenu.Visibility = Visibility.Hidden;
        }

        private void Label_MouseEnter_1(object sender, MouseEventArgs e)
        {
            logonmenu.Visibility = Visibility.Visible;
        }


        private void LogOnBox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Hides the menu before dragging; DragMove throws when the button is no longer
            // pressed, and the empty catch ignores that.
            logonmenu.Visibility = Visibility.Hidden;
            try
            {
                this.DragMove();
            }
            catch
            {
            }
        }

        private void MenuItem_Click_1(object sender, RoutedEventArgs e)
        {
        }

        private void MenuItem_Click_2(object sender, RoutedEventArgs e)
        {
            Window CurWin = Window.GetWindow(this);

            //关闭当前窗口
            CurWin.Close();
        }

        /// <summary>
        /// n reaches the constructor only when a new window is built; otherwise the open window is
        /// returned.
        /// </summary>
        public static Window2 CreateInstance(int n)
        {
            if (m_Instance == null)
            {
                m_Instance = new Window2(n);
            }
            return m_Instance;
        }

        private void LogOnBox_Closed(object sender, EventArgs e)
        {
            m_Instance = null;
        }

        private void LogOnBox_Activated(object sender, EventArgs e)
        {

        }


        /// <summary>
        /// 显示启动时初始化信息 
        /// </summary>
        /// <param name="str"></param>
        public void reShowInitMsgStr(string str)
        {
            // Skips a message equal to the last one shown. After an add, a count of 8 drops the
            // oldest, so seven lines remain: seven entries plus a new one makes 8, then the first
            // is removed.
            if (MessageList.Last() != str)
            {
                MessageList.Add(str);
                if (MessageList.Count >= 8)
                {
                    MessageList.RemoveAt(0);

                }

                string showStr = "";
                foreach (string strTemp in MessageList)
                {
                    showStr += strTemp + "\n";
                }
                try
                {
                    // Setting Text from a thread other than the window's throws, and the catch
                    // only writes the error to the console.
                    MessageShowBlock.Text = showStr;
                }
                catch (Exception e)
                {
                    Console.WriteLine("显示错误：" + e.Message);
                }
            }

        }
    }
}
