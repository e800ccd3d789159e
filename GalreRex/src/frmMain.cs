/*
 * A Windows Forms dialog that edits ten dynamic-DNS configuration sets held in _values and shows
 * one at a time, picked through cmbSet. On load the list is filled by
 * cGratisDNSFunctions.LoadSettings. After that, each control's handler copies user edits into the
 * selected set and raises _changed, while _loading stops programmatic fills from counting as
 * edits. OK writes the whole list through SaveSettings. Update Now sends the selected set, shows
 * the reply, stores the response and time, then reloads only those fields. Closing with unsaved
 * edits asks first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using GDS.Web;

namespace GalreRex
{
    public class frmMain : Form
    {
        /// <summary>
        /// Feature id and scope bit flags for CoInternetSetFeatureEnabled; each flag is a distinct
        /// bit, so scopes could be combined with a bitwise OR.
        /// </summary>
        private const int FEATURE_DISABLE_NAVIGATION_SOUNDS = 21;
        private const int SET_FEATURE_ON_THREAD = 0x00000001;
        private const int SET_FEATURE_ON_PROCESS = 0x00000002;
        private const int SET_FEATURE_IN_REGISTRY = 0x00000004;
        private const int SET_FEATURE_ON_THREAD_LOCALMACHINE = 0x00000008;
        private const int SET_FEATURE_ON_THREAD_INTRANET = 0x00000010;
        private const int SET_FEATURE_ON_THREAD_TRUSTED = 0x00000020;
        private const int SET_FEATURE_ON_THREAD_INTERNET = 0x00000040;
        private const int SET_FEATURE_ON_THREAD_RESTRICTED = 0x00000080;

        private IContainer components;

        /// <summary>
        /// With PreserveSig the returned HRESULT comes back as an int instead of being thrown; a
        /// missing urlmon.dll would throw at call time, which frmMain_Load catches.
        /// </summary>
        [DllImport("urlmon.dll")]
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.Error)]
        static extern int CoInternetSetFeatureEnabled(
            int FeatureEntry,
            [MarshalAs(UnmanagedType.U4)] int dwFlags,
            bool fEnable);

        // cleaning up any resources being used.
        protected override void Dispose(bool disposing)
        {
            // When disposing is false the call comes from the finalizer, and managed components
            // must not be touched then.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        // This method is required for Windows Forms designer support.
        // Do not change the method contents inside the source code editor. The Forms designer might
        // not be able to load this method if it was changed manually.
        private void InitializeComponent()
        {
            components = new Container();
            var resources = new ComponentResourceManager(typeof (frmMain));
            label1 = new Label();
            txtURL = new TextBox();
            label2 = new Label();
            txtUsername = new TextBox();
            label3 = new Label();
            txtPassword = new TextBox();
            txtDomain = new TextBox();
            label4 = new Label();
            txtHost = new TextBox();
            label5 = new Label();
            txtIP = new TextBox();
            label6 = new Label();
            label7 = new Label();
            cmdOK = new Button();
            cmdCancel = new Button();
            udInterval = new NumericUpDown();
            lbMin = new Label();
            label10 = new Label();
            label11 = new Label();
            cmdTest = new Button();
            lbLast = new Label();
            lbAbout = new Label();
            label12 = new Label();
            groupBox1 = new GroupBox();
            chkServiceImmediateUpdate = new CheckBox();
            webCtl = new WebBrowser();
            chkEnabled = new CheckBox();
            cmbSet = new ComboBox();
            lbLink = new Label();
            pictureBox1 = new PictureBox();
            cmdReadME = new Button();
            toolTip1 = new ToolTip(components);
            ((ISupportInitialize) (udInterval)).BeginInit();
            groupBox1.SuspendLayout();
            ((ISupportInitialize) (pictureBox1)).BeginInit();
            SuspendLayout();
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Font = new Font("Segoe UI", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label1.Location = new Point(16, 24);
            label1.Name = "label1";
            label1.Size = new Size(143, 13);
            label1.TabIndex = 0;
            label1.Text = "GratisDNS SSL-DDNS URL:";
            // 
            // txtURL
            // 
            txtURL.Location = new Point(19, 40);
            txtURL.Name = "txtURL";
            txtURL.Size = new Size(354, 22);
            txtURL.TabIndex = 1;
            txtURL.Text = "https://ssl.gratisdns.dk/ddns.phtml";
            toolTip1.SetToolTip(txtURL, "URL to GratisDNS update gateway (eg. https://ssl.gratisdns.dk/ddns.phtml)");
            txtURL.TextChanged += new EventHandler(txtURL_TextChanged);
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Font = new Font("Segoe UI", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label2.Location = new Point(16, 71);
            label2.Name = "label2";
            label2.Size = new Size(62, 13);
            label2.TabIndex = 2;
            label2.Text = "Username:";
            // 
            // txtUsername
            // 
            txtUsername.Location = new Point(19, 87);
            txtUsername.Name = "txtUsername";
            txtUsername.Size = new Size(354, 22);
            txtUsername.TabIndex = 2;
            toolTip1.SetToolTip(txtUsername, "Username (for GratisDNS)");
            txtUsername.TextChanged += new EventHandler(txtUsername_TextChanged);
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Font = new Font("Segoe UI", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label3.Location = new Point(16, 112);
            label3.Name = "label3";
            label3.Size = new Size(60, 13);
            label3.TabIndex = 2;
            label3.Text = "Password:";
            // 
            // txtPassword
            // 
            txtPassword.Location = new Point(19, 128);
            txtPassword.Name = "txtPassword";
            txtPassword.PasswordChar = '*';
            txtPassword.Size = new Size(354, 22);
            txtPassword.TabIndex = 3;
            toolTip1.SetToolTip(txtPassword, "Password (for GratisDNS)");
            txtPassword.TextChanged += new EventHandler(txtPassword_TextChanged);
            // 
            // txtDomain
            // 
            txtDomain.Location = new Point(19, 172);
            txtDomain.Name = "txtDomain";
            txtDomain.Size = new Size(354, 22);
            txtDomain.TabIndex = 4;
            toolTip1.SetToolTip(txtDomain, "Domain-name (example: dalletor.dk)");
            txtDomain.TextChanged += new EventHandler(txtDomain_TextChanged);
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Font = new Font("Segoe UI", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label4.Location = new Point(16, 156);
            label4.Name = "label4";
            label4.Size = new Size(51, 13);
            label4.TabIndex = 2;
            label4.Text = "Domain:";
            // 
            // txtHost
            // 
            txtHost.Location = new Point(19, 219);
            txtHost.Name = "txtHost";
            txtHost.Size = new Size(354, 22);
            txtHost.TabIndex = 5;
            toolTip1.SetToolTip(txtHost, "Host (complete domain path) (example: www.dalletor.dk)");
            txtHost.TextChanged += new EventHandler(txtHost_TextChanged);
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Font = new Font("Segoe UI", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label5.Location = new Point(16, 203);
            label5.Name = "label5";
            label5.Size = new Size(34, 13);
            label5.TabIndex = 2;
            label5.Text = "Host:";
            // 
            // txtIP
            // 
            txtIP.Location = new Point(19, 262);
            txtIP.Name = "txtIP";
            txtIP.Size = new Size(354, 22);
            txtIP.TabIndex = 6;
            toolTip1.SetToolTip(txtIP, "IP Address to bind (optional) - If filled, this IP will be used regardless of the actual WAN address.");
            txtIP.TextChanged += new EventHandler(txtIP_TextChanged);
            // 
            // label6
            // 
            label6.AutoSize = true;
            label6.Font = new Font("Segoe UI", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label6.Location = new Point(16, 246);
            label6.Name = "label6";
            label6.Size = new Size(22, 13);
            label6.TabIndex = 2;
            label6.Text = "IP*";
            // 
            // label7
            // 
            label7.AutoSize = true;
            label7.Location = new Point(314, 287);
            label7.Name = "label7";
            label7.Size = new Size(59, 13);
            label7.TabIndex = 3;
            label7.Text = "* optional";
            // 
            // cmdOK
            // 
            cmdOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            cmdOK.Location = new Point(590, 440);
            cmdOK.Name = "cmdOK";
            cmdOK.Size = new Size(90, 28);
            cmdOK.TabIndex = 18;
            cmdOK.Text = "Ok";
            cmdOK.UseVisualStyleBackColor = true;
            cmdOK.Click += new EventHandler(cmdOK_Click);
            // 
            // cmdCancel
            // 
            cmdCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            cmdCancel.DialogResult = DialogResult.Cancel;
            cmdCancel.Location = new Point(686, 440);
            cmdCancel.Name = "cmdCancel";
            cmdCancel.Size = new Size(90, 28);
            cmdCancel.TabIndex = 19;
            cmdCancel.Text = "Cancel";
            cmdCancel.UseVisualStyleBackColor = true;
            cmdCancel.Click += new EventHandler(cmdCancel_Click);
            // 
            // udInterval
            // 
            udInterval.Location = new Point(19, 303);
            udInterval.Maximum = new decimal(new[]
                                                 {
                                                     44640,
                                                     0,
                                                     0,
                                                     0
                                                 });
            udInterval.Minimum = new decimal(new[]
                                                 {
                                                     15,
                                                     0,
                                                     0,
                                                     0
                                                 });
            udInterval.Name = "udInterval";
            udInterval.Size = new Size(97, 22);
            udInterval.TabIndex = 7;
            toolTip1.SetToolTip(udInterval, "Interval in minutes");
            udInterval.Value = new decimal(new[]
                                               {
                                                   576,
                                                   0,
                                                   0,
                                                   0
                                               });
            udInterval.ValueChanged += new EventHandler(udInterval_ValueChanged);
            // 
            // lbMin
            // 
            lbMin.AutoSize = true;
            lbMin.Location = new Point(129, 312);
            lbMin.Name = "lbMin";
            lbMin.Size = new Size(49, 13);
            lbMin.TabIndex = 7;
            lbMin.Text = "Minutes";
            // 
            // label10
            // 
            label10.AutoSize = true;
            label10.Font = new Font("Segoe UI", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label10.Location = new Point(16, 287);
            label10.Name = "label10";
            label10.Size = new Size(49, 13);
            label10.TabIndex = 3;
            label10.Text = "Interval:";
            // 
            // label11
            // 
            label11.AutoSize = true;
            label11.Font = new Font("Segoe UI", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label11.Location = new Point(379, 287);
            label11.Name = "label11";
            label11.Size = new Size(72, 13);
            label11.TabIndex = 10;
            label11.Text = "Last Update:";
            // 
            // cmdTest
            // 
            cmdTest.Location = new Point(618, 318);
            cmdTest.Name = "cmdTest";
            cmdTest.Size = new Size(118, 23);
            cmdTest.TabIndex = 9;
            cmdTest.Text = "Update Now";
            toolTip1.SetToolTip(cmdTest, "Click here to force a update now. (to test settings etc.)");
            cmdTest.UseVisualStyleBackColor = true;
            cmdTest.Click += new EventHandler(cmdTest_Click);
            // 
            // lbLast
            // 
            lbLast.AutoSize = true;
            lbLast.Location = new Point(457, 287);
            lbLast.Name = "lbLast";
            lbLast.Size = new Size(36, 13);
            lbLast.TabIndex = 12;
            lbLast.Text = "Never";
            // 
            // lbAbout
            // 
            lbAbout.BackColor = Color.FromArgb(224, 224, 224);
            lbAbout.ForeColor = Color.Gray;
            lbAbout.Location = new Point(23, 424);
            lbAbout.Name = "lbAbout";
            lbAbout.Size = new Size(324, 30);
            lbAbout.TabIndex = 13;
            lbAbout.Text = "V% - Copyright 2011 DalleTor\r\nWritten by QuaviNo \"open source\".";
            lbAbout.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // label12
            // 
            label12.AutoSize = true;
            label12.Font = new Font("Segoe UI", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label12.Location = new Point(379, 24);
            label12.Name = "label12";
            label12.Size = new Size(84, 13);
            label12.TabIndex = 14;
            label12.Text = "Last Response:";
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(chkServiceImmediateUpdate);
            groupBox1.Controls.Add(webCtl);
            groupBox1.Controls.Add(cmdTest);
            groupBox1.Controls.Add(label7);
            groupBox1.Controls.Add(txtHost);
            groupBox1.Controls.Add(label4);
            groupBox1.Controls.Add(txtIP);
            groupBox1.Controls.Add(txtDomain);
            groupBox1.Controls.Add(label12);
            groupBox1.Controls.Add(label1);
            groupBox1.Controls.Add(label6);
            groupBox1.Controls.Add(chkEnabled);
            groupBox1.Controls.Add(txtURL);
            groupBox1.Controls.Add(label5);
            groupBox1.Controls.Add(label2);
            groupBox1.Controls.Add(txtUsername);
            groupBox1.Controls.Add(lbMin);
            groupBox1.Controls.Add(txtPassword);
            groupBox1.Controls.Add(lbLast);
            groupBox1.Controls.Add(label3);
            groupBox1.Controls.Add(label10);
            groupBox1.Controls.Add(label11);
            groupBox1.Controls.Add(udInterval);
            groupBox1.Location = new Point(23, 59);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new Size(752, 362);
            groupBox1.TabIndex = 17;
            groupBox1.TabStop = false;
            groupBox1.Text = "GratisDNS Setup";
            // 
            // chkServiceImmediateUpdate
            // 
            chkServiceImmediateUpdate.AutoSize = true;
            chkServiceImmediateUpdate.Location = new Point(19, 332);
            chkServiceImmediateUpdate.Name = "chkServiceImmediateUpdate";
            chkServiceImmediateUpdate.Size = new Size(230, 17);
            chkServiceImmediateUpdate.TabIndex = 16;
            chkServiceImmediateUpdate.Text = "Update Immediately when service is started";
            toolTip1.SetToolTip(chkServiceImmediateUpdate, "If you check this option, the IP will be updated on every service startup (on every reboot etc.)");
            chkServiceImmediateUpdate.UseVisualStyleBackColor = true;
            chkServiceImmediateUpdate.CheckedChanged += new EventHandler(chkServiceImmediateUpdate_CheckedChanged);
            // 
            // webCtl
            // 
            webCtl.AllowNavigation = false;
            webCtl.AllowWebBrowserDrop = false;
            webCtl.IsWebBrowserContextMenuEnabled = false;
            webCtl.Location = new Point(382, 40);
            webCtl.MinimumSize = new Size(20, 20);
            webCtl.Name = "webCtl";
            webCtl.ScriptErrorsSuppressed = true;
            webCtl.Size = new Size(354, 244);
            webCtl.TabIndex = 15;
            webCtl.WebBrowserShortcutsEnabled = false;
            webCtl.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(webCtl_DocumentCompleted);
            // 
            // chkEnabled
            // 
            chkEnabled.AutoSize = true;
            chkEnabled.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            chkEnabled.Location = new Point(103, 0);
            chkEnabled.Name = "chkEnabled";
            chkEnabled.Size = new Size(68, 17);
            chkEnabled.TabIndex = 0;
            chkEnabled.Text = "Enabled";
            toolTip1.SetToolTip(chkEnabled, "Enables / Disabled the configuration set.");
            chkEnabled.UseVisualStyleBackColor = true;
            chkEnabled.Click += new EventHandler(chkEnabled_Click);
            // 
            // cmbSet
            // 
            cmbSet.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbSet.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            cmbSet.FormattingEnabled = true;
            cmbSet.Location = new Point(23, 23);
            cmbSet.Name = "cmbSet";
            cmbSet.Size = new Size(134, 21);
            cmbSet.TabIndex = 0;
            cmbSet.SelectedIndexChanged += new EventHandler(cmbSet_SelectedIndexChanged);
            // 
            // lbLink
            // 
            lbLink.BackColor = Color.Silver;
            lbLink.Cursor = Cursors.Hand;
            lbLink.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lbLink.ForeColor = Color.Blue;
            lbLink.Location = new Point(23, 454);
            lbLink.Name = "lbLink";
            lbLink.Size = new Size(324, 17);
            lbLink.TabIndex = 19;
            lbLink.Text = "www.dalletor.dk";
            lbLink.TextAlign = ContentAlignment.MiddleLeft;
            lbLink.Click += new EventHandler(lbLink_Click);
            // 
            // pictureBox1
            // 
            pictureBox1.Image = ((Image) (resources.GetObject("pictureBox1.Image")));
            pictureBox1.Location = new Point(727, 34);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new Size(64, 64);
            pictureBox1.SizeMode = PictureBoxSizeMode.AutoSize;
            pictureBox1.TabIndex = 20;
            pictureBox1.TabStop = false;
            pictureBox1.Click += new EventHandler(pictureBox1_Click);
            // 
            // cmdReadME
            // 
            cmdReadME.Location = new Point(483, 440);
            cmdReadME.Name = "cmdReadME";
            cmdReadME.Size = new Size(101, 28);
            cmdReadME.TabIndex = 21;
            cmdReadME.Text = "Readme...";
            cmdReadME.UseVisualStyleBackColor = true;
            cmdReadME.Click += new EventHandler(cmdReadME_Click);
            // 
            // toolTip1
            // 
            toolTip1.AutoPopDelay = 20000;
            toolTip1.InitialDelay = 250;
            toolTip1.IsBalloon = true;
            toolTip1.ReshowDelay = 250;
            toolTip1.ToolTipIcon = ToolTipIcon.Info;
            toolTip1.ToolTipTitle = "CALVOBEX GratisDNS DDNS Service";
            // 
            // frmMain
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackgroundImageLayout = ImageLayout.Zoom;
            CancelButton = cmdCancel;
            ClientSize = new Size(799, 491);
            Controls.Add(cmdReadME);
            Controls.Add(pictureBox1);
            Controls.Add(lbLink);
            Controls.Add(cmbSet);
            Controls.Add(groupBox1);
            Controls.Add(cmdCancel);
            Controls.Add(cmdOK);
            Controls.Add(lbAbout);
            DoubleBuffered = true;
            Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Icon = ((Icon) (resources.GetObject("$this.Icon")));
            MaximizeBox = false;
            Name = "frmMain";
            Padding = new Padding(20);
            StartPosition = FormStartPosition.CenterScreen;
            Text = "CALVOBEX GratisDNS DDNS Service Configuration";
            FormClosing += new FormClosingEventHandler(frmMain_FormClosing);
            Load += new EventHandler(frmMain_Load);
            ((ISupportInitialize) (udInterval)).EndInit();
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            ((ISupportInitialize) (pictureBox1)).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
        
        #endregion

        /// <summary>
        /// Scopes the feature to the whole process, so it also covers each later DocumentText load
        /// in webCtl; the returned HRESULT is ignored.
        /// </summary>
        private void DisableIENavigationSound()
        {
            CoInternetSetFeatureEnabled(
                FEATURE_DISABLE_NAVIGATION_SOUNDS,
                SET_FEATURE_ON_PROCESS,
                true);
        }

        private Label label1;
        private TextBox txtURL;
        private Label label2;
        private TextBox txtUsername;
        private Label label3;
        private TextBox txtPassword;
        private TextBox txtDomain;
        private Label label4;
        private TextBox txtHost;
        private Label label5;
        private TextBox txtIP;
        private Label label6;
        private Label label7;
        private Button cmdOK;
        private Button cmdCancel;
        private NumericUpDown udInterval;
        private Label lbMin;
        private Label label10;
        private Label label11;
        private Button cmdTest;
        private Label lbLast;
        private Label lbAbout;
        private Label label12;
        private GroupBox groupBox1;
        private WebBrowser webCtl;
        private ComboBox cmbSet;
        private CheckBox chkEnabled;
        /// <summary>
        /// One GDSDDNSValues per configuration set, indexed by cmbSet.SelectedIndex; the
        /// constructor fills defaults and LoadSettings may replace the list, since it is passed by
        /// ref.
        /// </summary>
        private List<GDSDDNSValues> _values;
        private Label lbLink;
        private PictureBox pictureBox1;
        private Button cmdReadME;
        private ToolTip toolTip1;
        private CheckBox chkServiceImmediateUpdate;
        /// <summary>
        /// True once the user edits any set; cleared after load, save and cancel, so FormClosing
        /// asks only when edits would be lost.
        /// </summary>
        private bool _changed = false;
        /// <summary>
        /// While true, the change handlers skip writing into _values, so filling the controls from
        /// a configuration set does not count as a user edit. It is cleared after LoadSettings
        /// has filled the form in frmMain_Load, and set again while cmbSet_SelectedIndexChanged fills it.
        /// </summary>
        private bool _loading = true;
        /// <summary>
        /// Day first with a 24-hour clock; a set never updated shows the default DateTime value in
        /// this format.
        /// </summary>
        private string dateFormat = "dd-MM-yyyy HH:mm:ss";

        public frmMain()
        {
            InitializeComponent();
            this._values = new List<GDSDDNSValues>();
            // Ten configuration sets, indexes 0 to 9, matching the ten combo entries added in
            // frmMain_Load. Every handler indexes _values by cmbSet.SelectedIndex, so both counts
            // must stay equal.
            for (int i = 0; i <= 9; i++)
            {
                // An interval of 576 matches udInterval's designer default and lies inside its 15
                // to 44640 range; assigning a Value outside that range makes NumericUpDown throw
                // ArgumentOutOfRangeException.
                _values.Add(new GDSDDNSValues("https://ssl.gratisdns.dk/ddns.phtml", "", "", "", "", "", 576, "",
                                              false, default(DateTime), false));
            }
        }

        /// <summary>
        /// Order matters here: the combo items and SelectedIndex must exist before LoadSettings
        /// indexes _values. Setting SelectedIndex to 0 fires cmbSet_SelectedIndexChanged while
        /// _loading is still true, so at that point it only refreshes the interval label.
        /// </summary>
        private void frmMain_Load(object sender, EventArgs e)
        {
            lbLink.BackColor = Color.Transparent;
            lbAbout.BackColor = Color.Transparent;

            // If the feature cannot be set, the error is ignored and the form runs with navigation
            // sounds unchanged.
            try
            {
                DisableIENavigationSound();
            }
            catch
            {
            }

            for (int i = 0; i <= 9; i++)
            {
                cmbSet.Items.Add("Configuration " + (i + 1).ToString("0"));
            }

            cmbSet.SelectedIndex = 0;
            // The "%" in the about text becomes the product version, so "V%" reads as "V" followed
            // by the version string.
            lbAbout.Text = lbAbout.Text.Replace("%", Application.ProductVersion);
            this.LoadSettings(false);
            _loading = false;
            // Now that _loading is false, this call refills every control for set 0, including
            // chkEnabled, which LoadSettings does not set.
            cmbSet_SelectedIndexChanged(null, null);
            // Reset so that closing without edits asks no question.
            _changed = false;
            // Integer division centres the form on the primary screen: a 1920-pixel-wide screen
            // and an 800-pixel-wide form give x = 960 - 400 = 560.
            this.Location =
                new Point(Screen.PrimaryScreen.Bounds.Width/2 - this.Width/2,
                          Screen.PrimaryScreen.Bounds.Height/2 - this.Height/2);
        }

        /// <summary>
        /// With JustDynamic true, only the last update time, the last response and the interval
        /// label are refreshed, so unsaved edits in the text fields stay. With false, the selected
        /// set's editable fields are refilled as well. If the helper returns false, the form keeps
        /// its current values and shows nothing.
        /// </summary>
        private void LoadSettings(bool JustDynamic)
        {
            try
            {
                string errorText = "";
                // The list is passed by ref, so it must be read only after this call.
                if (!cGratisDNSFunctions.LoadSettings(ref _values, JustDynamic, ref errorText))
                {
                    return;
                }

                if (!JustDynamic)
                {
                    this.txtURL.Text = _values[cmbSet.SelectedIndex].URL;
                    this.txtUsername.Text = _values[cmbSet.SelectedIndex].Username;
                    this.txtPassword.Text = _values[cmbSet.SelectedIndex].Password;
                    this.txtDomain.Text = _values[cmbSet.SelectedIndex].Domain;
                    this.txtHost.Text = _values[cmbSet.SelectedIndex].Host;
                    this.txtIP.Text = _values[cmbSet.SelectedIndex].IP;
                    this.udInterval.Value = Convert.ToDecimal(_values[cmbSet.SelectedIndex].Interval);
                    chkServiceImmediateUpdate.Checked = _values[cmbSet.SelectedIndex].ServiceImmediateUpdate;
                }
                this.lbLast.Text = _values[cmbSet.SelectedIndex].LastUpdated.ToString(dateFormat);
                // Navigation is opened so that the DocumentText assignment can load;
                // webCtl_DocumentCompleted closes it again.
                webCtl.AllowNavigation = true;
                webCtl.DocumentText = _values[cmbSet.SelectedIndex].LastResponse;
                udInterval_ValueChanged(null, null);

            }
            catch (Exception ex)
            {
                MessageBox.Show("Error:" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Sends the selected set's in-memory values, unsaved edits included, then shows the reply.
        /// It saves the response and the current time under that set's index and reloads them with
        /// LoadSettings(true). Both saves must come before that reload for the label and browser to
        /// show the new result.
        /// </summary>
        private void cmdTest_Click(object sender, EventArgs e)
        {
            try
            {
                string errorText = "";
                cGratisDNSFunctions.UpdateToGratisDNS(cmbSet.SelectedIndex, ref _values);

                // Line-break tags become newlines, so "ok<br />done" shows as "ok" and "done" on
                // two lines.
                MessageBox.Show(
                    "Response:" + "\n" +
                    _values[cmbSet.SelectedIndex].LastResponse.Replace("<br>", Environment.NewLine).Replace("<br />", Environment.NewLine),
                    "Response:", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                // errorText is shared by both saves; a failure here is reported and does not stop
                // the update-time save.
                if (cGratisDNSFunctions.SaveLastResponse(cmbSet.SelectedIndex, _values[cmbSet.SelectedIndex].LastResponse, ref errorText) == false)
                {
                    MessageBox.Show("Error saving response:\n" + errorText, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }

                if (cGratisDNSFunctions.SaveUpdateTime(cmbSet.SelectedIndex, DateTime.Now, ref errorText) == false)
                {
                    MessageBox.Show("Error saving last update time:\n" + errorText, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                LoadSettings(true);

            }
            catch (Exception ex)
            {
                MessageBox.Show("Error:\n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        /// <summary>
        /// Saves all ten sets at once, not just the selected one; on failure the dialog stays open
        /// with edits kept.
        /// </summary>
        private void cmdOK_Click(object sender, EventArgs e)
        {
            string errorText = "";
            if (cGratisDNSFunctions.SaveSettings(_values, ref errorText) == false)
            {
                MessageBox.Show("Error saving settings:\n" + errorText, "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            // Clearing the flag before Close keeps FormClosing from asking.
            _changed = false;
            this.Close();
        }

        /// <summary>
        /// Reached by the button or the Escape key, since the form's CancelButton is cmdCancel;
        /// edits are dropped without a prompt.
        /// </summary>
        private void cmdCancel_Click(object sender, EventArgs e)
        {
            _changed = false;
            this.Close();
        }

        /// <summary>
        /// Stores the interval only outside loading, but always refreshes the label.
        /// </summary>
        private void udInterval_ValueChanged(object sender, EventArgs e)
        {
            if (!_loading)
            {
                _values[cmbSet.SelectedIndex].Interval = Convert.ToInt32(udInterval.Value);
                // Calls without a sender only refresh the label; a change of the control is an edit.
                if (sender != null)
                {
                    _changed = true;
                }
            }

            // For example, 576 minutes gives "Minutes (00d, 09h, 36m)", and the maximum of 44640
            // gives "Minutes (31d, 00h, 00m)".
            TimeSpan dt = TimeSpan.FromMinutes(Convert.ToDouble(udInterval.Value));
            lbMin.Text = "Minutes (" + dt.Days.ToString("00") + "d, " + dt.Hours.ToString("00") + "h, " +
                         dt.Minutes.ToString("00") + "m)";
        }

        /// <summary>
        /// Hands the label text to the shell to open; any failure is shown in a message instead of
        /// being thrown.
        /// </summary>
        private void openWeb()
        {
            try
            {
                System.Diagnostics.Process.Start(lbLink.Text);
            }
            catch (Exception exception)
            {
                MessageBox.Show("Unable to open URL:" + lbLink.Text + "\n" + exception.Message, "Error",
                                MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        /// <summary>
        /// Edits are written into _values as the user types, so switching sets loses nothing; the
        /// new set's values are then copied into the controls.
        /// </summary>
        private void cmbSet_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!_loading)
            {
                // Filling the controls from the set is loading too, so it marks no edit.
                _loading = true;
                this.txtURL.Text = _values[cmbSet.SelectedIndex].URL;
                this.txtUsername.Text = _values[cmbSet.SelectedIndex].Username;
                this.txtPassword.Text = _values[cmbSet.SelectedIndex].Password;
                this.txtDomain.Text = _values[cmbSet.SelectedIndex].Domain;
                this.txtHost.Text = _values[cmbSet.SelectedIndex].Host;
                this.txtIP.Text = _values[cmbSet.SelectedIndex].IP;
                // This fires udInterval_ValueChanged with a sender, but _loading skips both the
                // store and the edit flag.
                this.udInterval.Value = Convert.ToDecimal(_values[cmbSet.SelectedIndex].Interval);
                this.chkEnabled.Checked = _values[cmbSet.SelectedIndex].Enabled;
                webCtl.AllowNavigation = true;
                webCtl.DocumentText = _values[cmbSet.SelectedIndex].LastResponse;
                this.lbLast.Text = _values[cmbSet.SelectedIndex].LastUpdated.ToString(dateFormat);
                this.chkServiceImmediateUpdate.Checked = _values[cmbSet.SelectedIndex].ServiceImmediateUpdate;
                _loading = false;
            }
            udInterval_ValueChanged(null, null);
        }

        /// <summary>
        /// Each text handler mirrors its control into the selected set and marks an edit, unless
        /// the control is being filled programmatically.
        /// </summary>
        private void txtURL_TextChanged(object sender, EventArgs e)
        {
            if (!_loading)
            {
                _values[cmbSet.SelectedIndex].URL = txtURL.Text;
                _changed = true;
            }
        }

        private void txtUsername_TextChanged(object sender, EventArgs e)
        {
            if (!_loading)
            {
                this._values[cmbSet.SelectedIndex].Username = txtUsername.Text;
                _changed = true;
            }
        }

        private void txtPassword_TextChanged(object sender, EventArgs e)
        {
            if (!_loading)
            {
                this._values[cmbSet.SelectedIndex].Password = txtPassword.Text;
                _changed = true;
            }
        }

        private void txtDomain_TextChanged(object sender, EventArgs e)
        {
            if (!_loading)
            {
                this._values[cmbSet.SelectedIndex].Domain = txtDomain.Text;
                _changed = true;
            }
        }

        private void txtHost_TextChanged(object sender, EventArgs e)
        {
            if (!_loading)
            {
                this._values[cmbSet.SelectedIndex].Host = txtHost.Text;
                _changed = true;
            }
        }

        private void txtIP_TextChanged(object sender, EventArgs e)
        {
            if (!_loading)
            {
                this._values[cmbSet.SelectedIndex].IP = txtIP.Text;
                _changed = true;
            }
        }

        /// <summary>
        /// Click rather than CheckedChanged is used, so programmatic Checked assignments never
        /// reach this; Checked is already toggled when Click is raised.
        /// </summary>
        private void chkEnabled_Click(object sender, EventArgs e)
        {
            if (!_loading)
            {
                this._values[cmbSet.SelectedIndex].Enabled = chkEnabled.Checked;
                _changed = true;
            }
        }

        private void pictureBox1_Click(object sender, EventArgs e)
        {
            this.openWeb();
        }

        /// <summary>
        /// Only user-initiated closes with pending edits prompt; choosing Cancel keeps the form
        /// open, while other close reasons close silently.
        /// </summary>
        private void frmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing && this._changed == true)
            {
                if (MessageBox.Show("Are you sure you wan't to cancel changes?", "Loose changes?",
                                    MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation) == DialogResult.Cancel)
                {
                    e.Cancel = true;
                }
            }
        }

        private void lbLink_Click(object sender, EventArgs e)
        {
            this.openWeb();
        }

        /// <summary>
        /// Closing navigation again after each load keeps clicks in the shown response from leaving
        /// it.
        /// </summary>
        private void webCtl_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            webCtl.AllowNavigation = false;
        }

        /// <summary>
        /// A form shown with ShowDialog is not disposed on close, hence the explicit Dispose.
        /// </summary>
        private void cmdReadME_Click(object sender, EventArgs e)
        {
            frmReadMe fw = new frmReadMe();
            fw.ShowDialog(this);
            fw.Dispose();
        }

        /// <summary>
        /// CheckedChanged also fires on programmatic assignment, so the _loading guard is what
        /// keeps set switches from marking an edit.
        /// </summary>
        private void chkServiceImmediateUpdate_CheckedChanged(object sender, EventArgs e)
        {
            if (!_loading)
            {
                this._values[cmbSet.SelectedIndex].ServiceImmediateUpdate = chkServiceImmediateUpdate.Checked;
                _changed = true;
            }
        }
    }
}
