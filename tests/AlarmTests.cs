/*
 * Tests the alarm screen in three ways: its private ping check, its SMS sending, and the watcher
 * threads it starts. Two tests put a script named ping.exe first on the PATH and count the lines
 * it logs to measure how often watchers ping. `button5_Click` starts the watchers and
 * `button6_Click` stops them. Each test restores PATH, and stops its watchers before ending.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace tests
{
    /// <summary>The alarm screen's ping check and its SMS, through the stand-ins for ping.exe and the modem.</summary>
    public class AlarmTests
    {
        [Fact]
        public void Ping_tells_an_answering_address_from_one_that_does_not_resolve()
        {
            // The colon-separated PATH is the Unix form, so the repo's stubs folder is searched
            // before any system ping.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(Stack.Repo, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH"));
            // `CmdPing` is private and static, so it is reached by reflection and invoked with a
            // null target.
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
            // An empty number must fail and must write nothing, which is why the outbox holds
            // exactly one line below.
            Assert.False(threadt.smsend.SendSms(1, 115200, "x", "", false, false, false));
            string[] lines = File.ReadAllLines(outbox);
            Assert.Single(lines);
            // Only the tab-separated number and text at the end are checked; whatever comes before
            // the first tab is not compared.
            Assert.EndsWith("\t13800000000\t备机网络中断", lines[0]);
        }

        /// <summary>
        /// The alarm screen set to watch the addresses, with a ping.exe first on the PATH that
        /// answers and records each address it is asked for in log.
        /// </summary>
        static sytemex.System_Bj_Info_Form Screen(string log, params string[] ips)
        {
            string dir = Path.Combine(Path.GetTempPath(), "fakeping_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // The script logs its third argument, taken to be the address, and prints a zero-loss
            // reply.
            File.WriteAllText(Path.Combine(dir, "ping.exe"), "#!/bin/sh\necho \"$3\" >> " + log + "\necho '(0% loss)'\n");
            // The script must be executable before the shell will run it from the PATH.
            Process.Start("chmod", "+x " + Path.Combine(dir, "ping.exe")).WaitForExit();
            Environment.SetEnvironmentVariable("PATH", dir + ":" + Environment.GetEnvironmentVariable("PATH"));
            // An empty log makes every later line count equal the pings made since the screen was
            // built.
            File.WriteAllText(log, "");
            sytemex.System_Bj_Info_Form f = new sytemex.System_Bj_Info_Form();
            foreach (string ip in ips) Screens.Field<CheckedListBox>(f, "checkedListBox1").Items.Add(ip, true);
            Screens.Field<ListBox>(f, "listBox1").Items.Add("13800000000");
            Screens.Field<RichTextBox>(f, "richTextBox1").Text = "备机网络中断";
            return f;
        }

        static int Pings(string log) { return File.ReadAllLines(log).Length; }

        [Fact]
        public void Each_checked_standby_gets_one_watcher_and_a_restart_leaves_no_old_one()
        {
            string path = Environment.GetEnvironmentVariable("PATH"), log = Path.GetTempFileName();
            sytemex.System_Bj_Info_Form f = Screen(log, "127.0.0.21", "127.0.0.22", "127.0.0.23");
            try
            {
                // Workers that start late, as on a busy machine: each waits 100 ms before its first step.
                AsyncLocal<int> slow = new AsyncLocal<int>(a => { if (a.ThreadContextChanged && a.CurrentValue == 1) Thread.Sleep(100); });
                slow.Value = 1;
                Screens.Click(f, "button5_Click");
                slow.Value = 0;
                // Three distinct lines mean each of the three addresses has been pinged at least
                // once.
                Assert.True(Stack.WaitFor(() => File.ReadAllLines(log).Distinct().Count() == 3, 5));
                Screens.Click(f, "button6_Click");
                Screens.Click(f, "button5_Click");
                // Past the first workers' sleep: one watcher per standby pings each about every 2 s.
                Thread.Sleep(2500);
                int before = Pings(log);
                Thread.Sleep(4500);
                // Three watchers pinging about every 2 s give 6 to 9 pings in 4.5 s; a leftover
                // watcher from the first start would push the count higher.
                Assert.InRange(Pings(log) - before, 6, 9);
            }
            finally
            {
                // Stopped, and given the time to see it, so none is left pinging when the tests end.
                Screens.Click(f, "button6_Click");
                // The wait is longer than one 2 s interval, so every watcher has a chance to see
                // the stop.
                Thread.Sleep(2500);
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        [Fact]
        public void Closing_the_screen_ends_its_watchers()
        {
            string path = Environment.GetEnvironmentVariable("PATH"), log = Path.GetTempFileName();
            sytemex.System_Bj_Info_Form f = Screen(log, "127.0.0.24");
            try
            {
                Screens.Click(f, "button5_Click");
                Assert.True(Stack.WaitFor(() => Pings(log) > 0, 5));
                f.Close();
                // After 3 s, any watcher still running would add lines during the next 2.5 s, so
                // the count must stay unchanged.
                Thread.Sleep(3000);
                int before = Pings(log);
                Thread.Sleep(2500);
                Assert.Equal(before, Pings(log));
            }
            finally { Screens.Click(f, "button6_Click"); Environment.SetEnvironmentVariable("PATH", path); }
        }
    }
}
