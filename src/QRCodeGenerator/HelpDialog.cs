/*
 * Shows a small fixed-size modal about box with centered lines for the assembly name and version,
 * developer text and the homepage address, plus an OK button. The constructor stores the addresses
 * before InitializeComponent, because the link label text is read from m_Homepage during layout.
 * Clicking the link opens that address with Process.Start.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;

namespace QRCodeGenerator
{
    public class HelpDialog : Form
    {
        private string m_Homepage;
        private string m_Supportpage;

        private IContainer components;
        private Label labelSoftware;
        private Label labelDeveloper;
        private LinkLabel linkLabelText;
        private Button okButton;


        public HelpDialog(string homepage, string supportpage)
        {
            m_Homepage = homepage;
            m_Supportpage = supportpage;
            InitializeComponent();
        }

        private void linkLabelText_Clicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            linkLabelText.LinkVisited = true;

            Process.Start(m_Homepage);
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            Close();
            Dispose();
        }

        private string GetVersion()
        {
            AssemblyName assemblyName = Assembly.GetExecutingAssembly().GetName();
            Version ver = assemblyName.Version;
            return String.Format("{0} Ver {1}.{2}.{3}",assemblyName.Name,ver.Major,ver.Minor,ver.Build);
        }

        protected override void Dispose( bool disposing )
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose (disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.labelSoftware = new Label();
            this.labelDeveloper = new Label();
            this.linkLabelText = new LinkLabel();
            this.okButton = new Button();
            this.SuspendLayout();
            //
            //    Label Software
            //
            this.labelSoftware.Name = "labelSoftware";
            this.labelSoftware.AutoSize = false;
            this.labelSoftware.Size = new System.Drawing.Size(300, 14);
            this.labelSoftware.Font = new Font("MS UI Gothic", 9.75f, FontStyle.Regular);
            this.labelSoftware.TextAlign = ContentAlignment.MiddleCenter;
            this.labelSoftware.Text = GetVersion();
            this.labelSoftware.Location = new Point(0, 7);
            this.labelSoftware.TabIndex = 0;
            //
            //    Label Developer
            //
            this.labelDeveloper.Name = "labelDeveloper";
            this.labelDeveloper.AutoSize = false;
            this.labelDeveloper.Size = new System.Drawing.Size(300, 14);
            this.labelDeveloper.Font = new Font("MS UI Gothic", 9.75f, FontStyle.Regular);
            this.labelDeveloper.TextAlign = ContentAlignment.MiddleCenter;
            this.labelDeveloper.Text = "開発者： 山田 太郎";
            this.labelDeveloper.Location = new Point(0, 26);
            this.labelDeveloper.TabIndex = 1;
            //
            //    LinkLabel HomePage
            //
            this.linkLabelText.Name = "linkLabelText";
            this.linkLabelText.AutoSize = false;
            this.linkLabelText.Size = new System.Drawing.Size(300, 14);
            this.linkLabelText.Font = new Font("MS UI Gothic", 9.75f, FontStyle.Regular);
            this.linkLabelText.TextAlign = ContentAlignment.MiddleCenter;
            this.linkLabelText.Text = m_Homepage;
            this.linkLabelText.Location = new Point(0, 45);
            this.linkLabelText.TabStop = true;
            this.linkLabelText.TabIndex = 2;
            this.linkLabelText.LinkClicked += new LinkLabelLinkClickedEventHandler(linkLabelText_Clicked);
            //
            //    Button OK
            //
            this.okButton.Name = "okButton";
            this.okButton.AutoSize = false;
            this.okButton.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.okButton.Size = new System.Drawing.Size(80, 24);
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Font = new Font("MS UI Gothic", 9.75f, FontStyle.Regular);
            this.okButton.Text = "OK";
            this.okButton.Location = new Point(110, 64);
            this.okButton.TabIndex = 3;
            this.okButton.DialogResult = DialogResult.OK;
            this.okButton.Click += new EventHandler(okButton_Click);
            //
            //    HelpDialog
            //
            this.AutoScaleDimensions = new SizeF(6.0F, 12.0F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.ControlBox = false;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.AcceptButton = okButton;
            this.ClientSize = new Size(300, 95);
            this.Controls.Add(this.labelSoftware);
            this.Controls.Add(this.labelDeveloper);
            this.Controls.Add(this.linkLabelText);
            this.Controls.Add(this.okButton);
            this.Name = "HelpDialog";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "ﾊﾞｰｼﾞｮﾝ情報";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
