using System;
using System.IO;
using System.Windows.Forms;
using System.Reflection;

namespace IDE
{
    /// <summary>
    /// Fixed-size dialog with no minimize or maximize box, centred on its parent, as set up by
    /// InitializeComponent.
    /// </summary>
    internal class AboutBox : Form
    {
        private System.ComponentModel.IContainer components;
        GroupBox groupBoxLogo;
        GroupBox groupBox2;
        Button buttonOK;
        RichTextBox richTextBox1;
        Label labelCopyRight;
        Label labelVersion;
        Label labelDescription;
        Label labelCompany;

        public AboutBox()
        {
            // Must run first, because every later line writes into controls that this call
            // creates.
            InitializeComponent();
            groupBoxLogo.Text = IDEGlobal.GetAppNameString();
            labelCopyRight.Text = AssemblyCopyright;
            labelCompany.Text = AssemblyCompany;
            labelDescription.Text = AssemblyDescription;
            // The build time shown is the last-write time of the loaded assembly's file on disk,
            // not a value stored inside the assembly.
            labelVersion.Text = string.Format("Ver : {0} Build at: {1}", AssemblyVersion, System.IO.File.GetLastWriteTime(this.GetType().Assembly.Location));
            this.labelVersion.Text = this.labelVersion.Text ?? "";

            string readme = "";
            // Looks for readme.txt in the executable's folder; when the file is absent the text
            // box stays empty instead of failing.
            string readmeFilePath = Path.GetDirectoryName(Application.ExecutablePath) + "\\readme.txt";
            if (File.Exists(readmeFilePath))
            {
                readme = File.ReadAllText(readmeFilePath);
            }
            richTextBox1.ReadOnly = true;
            richTextBox1.Text = readme;

        }

        /// <summary>
        /// Falls back to the assembly's file name without extension when the title attribute is
        /// missing or its text is empty.
        /// </summary>
        public string AssemblyTitle
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                if (attributes.Length > 0)
                {
                    AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)attributes[0];
                    if (titleAttribute.Title != "")
                    {
                        return titleAttribute.Title;
                    }
                }
                return System.IO.Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().CodeBase);
            }
        }

        /// <summary>
        /// Static, and delegates to IDEGlobal instead of reading an assembly attribute like the
        /// other properties do.
        /// </summary>
        public static string AssemblyVersion
        {
            get
            {
                return IDEGlobal.GetVersionString();
            }
        }

        public string AssemblyDescription
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                if (attributes.Length == 0)
                {
                    return "";
                }
                return ((AssemblyDescriptionAttribute)attributes[0]).Description;
            }
        }

        public string AssemblyProduct
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                if (attributes.Length == 0)
                {
                    return "";
                }
                return ((AssemblyProductAttribute)attributes[0]).Product;
            }
        }

        public string AssemblyCopyright
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                if (attributes.Length == 0)
                {
                    return "";
                }
                return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
            }
        }

        public string AssemblyCompany
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
                if (attributes.Length == 0)
                {
                    return "";
                }
                return ((AssemblyCompanyAttribute)attributes[0]).Company;
            }
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            // On a form shown with ShowDialog, assigning DialogResult closes the form and hands OK
            // back to the caller.
            this.DialogResult = DialogResult.OK;
        }

        protected override void Dispose(bool disposing)
        {
            // components is disposed only when it is set and only on an explicit Dispose, not on
            // the finalizer path.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and positions every control with layout suspended while properties are set; the
        /// constructor later overwrites the texts given here to the logo group and the four labels.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBoxLogo = new System.Windows.Forms.GroupBox();
            this.labelDescription = new System.Windows.Forms.Label();
            this.labelCompany = new System.Windows.Forms.Label();
            this.labelCopyRight = new System.Windows.Forms.Label();
            this.labelVersion = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.richTextBox1 = new System.Windows.Forms.RichTextBox();
            this.buttonOK = new System.Windows.Forms.Button();
            this.groupBoxLogo.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBoxLogo
            // 
            this.groupBoxLogo.Controls.Add(this.labelDescription);
            this.groupBoxLogo.Controls.Add(this.labelCompany);
            this.groupBoxLogo.Controls.Add(this.labelCopyRight);
            this.groupBoxLogo.Controls.Add(this.labelVersion);
            this.groupBoxLogo.Location = new System.Drawing.Point(15, 14);
            this.groupBoxLogo.Margin = new System.Windows.Forms.Padding(4);
            this.groupBoxLogo.Name = "groupBoxLogo";
            this.groupBoxLogo.Padding = new System.Windows.Forms.Padding(4);
            this.groupBoxLogo.Size = new System.Drawing.Size(821, 141);
            this.groupBoxLogo.TabIndex = 0;
            this.groupBoxLogo.TabStop = false;
            this.groupBoxLogo.Text = "IDE";
            // 
            // labelDescription
            // 
            this.labelDescription.AutoSize = true;
            this.labelDescription.Location = new System.Drawing.Point(8, 113);
            this.labelDescription.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelDescription.Name = "labelDescription";
            this.labelDescription.Size = new System.Drawing.Size(41, 12);
            this.labelDescription.TabIndex = 4;
            this.labelDescription.Text = "label4";
            // 
            // labelCompany
            // 
            this.labelCompany.AutoSize = true;
            this.labelCompany.Location = new System.Drawing.Point(8, 79);
            this.labelCompany.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelCompany.Name = "labelCompany";
            this.labelCompany.Size = new System.Drawing.Size(41, 12);
            this.labelCompany.TabIndex = 3;
            this.labelCompany.Text = "label3";
            // 
            // labelCopyRight
            // 
            this.labelCopyRight.AutoSize = true;
            this.labelCopyRight.Location = new System.Drawing.Point(8, 50);
            this.labelCopyRight.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelCopyRight.Name = "labelCopyRight";
            this.labelCopyRight.Size = new System.Drawing.Size(41, 12);
            this.labelCopyRight.TabIndex = 2;
            this.labelCopyRight.Text = "label1";
            // 
            // labelVersion
            // 
            this.labelVersion.AutoSize = true;
            this.labelVersion.Location = new System.Drawing.Point(8, 19);
            this.labelVersion.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelVersion.Name = "labelVersion";
            this.labelVersion.Size = new System.Drawing.Size(41, 12);
            this.labelVersion.TabIndex = 1;
            this.labelVersion.Text = "label1";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.richTextBox1);
            this.groupBox2.Location = new System.Drawing.Point(15, 162);
            this.groupBox2.Margin = new System.Windows.Forms.Padding(4);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Padding = new System.Windows.Forms.Padding(4);
            this.groupBox2.Size = new System.Drawing.Size(821, 378);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "版本说明";
            // 
            // richTextBox1
            // 
            this.richTextBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.richTextBox1.Location = new System.Drawing.Point(4, 18);
            this.richTextBox1.Margin = new System.Windows.Forms.Padding(4);
            this.richTextBox1.Name = "richTextBox1";
            this.richTextBox1.Size = new System.Drawing.Size(813, 356);
            this.richTextBox1.TabIndex = 0;
            this.richTextBox1.Text = "";
            // 
            // buttonOK
            // 
            this.buttonOK.Location = new System.Drawing.Point(742, 551);
            this.buttonOK.Margin = new System.Windows.Forms.Padding(4);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(94, 29);
            this.buttonOK.TabIndex = 2;
            this.buttonOK.Text = "确认";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // AboutBox
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(851, 594);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBoxLogo);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutBox";
            this.Padding = new System.Windows.Forms.Padding(11, 10, 11, 10);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "关于";
            this.groupBoxLogo.ResumeLayout(false);
            this.groupBoxLogo.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.ResumeLayout(false);

        }

    }
}
