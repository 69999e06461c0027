/*
 * Shows a menu window whose seven labels show entries 1 to 7 of a string array from the owning
 * MainWindow. Clicking a grid named G plus a number sends the entry at that index back through
 * MainWindow.sendDirectionTxt and closes the menu. Clicks look up the array given to the
 * constructor; setContent only relabels.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ClinetEV;

namespace Clent
{
    /// <summary>
    /// pausemenu.xaml 的交互逻辑
    /// </summary>
    public partial class pausemenu : Window
    {
        private MainWindow mwin = null;
        String[] contents =null;
        /// <summary>
        /// arr must hold at least eight entries, because index 0 is never shown.
        /// </summary>
        public pausemenu(MainWindow parent,string[] arr)
        {
            
            mwin = parent;
            InitializeComponent();
            contents = arr;
            l1.Content = arr[1];
            l2.Content = arr[2];
            l3.Content = arr[3];
            l4.Content = arr[4];
            l5.Content = arr[5];
            l6.Content = arr[6];
            l7.Content = arr[7];
        }

        public void setContent(string[] arr)
        {
            
            l1.Content = arr[1];
            l2.Content = arr[2];
            l3.Content = arr[3];
            l4.Content = arr[4];
            l5.Content = arr[5];
            l6.Content = arr[6];
            l7.Content = arr[7];
        }

        public void senddir(string txt)
        {
            mwin.sendDirectionTxt(txt);
            
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Grid g = (Grid)sender;
            Console.WriteLine("菜单点击"+g.Name);
            try
            {
                // A grid named "G4" gives index 4 and sends contents[4]. A name that does not
                // parse, or an index past the array, lands in the catch, which also closes the
                // menu.
                int iIndex = Convert.ToInt32(g.Name.Replace("G", ""));
                if (contents[iIndex] == "")
                {
                }
                else {
                    senddir(contents[iIndex]);
                    
                }
                this.Close();
            }
            catch { this.Close(); }

        }

     
    }
}
