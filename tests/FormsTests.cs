/*
 * Runs the wizard, the network server list, the poller window and Program.Main on the UI thread
 * against host files written for each test. "alpha" requires CORP\admin with password pw and lists
 * two disks, two services and two processes; "beta" has one disk and no credentials. Background
 * list loading is awaited by pumping window messages, and Main, which blocks, is driven by a Forms
 * Timer.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DrivePoller;
using Poller;
using Xunit;

namespace Tests
{
    public class FormsTests : DataFolderTest
    {
        public FormsTests()
        {
            Utilities.CreateLogFile();
            WriteAlphaHost();
            // With no username or password attribute, beta accepts any login. This is why the edit
            // test's switch to beta still loads with the CORP\admin credentials.
            WriteHost("beta", "<host><Win32_LogicalDisk DeviceID='C:' Size='1000' FreeSpace='500' DriveType='3' /></host>");
        }

        static T Find<T>(Control parent, string name) where T : Control
        {
            // Searches all descendants and throws unless exactly one control has that name.
            return (T)parent.Controls.Find(name, true).Single();
        }

        static void FillLogin(Form wizard, string hostname)
        {
            Find<TextBox>(wizard, "txtHostname").Text = hostname;
            Find<TextBox>(wizard, "txtDomain").Text = "CORP";
            Find<TextBox>(wizard, "txtUsername").Text = "admin";
            Find<TextBox>(wizard, "txtPassword").Text = "pw";
        }

        static bool Loaded(ListBox list, int count)
        {
            // An entry beginning "Loading" counts as not yet loaded. count must be at least 1,
            // because the first item is read once the count matches.
            return list.Items.Count == count && !list.Items[0].ToString().StartsWith("Loading");
        }

        /// <summary>Opens a tab of the wizard and lets its loader thread fill the list</summary>
        static ListBox LoadTab(Form wizard, int tab, string list, int count)
        {
            ListBox box = Find<ListBox>(wizard, list);
            Find<TabControl>(wizard, "tabControl1").SelectedIndex = tab;
            Pump(() => Loaded(box, count));
            return box;
        }

        static void Pump(Func<bool> done)
        {
            // Waits up to 300 rounds of 50 ms, about 15 seconds. DoEvents runs queued messages on
            // this thread so the forms can update while it waits.
            for (int i = 0; i < 300 && !done(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            Assert.True(done());
        }

        static string[] Selected(ListBox list)
        {
            // Returns the items' display text, so services compare as "Print Spooler" rather than
            // "Spooler".
            return list.SelectedItems.Cast<object>().Select(o => o.ToString()).ToArray();
        }

        static ServerInfo Alpha()
        {
            ServerInfo info = new ServerInfo();
            info.ServerName = "alpha";
            info.AccessDomain = "CORP";
            info.AccessUsername = "admin";
            info.AccessPassword = "pw";
            return info;
        }

        [Fact]
        public void WizardAddsServerWithTicksFromTheHostsLists()
        {
            using (ServerWizard wizard = new ServerWizard())
            {
                wizard.Show();
                FillLogin(wizard, "alpha");
                Find<TextBox>(wizard, "txtDisplayName").Text = "Alpha Server";
                ListBox drives = LoadTab(wizard, 1, "listDrives", 2);
                drives.SetSelected(0, true);
                // Unchecking reloads the list down to C alone, and the tick on C must survive that
                // reload.
                Find<CheckBox>(wizard, "checkIncludeNetwork").Checked = false;
                Pump(() => Loaded(drives, 1));
                Assert.Equal(new[] { "C" }, Selected(drives));
                Find<Button>(wizard, "btnReloadDrives").PerformClick();
                // Waiting first for the list to leave the loaded state stops the next wait from
                // passing on the list left over from before the click.
                Pump(() => !Loaded(drives, 1));
                Pump(() => Loaded(drives, 1));
                Assert.Equal(new[] { "C" }, Selected(drives));
                LoadTab(wizard, 2, "listServices", 2).SetSelected(1, true);
                LoadTab(wizard, 3, "listProcesses", 2).SetSelected(0, true);
                Find<Button>(wizard, "btnAddServer").PerformClick();

                Assert.Equal(DialogResult.OK, wizard.DialogResult);
                ServerInfo info = wizard.ServerInformation;
                Assert.Equal(new object[] { "alpha", "Alpha Server", "CORP", "admin", "pw" },
                    new object[] { info.ServerName, info.ServerDisplayName, info.AccessDomain, info.AccessUsername, info.AccessPassword });
                // DeviceID "C:" is stored as the bare letter "C".
                Assert.Equal(new[] { "C" }, info.PolledDrives);
                Assert.Equal("Spooler", info.PolledServices.Single().Name);
                Assert.Equal("Print Spooler", info.PolledServices.Single().DisplayName);
                Assert.Equal(new[] { "explorer.exe" }, info.PolledProcesses);
            }
        }

        [Fact]
        public void EditKeepsSavedTicksThroughReloadsAndNewHostnameClearsThem()
        {
            // Three wizard runs on a saved server: the ticks are kept through loading and saving,
            // cleared by a new hostname, and kept when the host refuses the login.
            ServerInfo info = Alpha();
            info.PolledDrives.Add("C");
            info.PolledServices.Add(new ServiceDetails { Name = "Spooler", DisplayName = "Print Spooler" });
            info.PolledProcesses.Add("explorer.exe");
            using (ServerWizard wizard = new ServerWizard(info))
            {
                wizard.Show();
                // Loading ticks the saved drive and service; the service is matched but shown by
                // its display name.
                Assert.Equal(new[] { "C" }, Selected(LoadTab(wizard, 1, "listDrives", 2)));
                Assert.Equal(new[] { "Print Spooler" }, Selected(LoadTab(wizard, 2, "listServices", 2)));
                Find<Button>(wizard, "btnAddServer").PerformClick();
                // The wizard writes back into the ServerInfo it was given, so info itself is
                // checked.
                Assert.Equal(new[] { "C" }, info.PolledDrives);
                Assert.Equal("Spooler", info.PolledServices.Single().Name);
                Assert.Equal(new[] { "explorer.exe" }, info.PolledProcesses);
            }
            using (ServerWizard wizard = new ServerWizard(info))
            {
                wizard.Show();
                // Changing the hostname clears the saved drives at once, before any tab loads, and
                // beta's single disk then comes up unticked.
                Find<TextBox>(wizard, "txtHostname").Text = "beta";
                Assert.Empty(info.PolledDrives);
                Assert.Empty(Selected(LoadTab(wizard, 1, "listDrives", 1)));
            }
            info = Alpha();
            // alpha refuses this password, yet each list still ends with one entry, and saving
            // keeps the saved drive and service.
            info.AccessPassword = "wrong";
            info.PolledDrives.Add("C");
            info.PolledServices.Add(new ServiceDetails { Name = "Spooler", DisplayName = "Print Spooler" });
            using (ServerWizard wizard = new ServerWizard(info))
            {
                wizard.Show();
                LoadTab(wizard, 1, "listDrives", 1);
                LoadTab(wizard, 2, "listServices", 1).SetSelected(0, true);
                Find<Button>(wizard, "btnAddServer").PerformClick();
                Assert.Equal(new[] { "C" }, info.PolledDrives);
                Assert.Equal("Print Spooler", info.PolledServices.Single().DisplayName);
            }
        }

        [Fact]
        public void ServerListOffersTheComputersOnTheNetwork()
        {
            using (ServerList dialog = new ServerList())
            {
                dialog.Show();
                ListBox servers = Find<ListBox>(dialog, "listServers");
                Assert.Contains("alpha", servers.Items.Cast<string>());
                servers.SelectedItem = "beta";
                // Selecting an entry alone leaves SelectedServer ""; only OK copies it.
                Assert.Equal("", dialog.SelectedServer);
                Find<Button>(dialog, "btnOK").PerformClick();
                Assert.Equal("beta", dialog.SelectedServer);
            }
        }

        [Fact]
        public void PollerWindowShowsBarsHidesRowsAndReportsDisabledPollers()
        {
            ServerInfo info = Alpha();
            // On alpha, C has 250 of 1000 free (25%) and Z has 100 of 500 (20%). Q is absent, so
            // its label shows the not-found message.
            info.PolledDrives.AddRange(new[] { "C", "Z", "Q" });
            using (PollerWindow window = new PollerWindow())
            {
                window.SetServerPoller(new ServerPoller(info));
                window.Show();
                Assert.Equal("alpha", window.Text);
                window.UpdatePolls();
                Assert.Equal(25, Find<ProgressBar>(window, "barDriveC").Value);
                Assert.Equal(20, Find<ProgressBar>(window, "barDriveZ").Value);
                Assert.Equal("C: 25% free", Find<Label>(window, "labelDriveC").Text);
                Assert.StartsWith("Drive letter Q not found", Find<Label>(window, "labelDriveQ").Text);

                // Threshold 22 hides C at 25 and keeps Z at 20.
                window.HideBarsAboveThreshold(22);
                Assert.False(Find<ProgressBar>(window, "barDriveC").Visible);
                Assert.True(Find<ProgressBar>(window, "barDriveZ").Visible);
                window.ShowAllBars();
                Assert.True(Find<Label>(window, "labelDriveC").Visible);

                window.DisablePollers();
                window.UpdatePolls();
                Assert.Equal("Poller Disabled", Find<Label>(window, "labelDriveC").Text);
                window.EnablePollers();
                window.UpdatePolls();
                Assert.Equal("C: 25% free", Find<Label>(window, "labelDriveC").Text);
            }
            info.ServerDisplayName = "Alpha Server";
            using (PollerWindow window = new PollerWindow())
            {
                ServerPoller wide = new ServerPoller(info);
                // Width is set before SetServerPoller. The window sizes its client width to the
                // control, and the title switches to the display name.
                wide.Width = 400;
                window.SetServerPoller(wide);
                Assert.Equal("Alpha Server", window.Text);
                Assert.Equal(400, window.ClientSize.Width);
            }
        }

        [Fact]
        public void StartWithNoServerOpensWizardSavesTheServerAndShowsItsDriveWindow()
        {
            string title = null;
            string label = null;
            int ticks = 0;
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            // Forms Timer ticks also fire inside the wizard's modal ShowDialog and Main's
            // Application.Run, which lets this handler click through Main while it blocks and
            // record what it saw.
            timer.Interval = 100;
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    // ticks grows once per open form per tick. Past 300, every open form is closed
                    // so Main returns even if a step stalls.
                    if (++ticks > 300)
                    {
                        form.Close();
                    }
                    else if (form is ServerWizard && Find<TextBox>(form, "txtHostname").Text == "")
                    {
                        FillLogin(form, "alpha");
                        Find<TabControl>(form, "tabControl1").SelectedIndex = 1;
                    }
                    else if (form is ServerWizard && Loaded(Find<ListBox>(form, "listDrives"), 2))
                    {
                        Find<ListBox>(form, "listDrives").SetSelected(0, true);
                        Find<Button>(form, "btnAddServer").PerformClick();
                    }
                    else if (form is PollerWindow)
                    {
                        // Main has already polled the window once, so the label holds C's result.
                        // Closing the only window ends Main's message loop.
                        title = form.Text;
                        label = Find<Label>(form, "labelDriveC").Text;
                        form.Close();
                    }
                }
            };
            timer.Start();
            // Program and Main are not public, so Main is found by reflection. Empty args take the
            // no-argument path, and with no saved server the wizard opens first.
            typeof(ServerWizard).Assembly.GetType("DrivePoller.Program")
                .GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { new string[0] });
            timer.Dispose();

            Assert.Equal("alpha", title);
            Assert.Equal("C: 25% free", label);
            ServerInfo saved = Utilities.LoadServerList().Single();
            Assert.Equal("alpha", saved.ServerName);
            Assert.Equal(new[] { "C" }, saved.PolledDrives);
        }
    }
}
