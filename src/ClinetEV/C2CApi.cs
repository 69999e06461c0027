using ClinetEV;

namespace Cloud2CAPI
{
    /// <summary>
    /// 云端经中转服务器启动串口评价器的评价（B模式），评价结束时把结果上传到服务器：
    /// B模式的结果 TFT43 自己不上传。
    /// </summary>
    public class C2CApi
    {
        private MainWindow mwin;
        private bool evStarted = false;

        public C2CApi(MainWindow win)
        {
            mwin = win;
        }

        //启动评价，返回 JSON 值
        public string startEV(string cmd)
        {
            string ret = mwin.c2cCommadEVB();
            if (ret != "OK")
            {
                return "{\"rst\":\"err\",\"code\":2,\"text\":\"" + ret + "\"}";
            }
            // Set only after a successful start, so EVEnd uploads only results of evaluations
            // started here.
            evStarted = true;
            return "{\"rst\":\"OK\",\"code\":0,\"text\":\"评价已启动。\"}";
        }

        public void EVEnd(string score, string info)
        {
            TFT43 ser = (TFT43)App.Current.Properties["SerialEv"];
            if (evStarted && ser != null)
            {
                // Cleared before the upload, so a repeated EVEnd uploads nothing more.
                evStarted = false;
                ser.upEvaluateDat(score);
            }
        }
    }
}
