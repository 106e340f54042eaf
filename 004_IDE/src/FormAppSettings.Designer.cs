namespace IDE
{
    partial class FormAppSettings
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
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPageGeneralOptions = new System.Windows.Forms.TabPage();
            this.tabPageFontAndColorOptions = new System.Windows.Forms.TabPage();
            this.tabPagePiccOptions = new System.Windows.Forms.TabPage();
            this.tabPageSncOptions = new System.Windows.Forms.TabPage();
            this.tabPageAc0Options = new System.Windows.Forms.TabPage();
            this.tabPageDebugOptions = new System.Windows.Forms.TabPage();
            this.tabControl1.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonOK
            // 
            this.buttonOK.Location = new System.Drawing.Point(515, 574);
            this.buttonOK.Margin = new System.Windows.Forms.Padding(4);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(94, 29);
            this.buttonOK.TabIndex = 0;
            this.buttonOK.Text = "确认";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(636, 574);
            this.buttonCancel.Margin = new System.Windows.Forms.Padding(4);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(94, 29);
            this.buttonCancel.TabIndex = 1;
            this.buttonCancel.Text = "取消";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPageGeneralOptions);
            this.tabControl1.Controls.Add(this.tabPageFontAndColorOptions);
            this.tabControl1.Controls.Add(this.tabPagePiccOptions);
            this.tabControl1.Controls.Add(this.tabPageSncOptions);
            this.tabControl1.Controls.Add(this.tabPageAc0Options);
            this.tabControl1.Controls.Add(this.tabPageDebugOptions);
            this.tabControl1.Location = new System.Drawing.Point(15, 15);
            this.tabControl1.Margin = new System.Windows.Forms.Padding(4);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(808, 551);
            this.tabControl1.TabIndex = 2;
            // 
            // tabPageGeneralOptions
            // 
            this.tabPageGeneralOptions.Location = new System.Drawing.Point(4, 22);
            this.tabPageGeneralOptions.Margin = new System.Windows.Forms.Padding(4);
            this.tabPageGeneralOptions.Name = "tabPageGeneralOptions";
            this.tabPageGeneralOptions.Padding = new System.Windows.Forms.Padding(4);
            this.tabPageGeneralOptions.Size = new System.Drawing.Size(800, 525);
            this.tabPageGeneralOptions.TabIndex = 0;
            this.tabPageGeneralOptions.Text = "通用";
            this.tabPageGeneralOptions.UseVisualStyleBackColor = true;
            // 
            // tabPageFontAndColorOptions
            // 
            this.tabPageFontAndColorOptions.Location = new System.Drawing.Point(4, 22);
            this.tabPageFontAndColorOptions.Margin = new System.Windows.Forms.Padding(4);
            this.tabPageFontAndColorOptions.Name = "tabPageFontAndColorOptions";
            this.tabPageFontAndColorOptions.Padding = new System.Windows.Forms.Padding(4);
            this.tabPageFontAndColorOptions.Size = new System.Drawing.Size(800, 525);
            this.tabPageFontAndColorOptions.TabIndex = 2;
            this.tabPageFontAndColorOptions.Text = "字体和颜色";
            this.tabPageFontAndColorOptions.UseVisualStyleBackColor = true;
            // 
            // tabPagePiccOptions
            // 
            this.tabPagePiccOptions.Location = new System.Drawing.Point(4, 22);
            this.tabPagePiccOptions.Margin = new System.Windows.Forms.Padding(4);
            this.tabPagePiccOptions.Name = "tabPagePiccOptions";
            this.tabPagePiccOptions.Padding = new System.Windows.Forms.Padding(4);
            this.tabPagePiccOptions.Size = new System.Drawing.Size(800, 525);
            this.tabPagePiccOptions.TabIndex = 3;
            this.tabPagePiccOptions.Text = "Picc编译器";
            this.tabPagePiccOptions.UseVisualStyleBackColor = true;
            // 
            // tabPageSncOptions
            // 
            this.tabPageSncOptions.Location = new System.Drawing.Point(4, 22);
            this.tabPageSncOptions.Margin = new System.Windows.Forms.Padding(4);
            this.tabPageSncOptions.Name = "tabPageSncOptions";
            this.tabPageSncOptions.Padding = new System.Windows.Forms.Padding(4);
            this.tabPageSncOptions.Size = new System.Drawing.Size(800, 525);
            this.tabPageSncOptions.TabIndex = 4;
            this.tabPageSncOptions.Text = "Snc编译器";
            this.tabPageSncOptions.UseVisualStyleBackColor = true;
            // 
            // tabPageAc0Options
            // 
            this.tabPageAc0Options.Location = new System.Drawing.Point(4, 22);
            this.tabPageAc0Options.Margin = new System.Windows.Forms.Padding(4);
            this.tabPageAc0Options.Name = "tabPageAc0Options";
            this.tabPageAc0Options.Padding = new System.Windows.Forms.Padding(4);
            this.tabPageAc0Options.Size = new System.Drawing.Size(800, 525);
            this.tabPageAc0Options.TabIndex = 5;
            this.tabPageAc0Options.Text = "汇编语言编译器";
            this.tabPageAc0Options.UseVisualStyleBackColor = true;
            // 
            // tabPageDebugOptions
            // 
            this.tabPageDebugOptions.Location = new System.Drawing.Point(4, 22);
            this.tabPageDebugOptions.Margin = new System.Windows.Forms.Padding(4);
            this.tabPageDebugOptions.Name = "tabPageDebugOptions";
            this.tabPageDebugOptions.Padding = new System.Windows.Forms.Padding(4);
            this.tabPageDebugOptions.Size = new System.Drawing.Size(800, 525);
            this.tabPageDebugOptions.TabIndex = 6;
            this.tabPageDebugOptions.Text = "调试";
            this.tabPageDebugOptions.UseVisualStyleBackColor = true;
            // 
            // FormAppSettings
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(824, 618);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormAppSettings";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "设置";
            this.tabControl1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPageGeneralOptions;
        private System.Windows.Forms.TabPage tabPageFontAndColorOptions;
        private System.Windows.Forms.TabPage tabPagePiccOptions;
        private System.Windows.Forms.TabPage tabPageSncOptions;
        private System.Windows.Forms.TabPage tabPageAc0Options;
        private System.Windows.Forms.TabPage tabPageDebugOptions;
    }
}
