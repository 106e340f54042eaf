namespace IDE.Src.GUIs
{
    partial class FormGeneralOptions
    {
        private System.ComponentModel.IContainer components = null;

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
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.textBoxTabSize = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.checkBoxShowMatchingBracket = new System.Windows.Forms.CheckBox();
            this.checkBoxConvertTabsToSpaces = new System.Windows.Forms.CheckBox();
            this.checkBoxAutoInsertCurlyBracket = new System.Windows.Forms.CheckBox();
            this.checkBoxMouseWheelTextZoom = new System.Windows.Forms.CheckBox();
            this.checkBoxEnableFolding = new System.Windows.Forms.CheckBox();
            this.checkBoxShowTabs = new System.Windows.Forms.CheckBox();
            this.checkBoxShowSpaces = new System.Windows.Forms.CheckBox();
            this.checkBoxShowLineNumbers = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.checkBoxSimulatorUpdate = new System.Windows.Forms.CheckBox();
            this.checkBoxDeviceUpdate = new System.Windows.Forms.CheckBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.checkBoxAutoReload = new System.Windows.Forms.CheckBox();
            this.checkBoxWriterDownload = new System.Windows.Forms.CheckBox();
            this.checkBoxWriterEnable = new System.Windows.Forms.CheckBox();
            this.buttonWriteSetup = new System.Windows.Forms.Button();
            this.textBoxWriterPath = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.groupBox3.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.textBoxTabSize);
            this.groupBox3.Controls.Add(this.label1);
            this.groupBox3.Controls.Add(this.checkBoxShowMatchingBracket);
            this.groupBox3.Controls.Add(this.checkBoxConvertTabsToSpaces);
            this.groupBox3.Controls.Add(this.checkBoxAutoInsertCurlyBracket);
            this.groupBox3.Controls.Add(this.checkBoxMouseWheelTextZoom);
            this.groupBox3.Controls.Add(this.checkBoxEnableFolding);
            this.groupBox3.Controls.Add(this.checkBoxShowTabs);
            this.groupBox3.Controls.Add(this.checkBoxShowSpaces);
            this.groupBox3.Controls.Add(this.checkBoxShowLineNumbers);
            this.groupBox3.Location = new System.Drawing.Point(3, 4);
            this.groupBox3.Margin = new System.Windows.Forms.Padding(4);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Padding = new System.Windows.Forms.Padding(4);
            this.groupBox3.Size = new System.Drawing.Size(198, 261);
            this.groupBox3.TabIndex = 3;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "编辑器属性";
            // 
            // textBoxTabSize
            // 
            this.textBoxTabSize.Location = new System.Drawing.Point(95, 226);
            this.textBoxTabSize.Margin = new System.Windows.Forms.Padding(4);
            this.textBoxTabSize.Name = "textBoxTabSize";
            this.textBoxTabSize.Size = new System.Drawing.Size(56, 21);
            this.textBoxTabSize.TabIndex = 9;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(8, 230);
            this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(77, 12);
            this.label1.TabIndex = 8;
            this.label1.Text = "制表符大小：";
            // 
            // checkBoxShowMatchingBracket
            // 
            this.checkBoxShowMatchingBracket.AutoSize = true;
            this.checkBoxShowMatchingBracket.Location = new System.Drawing.Point(8, 191);
            this.checkBoxShowMatchingBracket.Margin = new System.Windows.Forms.Padding(4);
            this.checkBoxShowMatchingBracket.Name = "checkBoxShowMatchingBracket";
            this.checkBoxShowMatchingBracket.Size = new System.Drawing.Size(108, 16);
            this.checkBoxShowMatchingBracket.TabIndex = 7;
            this.checkBoxShowMatchingBracket.Text = "显示匹配的括号";
            this.checkBoxShowMatchingBracket.UseVisualStyleBackColor = true;
            // 
            // checkBoxConvertTabsToSpaces
            // 
            this.checkBoxConvertTabsToSpaces.AutoSize = true;
            this.checkBoxConvertTabsToSpaces.Location = new System.Drawing.Point(8, 168);
            this.checkBoxConvertTabsToSpaces.Margin = new System.Windows.Forms.Padding(4);
            this.checkBoxConvertTabsToSpaces.Name = "checkBoxConvertTabsToSpaces";
            this.checkBoxConvertTabsToSpaces.Size = new System.Drawing.Size(120, 16);
            this.checkBoxConvertTabsToSpaces.TabIndex = 6;
            this.checkBoxConvertTabsToSpaces.Text = "制表符用空格替换";
            this.checkBoxConvertTabsToSpaces.UseVisualStyleBackColor = true;
            // 
            // checkBoxAutoInsertCurlyBracket
            // 
            this.checkBoxAutoInsertCurlyBracket.AutoSize = true;
            this.checkBoxAutoInsertCurlyBracket.Location = new System.Drawing.Point(8, 144);
            this.checkBoxAutoInsertCurlyBracket.Margin = new System.Windows.Forms.Padding(4);
            this.checkBoxAutoInsertCurlyBracket.Name = "checkBoxAutoInsertCurlyBracket";
            this.checkBoxAutoInsertCurlyBracket.Size = new System.Drawing.Size(132, 16);
            this.checkBoxAutoInsertCurlyBracket.TabIndex = 5;
            this.checkBoxAutoInsertCurlyBracket.Text = "自动插入匹配的括号";
            this.checkBoxAutoInsertCurlyBracket.UseVisualStyleBackColor = true;
            // 
            // checkBoxMouseWheelTextZoom
            // 
            this.checkBoxMouseWheelTextZoom.AutoSize = true;
            this.checkBoxMouseWheelTextZoom.Location = new System.Drawing.Point(8, 120);
            this.checkBoxMouseWheelTextZoom.Margin = new System.Windows.Forms.Padding(4);
            this.checkBoxMouseWheelTextZoom.Name = "checkBoxMouseWheelTextZoom";
            this.checkBoxMouseWheelTextZoom.Size = new System.Drawing.Size(144, 16);
            this.checkBoxMouseWheelTextZoom.TabIndex = 4;
            this.checkBoxMouseWheelTextZoom.Text = "鼠标滚轮缩放字体大小";
            this.checkBoxMouseWheelTextZoom.UseVisualStyleBackColor = true;
            // 
            // checkBoxEnableFolding
            // 
            this.checkBoxEnableFolding.AutoSize = true;
            this.checkBoxEnableFolding.Location = new System.Drawing.Point(8, 96);
            this.checkBoxEnableFolding.Margin = new System.Windows.Forms.Padding(4);
            this.checkBoxEnableFolding.Name = "checkBoxEnableFolding";
            this.checkBoxEnableFolding.Size = new System.Drawing.Size(72, 16);
            this.checkBoxEnableFolding.TabIndex = 3;
            this.checkBoxEnableFolding.Text = "代码折叠";
            this.checkBoxEnableFolding.UseVisualStyleBackColor = true;
            // 
            // checkBoxShowTabs
            // 
            this.checkBoxShowTabs.AutoSize = true;
            this.checkBoxShowTabs.Location = new System.Drawing.Point(8, 72);
            this.checkBoxShowTabs.Margin = new System.Windows.Forms.Padding(4);
            this.checkBoxShowTabs.Name = "checkBoxShowTabs";
            this.checkBoxShowTabs.Size = new System.Drawing.Size(84, 16);
            this.checkBoxShowTabs.TabIndex = 2;
            this.checkBoxShowTabs.Text = "显示制表符";
            this.checkBoxShowTabs.UseVisualStyleBackColor = true;
            // 
            // checkBoxShowSpaces
            // 
            this.checkBoxShowSpaces.AutoSize = true;
            this.checkBoxShowSpaces.Location = new System.Drawing.Point(8, 49);
            this.checkBoxShowSpaces.Margin = new System.Windows.Forms.Padding(4);
            this.checkBoxShowSpaces.Name = "checkBoxShowSpaces";
            this.checkBoxShowSpaces.Size = new System.Drawing.Size(72, 16);
            this.checkBoxShowSpaces.TabIndex = 1;
            this.checkBoxShowSpaces.Text = "显示空格";
            this.checkBoxShowSpaces.UseVisualStyleBackColor = true;
            // 
            // checkBoxShowLineNumbers
            // 
            this.checkBoxShowLineNumbers.AutoSize = true;
            this.checkBoxShowLineNumbers.Location = new System.Drawing.Point(8, 25);
            this.checkBoxShowLineNumbers.Margin = new System.Windows.Forms.Padding(4);
            this.checkBoxShowLineNumbers.Name = "checkBoxShowLineNumbers";
            this.checkBoxShowLineNumbers.Size = new System.Drawing.Size(72, 16);
            this.checkBoxShowLineNumbers.TabIndex = 0;
            this.checkBoxShowLineNumbers.Text = "显示行号";
            this.checkBoxShowLineNumbers.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.checkBoxSimulatorUpdate);
            this.groupBox1.Controls.Add(this.checkBoxDeviceUpdate);
            this.groupBox1.Location = new System.Drawing.Point(208, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(576, 45);
            this.groupBox1.TabIndex = 4;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = " 仿真器更新";
            // 
            // checkBoxSimulatorUpdate
            // 
            this.checkBoxSimulatorUpdate.AutoSize = true;
            this.checkBoxSimulatorUpdate.Location = new System.Drawing.Point(230, 20);
            this.checkBoxSimulatorUpdate.Name = "checkBoxSimulatorUpdate";
            this.checkBoxSimulatorUpdate.Size = new System.Drawing.Size(180, 16);
            this.checkBoxSimulatorUpdate.TabIndex = 1;
            this.checkBoxSimulatorUpdate.Text = "每次仿真时检测仿真芯片更新";
            this.checkBoxSimulatorUpdate.UseVisualStyleBackColor = true;
            // 
            // checkBoxDeviceUpdate
            // 
            this.checkBoxDeviceUpdate.AutoSize = true;
            this.checkBoxDeviceUpdate.Location = new System.Drawing.Point(6, 20);
            this.checkBoxDeviceUpdate.Name = "checkBoxDeviceUpdate";
            this.checkBoxDeviceUpdate.Size = new System.Drawing.Size(168, 16);
            this.checkBoxDeviceUpdate.TabIndex = 0;
            this.checkBoxDeviceUpdate.Text = "每次仿真时检测仿真器更新";
            this.checkBoxDeviceUpdate.UseVisualStyleBackColor = true;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.checkBoxAutoReload);
            this.groupBox2.Controls.Add(this.checkBoxWriterDownload);
            this.groupBox2.Controls.Add(this.checkBoxWriterEnable);
            this.groupBox2.Controls.Add(this.buttonWriteSetup);
            this.groupBox2.Controls.Add(this.textBoxWriterPath);
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Location = new System.Drawing.Point(208, 63);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(576, 77);
            this.groupBox2.TabIndex = 9;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "烧录软件启动设置";
            // 
            // checkBoxAutoReload
            // 
            this.checkBoxAutoReload.AutoSize = true;
            this.checkBoxAutoReload.Location = new System.Drawing.Point(117, 49);
            this.checkBoxAutoReload.Name = "checkBoxAutoReload";
            this.checkBoxAutoReload.Size = new System.Drawing.Size(132, 16);
            this.checkBoxAutoReload.TabIndex = 14;
            this.checkBoxAutoReload.Text = "加载文件到烧录软件";
            this.checkBoxAutoReload.UseVisualStyleBackColor = true;
            // 
            // checkBoxWriterDownload
            // 
            this.checkBoxWriterDownload.AutoSize = true;
            this.checkBoxWriterDownload.Location = new System.Drawing.Point(255, 49);
            this.checkBoxWriterDownload.Name = "checkBoxWriterDownload";
            this.checkBoxWriterDownload.Size = new System.Drawing.Size(204, 16);
            this.checkBoxWriterDownload.TabIndex = 13;
            this.checkBoxWriterDownload.Text = "烧录软件加载后直接下载到烧录器";
            this.checkBoxWriterDownload.UseVisualStyleBackColor = true;
            // 
            // checkBoxWriterEnable
            // 
            this.checkBoxWriterEnable.AutoSize = true;
            this.checkBoxWriterEnable.Location = new System.Drawing.Point(6, 49);
            this.checkBoxWriterEnable.Name = "checkBoxWriterEnable";
            this.checkBoxWriterEnable.Size = new System.Drawing.Size(96, 16);
            this.checkBoxWriterEnable.TabIndex = 12;
            this.checkBoxWriterEnable.Text = "启动烧录软件";
            this.checkBoxWriterEnable.UseVisualStyleBackColor = true;
            // 
            // buttonWriteSetup
            // 
            this.buttonWriteSetup.Location = new System.Drawing.Point(496, 20);
            this.buttonWriteSetup.Name = "buttonWriteSetup";
            this.buttonWriteSetup.Size = new System.Drawing.Size(74, 23);
            this.buttonWriteSetup.TabIndex = 11;
            this.buttonWriteSetup.Text = "浏览...";
            this.buttonWriteSetup.UseVisualStyleBackColor = true;
            this.buttonWriteSetup.Click += new System.EventHandler(this.buttonWriteSetup_Click);
            // 
            // textBoxWriterPath
            // 
            this.textBoxWriterPath.Location = new System.Drawing.Point(95, 20);
            this.textBoxWriterPath.Name = "textBoxWriterPath";
            this.textBoxWriterPath.Size = new System.Drawing.Size(395, 21);
            this.textBoxWriterPath.TabIndex = 10;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(0, 23);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(89, 12);
            this.label2.TabIndex = 9;
            this.label2.Text = "烧录软件路径：";
            // 
            // FormGeneralOptions
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(794, 428);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.groupBox3);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "FormGeneralOptions";
            this.Text = "FormGeneralOptions";
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.TextBox textBoxTabSize;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox checkBoxShowMatchingBracket;
        private System.Windows.Forms.CheckBox checkBoxConvertTabsToSpaces;
        private System.Windows.Forms.CheckBox checkBoxAutoInsertCurlyBracket;
        private System.Windows.Forms.CheckBox checkBoxMouseWheelTextZoom;
        private System.Windows.Forms.CheckBox checkBoxEnableFolding;
        private System.Windows.Forms.CheckBox checkBoxShowTabs;
        private System.Windows.Forms.CheckBox checkBoxShowSpaces;
        private System.Windows.Forms.CheckBox checkBoxShowLineNumbers;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.CheckBox checkBoxSimulatorUpdate;
        private System.Windows.Forms.CheckBox checkBoxDeviceUpdate;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.CheckBox checkBoxWriterEnable;
        private System.Windows.Forms.Button buttonWriteSetup;
        private System.Windows.Forms.TextBox textBoxWriterPath;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox checkBoxWriterDownload;
        private System.Windows.Forms.CheckBox checkBoxAutoReload;
    }
}
