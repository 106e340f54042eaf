using System.Windows.Forms;

namespace IDE
{
    /// <summary>
    /// Shows the project's information text, read-only.
    /// </summary>
    public class FormProjectProperties : Form
    {
        private TextBox textInfo;

        public FormProjectProperties()
        {
            textInfo = new TextBox { Location = new System.Drawing.Point(12, 12), Size = new System.Drawing.Size(460, 260),
                Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false };
            Button buttonOK = new Button { Text = "确定", Location = new System.Drawing.Point(397, 282), Width = 75, DialogResult = DialogResult.OK };
            this.Controls.AddRange(new Control[] { textInfo, buttonOK });
            this.AcceptButton = buttonOK;
            this.CancelButton = buttonOK;
            this.AutoScaleMode = AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(484, 317);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Name = "FormProjectProperties";
            this.Text = "项目属性";
        }

        public void SetProjectInformation(string info)
        {
            textInfo.Text = info;
            textInfo.Select(0, 0);
        }
    }
}
