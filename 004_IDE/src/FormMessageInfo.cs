using System.Windows.Forms;

namespace IDE
{
    /// <summary>
    /// Output tool window: a borderless child form filled by FrmOutput.
    /// </summary>
    public class FormMessageInfo : Form
    {
        public FormOutput FrmOutput { get; private set; }

        public FormMessageInfo(FormMain main)
        {
            this.TopLevel = false;
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "FormMessageInfo";
            this.Text = "输出";
            FrmOutput = new FormOutput(main);
            FrmOutput.Parent = this;
            FrmOutput.Dock = DockStyle.Fill;
            FrmOutput.Show();
        }
    }
}
