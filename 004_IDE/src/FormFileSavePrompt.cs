/*
 * Builds a fixed-size save prompt through SetUpDialog, passing the form name, title and client
 * size 424 by 280, then the Yes and Cancel buttons, then every control to add. Message fills the
 * read-only list box, and the button that closes the dialog becomes its DialogResult.
 */
using System.Windows.Forms;

namespace IDE
{
    /// <summary>
    /// Lists the unsaved projects and files and asks whether to save them: Yes, No or Cancel.
    /// </summary>
    public class FormFileSavePrompt : Form
    {
        private TextBox textMessage;

        /// <summary>
        /// Reads and writes the list box text directly; the box does not wrap lines and scrolls
        /// both ways, so long paths stay on one line.
        /// </summary>
        public string Message
        {
            get { return textMessage.Text; }
            set
            {
                textMessage.Text = value;
                // Clears the selection and puts the caret at the start, so the new text is not
                // shown highlighted.
                textMessage.Select(0, 0);
            }
        }

        public FormFileSavePrompt()
        {
            Label labelPrompt = new Label { Text = "是否保存对以下各项的更改?", Location = new System.Drawing.Point(12, 12), AutoSize = true };
            textMessage = new TextBox { Location = new System.Drawing.Point(12, 35), Size = new System.Drawing.Size(400, 200),
                Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false };
            // Each button's DialogResult closes a modal dialog with that value, so no click
            // handlers are needed.
            Button buttonYes = new Button { Text = "是(&Y)", Location = new System.Drawing.Point(175, 245), Width = 75, DialogResult = DialogResult.Yes };
            Button buttonNo = new Button { Text = "否(&N)", Location = new System.Drawing.Point(256, 245), Width = 75, DialogResult = DialogResult.No };
            Button buttonCancel = new Button { Text = "取消", Location = new System.Drawing.Point(337, 245), Width = 75, DialogResult = DialogResult.Cancel };
            this.SetUpDialog("FormFileSavePrompt", "保存", 424, 280, buttonYes, buttonCancel, labelPrompt, textMessage, buttonYes, buttonNo, buttonCancel);
        }
    }
}
