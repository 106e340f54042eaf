/*
 * Three borderless, non-top-level settings pages, each meant to be embedded in a host dialog. Each
 * follows the same cycle: `Init` copies stored values into the controls, and the OK handler copies
 * the controls back. The debug page persists its values as strings through `AppSettingsLoader`.
 * The general page maps one checkbox onto `Project.PrjOutputType`. The compiler page keeps its
 * single value only in the `IsCleanRam` property, for the host to read.
 */
namespace IDE.Src.GUIs
{
    using System;

    using System.Windows.Forms;

    public class FormDebugOptions : Form
    {
        private System.ComponentModel.IContainer components;
        private GroupBox groupBox1;
        private RadioButton radioButton50V;
        private RadioButton radioButton33V;
        private CheckBox checkBoxCheckData;
        private CheckBox checkBoxEEPROMDebugEnable;

        private Project CurProject { get; set; }


        /// <summary>
        /// The constructor preselects 5.0V; `Init` later overwrites both radio buttons from the
        /// stored settings.
        /// </summary>
        public FormDebugOptions()
        {
            InitializeComponent();
            this.TopLevel = false;
            this.FormBorderStyle = FormBorderStyle.None;

            radioButton50V.Checked = true;
            radioButton33V.Checked = false;
        }

        public void Init(Project prj)
        {
            this.CurProject = prj;

            // The stored value is lowercased before comparing, so "5.0V" and "5.0v" both match. A
            // value that matches neither voltage leaves both radio buttons unchecked.
            radioButton50V.Checked     = AppSettingsLoader.GetProperty("device-vdd").ToLower() == "5.0v";
            radioButton33V.Checked     = AppSettingsLoader.GetProperty("device-vdd").ToLower() == "3.3v";
            radioButton33V.Checked = AppSettingsLoader.GetProperty("device-vdd").ToLower() == "3.3v";
            // Flags are stored as text, and only "true" in any letter case checks a box; every
            // other string unchecks it.
            checkBoxCheckData.Checked  = AppSettingsLoader.GetProperty("download-checkdata").ToLower() == "true";
            checkBoxEEPROMDebugEnable.Checked = AppSettingsLoader.GetProperty("eeprom-enable").ToLower() == "true";
        }

        /// <summary>
        /// The voltage falls back to "5.0v" when neither radio button is checked. For example, a
        /// stored "1.8v" leaves both unchecked after `Init`, and OK then saves "5.0v". The
        /// lowercase strings written here are the ones `Init` compares against.
        /// </summary>
        public void OnOKButtonClicked()
        {
            string vddNew = "5.0v";
            if (radioButton50V.Checked)
            {
                vddNew = "5.0v";
            }
            else if (radioButton33V.Checked)
            {
                vddNew = "3.3v";
            }
            else
            {
                vddNew = "5.0v";
            }
            AppSettingsLoader.SetProperty("device-vdd", vddNew);
            // Flags are written as the literals "true" and "false", the exact form that `Init`
            // parses back.
            AppSettingsLoader.SetProperty("download-checkdata", checkBoxCheckData.Checked ? "true" : "false");

            AppSettingsLoader.SetProperty("eeprom-enable", checkBoxEEPROMDebugEnable.Checked ? "true" : "false");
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
            this.groupBox1 = new GroupBox();
            this.radioButton33V = new RadioButton();
            this.radioButton50V = new RadioButton();
            this.checkBoxCheckData = new CheckBox();
            this.checkBoxEEPROMDebugEnable = new CheckBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.radioButton33V);
            this.groupBox1.Controls.Add(this.radioButton50V);
            this.groupBox1.Location = new System.Drawing.Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(121, 48);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "仿真器电源";
            // 
            // radioButton33V
            // 
            this.radioButton33V.AutoSize = true;
            this.radioButton33V.Location = new System.Drawing.Point(59, 20);
            this.radioButton33V.Name = "radioButton33V";
            this.radioButton33V.Size = new System.Drawing.Size(47, 16);
            this.radioButton33V.TabIndex = 1;
            this.radioButton33V.TabStop = true;
            this.radioButton33V.Text = "3.3V";
            this.radioButton33V.UseVisualStyleBackColor = true;
            // 
            // radioButton50V
            // 
            this.radioButton50V.AutoSize = true;
            this.radioButton50V.Location = new System.Drawing.Point(6, 20);
            this.radioButton50V.Name = "radioButton50V";
            this.radioButton50V.Size = new System.Drawing.Size(47, 16);
            this.radioButton50V.TabIndex = 1;
            this.radioButton50V.TabStop = true;
            this.radioButton50V.Text = "5.0V";
            this.radioButton50V.UseVisualStyleBackColor = true;
            // 
            // checkBoxCheckData
            // 
            this.checkBoxCheckData.AutoSize = true;
            this.checkBoxCheckData.Location = new System.Drawing.Point(12, 76);
            this.checkBoxCheckData.Name = "checkBoxCheckData";
            this.checkBoxCheckData.Size = new System.Drawing.Size(168, 16);
            this.checkBoxCheckData.TabIndex = 10;
            this.checkBoxCheckData.Text = "启动仿真和下载时校验数据";
            this.checkBoxCheckData.UseVisualStyleBackColor = true;
            // 
            // checkBoxEEPROMDebugEnable
            // 
            this.checkBoxEEPROMDebugEnable.AutoSize = true;
            this.checkBoxEEPROMDebugEnable.Location = new System.Drawing.Point(12, 98);
            this.checkBoxEEPROMDebugEnable.Name = "checkBoxEEPROMDebugEnable";
            this.checkBoxEEPROMDebugEnable.Size = new System.Drawing.Size(108, 16);
            this.checkBoxEEPROMDebugEnable.TabIndex = 11;
            this.checkBoxEEPROMDebugEnable.Text = "EEPROM仿真使能";
            this.checkBoxEEPROMDebugEnable.UseVisualStyleBackColor = true;
            // 
            // FormDebugOptions
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(644, 328);
            this.Controls.Add(this.checkBoxEEPROMDebugEnable);
            this.Controls.Add(this.checkBoxCheckData);
            this.Controls.Add(this.groupBox1);
            this.Margin = new Padding(4);
            this.Name = "FormDebugOptions";
            this.Text = "Project Setting Debug";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }


    /// <summary>
    /// A single checkbox stands for the project output type: checked means LIB and unchecked means
    /// CCS.
    /// </summary>
    public class FormProjectSettingGeneral : Form
    {
        private System.ComponentModel.IContainer components;
        private CheckBox checkBoxLib;

        public Project CurProject { get; set; }

        /// <summary>
        /// The setter unchecks the box for any value other than LIB, so the getter can only ever
        /// return LIB or CCS.
        /// </summary>
        public ProjectOutputType PrjOutputType 
        {
            get
            {
                if (this.checkBoxLib.Checked == true)
                {
                    return ProjectOutputType.LIB;
                }
                else
                {
                    return ProjectOutputType.CCS;
                }
            }
            set
            {
                if (value == ProjectOutputType.LIB)
                {
                    this.checkBoxLib.Checked = true;
                }
                else
                {
                    this.checkBoxLib.Checked = false;
                }
            }
        }
        /// <summary>
        /// The page docks itself to fill the given control. `TopLevel` is cleared before `Parent`
        /// is set, because WinForms rejects a top-level form as a child.
        /// </summary>
        public FormProjectSettingGeneral(Control p)
        {
            InitializeComponent();

            FormBorderStyle = FormBorderStyle.None;
            this.Dock = DockStyle.Fill;
            TopLevel = false;
            this.Parent = p;
        }

        /// <summary>
        /// `CurProject` must be assigned before this call; when it is null, `Init` returns and
        /// leaves the checkbox as it was.
        /// </summary>
        public void Init()
        {           
            if (this.CurProject == null)
            {
                return;
            }
            this.PrjOutputType = this.CurProject.PrjOutputType;
        }

        /// <summary>
        /// Unlike `Init`, this method has no null check, so `CurProject` must be set before it
        /// runs. It always returns true.
        /// </summary>
        public bool OnButtonOKClick()
        {
            CurProject.PrjOutputType = this.PrjOutputType;
            return true;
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
            this.checkBoxLib = new CheckBox();
            this.SuspendLayout();
            // 
            // checkBoxLib
            // 
            this.checkBoxLib.AutoSize = true;
            this.checkBoxLib.Location = new System.Drawing.Point(13, 13);
            this.checkBoxLib.Margin = new Padding(4);
            this.checkBoxLib.Name = "checkBoxLib";
            this.checkBoxLib.Size = new System.Drawing.Size(84, 16);
            this.checkBoxLib.TabIndex = 7;
            this.checkBoxLib.Text = "创建库文件";
            this.checkBoxLib.UseVisualStyleBackColor = true;
            // 
            // FormProjectSettingGeneral
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(826, 489);
            this.Controls.Add(this.checkBoxLib);
            this.Name = "FormProjectSettingGeneral";
            this.Text = "FormProjectSettingGeneral";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }


    /// <summary>
    /// `Init` copies `IsCleanRam` into the checkbox, and OK copies the checkbox back. Nothing is
    /// persisted here, so the host must set `IsCleanRam` before `Init` and read it after OK.
    /// </summary>
    public class FormSonixCCompilerOptions : Form
    {
        private System.ComponentModel.IContainer components;
        private CheckBox checkBoxCleanRam;

        public bool IsCleanRam { get; set; }

        private Project CurProject { get; set; }

        public FormSonixCCompilerOptions()
        {
            this.InitializeComponent();
            this.TopLevel = false;
            this.FormBorderStyle = FormBorderStyle.None;
        }

        public void Init(Project prj)
        {
            this.CurProject = prj;
            this.checkBoxCleanRam.Checked = this.IsCleanRam;
        }

        public void OnOKButtonClicked()
        {
            this.IsCleanRam = this.checkBoxCleanRam.Checked;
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
            this.checkBoxCleanRam = new CheckBox();
            this.SuspendLayout();
            // 
            // checkBoxCleanRam
            // 
            this.checkBoxCleanRam.AutoSize = true;
            this.checkBoxCleanRam.Location = new System.Drawing.Point(15, 15);
            this.checkBoxCleanRam.Margin = new Padding(4, 4, 4, 4);
            this.checkBoxCleanRam.Name = "checkBoxCleanRam";
            this.checkBoxCleanRam.Size = new System.Drawing.Size(293, 19);
            this.checkBoxCleanRam.TabIndex = 1;
            this.checkBoxCleanRam.Text = "编译器在初始化时自动清零所有RAM的值";
            this.checkBoxCleanRam.UseVisualStyleBackColor = true;
            // 
            // FormSonixCCompilerOptions
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(694, 328);
            this.Controls.Add(this.checkBoxCleanRam);
            this.Margin = new Padding(4, 4, 4, 4);
            this.Name = "FormSonixCCompilerOptions";
            this.Text = "FormSonixCCompilerOptions";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
