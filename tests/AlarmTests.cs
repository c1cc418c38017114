using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace tests
{
    /// <summary>The alarm screen's ping check and its SMS, through the stand-ins for ping.exe and the modem.</summary>
    public class AlarmTests
    {
        [Fact]
        public void Ping_tells_an_answering_address_from_one_that_does_not_resolve()
        {
            Environment.SetEnvironmentVariable("PATH", Path.Combine(Stack.Repo, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH"));
            MethodInfo ping = typeof(sytemex.System_Bj_Info_Form).GetMethod("CmdPing", BindingFlags.NonPublic | BindingFlags.Static);
            Assert.Equal("连接", ping.Invoke(null, new object[] { "127.0.0.1" }));
            Assert.Equal("异常", ping.Invoke(null, new object[] { "nosuchhost.invalid" }));
        }

        [Fact]
        public void Sms_goes_to_the_outbox_with_its_number()
        {
            string outbox = Path.Combine(Path.GetTempPath(), "outbox_" + Guid.NewGuid().ToString("N") + ".txt");
            Environment.SetEnvironmentVariable("MYSMS_OUTBOX", outbox);
            Assert.True(threadt.smsend.InitModem(1, 115200));
            Assert.True(threadt.smsend.SendSms(1, 115200, "备机网络中断", "13800000000", false, false, false));
            Assert.False(threadt.smsend.SendSms(1, 115200, "x", "", false, false, false));
            string[] lines = File.ReadAllLines(outbox);
            Assert.Single(lines);
            Assert.EndsWith("\t13800000000\t备机网络中断", lines[0]);
        }
    }
}
