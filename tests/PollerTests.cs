/*
 * Checks the drive, service, process and login pollers against a host named alpha that the fixture
 * writes, covering good reads, listings and the exception each bad input raises. Each test builds
 * a fresh poller with OnAlpha and then changes one property at a time, so each failure comes from
 * the property just changed.
 */
using System.Collections.Generic;
using System.Linq;
using Poller;
using Xunit;

namespace Tests
{
    public class PollerTests : DataFolderTest
    {
        public PollerTests()
        {
            Utilities.CreateLogFile();
            WriteAlphaHost();
        }

        /// <summary>
        /// Generic over LoginPoller so the caller gets its own poller type back and can set
        /// type-specific properties without a cast.
        /// </summary>
        static T OnAlpha<T>(T poller) where T : LoginPoller
        {
            poller.Server = "alpha";
            poller.Username = @"CORP\admin";
            poller.Password = "pw";
            return poller;
        }

        [Fact]
        public void DrivePollGivesSpaceAndThrowsForMissingUnreachableAndDisabled()
        {
            Poller.DrivePoller dp = OnAlpha(new Poller.DrivePoller());
            dp.DriveLetter = "C";
            dp.DoPoll();
            // 250 free out of 1000 gives 25% free and 75% used.
            Assert.Equal(1000, dp.TotalSpace);
            Assert.Equal(250, dp.FreeSpace);
            Assert.Equal(25.0, dp.PercentageFree);
            Assert.Equal(75.0, dp.UsedPercentage);

            dp.DriveLetter = "Q";
            Assert.Throws<DriveLetterNotFoundException>(() => dp.DoPoll());
            // Changes accumulate: the letter goes back to C first, so the wrong password, and then
            // the unknown server, cause the next two failures.
            dp.DriveLetter = "C";
            dp.Password = "wrong";
            Assert.Throws<UnableToPollException>(() => dp.DoPoll());
            dp.Server = "nowhere";
            Assert.Throws<UnableToPollException>(() => dp.DoPoll());
            dp.Disabled = true;
            // Server and password are both still bad here, yet Disabled is expected to win, so the
            // disabled check must come before any connection attempt.
            Assert.Throws<PollerDisabledException>(() => dp.DoPoll());
        }

        [Fact]
        public void DriveListLeavesOutNetworkDrivesOnRequest()
        {
            Poller.DrivePoller dp = OnAlpha(new Poller.DrivePoller());
            // Passing true includes network drives, so Z: appears only in the first list.
            Assert.Equal(new[] { "C:", "Z:" }, dp.GetListOfDrives(true));
            Assert.Equal(new[] { "C:" }, dp.GetListOfDrives(false));
        }

        [Fact]
        public void ServicePollGivesStatusAndThrowsForMissingService()
        {
            ServicePoller sp = OnAlpha(new ServicePoller());
            sp.ServiceName = "Browser";
            sp.DoPoll();
            Assert.True(sp.ServiceStatus);
            // The lower-case name is expected to be found rather than raise
            // ServiceNotFoundException, and to report the service as not running.
            sp.ServiceName = "spooler";
            sp.DoPoll();
            Assert.False(sp.ServiceStatus);
            sp.ServiceName = "NoSuchService";
            Assert.Throws<ServiceNotFoundException>(() => sp.DoPoll());
            sp.Disabled = true;
            Assert.Throws<PollerDisabledException>(() => sp.DoPoll());
        }

        [Fact]
        public void ServiceListGivesNamesAndDisplayNames()
        {
            List<ServiceDetails> services = OnAlpha(new ServicePoller()).GetListOfServices();
            Assert.Equal(new[] { "Browser", "Spooler" }, services.Select(s => s.Name));
            Assert.Equal(new[] { "Computer Browser", "Print Spooler" }, services.Select(s => s.DisplayName));
        }

        [Fact]
        public void ProcessPollFindsRunningProcessesByEscapedName()
        {
            ProcessPoller pp = OnAlpha(new ProcessPoller());
            // The apostrophe and backslash must survive whatever quoting the poller applies when
            // it looks the name up.
            pp.ProcessName = @"O'Brien\x.exe";
            pp.DoPoll();
            Assert.True(pp.ProcessStatus);
            pp.ProcessName = "notepad.exe";
            pp.DoPoll();
            Assert.False(pp.ProcessStatus);
        }

        [Fact]
        public void ProcessListGivesNames()
        {
            Assert.Equal(new[] { "explorer.exe", @"O'Brien\x.exe" }, OnAlpha(new ProcessPoller()).GetListOfProcesses());
        }

        [Fact]
        public void TestLoginChecksCredentials()
        {
            LoginPoller lp = OnAlpha(new LoginPoller());
            Assert.True(lp.TestLogin());
            lp.Password = "wrong";
            Assert.False(lp.TestLogin());
            lp.Server = " ";
            Assert.False(lp.TestLogin());
            // Error entries come back newest first, so [0] is the failure just logged, and column
            // 2 holds its message.
            Assert.StartsWith("Cannot log into server", (string)((System.Collections.ArrayList)Utilities.LoadErrorLogFile()[0])[2]);
        }

        [Fact]
        public void ComputersOnNetworkComeFromNetView()
        {
            WriteHost("beta", "<host />");
            List<string> computers = Utilities.GetComputersOnNetwork();
            Assert.Contains("alpha", computers);
            Assert.Contains("beta", computers);
        }
    }
}
