namespace ClinetEV
{
    /// <summary>
    /// 当前登录状态：姓名、工号，以及签退后待登录的工号。
    /// </summary>
    public class logonInfo
    {
        /// <summary>
        /// All three fields start as empty strings, never null.
        /// </summary>
        public string name = "";
        public string num = "";
        public string latenum = "";
    }
}
