/*
 * Round-trips stored data through Utilities: settings, server list, default credentials,
 * registration key, first-run date, the drive, service and process log, the error log and the
 * run-at-startup entry. Each test starts from a log created in the constructor, writes through a
 * Save or Add call and reads back through the matching Load or Get call. The settings and
 * server-list tests also read the XML file under Folder directly to check that passwords are not
 * stored verbatim.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using Poller;
using Xunit;

namespace Tests
{
    public class UtilitiesTests : DataFolderTest
    {
        public UtilitiesTests()
        {
            Utilities.CreateLogFile();
        }

        [Fact]
        public void SettingsRoundTripWithEncryptedEmailPassword()
        {
            Settings s = new Settings();
            s.MinutesBetweenPolls = 3;
            s.RunInSystemTray = true;
            s.EmailServer = "mail.test";
            s.EmailPort = 2525;
            s.EmailRequiresAuth = true;
            s.EmailUsername = "alerts";
            s.EmailPassword = "mail-secret";
            Utilities.SaveSettings(s);
            // The email password must not appear verbatim in Settings.xml, yet LoadSettings below
            // must restore it exactly.
            Assert.DoesNotContain("mail-secret", File.ReadAllText(Path.Combine(Folder, "Settings.xml")));

            Settings loaded = Utilities.LoadSettings();
            Assert.Equal(3, loaded.MinutesBetweenPolls);
            Assert.True(loaded.RunInSystemTray);
            Assert.Equal("mail.test", loaded.EmailServer);
            Assert.Equal(2525, loaded.EmailPort);
            Assert.True(loaded.EmailRequiresAuth);
            Assert.Equal("alerts", loaded.EmailUsername);
            Assert.Equal("mail-secret", loaded.EmailPassword);
        }

        [Fact]
        public void ServerListRoundTripWithEncryptedPassword()
        {
            ServerInfo info = new ServerInfo();
            info.ServerName = "alpha";
            info.ServerDisplayName = "Alpha Server";
            info.AccessDomain = "CORP";
            info.AccessUsername = "admin";
            info.AccessPassword = "host-secret";
            info.PolledDrives.Add("C");
            info.PolledProcesses.Add("explorer.exe");
            // ServiceDetails is a value type with public fields, which is why fields can be set on
            // an unassigned local.
            ServiceDetails service;
            service.Name = "Browser";
            service.DisplayName = "Computer Browser";
            info.PolledServices.Add(service);
            // bare sets only a name, so its other fields are expected to load as an empty string
            // and empty lists.
            ServerInfo bare = new ServerInfo();
            bare.ServerName = "beta";
            Utilities.SaveServerList(new List<ServerInfo> { info, bare });
            Assert.DoesNotContain("host-secret", File.ReadAllText(Path.Combine(Folder, "ServerList.xml")));

            List<ServerInfo> list = Utilities.LoadServerList();
            Assert.Equal(2, list.Count);
            ServerInfo loaded = list[0];
            Assert.Equal("alpha", loaded.ServerName);
            Assert.Equal("Alpha Server", loaded.ServerDisplayName);
            Assert.Equal("CORP", loaded.AccessDomain);
            Assert.Equal("admin", loaded.AccessUsername);
            Assert.Equal("host-secret", loaded.AccessPassword);
            Assert.Equal(new[] { "C" }, loaded.PolledDrives);
            Assert.Equal(new[] { "explorer.exe" }, loaded.PolledProcesses);
            Assert.Equal("Browser", loaded.PolledServices[0].Name);
            Assert.Equal("Computer Browser", loaded.PolledServices[0].DisplayName);
            Assert.Equal("beta", list[1].ServerName);
            Assert.Equal("", list[1].AccessUsername);
            Assert.Empty(list[1].PolledDrives);
        }

        [Fact]
        public void DefaultCredentialsRoundTrip()
        {
            Utilities.SaveDefaultCredentials("CORP", "admin", "pw");
            Assert.Equal(new ArrayList { "CORP", "admin", "pw" }, Utilities.GetDefaultCredentials());
        }

        [Fact]
        public void RegistrationRoundTripAndBadCodesRefused()
        {
            Assert.Equal("", Utilities.GetRegistrationKey());
            Utilities.WriteRegistration("12ABCDEFGHIJ");
            Assert.Equal("12ABCDEFGHIJ", Utilities.GetRegistrationKey());
            // The stored key round-trips unchanged but is still refused as a code, as are an empty
            // string and free text.
            Assert.False(Utilities.CheckRegistrationCode(Utilities.GetRegistrationKey()));
            Assert.False(Utilities.CheckRegistrationCode(""));
            Assert.False(Utilities.CheckRegistrationCode("not a code"));
        }

        [Fact]
        public void FirstRunDateRoundTrip()
        {
            Assert.Equal("", Utilities.GetFirstRunDate());
            Utilities.SaveFirstRunDate("2026-01-02");
            // The date goes in as text and comes back as the same string.
            Assert.Equal("2026-01-02", Utilities.GetFirstRunDate());
        }

        [Fact]
        public void DecryptOfForeignTextGivesEmptyAndLogsError()
        {
            // Text that is not Base64 must not throw: Decrypt returns an empty string and writes
            // an error entry instead.
            Assert.Equal("", Utilities.Decrypt("not-base64!", "pass", "salt", "SHA1", 3, "IV_PLACEHOLDER16", 256));
            ArrayList entry = (ArrayList)Utilities.LoadErrorLogFile()[0];
            // Column 0 of an error entry holds the server passed to LogError; decryption errors
            // put this marker there.
            Assert.Equal("**DECRYPTION ERROR**", entry[0]);
            Assert.StartsWith("Unable to decrypt string", (string)entry[2]);
        }

        [Fact]
        public void DriveEntriesAndServerIds()
        {
            Assert.True(Utilities.DoesLogFileExist());
            // A server has no ID until something is logged for it; AddLogEntry creates the ID on
            // first use.
            Assert.Equal(-1, Utilities.GetServerDatabaseID("alpha"));
            DateTime before = DateTime.Now.AddSeconds(-1);
            Utilities.AddLogEntry("alpha", "C", 1000, 250, 750, 75);
            int id = Utilities.GetServerDatabaseID("alpha");
            Assert.NotEqual(-1, id);
            // AddServerDatabaseID returns the new ID, one past the last: if alpha got 5, beta gets
            // 6.
            Assert.Equal(id + 1, Utilities.AddServerDatabaseID("beta"));

            ArrayList entries = Utilities.GetLogEntries("alpha", before, DateTime.Now.AddSeconds(1), "C");
            ArrayList entry = (ArrayList)Assert.Single(entries);
            // Row layout: [1] server ID, [2] log time, [3] drive, then the three sizes as long in
            // the order passed to AddLogEntry, then the percentage as int; types matter because
            // the elements are compared as boxed values, so an int 1000 would not equal 1000L.
            Assert.Equal(new ArrayList { entry[0], id, entry[2], "C", 1000L, 250L, 750L, 75 }, entry);
            Assert.Empty(Utilities.GetLogEntries("alpha", before, DateTime.Now.AddSeconds(1), "D"));
            Assert.Equal(entry[2], Utilities.GetTimeOfFirstLog("alpha"));
            // A server with an ID but no rows gives DateTime.MinValue.
            Assert.Equal(DateTime.MinValue, Utilities.GetTimeOfFirstLog("beta"));
        }

        [Fact]
        public void ServiceAndProcessEntries()
        {
            int server = Utilities.AddServerDatabaseID("alpha");
            int service = Utilities.AddServiceToLogIfNotExists("Browser", "Computer Browser");
            // Adding the same service again returns the existing ID rather than a second one.
            Assert.Equal(service, Utilities.AddServiceToLogIfNotExists("Browser", "Computer Browser"));
            // Lookup is by display name, and GetServiceName returns the display name.
            Assert.Equal(service, Utilities.GetServiceID("Computer Browser"));
            Assert.Equal("Computer Browser", Utilities.GetServiceName(service));
            int process = Utilities.AddProcessToLogIfNotExists("explorer.exe");
            Assert.Equal(process, Utilities.AddProcessToLogIfNotExists("explorer.exe"));
            Assert.Equal(process, Utilities.GetProcessID("explorer.exe"));
            Assert.Equal("explorer.exe", Utilities.GetProcessName(process));

            DateTime before = DateTime.Now.AddSeconds(-1);
            Utilities.AddServiceLogEntry(service, server, "Stopped");
            Utilities.AddProcessLogEntry(process, server, "Running");
            ArrayList serviceEntry = Assert.Single(Utilities.GetServiceLogEntries("alpha", before, DateTime.Now.AddSeconds(1), service));
            // In service and process rows, [1] is the server ID, [3] the service or process ID and
            // [4] the status text.
            Assert.Equal(new object[] { server, service, "Stopped" }, new[] { serviceEntry[1], serviceEntry[3], serviceEntry[4] });
            // Passing -1 instead of a process ID still returns the row, with no filtering by
            // process.
            ArrayList processEntry = Assert.Single(Utilities.GetProcessLogEntries("alpha", before, DateTime.Now.AddSeconds(1), -1));
            Assert.Equal(new object[] { server, process, "Running" }, new[] { processEntry[1], processEntry[3], processEntry[4] });
            Assert.Equal(new[] { "Computer Browser" }, Utilities.GetServicesByServer(server));
            Assert.Equal(new[] { "explorer.exe" }, Utilities.GetProcessesByServer(server));
        }

        [Fact]
        public void ErrorsAreListedNewestFirst()
        {
            Utilities.LogError("first", "alpha");
            Utilities.LogError("second", "beta");
            // Entries are read back newest first, so second sits at index 0.
            ArrayList errors = Utilities.LoadErrorLogFile();
            Assert.Equal(2, errors.Count);
            Assert.Equal("beta", ((ArrayList)errors[0])[0]);
            Assert.Equal("second", ((ArrayList)errors[0])[2]);
            Assert.Equal("first", ((ArrayList)errors[1])[2]);
        }

        [Fact]
        public void RunAtLogon()
        {
            // The Run key is created first so the undo and check calls have a key to work on in a
            // fresh registry.
            Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run").Close();
            // Clearing first puts the entry in a known state before the set and check steps.
            Utilities.UndoRunAtStartup();
            Assert.False(Utilities.DoesRunAtStartup());
            Utilities.SetRunOnStartup("/opt/poller/DrivePoller.exe");
            Assert.True(Utilities.DoesRunAtStartup());
            Utilities.UndoRunAtStartup();
            Assert.False(Utilities.DoesRunAtStartup());
        }
    }
}
