/*
 * Shows a fixed help text in a read-only, vertically scrolling box and closes through one button,
 * which is both the Accept and the Cancel button, so Enter and Esc close it too.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace GalreRex
{
    public class frmReadMe : Form
    {
        private IContainer components = null;

        // cleaning up any resources being used.
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            txtReadMe = new TextBox();
            cmdClose = new Button();
            SuspendLayout();
            // 
            // txtReadMe
            // 
            txtReadMe.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            txtReadMe.BackColor = SystemColors.Window;
            txtReadMe.Location = new Point(12, 12);
            txtReadMe.Multiline = true;
            txtReadMe.Name = "txtReadMe";
            txtReadMe.ReadOnly = true;
            txtReadMe.ScrollBars = ScrollBars.Vertical;
            txtReadMe.Size = new Size(520, 300);
            txtReadMe.TabIndex = 1;
            txtReadMe.Text =
                "The configuration window edits ten configuration sets. OK saves all ten; Cancel discards the edits.\r\n" +
                "\r\n" +
                "URL: the update gateway (ddns.phtml).\r\n" +
                "Username and Password: your account at the gateway.\r\n" +
                "Domain: your domain, e.g. dalletor.dk.\r\n" +
                "Host: the full host name to update, e.g. www.dalletor.dk.\r\n" +
                "IP (optional): the address to set; left empty, the gateway takes the address the update comes from.\r\n" +
                "Interval: minutes between two updates of the set.\r\n" +
                "Enabled: only enabled sets are sent by the service.\r\n" +
                "Update Immediately when service is started: the set is sent at every start of the service.\r\n" +
                "\r\n" +
                "The service sends the updates on its own: every minute it loads the saved sets and sends each enabled " +
                "set whose Interval minutes have passed since its last update, then saves the answer and the time.\r\n" +
                "\"Update Now\" sends the selected set at once and shows the answer.";
            // 
            // cmdClose
            // 
            cmdClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            cmdClose.DialogResult = DialogResult.OK;
            cmdClose.Location = new Point(442, 320);
            cmdClose.Name = "cmdClose";
            cmdClose.Size = new Size(90, 28);
            cmdClose.TabIndex = 0;
            cmdClose.Text = "Close";
            cmdClose.UseVisualStyleBackColor = true;
            cmdClose.Click += new EventHandler(cmdClose_Click);
            // 
            // frmReadMe
            // 
            AcceptButton = cmdClose;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = cmdClose;
            ClientSize = new Size(544, 360);
            Controls.Add(cmdClose);
            Controls.Add(txtReadMe);
            Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmReadMe";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Readme";
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private TextBox txtReadMe;
        private Button cmdClose;

        public frmReadMe()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Close also ends the form when it is shown with Show, where the button's DialogResult
        /// alone would not close it.
        /// </summary>
        private void cmdClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
