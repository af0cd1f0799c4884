/*
 * Turns a ServerInfo into one Poller.DrivePoller per drive, with a login built from domain and
 * username, plus one label-and-bar row per poller. drivePollers, labels and bars are parallel
 * lists: index i is the same drive in each, because rows are built in poller order. PollDrives
 * writes each result into its row, the hide methods read the last polled values, and disabling
 * only flips each poller's Disabled flag.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Poller;

namespace DrivePoller
{
    /// <summary>
    /// The drive bars of one server: one row per polled drive, a label with the letter and the
    /// percentage free, and a bar showing that percentage. It takes its size from its rows.
    /// </summary>
    public class ServerPoller : UserControl
    {
        /// <summary>
        /// Row i puts its label at y 7+45i and its 18-high bar at 23+45i. The control is 7+45n
        /// high, so three drives give 142.
        /// </summary>
        private const int RowHeight = 45;

        private ServerInfo serverInfo;
        private List<Poller.DrivePoller> drivePollers = new List<Poller.DrivePoller>();
        private List<Label> labels = new List<Label>();
        private List<ProgressBar> bars = new List<ProgressBar>();

        public ServerPoller(ServerInfo info)
        {
            serverInfo = info;

            foreach (string drive in info.PolledDrives)
            {
                Poller.DrivePoller poller = new Poller.DrivePoller();
                poller.Server = info.ServerName;
                poller.DriveLetter = drive;
                if (info.AccessDomain != "")
                {
                    // Domain "CORP" and username " admin " give "CORP\admin"; with no domain, only
                    // the trimmed username is used. The password is passed untrimmed.
                    poller.Username = info.AccessDomain.Trim() + "\\" + info.AccessUsername.Trim();
                }
                else
                {
                    poller.Username = info.AccessUsername.Trim();
                }
                poller.Password = info.AccessPassword;
                drivePollers.Add(poller);
            }

            InitializeComponent();
        }

        public string ServerName
        {
            get { return serverInfo.ServerName; }
        }

        public string WindowDisplayName
        {
            get { return serverInfo.ServerDisplayName; }
        }

        /// <summary>
        /// Polls each drive. The bar shows the percentage free; a failure shows its message in the
        /// drive's label.
        /// </summary>
        public void PollDrives()
        {
            for (int i = 0; i < drivePollers.Count; i++)
            {
                try
                {
                    drivePollers[i].DoPoll();
                    // The cast truncates, so 24.9% free shows as 24 on both bar and label; 250
                    // free of 1000 gives 25.
                    bars[i].Value = (int)drivePollers[i].PercentageFree;
                    labels[i].Text = drivePollers[i].DriveLetter + ": " + ((int)drivePollers[i].PercentageFree).ToString() + "% free";
                }
                catch (Exception e) when (e is UnableToPollException || e is DriveLetterNotFoundException || e is PollerDisabledException)
                {
                    // Only these three failures are caught. The bar keeps its last value beside
                    // the message, and any other exception leaves the loop for the caller.
                    labels[i].Text = e.Message;
                }
            }
        }

        public void DisablePollers()
        {
            foreach (Poller.DrivePoller poller in drivePollers)
            {
                poller.Disabled = true;
            }
        }

        public void EnablePollers()
        {
            foreach (Poller.DrivePoller poller in drivePollers)
            {
                poller.Disabled = false;
            }
        }

        /// <summary>
        /// Hides the rows of drives with more free space than the threshold, leaving those that run
        /// low.
        /// </summary>
        public void HideBarsAboveThreshold(float threshold)
        {
            for (int i = 0; i < drivePollers.Count; i++)
            {
                // Uses the value from the last poll and keeps a drive that is exactly at the
                // threshold, so threshold 22 hides a drive at 25 and keeps one at 20. Rows keep
                // fixed positions, so hidden rows leave gaps.
                bool show = drivePollers[i].PercentageFree <= threshold;
                labels[i].Visible = show;
                bars[i].Visible = show;
            }
        }

        public void ShowAllBars()
        {
            for (int i = 0; i < drivePollers.Count; i++)
            {
                labels[i].Visible = true;
                bars[i].Visible = true;
            }
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            for (int i = 0; i < drivePollers.Count; i++)
            {
                Label label = new Label();
                label.AutoSize = true;
                label.Location = new Point(9, 7 + i * RowHeight);
                label.Name = "labelDrive" + drivePollers[i].DriveLetter;
                label.Text = drivePollers[i].DriveLetter + ":";
                labels.Add(label);
                this.Controls.Add(label);

                ProgressBar bar = new ProgressBar();
                bar.Location = new Point(9, 23 + i * RowHeight);
                bar.Name = "barDrive" + drivePollers[i].DriveLetter;
                bar.Size = new Size(282, 18);
                bars.Add(bar);
                this.Controls.Add(bar);
            }
            this.Name = "ServerPoller";
            this.Size = new Size(300, 7 + drivePollers.Count * RowHeight);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
