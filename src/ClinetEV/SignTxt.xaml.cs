/*
 * Lets a staff member view and change a short personal signature, kept inside the photo field of
 * their worker record on the report server. SetOrg must be called before the window renders. On
 * render, the organisation number is used to fetch the worker list into wdata, and the staff
 * number is used to find the record. The stored field has the form name[signature: the part before
 * the first '[' is kept, and the part after it is the signature. The OK button checks the text,
 * then WriteSignContent rebuilds the field and posts it back to the server.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;


namespace ClinetEV
{
    /// <summary>
    /// SignTxt.xaml 的交互逻辑
    /// </summary>
    public partial class SignTxt : Window
    {
        /// <summary>
        /// Set only by SetOrg, then read when the window renders and again when saving.
        /// </summary>
        string UserOrgNum = "";
        string StaffNum = "";
        
        public SignTxt()
        {
            InitializeComponent();
        }
        public void SetOrg(string OrgNum, string Staff)
        {
            UserOrgNum = OrgNum;
            StaffNum = Staff;
        }
        private void Window_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch { }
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

        private void imgExit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Empty text asks for confirmation and, on OK, clears the stored signature. More than
            // 12 characters only shows a message and writes nothing.
            if (SignInput.Text.Length == 0)
            {
                MessageBoxResult mr = MessageBox.Show("您没有输入任何文本，点击确定，将不再显示个性签名。", "通知", MessageBoxButton.OKCancel);
                if (mr == MessageBoxResult.OK)
                {
                    WriteSignContent("");
                }
                else
                {
                    return;
                }
                

            }
            else if (SignInput.Text.Length > 12)
            {
                MessageBox.Show("个性签名不能超过12个字");
            }
            else
            {
                WriteSignContent(SignInput.Text);
            }
        }
        /// <summary>
        /// Rebuilds the photo field for the worker whose id equals the trimmed StaffNum, then
        /// uploads it. It works from wdata as loaded on render, not from a fresh copy. An empty str
        /// removes the signature, so "a.jpg[old" becomes "a.jpg". A blank field, or one with no
        /// '[', is left alone and the window stays open.
        /// </summary>
        private void WriteSignContent(string str)
        {
            
            workerlist wlist = wdata;

            // Sent as MechNum on upload. The same fixed value is used when reading.
            string mechnem = "10001";
            if (wlist.code == 0)//成功标记为0
            {
                foreach (workerdata wt in wlist.data)
                {
                    
                    if (wt.id.ToString() == StaffNum.Trim())
                    {
                        if (str == "")
                        {
                            string writestr = wt.photo;
                            if (writestr.Trim() == "")
                            {
                                //没有就退出，不写
                            }
                            else
                            {
                                string[] a = writestr.Split('[');
                                if (a.Length == 1)//没找到[
                                {
                                }
                                else
                                {
                                    string newphoto = a[0];
                                    this.writeDateBasePhotoRec(newphoto, mechnem, wt.ser);
                                }
                            }
                        }
                        else
                        {
                            string writestr = wt.photo;
                            string newphoto;
                            if (writestr.Trim() == "")
                            {
                                // Stripping '[' keeps the signature as the only part after the
                                // single separator, so reading it back with Split('[') returns it
                                // whole in a[1]. "%" is removed as well.
                                str = str.Replace("%", "");//强制不能写入%
                                str = str.Replace("[", "");//强制不能写入[
                                newphoto = "[" + str;
                            }
                            else
                            {
                                string[] a = writestr.Split('[');
                                if (a.Length == 1)//没找到[
                                {
                                    // A field with no '[' has its commas removed before the
                                    // signature is appended, so "a,b.jpg" with "hi" gives
                                    // "ab.jpg[hi".
                                    writestr = writestr.Replace(",", "");
                                    str = str.Replace("%", "");//强制不能写入%
                                    str = str.Replace("[", "");//强制不能写入[
                                    newphoto = writestr + "[" + str;
                                }
                                else
                                {
                                    str = str.Replace("%", "");//强制不能写入%
                                    str = str.Replace("[", "");//强制不能写入[
                                    // Any old signature after the first '[' is dropped, so
                                    // "a.jpg[old" with "new" gives "a.jpg[new".
                                    newphoto = a[0] + "[" + str;
                                }

                            }
                            this.writeDateBasePhotoRec(newphoto, mechnem, wt.ser);

                        }

                        // Only the first matching worker is updated. If none matches, nothing is
                        // sent and no message appears.
                        break;

                    }
                }
            }
            else
            {
                MessageBox.Show(wlist.msg);
            }
        }


        /// <summary>
        /// Posts the new field value as URL-encoded query parameters, with an empty body, to the
        /// SetPhoto endpoint under the server address read from the registry. Only the exact reply
        /// "OK" counts as success and closes the window; any other reply leaves it open for another
        /// try.
        /// </summary>
        private void writeDateBasePhotoRec(string value, String mech, String ser)
        {
            
            String httpAdd2 = CommFun.getRegEdit("Address");

            string url = "/xb/Android//SetPhoto.php?MechNum="+mech+"&SER="+ser+"&FileName=" + System.Web.HttpUtility.UrlEncode(value);
            String strUrl = httpAdd2 + url;
            string rtnstr = HttpAJAX.Request(string.Empty, strUrl, "POST");
            if (rtnstr == "OK")
            {
                MessageBox.Show("签名保存成功，再次登录后将显示新的签名");
                this.Close();
            }
            else
            {
                MessageBox.Show("签名上传失败，请稍后再试");
            }
        }
        /// <summary>
        /// Filled by Window_ContentRendered_1 and read by WriteSignContent.
        /// </summary>
        workerlist wdata;
        private void Window_ContentRendered_1(object sender, EventArgs e)
        {            
            string mechnumww = "10001";//机构号固定为10001，这里没有什么用
            String httpAdd2 = CommFun.getRegEdit("Address");//报告服务器地址
            
          
            string[] arr = httpAdd2.Split(new string[] { "//" }, 2, StringSplitOptions.RemoveEmptyEntries);
            
            try
            {
                string rpp1 = arr[1];
                String RPstrIp = rpp1.Split(':')[0];
                System.Net.IPAddress ipAd;
                // Only an IP-literal host is treated as local network mode and pinged, with a 720
                // ms timeout. A host name counts as cloud mode, and the window closes.
                if (System.Net.IPAddress.TryParse(RPstrIp, out ipAd))
                {
                    //局域网模式可以设置签名，云模式的可以到中心平台上设置

                    System.Net.NetworkInformation.Ping ping2 = new System.Net.NetworkInformation.Ping();
                    System.Net.NetworkInformation.PingReply pingReply2 = ping2.Send(RPstrIp, 720);
                    Console.WriteLine("启动PING：" + ipAd.ToString() + " ");
                    if (pingReply2.Status == System.Net.NetworkInformation.IPStatus.Success)
                    {
                    }
                    else
                    {
                        MessageBox.Show("无法连接服务器，请等待服务器开机后再设置个性签名。");
                        Close();
                        return;
                    }

                }
                else {
                    MessageBox.Show("云模式不支持个性签名");
                    Close();
                    return;
                }
                
            }
            catch
            {
                MessageBox.Show("未知错误，不能运行个性签名");
                Close();
                return;
            }
           
            string url2 = "/xb/php/GetWorkerRaw.php?MechNum=" + mechnumww + "&Org="+UserOrgNum;
            String strUrl = httpAdd2 + url2;
            string rtnstr = HttpAJAX.RequestByGet(strUrl);
            try {
                 // A reply that is not valid JSON lands in the catch and closes the window.
                 wdata = Newtonsoft.Json.JsonConvert.DeserializeObject<workerlist>(rtnstr); 
            }
            catch 
            {
                System.Windows.MessageBox.Show("网络没有响应，暂时无法配置个性签名");
                this.Close();
                return;
            }
            if (wdata != null && wdata.code == 0)//成功标记为0
            {
                foreach (workerdata wt in wdata.data)
                {
                   
                    if (wt.id.ToString() == StaffNum.Trim())
                    {
                        string readstr = wt.photo;
                        if (readstr.Trim() == "")
                        {
                            //没有读到签名
                        }
                        else
                        {
                            // Fills the box with the text after the first '['. A field without '['
                            // leaves the box empty.
                            string[] a = readstr.Split('[');
                            if (a.Length == 1)//没找到[
                            {
                            }
                            else
                            {
                                SignInput.Text = a[1];
                            }
                        }
                        break;

                    }
                }
                


                
            }
            else
            {
                System.Windows.MessageBox.Show("数据错误，暂时无法配置个性签名");
                this.Close();
                return;
            }
               

        }
    }
}
