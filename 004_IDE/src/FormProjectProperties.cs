/*
 * A modal dialog that shows a block of project text in a read-only, scrollable, non-wrapping box,
 * with a single OK button. The caller builds it, passes the text through SetProjectInformation,
 * then shows it.
 */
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
            // The same button is both accept and cancel button, so Enter and Esc both close the
            // dialog with an OK result.
            this.SetUpDialog("FormProjectProperties", "项目属性", 484, 317, buttonOK, buttonOK, textInfo, buttonOK);
        }

        public void SetProjectInformation(string info)
        {
            textInfo.Text = info;
            // Leaves the caret at the start with nothing selected.
            textInfo.Select(0, 0);
        }
    }
}
