using Clent2;
using Xunit;

namespace ClinetEV.Tests
{
    public class UartTests
    {
        [Fact]
        public void PadReplyGivesTheKeyPressed()
        {
            // The stray 0x10 is skipped. The key is the byte after 0x55 0xC5.
            Assert.Equal("2", Uart.AnalyReciveDat(new byte[] { 0x10, 0x55, 0xC5, 0x02 }));
            // With two replies, the first one found wins.
            Assert.Equal("0", Uart.AnalyReciveDat(new byte[] { 0x55, 0xC5, 0x00, 0x55, 0xC5, 0x01 }));
            Assert.Equal("none", Uart.AnalyReciveDat(new byte[] { 0x55, 0xC0, 0x55, 0xC5 }));
            // A header with no key byte, or key 0x07, gives "none".
            Assert.Equal("none", Uart.AnalyReciveDat(new byte[] { 0x55, 0xC5, 0x07 }));
        }
    }
}
