/*
 * Loads the saved servers, then either runs the server wizard and returns (for "edit NAME", "add",
 * or a first run that adds nothing) or opens one PollerWindow per server. Each window is polled as
 * it opens and then on every tick of one shared timer. The windows list is shared by that timer
 * and each window's close handler, and closing the last window ends the message loop.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Poller;

namespace DrivePoller
{
    static class Program
    {
        /// <summary>
        /// No argument: a window of drive bars for each saved server, polled now and then every
        /// MinutesBetweenPolls; with no server saved the wizard opens first. "add" opens the wizard
        /// for a new server, "edit NAME" opens it for that saved server.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Utilities.CreateProgramDataFolder();
            Utilities.CreateLogFile();
            List<ServerInfo> servers = Utilities.LoadServerList();

            if (args.Length == 2 && args[0] == "edit")
            {
                ServerInfo info = servers.Find(s => s.ServerName == args[1]);
                // The wizard edits the saved object itself, so its changes are already in servers
                // and saving the list stores them. An unknown NAME opens nothing and saves
                // nothing.
                if (info != null && new ServerWizard(info).ShowDialog() == DialogResult.OK)
                {
                    Utilities.SaveServerList(servers);
                }
                return;
            }

            if (servers.Count == 0 || (args.Length == 1 && args[0] == "add"))
            {
                ServerWizard wizard = new ServerWizard();
                if (wizard.ShowDialog() == DialogResult.OK)
                {
                    servers.Add(wizard.ServerInformation);
                    Utilities.SaveServerList(servers);
                }
                // With no argument, the newly added server falls through to its window. "add", or
                // any other argument given while the list was empty, returns here.
                if (args.Length > 0)
                {
                    return;
                }
            }

            List<PollerWindow> windows = new List<PollerWindow>();
            foreach (ServerInfo info in servers)
            {
                PollerWindow window = new PollerWindow();
                window.SetServerPoller(new ServerPoller(info));
                window.FormClosed += delegate
                {
                    windows.Remove(window);
                    if (windows.Count == 0)
                    {
                        Application.ExitThread();
                    }
                };
                windows.Add(window);
                window.Show();
                window.UpdatePolls();
            }
            // This is reached when the first-run wizard was cancelled. Application.Run() below
            // would then have no window whose closing could end it.
            if (windows.Count == 0)
            {
                return;
            }

            Timer timer = new Timer();
            // Converts minutes to milliseconds, so 5 gives 300000. The Forms Timer rejects an
            // interval below 1.
            timer.Interval = Utilities.LoadSettings().MinutesBetweenPolls * 60 * 1000;
            timer.Tick += delegate
            {
                foreach (PollerWindow window in windows)
                {
                    window.UpdatePolls();
                }
            };
            timer.Start();
            Application.Run();
            timer.Dispose();
        }
    }
}
