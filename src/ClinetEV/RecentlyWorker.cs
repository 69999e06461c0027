using System;
using System.Collections.Generic;
using System.IO;

namespace ClinetEV
{
    /// <summary>
    /// Keeps recently used numbers in order, with the oldest at index 0.
    /// </summary>
    public class RecentlyWorker
    {
        private List<string> namelist;

        public RecentlyWorker()
        {
            this.namelist = new List<string>();


            // The path is relative, so it resolves against the current working directory; without
            // the file the list starts empty.
            if (File.Exists("Recent.txt"))
            {
                string[] com = CommFun.TextFileRead("Recent.txt").Split('\n');
                for (int i = 0; i < com.Length; i++)
                {
                    string st = com[i];
                    // Stripping "\r" lets both "\n" and "\r\n" line endings load. Blank lines are
                    // skipped.
                    string st2 = st.Replace("\r", "").Trim();
                    if (st2 != "")
                    {
                        this.namelist.Add(st2);
                    }
                }
            }
        }


        public void Login(string num)
        {
            // A number already listed is ignored. It keeps its place and the file is not
            // rewritten.
            if (!this.namelist.Contains(num))
            {
                this.namelist.Add(num);
                if (this.namelist.Count > 5)
                {
                    // The loaded list can hold more than five entries, so seven entries drop the
                    // first two.
                    int count = this.namelist.Count - 5;
                    for (int i = 0; i < count; i++)
                    {
                        this.namelist.RemoveAt(0);
                    }
                }
                string si = "";
                foreach (string sj in this.namelist)
                {
                    si = si + sj + "\r\n";
                }



                if (File.Exists("Recent.txt"))
                {
                    File.Delete("Recent.txt");
                }
                CommFun.TextFileWrite("Recent.txt", si);
            }
        }


        public bool isContains(string num)
        {
            return this.namelist.Contains(num);
        }
    }
}
