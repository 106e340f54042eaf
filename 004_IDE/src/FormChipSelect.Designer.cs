namespace IDE
{
    partial class FormChipSelect
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
            this.treeViewChip = new System.Windows.Forms.TreeView();
            this.SuspendLayout();
            // 
            // treeViewChip
            // 
            this.treeViewChip.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeViewChip.Location = new System.Drawing.Point(0, 0);
            this.treeViewChip.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.treeViewChip.Name = "treeViewChip";
            this.treeViewChip.Size = new System.Drawing.Size(355, 328);
            this.treeViewChip.TabIndex = 3;
            // 
            // FormChipSelect
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(355, 328);
            this.Controls.Add(this.treeViewChip);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.Name = "FormChipSelect";
            this.Text = "FormChipSelect";
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TreeView treeViewChip;
    }
}
