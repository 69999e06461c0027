/*
 * Acts as an adapter between an evaluator device and an outside service. The constructor reads
 * evsystem.ini once to override the data URL. urlContentAnaly maps a request path to serial and
 * network commands, and onEVEnd turns an evaluator score into a JSON grade body. readPrgA pulls
 * one value out of flat JSON-like text, and setJsonRow fills %name% placeholders in a template.
 */
using System;
using System.Text;
namespace CoustomAPI
{
    public class API
    {
        /// <summary>
        /// Default value, kept unless the ini file supplies a dataurl line.
        /// </summary>
        private string DataURL = "http://192.168.1.201/evaluate/rep";  //收集数据url
        
        public API()
        {
            try
            {
               // Any failure here is caught and swallowed, such as a missing file or a line with
               // no '=' after it, so the default URL stays.
               string k= TextFileRead("evsystem.ini");
               string[] s = k.Split('\n');
               foreach (string d1 in s)
               {
                   // Spaces and carriage returns are removed first, so "dataurl = x" still
                   // matches. A later matching line overrides an earlier one, and [1] keeps only
                   // the text before any second '='.
                   string d2 = d1.Replace(" ", "");
                   d2 = d2.Replace("\r", "");
                   if(d2.Contains("dataurl"))
                   {
                       DataURL = d2.Split('=')[1];
                   }
               }
            }
            catch
            {
 
            }
            
        }
        public bool getJosnArr(string content, ref string os)
        {
            return false;
        }
        //分析收集URL，申请ev，设置评价器设备号 return-true change evaluate controller's num
        public bool urlContentAnaly(string UrlPrg, string PostContent, ref string serialcmd, ref string netcmd, ref string retstr, ref string question)
        {
            // The query string is dropped, so only the path is compared.
            string u = UrlPrg.Split('?')[0];
            if (u == "/api/v1/counters/1/launchEvaluator")
            {
                serialcmd = "ev";
                netcmd = "NETEVC#000#000#000";//总计3个服务窗
                retstr = "non";
                return true;
            }

            return false;
        }
        //helpful, where product from
        public string whoimI()
        {
            return "重庆医保对接协议,调整版";
        }
        //分析评价结果 analyze result
        public void onEVEnd(string evnum, string pjxq, string wzpj, string winname, string manname, ref string rurl, ref string json, ref string head, ref string meth)
        {
            int num = 0;
            rurl = "repeat";
            try
            {
                // A missing or non-numeric evnum leaves num at 0, which gives grade 0.
                num = int.Parse(evnum);
            }
            catch
            {
            }
            if (num > 0)
            {
                // Scores 1 to 5 map to 9, 7, 5, 3 and 1. For example, 2 gives (5-2)*2+1=7. A score
                // of 6 would give -1.
                num = (5 - num) * 2 + 1;
            }
            else
            {
                num = 0;
            }
            json = "{\"data\":{\"grade\":" + num + "}}";
        }

        private string readPrgA(string prg, string content)
        {
            content = content.Replace("\r", "");
            content = content.Replace("\n", "");
            // Removing backslashes turns escaped quotes into plain quotes before keys are
            // compared.
            content = content.Replace("\\", "");
            content = content.Trim();
            int b1 = content.IndexOf('{');
            if (b1 == -1)
            {
                return "";
            }
            // Keeps the text between the first '{' and the next '}', so a nested object cuts the
            // content short at its inner '}'.
            content = content.Substring(b1 + 1, content.Length - 1 - b1);
            int b2 = content.IndexOf('}');
            if (b2 == -1)
            {
                return "";
            }
            content = content.Substring(0, b2);
            int a1 = content.IndexOf("[");
            int a2 = content.IndexOf("]");
            string ds = "";
            if (a1 != -1 && a2 != -1)
            {
                // ds is the first [...] span in the content, returned for any key whose value
                // starts with '['.
                ds = content.Substring(a1, a2 - a1 + 1);
            }
            Console.WriteLine(content);
            // Splitting on ',' and then ':' cuts values that contain those characters. For
            // example, "t":"a:b" yields a.
            string[] rs1 = content.Split(',');
            foreach (string d in rs1)
            {
           
                string[] rs2 = d.Split(':');
          

                if (rs2.Length < 2)
                    continue;


                // The key matches whether it is written bare or in quotes.
                if (rs2[0].Trim() == prg.Trim() || rs2[0].Trim() == "\"" + prg.Trim() + "\"")
                {
                    if (rs2[1].Trim().StartsWith("["))
                    {

                        return ds;
                    }
                    else if (rs2[1].Trim().StartsWith("\"["))
                    {
                       
                        return ds;
                    }
                    string ret = rs2[1].Trim();
                    ret = ret.Replace("\"", "");

                    return ret;
                }

            }
            return "";
        }

             private static string TextFileRead(string Name)
        {
            // Encoding.Default is the system code page, so non-ASCII text in the ini file is read
            // correctly.
            System.IO.StreamReader TrueReader = new System.IO.StreamReader(Name, System.Text.Encoding.Default);//中文防乱码
            string text = "";
            while (!TrueReader.EndOfStream)
            {
                // Lines are joined back with \r\n, which the constructor splits on and strips.
                text += TrueReader.ReadLine();
                text += "\r\n";
            }
            TrueReader.Close();
            return text;
        }
             public string setJsonRow(string src, string name, string v)
             {
                 string ret = "";
                 // Replaces every %name% occurrence, and returns src unchanged if there is none.
                 ret = src.Replace("%" + name + "%", v);
                 return ret;
             }
    }
}
