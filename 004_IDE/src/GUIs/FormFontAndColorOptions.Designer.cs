namespace IDE.Src.GUIs
{
    partial class FormFontAndColorOptions
    {
        /// <summary>
        /// 必需的设计器变量
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源
        /// </summary>
        /// <param name="disposing"></param>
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
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.labelFontInfo = new System.Windows.Forms.Label();
            this.labelSample = new System.Windows.Forms.Label();
            this.buttonFont = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.labelFontInfo);
            this.groupBox1.Controls.Add(this.labelSample);
            this.groupBox1.Controls.Add(this.buttonFont);
            this.groupBox1.Location = new System.Drawing.Point(3, 2);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(4);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(4);
            this.groupBox1.Size = new System.Drawing.Size(333, 160);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "字体设置";
            // 
            // labelFontInfo
            // 
            this.labelFontInfo.Location = new System.Drawing.Point(116, 25);
            this.labelFontInfo.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelFontInfo.Name = "labelFontInfo";
            this.labelFontInfo.Size = new System.Drawing.Size(209, 29);
            this.labelFontInfo.TabIndex = 2;
            this.labelFontInfo.Text = "label1";
            // 
            // labelSample
            // 
            this.labelSample.Location = new System.Drawing.Point(29, 80);
            this.labelSample.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelSample.Name = "labelSample";
            this.labelSample.Size = new System.Drawing.Size(283, 55);
            this.labelSample.TabIndex = 1;
            this.labelSample.Text = "label1";
            // 
            // buttonFont
            // 
            this.buttonFont.Location = new System.Drawing.Point(8, 25);
            this.buttonFont.Margin = new System.Windows.Forms.Padding(4);
            this.buttonFont.Name = "buttonFont";
            this.buttonFont.Size = new System.Drawing.Size(100, 29);
            this.buttonFont.TabIndex = 0;
            this.buttonFont.Text = "字体";
            this.buttonFont.UseVisualStyleBackColor = true;
            this.buttonFont.Click += new System.EventHandler(this.buttonFont_Click);
            // 
            // FormFontAndColorOptions
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(859, 402);
            this.Controls.Add(this.groupBox1);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "FormFontAndColorOptions";
            this.Text = "FormFontAndColorOptions";
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label labelFontInfo;
        private System.Windows.Forms.Label labelSample;
        private System.Windows.Forms.Button buttonFont;
    }
}
