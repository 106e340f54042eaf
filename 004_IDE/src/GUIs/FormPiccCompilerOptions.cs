/*
 * A settings page for the PICC compiler's install folder and optimization option. The folder comes
 * from a folder-picker dialog and is persisted under the "picc-path" setting. The optimization
 * choice is held only in the `OptimizationLevel` property, which starts at the constructor's
 * default. As with the other pages, `Init` fills the controls and `OnOKButtonClicked` writes the
 * values back.
 */
namespace IDE.Src.GUIs
{
    using System;
    using System.Windows.Forms;
    
    public class FormPiccCompilerOptions : Form
    {
        private System.ComponentModel.IContainer components;
        private GroupBox groupBox4;
        private TextBox textBoxDisableWarnings;
        private GroupBox groupBox2;
        private ComboBox comboBoxPiccOpt;
        private Label label3;
        private Label label2;
        private Button buttonPiccPath;
        private TextBox textBoxPiccPath;

        private Project CurProject { get; set; }

        /// <summary>
        /// `PiccPath` has no backing field: it reads and writes the read-only text box directly, so
        /// its value is always whatever the box shows.
        /// </summary>
        public string PiccPath { 
            get { return textBoxPiccPath.Text; } 
            set { textBoxPiccPath.Text = value; } 
        }

        public string OptimizationLevel { get; set; }
        public FormPiccCompilerOptions()
        {
            InitializeComponent();
            this.TopLevel = false;
            this.FormBorderStyle = FormBorderStyle.None;

            // Init Optimization Level
            this.comboBoxPiccOpt.Items.Clear();
            // Sixteen entries are added: "1" through "9" at indices 0–8, then the named options.
            // Index 11 is therefore "debug", which becomes the default selection.
            this.comboBoxPiccOpt.Items.Add("1");
            this.comboBoxPiccOpt.Items.Add("2");
            this.comboBoxPiccOpt.Items.Add("3");
            this.comboBoxPiccOpt.Items.Add("4");
            this.comboBoxPiccOpt.Items.Add("5");
            this.comboBoxPiccOpt.Items.Add("6");
            this.comboBoxPiccOpt.Items.Add("7");
            this.comboBoxPiccOpt.Items.Add("8");
            this.comboBoxPiccOpt.Items.Add("9");
            this.comboBoxPiccOpt.Items.Add("asm");
            this.comboBoxPiccOpt.Items.Add("asmfile");
            this.comboBoxPiccOpt.Items.Add("debug");
            this.comboBoxPiccOpt.Items.Add("speed");
            this.comboBoxPiccOpt.Items.Add("space");
            this.comboBoxPiccOpt.Items.Add("all");
            this.comboBoxPiccOpt.Items.Add("none");
            this.comboBoxPiccOpt.SelectedIndex = 11;
            // Seeding `OptimizationLevel` from the default selection gives `Init` a value to
            // restore before any OK click.
            this.OptimizationLevel = this.comboBoxPiccOpt.Text;
        }

        /// <summary>
        /// The folder picker opens at the process's current directory. Cancelling it leaves the
        /// path unchanged.
        /// </summary>
        private void buttonPiccPath_Click(object sender, EventArgs e)
        {
            Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog dialog = new Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog();
            dialog.IsFolderPicker = true;
            dialog.DefaultDirectory = Environment.CurrentDirectory;
            dialog.InitialDirectory = Environment.CurrentDirectory;

            if (dialog.ShowDialog(this.Handle) == Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok)
            {
                this.PiccPath = dialog.FileName;
            }
        }

        public void Init(Project prj)
        {
            this.CurProject = prj;

            this.PiccPath = AppSettingsLoader.GetProperty("picc-path");
            this.textBoxPiccPath.Text = this.PiccPath;
            // Restores the combo from `OptimizationLevel`, which holds either the last value
            // confirmed with OK or the constructor's default.
            this.comboBoxPiccOpt.Text = this.OptimizationLevel;
        }

        public void OnOKButtonClicked()
        {
            // Only the path goes to application settings; the optimization level stays in the
            // property for the host to read.
            AppSettingsLoader.SetProperty("picc-path", this.PiccPath);
            this.OptimizationLevel = this.comboBoxPiccOpt.Text;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.groupBox4 = new GroupBox();
            this.textBoxDisableWarnings = new TextBox();
            this.groupBox2 = new GroupBox();
            this.comboBoxPiccOpt = new ComboBox();
            this.label3 = new Label();
            this.label2 = new Label();
            this.buttonPiccPath = new Button();
            this.textBoxPiccPath = new TextBox();
            this.groupBox4.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.textBoxDisableWarnings);
            this.groupBox4.Location = new System.Drawing.Point(15, 178);
            this.groupBox4.Margin = new Padding(4);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Padding = new Padding(4);
            this.groupBox4.Size = new System.Drawing.Size(781, 61);
            this.groupBox4.TabIndex = 3;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "禁止警告";
            // 
            // textBoxDisableWarnings
            // 
            this.textBoxDisableWarnings.Location = new System.Drawing.Point(8, 25);
            this.textBoxDisableWarnings.Margin = new Padding(4);
            this.textBoxDisableWarnings.Name = "textBoxDisableWarnings";
            this.textBoxDisableWarnings.Size = new System.Drawing.Size(765, 21);
            this.textBoxDisableWarnings.TabIndex = 0;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.comboBoxPiccOpt);
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Controls.Add(this.buttonPiccPath);
            this.groupBox2.Controls.Add(this.textBoxPiccPath);
            this.groupBox2.Location = new System.Drawing.Point(15, 15);
            this.groupBox2.Margin = new Padding(4);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Padding = new Padding(4);
            this.groupBox2.Size = new System.Drawing.Size(781, 155);
            this.groupBox2.TabIndex = 2;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "PICC编译器选项";
            // 
            // comboBoxPiccOpt
            // 
            this.comboBoxPiccOpt.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxPiccOpt.FormattingEnabled = true;
            this.comboBoxPiccOpt.Location = new System.Drawing.Point(160, 65);
            this.comboBoxPiccOpt.Margin = new Padding(4);
            this.comboBoxPiccOpt.Name = "comboBoxPiccOpt";
            this.comboBoxPiccOpt.Size = new System.Drawing.Size(296, 20);
            this.comboBoxPiccOpt.TabIndex = 4;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(8, 69);
            this.label3.Margin = new Padding(4, 0, 4, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(65, 12);
            this.label3.TabIndex = 3;
            this.label3.Text = "优化级别：";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(8, 28);
            this.label2.Margin = new Padding(4, 0, 4, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(89, 12);
            this.label2.TabIndex = 2;
            this.label2.Text = "PICC安装路径：";
            // 
            // buttonPiccPath
            // 
            this.buttonPiccPath.Location = new System.Drawing.Point(714, 21);
            this.buttonPiccPath.Margin = new Padding(4);
            this.buttonPiccPath.Name = "buttonPiccPath";
            this.buttonPiccPath.Size = new System.Drawing.Size(60, 29);
            this.buttonPiccPath.TabIndex = 1;
            this.buttonPiccPath.Text = "...";
            this.buttonPiccPath.UseVisualStyleBackColor = true;
            this.buttonPiccPath.Click += new EventHandler(this.buttonPiccPath_Click);
            // 
            // textBoxPiccPath
            // 
            this.textBoxPiccPath.Location = new System.Drawing.Point(141, 24);
            this.textBoxPiccPath.Margin = new Padding(4);
            this.textBoxPiccPath.Name = "textBoxPiccPath";
            this.textBoxPiccPath.ReadOnly = true;
            this.textBoxPiccPath.Size = new System.Drawing.Size(564, 21);
            this.textBoxPiccPath.TabIndex = 0;
            // 
            // FormPiccCompilerOptions
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(806, 538);
            this.Controls.Add(this.groupBox4);
            this.Controls.Add(this.groupBox2);
            this.Margin = new Padding(4);
            this.Name = "FormPiccCompilerOptions";
            this.Text = "Picc Compiler Options";
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
