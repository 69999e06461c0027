/*
 * A WPF window that exposes its progress bar value and caption label through setter and getter
 * methods, so other code can drive and read the progress it shows.
 */
using System.Windows;

namespace Clent
{
    /// <summary>
    /// ProgressShow.xaml 的交互逻辑
    /// </summary>
    public partial class ProgressShow : Window
    {
        public ProgressShow()
        {
            InitializeComponent();
        }
        public void setProgress(double n)
        {
            pbar.Value = n;

        }
        public double getProgress()
        {
            return pbar.Value;
        }
        public void setText(string txt)
        {
            introtxt.Content = txt; 
        }
    }
}
