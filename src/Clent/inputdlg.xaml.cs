/*
 * A modal prompt window that shows the caller's text as its label, holds a Temp string property,
 * and closes with a false result from its one button handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Clent
{
    /// <summary>
    /// inputdlg.xaml 的交互逻辑
    /// </summary>
    public partial class InputDlg : Window
    {
        private String _temp = "";
        public InputDlg(String LableTXT)
        {
            InitializeComponent();
            title.Content = LableTXT;
        }

        public string Temp
        {
            get { return _temp; }
            set
            {
                _temp = value;
            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and makes that call
            // return false.
            DialogResult = false;
        }
    }
}
