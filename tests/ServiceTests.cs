/*
 * Runs the poller service end to end against a local SMTP receiver: mail with and without login,
 * the per-server alert throttle, trial handling in OnStart, and one full poll pass over several
 * hosts. The constructor saves one-minute polling and the mail settings through MailReceiver, and
 * writes an alpha host whose drive C has 100 free out of 1000, so it reads 90% used. Private
 * runner members are reached by reflection, and rows the service writes are read through WaitFor,
 * which retries for up to 30 seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Poller;
using PollerService;
using Xunit;

namespace Tests
{
    public class ServiceTests : DataFolderTest
    {
        readonly MailReceiver mail;

        public ServiceTests()
        {
            Utilities.CreateLogFile();
            Settings settings = new Settings();
            settings.MinutesBetweenPolls = 1;
            mail = new MailReceiver(settings);
            WriteHost("alpha", @"<host username='LAB\admin' password='pw'><Win32_LogicalDisk DeviceID='C:' Size='1000' FreeSpace='100' DriveType='3' /></host>");
        }

        public override void Dispose()
        {
            // The receiver goes first, killing its process and removing its folder before the base
            // fixture cleans up.
            mail.Dispose();
            base.Dispose();
        }

        static ServerInfo Server(string name, string drive, string service, string process)
        {
            ServerInfo info = new ServerInfo();
            info.ServerName = name;
            info.AccessDomain = "LAB";
            info.AccessUsername = "admin";
            info.AccessPassword = "pw";
            if (drive != null)
                info.PolledDrives.Add(drive);
            if (service != null)
                info.PolledServices.Add(new ServiceDetails { Name = service, DisplayName = "Print Spooler" });
            if (process != null)
                info.PolledProcesses.Add(process);
            return info;
        }

        static void Call(PollerServiceRunner runner, string method, params object[] args)
        {
            // Finds a non-public instance method by name and invokes it, so OnStart and OnStop can
            // be called directly on the runner.
            typeof(PollerServiceRunner).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(runner, args);
        }

        static Thread PollThread(PollerServiceRunner runner)
        {
            // Reads the private mainThread field; the expired-trial test expects it to be null.
            return (Thread)typeof(PollerServiceRunner).GetField("mainThread", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(runner);
        }

        static T WaitFor<T>(Func<T> read, Func<T, bool> done)
        {
            // Stops early once done is true; after 300 tries of 100 ms it gives up without
            // throwing and returns one more read, leaving the caller's assertion to fail.
            for (int i = 0; i < 300 && !done(read()); i++)
                Thread.Sleep(100);
            return read();
        }

        static ArrayList DriveEntries(string server)
        {
            // The window is one minute either side of now, and the empty drive filter is expected
            // to return rows for any drive, such as drive D on mixed.
            return WaitFor(() => Utilities.GetLogEntries(server, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1), ""), e => e.Count > 0);
        }

        [Fact]
        public void SendEmailDeliversWithCredentialsWhenAuthIsRequired()
        {
            Assert.True(Utilities.SendEmail("Subject line", "Body text"));
            // Without auth the login line is empty, so the saved text starts with a newline.
            Assert.Equal("\nSubject line\nBody text", mail.Messages.Single().TrimEnd());

            Settings s = Utilities.LoadSettings();
            s.EmailRequiresAuth = true;
            s.EmailUsername = "alerts";
            s.EmailPassword = "mail-secret";
            Utilities.SaveSettings(s);
            Assert.True(Utilities.SendEmail("Second", "Body"));
            // With auth on, the login line carries username:password.
            Assert.StartsWith("alerts:mail-secret\nSecond\n", mail.Messages[1]);
        }

        [Fact]
        public void EmailAlertIsSentAtMostOncePerThreeHoursPerServer()
        {
            Utilities.AddServerDatabaseID("alpha");
            Utilities.AddServerDatabaseID("beta");
            Utilities.SendEmailAlert("alpha", "first");
            Utilities.SendEmailAlert("alpha", "second");
            Utilities.SendEmailAlert("beta", "third");
            // gamma and delta have no database ID, yet both are still expected to be mailed:
            // first, third and these two make four, while second is held back by alpha's throttle.
            Utilities.SendEmailAlert("gamma", "not yet in the log");
            Utilities.SendEmailAlert("delta", "not yet in the log");
            Assert.Equal(4, mail.Messages.Length);
            Assert.Contains("Server: alpha", mail.Messages[0]);
            Assert.Contains("first", mail.Messages[0]);
            Assert.Contains("third", mail.Messages[1]);
            Assert.InRange(Utilities.GetHoursSinceLastAlert(Utilities.GetServerDatabaseID("alpha")), 0, 2);
        }

        [Fact]
        public void FirstStartStampsTrialMailsDaysLeftPollsAndStops()
        {
            Utilities.SaveServerList(new List<ServerInfo> { Server("alpha", "C", null, null) });
            PollerServiceRunner runner = new PollerServiceRunner();
            Call(runner, "OnStart", new object[] { new string[0] });

            Assert.NotEqual("", Utilities.GetFirstRunDate());
            Assert.Contains("You have 29 days remaining", mail.WaitFor("NOT REGISTERED"));
            // Column 7 is the used percentage: 100 free of 1000 gives 90.
            Assert.Equal(90, ((ArrayList)DriveEntries("alpha")[0])[7]);
            // the alert is the poll thread's last step; left running, it would alert into the next test
            Assert.Contains("Drive 'C' is 90% full.", mail.WaitFor("Server: alpha"));

            Call(runner, "OnStop");
            // Join returns false if the thread is still alive after 10 seconds, so OnStop must end
            // the poll loop.
            Assert.True(PollThread(runner).Join(10000));
        }

        [Fact]
        public void ExpiredTrialMailsAndDoesNotPoll()
        {
            Utilities.SaveFirstRunDate(DateTime.Now.AddDays(-31).ToString());
            Utilities.SaveServerList(new List<ServerInfo> { Server("alpha", "C", null, null) });
            PollerServiceRunner runner = new PollerServiceRunner();
            Call(runner, "OnStart", new object[] { new string[0] });

            Assert.Contains("exceeded its free trial", mail.WaitFor("NOT REGISTERED"));
            // No poll thread was started and alpha never got a database ID, so an expired trial
            // does no polling.
            Assert.Null(PollThread(runner));
            Assert.Equal(-1, Utilities.GetServerDatabaseID("alpha"));
        }

        [Fact]
        public void PollPassLogsAndAlertsFullDrivesStoppedServicesMissingProcessesAndFailures()
        {
            WriteHost("svc", "<host><Win32_Service Name='Spooler' DisplayName='Print Spooler' State='Stopped' /></host>");
            WriteHost("proc", "<host><Win32_Process Name='explorer.exe' /></host>");
            WriteHost("mixed", "<host><Win32_LogicalDisk DeviceID='D:' Size='1000' FreeSpace='900' DriveType='3' /><Win32_Service Name='Spooler' State='Running' /></host>");
            // mixed asks for a missing drive Q and a missing service next to a real drive D and a
            // running Spooler, so the good readings must still be logged despite the failures.
            ServerInfo mixed = Server("mixed", "Q", "Missing", null);
            mixed.PolledDrives.Add("D");
            mixed.PolledServices.Add(new ServiceDetails { Name = "Spooler", DisplayName = "Print Spooler" });
            Utilities.SaveServerList(new List<ServerInfo>
            {
                Server("alpha", "C", null, null),
                Server("svc", null, "Spooler", null),
                Server("proc", null, null, "notepad.exe"),
                Server("gone", "C", null, null),
                mixed
            });
            new PollerServiceRunner().DoPoll();

            Assert.Equal(90, ((ArrayList)DriveEntries("alpha")[0])[7]);
            Assert.Contains("Drive 'C' is 90% full.", mail.WaitFor("Server: alpha"));
            List<ArrayList> services = WaitFor(() => Utilities.GetServiceLogEntries("svc", DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1), -1), e => e.Count > 0);
            Assert.Equal("Stopped", services.Single()[4]);
            Assert.Contains("Service 'Print Spooler' is not running on the server.", mail.WaitFor("Server: svc"));
            List<ArrayList> processes = WaitFor(() => Utilities.GetProcessLogEntries("proc", DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1), -1), e => e.Count > 0);
            Assert.Equal("Stopped", processes.Single()[4]);
            Assert.Contains("Process 'notepad.exe' was not running on the server.", mail.WaitFor("Server: proc"));
            // No host was written for gone, so its drive cannot be reached.
            Assert.Contains("Could not connect to drive 'C' on the server.", mail.WaitFor("Server: gone"));
            // D has 900 free of 1000, so it is 10% used.
            Assert.Equal(10, ((ArrayList)DriveEntries("mixed")[0])[7]);
            Assert.Equal("Running", WaitFor(() => Utilities.GetServiceLogEntries("mixed", DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1), -1), e => e.Count > 0).Single()[4]);
            // First picks out gone's entry among any other errors logged during the pass.
            ArrayList error = Utilities.LoadErrorLogFile().Cast<ArrayList>().First(e => (string)e[0] == "gone");
            Assert.Equal("gone", error[0]);
            Assert.StartsWith("Unable to poll drive C on server gone.", (string)error[2]);
        }
    }
}
