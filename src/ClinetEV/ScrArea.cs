/*
 * Holds a screen rectangle in public fields, defaulting to origin 0,0 and the primary work area's
 * size truncated to int.
 */
using System.Windows;

namespace ClinetEV
{
    public class ScrArea
    {
        public int top;
        public int left;
        public int width;
        public int height;
        public ScrArea()
        {
            top = 0;
            left = 0;
            width = (int)SystemParameters.WorkArea.Width;
            height = (int)SystemParameters.WorkArea.Height;
        }
    }
}
