namespace IDE
{
    partial class FormDeveloperDebug
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.buttonPrintRamValues = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.buttonSaveHex = new System.Windows.Forms.Button();
            this.buttonDownCcs = new System.Windows.Forms.Button();
            this.buttonOpenCcs = new System.Windows.Forms.Button();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonPrintRamValues
            // 
            this.buttonPrintRamValues.Location = new System.Drawing.Point(15, 31);
            this.buttonPrintRamValues.Margin = new System.Windows.Forms.Padding(4);
            this.buttonPrintRamValues.Name = "buttonPrintRamValues";
            this.buttonPrintRamValues.Size = new System.Drawing.Size(195, 29);
            this.buttonPrintRamValues.TabIndex = 0;
            this.buttonPrintRamValues.Text = "打印RAM数据";
            this.buttonPrintRamValues.UseVisualStyleBackColor = true;
            this.buttonPrintRamValues.Click += new System.EventHandler(this.buttonPrintRamValues_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.buttonSaveHex);
            this.groupBox1.Controls.Add(this.buttonDownCcs);
            this.groupBox1.Controls.Add(this.buttonOpenCcs);
            this.groupBox1.Controls.Add(this.textBox1);
            this.groupBox1.Location = new System.Drawing.Point(218, 15);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(4);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(4);
            this.groupBox1.Size = new System.Drawing.Size(665, 108);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "CCS文件操作";
            // 
            // buttonSaveHex
            // 
            this.buttonSaveHex.Location = new System.Drawing.Point(109, 59);
            this.buttonSaveHex.Margin = new System.Windows.Forms.Padding(4);
            this.buttonSaveHex.Name = "buttonSaveHex";
            this.buttonSaveHex.Size = new System.Drawing.Size(134, 29);
            this.buttonSaveHex.TabIndex = 3;
            this.buttonSaveHex.Text = "另存为hex文件";
            this.buttonSaveHex.UseVisualStyleBackColor = true;
            this.buttonSaveHex.Click += new System.EventHandler(this.buttonSaveHex_Click);
            // 
            // buttonDownCcs
            // 
            this.buttonDownCcs.Location = new System.Drawing.Point(8, 59);
            this.buttonDownCcs.Margin = new System.Windows.Forms.Padding(4);
            this.buttonDownCcs.Name = "buttonDownCcs";
            this.buttonDownCcs.Size = new System.Drawing.Size(94, 29);
            this.buttonDownCcs.TabIndex = 2;
            this.buttonDownCcs.Text = "下载";
            this.buttonDownCcs.UseVisualStyleBackColor = true;
            this.buttonDownCcs.Click += new System.EventHandler(this.buttonDownCcs_Click);
            // 
            // buttonOpenCcs
            // 
            this.buttonOpenCcs.Location = new System.Drawing.Point(564, 22);
            this.buttonOpenCcs.Margin = new System.Windows.Forms.Padding(4);
            this.buttonOpenCcs.Name = "buttonOpenCcs";
            this.buttonOpenCcs.Size = new System.Drawing.Size(94, 29);
            this.buttonOpenCcs.TabIndex = 1;
            this.buttonOpenCcs.Text = "打开";
            this.buttonOpenCcs.UseVisualStyleBackColor = true;
            this.buttonOpenCcs.Click += new System.EventHandler(this.buttonOpenCcs_Click);
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(8, 25);
            this.textBox1.Margin = new System.Windows.Forms.Padding(4);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(548, 21);
            this.textBox1.TabIndex = 0;
            // 
            // FormDeveloperDebug
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(898, 589);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.buttonPrintRamValues);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "FormDeveloperDebug";
            this.Text = "FormDeveloperDebug";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button buttonPrintRamValues;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button buttonDownCcs;
        private System.Windows.Forms.Button buttonOpenCcs;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Button buttonSaveHex;
    }
}
