using CoustomAPI;
using Xunit;

namespace ClinetEV.Tests
{
    public class PluginTests
    {
        [Fact]
        public void LaunchEvaluatorMapsToEvaluationWithQueryIgnored()
        {
            API api = new API();
            string serialcmd = "", netcmd = "", retstr = "", question = "";
            // The query after '?' is ignored. The counter in the path maps to the evaluation
            // command.
            Assert.True(api.urlContentAnaly("/api/v1/counters/1/launchEvaluator?counter=1", "", ref serialcmd, ref netcmd, ref retstr, ref question));
            Assert.Equal("ev", serialcmd);
            Assert.Equal("NETEVC#000#000#000", netcmd);
            Assert.Equal("non", retstr);
            // A path with no mapping returns false.
            Assert.False(api.urlContentAnaly("/api/v1/other", "", ref serialcmd, ref netcmd, ref retstr, ref question));
        }

        /// <summary>
        /// "1" gives grade 9. "0" and a non-numeric score both give 0.
        /// </summary>
        [Theory]
        [InlineData("1", 9)]
        [InlineData("0", 0)]
        [InlineData("好", 0)]
        public void EvaluationEndGivesGrade(string score, int grade)
        {
            string rurl = "", json = "", head = "text", meth = "POST";
            new API().onEVEnd(score, "", "", "窗口", "张三", ref rurl, ref json, ref head, ref meth);
            Assert.Equal("repeat", rurl);
            Assert.Equal("{\"data\":{\"grade\":" + grade + "}}", json);
        }
    }
}
