/*
 * Lets a worker change the login password that the logon window checks, stored as an MD5 hex
 * string in a per-worker text file in the Documents folder. The old password is verified with the
 * same rules as logonCheckPW: the file's hash, an empty file with an empty password, or 123456
 * when there is no file. The two new entries must then match, and the file is rewritten to suit
 * the new value. The remaining handlers cover the hover images, window dragging and moving through
 * the fields with Enter.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.IO;

namespace ClinetEV
{
    /// <summary>
    /// ReSetPW.xaml 的交互逻辑
    /// </summary>
    public partial class ReSetPW : Window
    {
        public ReSetPW()
        {
            InitializeComponent();
        }

        private void imgExit_MouseLeave(object sender, MouseEventArgs e)
        {
            BitmapImage logo = new BitmapImage();
            logo.BeginInit();
            // Leaving the exit image restores its normal picture; entering it swaps in the
            // highlighted one.
            logo.UriSource = new Uri("./IMG/exit.png", UriKind.Relative);
            logo.EndInit();
            imgExit.Source = logo;
        }

        private void imgExit_MouseEnter(object sender, MouseEventArgs e)
        {
            BitmapImage logo = new BitmapImage();
            logo.BeginInit();
            logo.UriSource = new Uri("./IMG/exit1.png", UriKind.Relative);
            logo.EndInit();
            imgExit.Source = logo;
        }

        private void imgExit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Closes this dialog only; the login window underneath stays open.
            Close();
        }

        private void Window_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws if the left button is no longer pressed; the empty catch ignores
                // this.
                DragMove();
            }
            catch
            { 

            }
        }

        /// <summary>
        /// Enter moves focus to the next focusable element and never submits, so the change must be
        /// confirmed with the button.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            { // Call Enter to move focus.
                TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next);
                UIElement elementWithFocus = Keyboard.FocusedElement as UIElement;
                if (elementWithFocus != null)
                {
                    elementWithFocus.MoveFocus(request);
                }

                // Mark the event as handled so the KeyDown event doesn't get raised again
                // by the element we just sent focus to.
                e.Handled = true;
            }
            base.OnKeyDown(e);
        }



        private void Window_ContentRendered_1(object sender, EventArgs e)
        {
            // Focuses the worker field once the window is drawn and moves the window 50 pixels
            // above its starting position.
            this.worker.Focus();
            this.Top = this.Top - 50;
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // The same file-name guard as the logon check; a rejected id gets the general failure
            // message.
            if (worker.Text.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                MessageBox.Show("修改密码失败，请稍后再试");
                return;
            }
            string userdoc = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                string filename = userdoc + "\\" + worker.Text + ".txt";
                if (File.Exists(filename))
                {
                    string data = System.IO.File.ReadAllText(filename);
                    data = data.Replace("\n", "").Replace(" ", "").Replace("\t", "").Replace("\r", "");
                    // The empty branches mean the old password is accepted; only a failure returns
                    // early.
                    if (CommFun.Md5Hash(pwd.Password) == data)  
                    {

                    }
                    else
                    {
                        if ((data == "")&&(pwd.Password == ""))
                        {
                           
                        }
                        else
                        {
                            MessageBox.Show("原密码错误，请重新输入。可以试一试默认密码123456");
                            return;
                        }                        
                    }
                }
                else
                {
                    if (pwd.Password == "123456")
                    { }
                    else
                    {
                        MessageBox.Show("原密码错误，请重新输入。可以试一试默认密码123456");
                        return;                         
                    }
                }
                // Both new entries must be identical before any file is touched.
                if (npwd.Password == npwd1.Password)
                {

                }
                else
                {
                    MessageBox.Show("两次输入的新密码不一致，请重新输入。");
                    return;
                }
                // A new password of 123456 deletes the file, so the no-file rule accepts 123456
                // again. File.Delete does not throw when the file does not exist.
                if (npwd.Password == "123456")
                {
                    try
                    {
                        File.Delete(filename);
                    }
                    catch
                    {
                        MessageBox.Show("修改密码失败，请稍后再试");
                        return;                        
                    }
                }
                else if (npwd.Password == "")
                {
                    try
                    {
                        // An empty new password leaves an empty file, which the logon check
                        // accepts only with an empty password.
                        File.Delete(filename);
                    }
                    catch
                    {
                        MessageBox.Show("修改密码失败，请稍后再试");
                        return;
                    }
                    try
                    {
                        File.Create(filename).Close();
                    }
                    catch
                    {
                        MessageBox.Show("修改密码失败，请稍后再试");
                        return;
                    }
                  
                }
                else
                {
                    try
                    {
                        // Any other value replaces the file with the 32-character lowercase MD5
                        // hex of the new password.
                        File.Delete(filename);
                    }
                    catch
                    {
                        MessageBox.Show("修改密码失败，请稍后再试");
                        return;
                    }
                    try
                    {
                        File.Create(filename).Close();
                        File.WriteAllText(filename, CommFun.Md5Hash(npwd.Password));
                    }
                    catch
                    {
                        MessageBox.Show("修改密码失败，请稍后再试");
                        return;
                    }
                     
                }
                // Success is reported only after the file has been rewritten, and the dialog then
                // closes.
                MessageBox.Show("修改密码成功，请用新密码登录");
                this.Close();
        }
    }
}
