/*
 * A fixed-size dialog window that hosts one ServerPoller panel and forwards polling,
 * enable/disable and bar-visibility commands to it. SetServerPoller has to be called before any
 * forwarding method, because serverPoller stays null until then and each forwarder uses it without
 * a check. The window title is the panel's display name, or the server name when that display name
 * is blank or only spaces.
 */
using System;
using System.Windows.Forms;

namespace DrivePoller
{
    public class PollerWindow : Form 
    {
        private ServerPoller serverPoller;
        private System.ComponentModel.IContainer components = null;
        
        public PollerWindow()
        {
            InitializeComponent();
    
        }

        public void SetServerPoller(ServerPoller p) {
            // The border is fixed, so this size stays as set from the panel's dimensions. It is set
            // before docking, which stretches the panel to the form's width.
            this.ClientSize = new System.Drawing.Size(p.Width, p.Height);
            this.Controls.Add(p);
            p.Dock = DockStyle.Top;
            p.Invalidate();
            p.Show();

            if (p.WindowDisplayName.Trim() == "") { 
                this.Text = p.ServerName;
            } else {
                this.Text = p.WindowDisplayName;
            }
            serverPoller = p;
        }

        private void serverPoller1_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Each call runs one poll on the hosted panel, and the window itself keeps no timer.
        /// </summary>
        public void UpdatePolls() {
            serverPoller.PollDrives();
        }

        public void DisablePollers() {
            serverPoller.DisablePollers();
        }

        public void EnablePollers() {
            serverPoller.EnablePollers();
        }

        public void HideBarsAboveThreshold(float threshold) {
            serverPoller.HideBarsAboveThreshold(threshold);
        }

        public void ShowAllBars() { 
            serverPoller.ShowAllBars();
        }

        protected override void Dispose(bool disposing)
        {
            // The components container is only disposed when this form created it, while
            // base.Dispose runs in every case.
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(300, 169);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "PollerWindow";
            this.Text = "PollerWindow";
            this.ResumeLayout(false);
        }
        #endregion
    }
}
