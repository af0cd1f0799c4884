/*
 * Fills a list box from Utilities.GetComputersOnNetwork once, at construction. OK copies the
 * selected entry into SelectedServer, and Cancel leaves it "".
 */
using System;
using System.Windows.Forms;
using Poller;

namespace DrivePoller
{
    /// <summary>
    /// Dialog listing the computers on the network. After OK, SelectedServer holds the chosen name;
    /// otherwise it stays "".
    /// </summary>
    public class ServerList : Form
    {
        private Label label1;
        private ListBox listServers;
        private Button btnOK;
        private Button btnCancel;
        /// <summary>
        /// Only btnOK_Click changes this, so selecting an entry without pressing OK leaves it "".
        /// </summary>
        private string selectedServer = "";

        public ServerList()
        {
            InitializeComponent();

            foreach (string server in Utilities.GetComputersOnNetwork())
            {
                listServers.Items.Add(server);
            }
        }

        public string SelectedServer
        {
            get { return selectedServer; }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // OK with nothing selected still closes with DialogResult.OK and SelectedServer "".
            // Callers must check for an empty name as well as the result.
            if (listServers.SelectedItem != null)
            {
                selectedServer = listServers.SelectedItem.ToString();
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.listServers = new ListBox();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 7);
            this.label1.Name = "label1";
            this.label1.Text = "Select the computer to monitor.";
            // 
            // listServers
            // 
            this.listServers.FormattingEnabled = true;
            this.listServers.Location = new System.Drawing.Point(9, 26);
            this.listServers.Name = "listServers";
            this.listServers.Size = new System.Drawing.Size(266, 186);
            this.listServers.TabIndex = 0;
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(125, 220);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(72, 27);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(203, 220);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(72, 27);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // ServerList
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(284, 256);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.listServers);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ServerList";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Browse Network";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
