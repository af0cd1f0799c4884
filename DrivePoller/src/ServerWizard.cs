/*
 * A Windows Forms dialog collects a server's host name, display name and optional domain
 * credentials, and lets the user tick drives, services and processes on that host for polling.
 * Opening a list tab, pressing refresh or toggling mapped drives copies the typed host and
 * credentials into the shared ServerInfo, keeps the current ticks there, shows a placeholder row
 * and starts a background loader. The loader asks a poller object for the entries and hands them
 * back through Invoke, where the matching Update method rebuilds the list and reselects saved
 * entries. The fullRefresh, first-run and listed flags decide when ticks are copied into si and
 * when they are reselected. Saving writes the fields, plus the ticks of every list that holds real
 * entries, into the same ServerInfo and closes with OK.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Poller;
using System.Threading;

namespace DrivePoller
{
    /// <summary>
    /// Dialog for adding or editing a monitored server. Drives, services and processes are listed
    /// on background threads, and the ticked entries are stored into a ServerInfo on save.
    /// </summary>
    public class ServerWizard : Form
    {
        /// <summary>
        /// Signatures used to marshal loader results back to the UI thread through Invoke.
        /// </summary>
        public delegate void UpdateUICallBack(List<String> drives);
        public delegate void UpdateServiceListCallBack(List<ServiceDetails> services);
        public delegate void UpdateProcessListCallBack(List<String> processes);

        private IContainer components;
        private Label label1;
        private TabControl tabControl1;
        private TabPage tabPage1;
        private Label label4;
        private TextBox txtDisplayName;
        private Label label3;
        private Button btnBrowse;
        private TextBox txtHostname;
        private Label label2;
        private TabPage tabPage2;
        private TabPage tabPage3;
        private TabPage tabPage4;
        private Button btnAddServer;
        private Button btnCancel;
        private TextBox txtDomain;
        private Button btnTestLogin;
        private Label label8;
        private TextBox txtPassword;
        private TextBox txtUsername;
        private Label label7;
        private Label label6;
        private Label label5;
        private Button btnReloadDrives;
        private ListBox listDrives;
        private Label label9;
        private Label label10;
        private ListBox listServices;
        private ListBox listProcesses;
        private Label label11;
        private CheckBox checkIncludeNetwork;

        /// <summary>
        /// When true, the next list that loads does not reselect saved items. It is set when the
        /// hostname changes and cleared by whichever list finishes loading next.
        /// </summary>
        bool fullRefresh = true;
        /// <summary>
        /// While a first-run flag is set, the next load of that list does not copy its ticks into
        /// si. In add mode the list holds nothing yet, and in edit mode the constructor clears
        /// these flags so the preselected saved items are copied back.
        /// </summary>
        bool firstDrivesRun = true;
        bool firstServicesRun = true;
        bool firstProcessesRun = true;
        /// <summary>
        /// True while a list holds real entries: the saved ones, or those of its last load. A list
        /// that shows only its loading or error row leaves the ticks saved in si as they are.
        /// </summary>
        bool drivesListed = true;
        bool servicesListed = true;
        bool processesListed = true;
        /// <summary>
        /// The loader most recently started for each list. It is kept so that a newer request for
        /// the same list can abort it before starting another.
        /// </summary>
        Thread listDrivesThread;
        Thread listServicesThread;
        Thread listProcessesThread;
        
        /// <summary>
        /// Read only through IsEditingServer. Nothing else in the dialog branches on it.
        /// </summary>
        bool isEditing;
        /// <summary>
        /// Holds the service Name for each row of listServices, which shows only the DisplayName.
        /// It must stay index-aligned with listServices.Items, because saving maps a selected index
        /// back to a Name through it.
        /// </summary>
        List<String> serviceValues = new List<string>();
        /// <summary>
        /// The ServerInfo being built or edited, and the source of host and credentials for every
        /// loader thread. In add mode it stays null until a list load, the save button or
        /// ServerInformation creates or supplies one.
        /// </summary>
        ServerInfo si;

        /// <summary>
        /// Add mode: si is left null, and the title and button keep their designer text.
        /// </summary>
        public ServerWizard()
        {
            InitializeComponent();
            isEditing = false;
        }

        /// <summary>
        /// Edit mode: the given ServerInfo is used directly as si, and its saved selections are
        /// shown before any reload.
        /// </summary>
        public ServerWizard(ServerInfo info)
        {
            InitializeComponent();

            isEditing = true;

            this.Text = "Edit Server";
            btnAddServer.Text = "Update Server";

            // si is the caller's object itself, so every later list load or save writes into it
            // directly. Cancel does not undo those writes.
            si = info;

            // Saved items are added and preselected. Pressing the update button without opening a
            // tab therefore keeps the existing selection.
            foreach (String drive in info.PolledDrives)
            {
                listDrives.Items.Add(drive);
                listDrives.SelectedIndices.Add(listDrives.Items.Count - 1);
            }
            foreach (String process in info.PolledProcesses)
            {
                listProcesses.Items.Add(process);
                listProcesses.SelectedIndices.Add(listProcesses.Items.Count - 1);
            }
            foreach (ServiceDetails service in info.PolledServices)
            {
                // Added before the display row, so serviceValues[i] is the Name behind
                // listServices.Items[i].
                serviceValues.Add(service.Name);
                listServices.Items.Add(service.DisplayName);
                listServices.SelectedIndices.Add(listServices.Items.Count - 1);
            }

            txtHostname.Text = info.ServerName;
            txtDisplayName.Text = info.ServerDisplayName;
            txtUsername.Text = info.AccessUsername;
            txtPassword.Text = info.AccessPassword;
            txtDomain.Text = info.AccessDomain;

            // Assigning txtHostname above raises TextChanged, and because si is already info, that
            // handler empties info's polled lists and sets fullRefresh. These resets must come
            // after it: fullRefresh is cleared again, and the first-run flags are cleared so the
            // first reload of each tab writes the preselected items back into si.
            fullRefresh = false;
            firstDrivesRun = false;
            firstProcessesRun = false;
            firstServicesRun = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the four-tab layout. The list boxes use MultiSimple, so each click toggles one
        /// entry without holding a key. checkIncludeNetwork is set to checked before its
        /// CheckedChanged handler is attached, so building the form starts no drive load.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.tabControl1 = new TabControl();
            this.tabPage1 = new TabPage();
            this.btnTestLogin = new Button();
            this.label8 = new Label();
            this.txtPassword = new TextBox();
            this.txtUsername = new TextBox();
            this.label7 = new Label();
            this.label6 = new Label();
            this.label5 = new Label();
            this.txtDomain = new TextBox();
            this.label4 = new Label();
            this.txtDisplayName = new TextBox();
            this.label3 = new Label();
            this.btnBrowse = new Button();
            this.txtHostname = new TextBox();
            this.label2 = new Label();
            this.tabPage2 = new TabPage();
            this.checkIncludeNetwork = new CheckBox();
            this.btnReloadDrives = new Button();
            this.listDrives = new ListBox();
            this.label9 = new Label();
            this.tabPage3 = new TabPage();
            this.listServices = new ListBox();
            this.label10 = new Label();
            this.tabPage4 = new TabPage();
            this.listProcesses = new ListBox();
            this.label11 = new Label();
            this.btnAddServer = new Button();
            this.btnCancel = new Button();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.tabPage3.SuspendLayout();
            this.tabPage4.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(9, 7);
            this.label1.Margin = new Padding(2, 0, 2, 0);
            this.label1.Name = "label1";
            this.label1.Size = new Size(239, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Use this dialog to add new servers to the monitor.";
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Controls.Add(this.tabPage3);
            this.tabControl1.Controls.Add(this.tabPage4);
            this.tabControl1.Location = new Point(9, 33);
            this.tabControl1.Margin = new Padding(2);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new Size(287, 274);
            this.tabControl1.TabIndex = 1;
            this.tabControl1.SelectedIndexChanged += new EventHandler(this.tabControl1_SelectedIndexChanged);
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.btnTestLogin);
            this.tabPage1.Controls.Add(this.label8);
            this.tabPage1.Controls.Add(this.txtPassword);
            this.tabPage1.Controls.Add(this.txtUsername);
            this.tabPage1.Controls.Add(this.label7);
            this.tabPage1.Controls.Add(this.label6);
            this.tabPage1.Controls.Add(this.label5);
            this.tabPage1.Controls.Add(this.txtDomain);
            this.tabPage1.Controls.Add(this.label4);
            this.tabPage1.Controls.Add(this.txtDisplayName);
            this.tabPage1.Controls.Add(this.label3);
            this.tabPage1.Controls.Add(this.btnBrowse);
            this.tabPage1.Controls.Add(this.txtHostname);
            this.tabPage1.Controls.Add(this.label2);
            this.tabPage1.Location = new Point(4, 22);
            this.tabPage1.Margin = new Padding(2);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new Padding(2);
            this.tabPage1.Size = new Size(279, 248);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Server Information";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // btnTestLogin
            // 
            this.btnTestLogin.Location = new Point(178, 210);
            this.btnTestLogin.Margin = new Padding(2);
            this.btnTestLogin.Name = "btnTestLogin";
            this.btnTestLogin.Size = new Size(94, 25);
            this.btnTestLogin.TabIndex = 13;
            this.btnTestLogin.Text = "Test Login";
            this.btnTestLogin.UseVisualStyleBackColor = true;
            this.btnTestLogin.Click += new EventHandler(this.btnTestLogin_Click);
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new Point(21, 189);
            this.label8.Margin = new Padding(2, 0, 2, 0);
            this.label8.Name = "label8";
            this.label8.Size = new Size(85, 13);
            this.label8.TabIndex = 12;
            this.label8.Text = "Login Password:";
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new Point(109, 187);
            this.txtPassword.Margin = new Padding(2);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new Size(95, 20);
            this.txtPassword.TabIndex = 11;
            // 
            // txtUsername
            // 
            this.txtUsername.Location = new Point(109, 163);
            this.txtUsername.Margin = new Padding(2);
            this.txtUsername.Name = "txtUsername";
            this.txtUsername.Size = new Size(95, 20);
            this.txtUsername.TabIndex = 10;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new Point(21, 166);
            this.label7.Margin = new Padding(2, 0, 2, 0);
            this.label7.Name = "label7";
            this.label7.Size = new Size(87, 13);
            this.label7.TabIndex = 9;
            this.label7.Text = "Login Username:";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new Point(213, 142);
            this.label6.Margin = new Padding(2, 0, 2, 0);
            this.label6.Name = "label6";
            this.label6.Size = new Size(52, 13);
            this.label6.TabIndex = 8;
            this.label6.Text = "(Optional)";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new Point(4, 106);
            this.label5.Margin = new Padding(2, 0, 2, 0);
            this.label5.Name = "label5";
            this.label5.Size = new Size(272, 26);
            this.label5.TabIndex = 7;
            this.label5.Text = "The credentials specified must be an administrator on \r\nthe server. If none are supplied, the current user is used.";
            // 
            // txtDomain
            // 
            this.txtDomain.Location = new Point(109, 140);
            this.txtDomain.Margin = new Padding(2);
            this.txtDomain.Name = "txtDomain";
            this.txtDomain.Size = new Size(95, 20);
            this.txtDomain.TabIndex = 6;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new Point(21, 142);
            this.label4.Margin = new Padding(2, 0, 2, 0);
            this.label4.Name = "label4";
            this.label4.Size = new Size(75, 13);
            this.label4.TabIndex = 5;
            this.label4.Text = "Login Domain:";
            // 
            // txtDisplayName
            // 
            this.txtDisplayName.Location = new Point(7, 74);
            this.txtDisplayName.Margin = new Padding(2);
            this.txtDisplayName.Name = "txtDisplayName";
            this.txtDisplayName.Size = new Size(266, 20);
            this.txtDisplayName.TabIndex = 4;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(4, 58);
            this.label3.Margin = new Padding(2, 0, 2, 0);
            this.label3.Name = "label3";
            this.label3.Size = new Size(109, 13);
            this.label3.TabIndex = 3;
            this.label3.Text = "Server Display Name:";
            // 
            // btnBrowse
            // 
            this.btnBrowse.Location = new Point(215, 22);
            this.btnBrowse.Margin = new Padding(2);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new Size(56, 26);
            this.btnBrowse.TabIndex = 2;
            this.btnBrowse.Text = "Browse";
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new EventHandler(this.btnBrowse_Click);
            // 
            // txtHostname
            // 
            this.txtHostname.Location = new Point(7, 26);
            this.txtHostname.Margin = new Padding(2);
            this.txtHostname.Name = "txtHostname";
            this.txtHostname.Size = new Size(205, 20);
            this.txtHostname.TabIndex = 1;
            this.txtHostname.TextChanged += new EventHandler(this.txtHostname_TextChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(4, 10);
            this.label2.Margin = new Padding(2, 0, 2, 0);
            this.label2.Name = "label2";
            this.label2.Size = new Size(107, 13);
            this.label2.TabIndex = 0;
            this.label2.Text = "Server Hostname/IP:";
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.checkIncludeNetwork);
            this.tabPage2.Controls.Add(this.btnReloadDrives);
            this.tabPage2.Controls.Add(this.listDrives);
            this.tabPage2.Controls.Add(this.label9);
            this.tabPage2.Location = new Point(4, 22);
            this.tabPage2.Margin = new Padding(2);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new Padding(2);
            this.tabPage2.Size = new Size(279, 248);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Hard Disks";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // checkIncludeNetwork
            // 
            this.checkIncludeNetwork.AutoSize = true;
            this.checkIncludeNetwork.Checked = true;
            this.checkIncludeNetwork.CheckState = CheckState.Checked;
            this.checkIncludeNetwork.Location = new Point(9, 25);
            this.checkIncludeNetwork.Name = "checkIncludeNetwork";
            this.checkIncludeNetwork.Size = new Size(136, 17);
            this.checkIncludeNetwork.TabIndex = 4;
            this.checkIncludeNetwork.Text = "Include Mapped Drives";
            this.checkIncludeNetwork.UseVisualStyleBackColor = true;
            this.checkIncludeNetwork.CheckedChanged += new EventHandler(this.checkIncludeNetwork_CheckedChanged);
            // 
            // btnReloadDrives
            // 
            this.btnReloadDrives.Location = new Point(9, 213);
            this.btnReloadDrives.Name = "btnReloadDrives";
            this.btnReloadDrives.Size = new Size(107, 30);
            this.btnReloadDrives.TabIndex = 3;
            this.btnReloadDrives.Text = "Refresh Drive List";
            this.btnReloadDrives.UseVisualStyleBackColor = true;
            this.btnReloadDrives.Click += new EventHandler(this.btnReloadDrives_Click);
            // 
            // listDrives
            // 
            this.listDrives.FormattingEnabled = true;
            this.listDrives.Location = new Point(9, 48);
            this.listDrives.Name = "listDrives";
            this.listDrives.SelectionMode = SelectionMode.MultiSimple;
            this.listDrives.Size = new Size(260, 160);
            this.listDrives.TabIndex = 2;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new Point(6, 6);
            this.label9.Name = "label9";
            this.label9.Size = new Size(235, 13);
            this.label9.TabIndex = 0;
            this.label9.Text = "Select below the hard disks you want to monitor.";
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.listServices);
            this.tabPage3.Controls.Add(this.label10);
            this.tabPage3.Location = new Point(4, 22);
            this.tabPage3.Margin = new Padding(2);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Size = new Size(279, 248);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.Text = "Services";
            this.tabPage3.UseVisualStyleBackColor = true;
            // 
            // listServices
            // 
            this.listServices.FormattingEnabled = true;
            this.listServices.Location = new Point(9, 22);
            this.listServices.Name = "listServices";
            this.listServices.SelectionMode = SelectionMode.MultiSimple;
            this.listServices.Size = new Size(260, 212);
            this.listServices.TabIndex = 1;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new Point(6, 6);
            this.label10.Name = "label10";
            this.label10.Size = new Size(226, 13);
            this.label10.TabIndex = 0;
            this.label10.Text = "Select below the services you want to monitor.";
            // 
            // tabPage4
            // 
            this.tabPage4.Controls.Add(this.listProcesses);
            this.tabPage4.Controls.Add(this.label11);
            this.tabPage4.Location = new Point(4, 22);
            this.tabPage4.Margin = new Padding(2);
            this.tabPage4.Name = "tabPage4";
            this.tabPage4.Size = new Size(279, 248);
            this.tabPage4.TabIndex = 3;
            this.tabPage4.Text = "Processes";
            this.tabPage4.UseVisualStyleBackColor = true;
            // 
            // listProcesses
            // 
            this.listProcesses.FormattingEnabled = true;
            this.listProcesses.Location = new Point(9, 22);
            this.listProcesses.Name = "listProcesses";
            this.listProcesses.SelectionMode = SelectionMode.MultiSimple;
            this.listProcesses.Size = new Size(260, 212);
            this.listProcesses.TabIndex = 1;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new Point(6, 6);
            this.label11.Name = "label11";
            this.label11.Size = new Size(235, 13);
            this.label11.TabIndex = 0;
            this.label11.Text = "Select below the processes you want to monitor.";
            // 
            // btnAddServer
            // 
            this.btnAddServer.Location = new Point(95, 312);
            this.btnAddServer.Margin = new Padding(2);
            this.btnAddServer.Name = "btnAddServer";
            this.btnAddServer.Size = new Size(120, 28);
            this.btnAddServer.TabIndex = 2;
            this.btnAddServer.Text = "Add Server";
            this.btnAddServer.UseVisualStyleBackColor = true;
            this.btnAddServer.Click += new EventHandler(this.btnAddServer_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new Point(219, 313);
            this.btnCancel.Margin = new Padding(2);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(69, 27);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // ServerWizard
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(304, 349);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnAddServer);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Margin = new Padding(2);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ServerWizard";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Add Server";
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            this.tabPage3.ResumeLayout(false);
            this.tabPage3.PerformLayout();
            this.tabPage4.ResumeLayout(false);
            this.tabPage4.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Setting this only changes the flag. The title and button text chosen in the constructor
        /// stay as they are.
        /// </summary>
        public bool IsEditingServer
        {
            get { return isEditing; }
            set { isEditing = value; }
        }

        /// <summary>
        /// Callers read the filled ServerInfo here after the dialog closes with OK.
        /// </summary>
        public ServerInfo ServerInformation
        {
            get
            {
                return si;
            }
            // Assigning txtHostname here raises TextChanged. That empties the polled lists of the
            // ServerInfo just stored.
            set
            {
                // si is assigned before the text boxes so that the hostname TextChanged handler
                // sees it. Unlike the edit constructor, this fills no list boxes and leaves the
                // first-run flags set, so no tab copies ticks on its first load.
                si = value;
                txtDomain.Text = si.AccessDomain;
                txtDisplayName.Text = si.ServerDisplayName;
                txtHostname.Text = si.ServerName;
                txtPassword.Text = si.AccessPassword;
                txtUsername.Text = si.AccessUsername;
            }
        }
        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Any loader still running is not stopped here.
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Tab 0 holds the server details and loads nothing. Tabs 1 to 3 start a background
            // load of drives, services and processes.
            if (tabControl1.SelectedIndex == 1)
            {
                // Every visit to a list tab reloads it, even one already loaded. The current ticks
                // are saved into si first, so they come back selected.
                PopulateDriveList();

            }
            else if (tabControl1.SelectedIndex == 2)
            {
                PopulateServiceList();

            }
            else if (tabControl1.SelectedIndex == 3)
            {
                PopulateProcessList();
            }
        }

        /// <summary>
        /// Runs on the UI thread. It returns at once, leaving one placeholder row and
        /// processesListed false until UpdateProcessList or ShowProcessListError replaces the list.
        /// </summary>
        private void PopulateProcessList()
        {
            // Only one process loader runs at a time. One still running is aborted before a new
            // one starts.
            if (listProcessesThread != null)
            {
                if (listProcessesThread.ThreadState != ThreadState.Stopped)
                {
                    listProcessesThread.Abort();
                }
                listProcessesThread = null;
            }

            // Created on demand, so the loader thread always has a ServerInfo to read.
            if (si == null)
            {
                si = new ServerInfo();
            }

            // The loader thread reads its host and credentials from si, so the current text box
            // values must be copied in before it starts. The password is copied untrimmed.
            si.ServerName = txtHostname.Text.Trim();
            si.AccessDomain = txtDomain.Text.Trim();
            si.AccessUsername = txtUsername.Text.Trim();
            si.AccessPassword = txtPassword.Text;

            // On later loads, once the list holds real entries, the user's current ticks are saved
            // into si first. That lets UpdateProcessList reselect them once the new list arrives.
            // On the first load there is nothing real to save.
            if (!firstProcessesRun && processesListed)
            {
                si.PolledProcesses.Clear();
                foreach (int i in listProcesses.SelectedIndices)
                {
                    si.PolledProcesses.Add(listProcesses.Items[i].ToString());
                }
            }

            // Cleared before the list is emptied, so every later reload saves the ticks.
            firstProcessesRun = false;
            listProcesses.Items.Clear();
            listProcesses.Items.Add("Loading process list...");
            // With this false, neither the save button nor the next reload reads the placeholder
            // row as a tick.
            processesListed = false;

            ThreadStart threadStart = new ThreadStart(ThreadLoadProcesses);
            listProcessesThread = new Thread(threadStart);
            try
            {
                // If Start throws, the failure is swallowed and the list keeps its placeholder
                // row. Saving then keeps the service or process ticks already in si.
                listProcessesThread.Start();
            }
            catch
            {
                
            }
        }

        private void PopulateServiceList()
        {
            if (listServicesThread != null)
            {
                if (listServicesThread.ThreadState != ThreadState.Stopped)
                {
                    listServicesThread.Abort();
                }
                listServicesThread = null;
            }

            if (si == null)
            {
                si = new ServerInfo();
            }

            si.ServerName = txtHostname.Text.Trim();
            si.AccessDomain = txtDomain.Text.Trim();
            si.AccessUsername = txtUsername.Text.Trim();
            si.AccessPassword = txtPassword.Text;

            // Saves the current ticks into si before the list is replaced, so UpdateServiceList
            // can reselect them after the reload.
            if (!firstServicesRun && servicesListed)
            {
                si.PolledServices.Clear();
                ServiceDetails service;
                foreach (int i in listServices.SelectedIndices)
                {
                    // ServiceDetails is a struct, so each Add stores a copy. Reusing one local for
                    // every row is fine.
                    service.Name = serviceValues[i];
                    service.DisplayName = listServices.Items[i].ToString();
                    si.PolledServices.Add(service);
                }
            }

            firstServicesRun = false;
            // serviceValues still holds the previous Names while the placeholder shows.
            // servicesListed is set false so that nothing maps the placeholder's index through it.
            listServices.Items.Clear();
            listServices.Items.Add("Loading service list...");
            servicesListed = false;


            ThreadStart threadStart = new ThreadStart(ThreadLoadServices);
            
            listServicesThread = new Thread(threadStart);
            try
            {
                listServicesThread.Start();
            }
            catch
            {
                
            }
        }
        /// <summary>
        /// Called from the tab change, the refresh button and the mapped-drives check box, so each
        /// of these aborts a drive load still in progress.
        /// </summary>
        private void PopulateDriveList()
        {
            if (listDrivesThread != null)
            {
                if (listDrivesThread.ThreadState != ThreadState.Stopped)
                {
                    listDrivesThread.Abort();
                }
                listDrivesThread = null;
            }

            if (si == null)
            {
                si = new ServerInfo();
            }

            si.ServerName = txtHostname.Text.Trim();
            si.AccessDomain = txtDomain.Text.Trim();
            si.AccessUsername = txtUsername.Text.Trim();
            si.AccessPassword = txtPassword.Text;

            // Saves the current ticks into si before the list is replaced, so UpdateDriveList can
            // reselect them after the reload.
            if (!firstDrivesRun && drivesListed)
            {
                si.PolledDrives.Clear();
                foreach (int i in listDrives.SelectedIndices)
                {
                    si.PolledDrives.Add(listDrives.Items[i].ToString());
                }
            }

            firstDrivesRun = false;
            listDrives.Items.Clear();
            listDrives.Items.Add("Loading drive list...");
            drivesListed = false;

            ThreadStart threadStart = new ThreadStart(ThreadLoadDrives);
            listDrivesThread = new Thread(threadStart);
            try
            {
                listDrivesThread.Start();
            }
            catch
            {
                
            }
        }
        /// <summary>
        /// Runs on the worker thread and reads only si, which was filled just before Start. With
        /// domain "LAB" and user "ops", the poller gets Username "LAB\ops". With an empty domain it
        /// gets just "ops".
        /// </summary>
        private void ThreadLoadDrives()
        {
            Poller.DrivePoller dp = new Poller.DrivePoller();

            if (si.AccessDomain.Trim() != "")
            {
                dp.Username = si.AccessDomain.Trim() + "\\" + si.AccessUsername.Trim();
            }
            else
            {
                dp.Username = si.AccessUsername.Trim();
            }
            // An empty password is never assigned, so the poller keeps whatever default Password
            // it has.
            if (si.AccessPassword != "")
            {
                dp.Password = si.AccessPassword;
            }

            dp.Server = si.ServerName;

            // Starts as an empty list so that the error path always has a value to pass to Invoke.
            List<String> driveNames = new List<String>();  

            try
            {
                // The check box state at this moment decides whether mapped drives are requested.
                driveNames = dp.GetListOfDrives(checkIncludeNetwork.Checked);
                {
                    UpdateUICallBack updateUI = new UpdateUICallBack(UpdateDriveList);
                    // The list box belongs to the UI thread, so the result is handed over through
                    // Invoke. If the form is already gone, Invoke throws and the catch below
                    // handles it.
                    this.Invoke(updateUI, driveNames);
                }
            }
            catch(Exception ex)
            {
                // Any failure, including a login or connection error, is logged with this same
                // prefix plus the exception message.
                Utilities.LogError("Closing thread after program exited. " + ex.Message, "*Adding Server Window*");

                // Invoke fails here too once the form is closed. The failure is swallowed so the
                // background thread ends quietly.
                try
                {
                    UpdateUICallBack updateUI = new UpdateUICallBack(ShowDriveListError);
                    this.Invoke(updateUI, driveNames);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Same flow as ThreadLoadDrives, using ServicePoller. The result is a list of Name and
        /// DisplayName pairs.
        /// </summary>
        private void ThreadLoadServices()
        {
            ServicePoller sp = new ServicePoller();

            if (si.AccessDomain.Trim() != "")
            {
                sp.Username = si.AccessDomain.Trim() + "\\" + si.AccessUsername.Trim();
            }
            else
            {
                sp.Username = si.AccessUsername.Trim();
            }
            if (si.AccessPassword != "")
            {
                sp.Password = si.AccessPassword;
            }

            sp.Server = si.ServerName;

            List<ServiceDetails> services = new List<ServiceDetails>();

            try
            {
                services = sp.GetListOfServices();
                {
                    UpdateServiceListCallBack updateUI = new UpdateServiceListCallBack(UpdateServiceList);
                    this.Invoke(updateUI, services);
                }
            }
            catch (Exception ex)
            {
                Utilities.LogError("Closing thread after program exited. " + ex.Message, "*Adding Server Window*");
                try
                {
                    UpdateServiceListCallBack updateUI = new UpdateServiceListCallBack(ShowServiceListError);
                    this.Invoke(updateUI, services);
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Same flow as ThreadLoadDrives, using ProcessPoller. The result is a list of process name
        /// strings.
        /// </summary>
        private void ThreadLoadProcesses()
        {
            ProcessPoller pp = new ProcessPoller();

            if (si.AccessDomain.Trim() != "")
            {
                pp.Username = si.AccessDomain.Trim() + "\\" + si.AccessUsername.Trim();
            }
            else
            {
                pp.Username = si.AccessUsername.Trim();
            }
            if (si.AccessPassword != "")
            {
                pp.Password = si.AccessPassword;
            }

            pp.Server = si.ServerName;

            List<String> processes = new List<String>();

            try
            {
                processes = pp.GetListOfProcesses();
                {
                    UpdateProcessListCallBack updateUI = new UpdateProcessListCallBack(UpdateProcessList);
                    this.Invoke(updateUI, processes);
                }
            }
            catch (Exception ex)
            {
                Utilities.LogError("Closing thread after program exited. " + ex.Message, "*Adding Server Window*");
                try
                {
                    UpdateProcessListCallBack updateUI = new UpdateProcessListCallBack(ShowProcessListError);
                    this.Invoke(updateUI, processes);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// The argument is ignored. drivesListed stays false, so a save or reload leaves the drive
        /// ticks saved in si untouched.
        /// </summary>
        public void ShowDriveListError(List<String> drives)
        {
            listDrives.Items.Clear();
            listDrives.Items.Add("Error. Use 'Test Login' on first tab.");
        }

        /// <summary>
        /// Runs on the UI thread through Invoke.
        /// </summary>
        public void UpdateDriveList(List<String> drives)
        {
            listDrives.Items.Clear();
            foreach (String s in drives)
            {
                // Only the first character is kept. For example, "C:\" is shown and saved as "C",
                // so entries in si.PolledDrives are compared as single letters.
                listDrives.Items.Add(s[0]);
                if (!fullRefresh)
                {
                    if (si.PolledDrives.Contains(s[0].ToString()))
                    {
                        listDrives.SelectedIndices.Add(listDrives.Items.Count - 1);
                    }
                }
            }
            // Because the flag is shared by all three lists, only the first list to finish after a
            // hostname change comes up unselected.
            fullRefresh = false;
            // From now on, the save button and the next reload read this list's ticks.
            drivesListed = true;
        }

        /// <summary>
        /// The argument is ignored, and processesListed stays false.
        /// </summary>
        public void ShowProcessListError(List<String> processes)
        {
            listProcesses.Items.Clear();
            listProcesses.Items.Add("Error. Use 'Test Login' on first tab.");
        }

        /// <summary>
        /// Matching uses List.Contains with default string equality, which is case-sensitive. A
        /// saved "Notepad.exe" does not reselect a loaded "notepad.exe".
        /// </summary>
        public void UpdateProcessList(List<String> processes)
        {
            listProcesses.Items.Clear();
            foreach (String s in processes)
            {
                listProcesses.Items.Add(s);
                if (!fullRefresh)
                {
                    if (si.PolledProcesses.Contains(s))
                    {
                        listProcesses.SelectedIndices.Add(listProcesses.Items.Count - 1);
                    }
                }
            }
            fullRefresh = false;
            processesListed = true;
        }
        /// <summary>
        /// The argument is ignored. servicesListed stays false, and serviceValues keeps its old
        /// contents.
        /// </summary>
        public void ShowServiceListError(List<ServiceDetails> services)
        {
            listServices.Items.Clear();
            listServices.Items.Add("Error. Use 'Test Login' on first tab.");
        }

        /// <summary>
        /// Rebuilds listServices and serviceValues in step, so index i in one always matches index
        /// i in the other. With fullRefresh false, a row is reselected when its service Name
        /// matches one saved in si.PolledServices.
        /// </summary>
        public void UpdateServiceList(List<ServiceDetails> services)
        {
            listServices.Items.Clear();
            serviceValues.Clear();
            foreach (ServiceDetails s in services)
            {
                listServices.Items.Add(s.DisplayName);
                serviceValues.Add(s.Name);
                foreach (ServiceDetails service in si.PolledServices)
                {
                    if (!fullRefresh)
                    {
                        // Matching is on Name only, so a saved service is reselected even if its
                        // DisplayName has changed.
                        if (s.Name == service.Name)
                        {
                            listServices.SelectedIndices.Add(listServices.Items.Count - 1);
                        }
                    }
                }
            }
            fullRefresh = false;
            servicesListed = true;
        }

        /// <summary>
        /// Runs synchronously on the UI thread, so the dialog does not respond until TestLogin
        /// returns. It reads the text boxes rather than si, so it works before any tab has loaded.
        /// Unlike the loaders, it always assigns the password, even an empty one.
        /// </summary>
        private void btnTestLogin_Click(object sender, EventArgs e)
        {
            LoginPoller lp = new LoginPoller();
            if (txtDomain.Text.Trim() != "")
            {
                lp.Username = txtDomain.Text.Trim() + "\\" + txtUsername.Text.Trim();
            }
            else
            {
                lp.Username = txtUsername.Text.Trim();
            }
            lp.Password = txtPassword.Text;
            lp.Server = txtHostname.Text.Trim();

            if (lp.TestLogin())
            {
                MessageBox.Show("Login successful.", "Success", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            else
            {
                MessageBox.Show("Login error!  Check credentials.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }

        }

        /// <summary>
        /// Reloads even when the list already holds entries. The current ticks are saved first.
        /// </summary>
        private void btnReloadDrives_Click(object sender, EventArgs e)
        {
            PopulateDriveList();
        }

        private void btnAddServer_Click(object sender, EventArgs e)
        {
            // si is created before validation, so even a rejected save leaves ServerInformation
            // non-null.
            if (si == null)
            {
                si = new ServerInfo();
            }

            // Only a blank hostname blocks saving. The display name and domain may be empty.
            if (txtHostname.Text.Trim() == "")
            {
                MessageBox.Show("You must enter a hostname or IP address to monitor.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            // A blank username is allowed but needs confirmation. Without credentials the
            // background monitoring service cannot connect.
            if (txtUsername.Text.Trim() == "")
            {
                DialogResult dr = MessageBox.Show("Note: If you are running the background service to monitor servers, the service will not be able to connect unless you provide specific credentials for the server. Do you want to continue?", "Question", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (dr == DialogResult.No)
                {
                    return;
                }
            }
            // The text fields are copied even when no list tab was ever opened, so a plain edit of
            // the name or credentials is saved.
            si.ServerDisplayName = txtDisplayName.Text.Trim();
            si.AccessDomain = txtDomain.Text.Trim();
            si.AccessUsername = txtUsername.Text.Trim();
            si.AccessPassword = txtPassword.Text;

            si.ServerName = txtHostname.Text.Trim();


            // A list that shows only its loading or error row keeps the ticks already saved in si.
            int i = 0;
            if (drivesListed)
            {
                si.PolledDrives.Clear();
                for (i = 0; i < listDrives.SelectedIndices.Count; i++)
                {
                    // Drive entries are the single letters shown in the list, such as "C".
                    si.PolledDrives.Add(listDrives.Items[listDrives.SelectedIndices[i]].ToString());
                }
            }

            if (processesListed)
            {
                si.PolledProcesses.Clear();
                for (i = 0; i < listProcesses.SelectedIndices.Count; i++)
                {
                    si.PolledProcesses.Add(listProcesses.Items[listProcesses.SelectedIndices[i]].ToString());
                }
            }

            // Each selected index is mapped through serviceValues to the service Name. The shown
            // text becomes the DisplayName.
            if (servicesListed)
            {
                si.PolledServices.Clear();
                for (i = 0; i < listServices.SelectedIndices.Count; i++)
                {
                    ServiceDetails service;
                    service.Name = serviceValues[listServices.SelectedIndices[i]];
                    service.DisplayName = listServices.Items[listServices.SelectedIndices[i]].ToString();
                    si.PolledServices.Add(service);
                }
            }

            // The OK result tells the caller to read ServerInformation.
            DialogResult = DialogResult.OK;
            Close();

        }

        /// <summary>
        /// The ServerList dialog's result is not checked. Whatever SelectedServer holds afterwards
        /// goes into txtHostname, and a changed value raises TextChanged, which clears the saved
        /// ticks.
        /// </summary>
        private void btnBrowse_Click(object sender, EventArgs e)
        {
            using (ServerList sl = new ServerList())
            {
                sl.ShowDialog();
                txtHostname.Text = sl.SelectedServer;
            }
        }

        /// <summary>
        /// A different host makes the saved selections meaningless. The polled lists are emptied
        /// and fullRefresh makes the next loaded list come up unselected.
        /// </summary>
        private void txtHostname_TextChanged(object sender, EventArgs e)
        {
            // This fires on each change to the text, so editing even one character of the host
            // empties every saved list. When si is still null there is nothing to clear, and
            // fullRefresh keeps its starting value of true.
            if (si != null)
            {
                fullRefresh = true;
                si.PolledDrives.Clear();
                si.PolledProcesses.Clear();
                si.PolledServices.Clear();
            }
        }

        /// <summary>
        /// Reloads the drives so the mapped-drive choice takes effect.
        /// </summary>
        private void checkIncludeNetwork_CheckedChanged(object sender, EventArgs e)
        {
            // Unchecking the box reloads only local drives. Saved ticks for mapped drive letters
            // that are no longer listed are dropped from si on the next save or reload.
            PopulateDriveList();
        }


    }
}
