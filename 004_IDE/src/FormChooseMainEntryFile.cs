/*
 * Dialog that lists the project's .asm documents and returns the chosen one through EntryFile.
 * CurProject must be set and Init called before it is shown, since the rows are filled only there.
 * Row i of the list shows entry i of _files, so the selected index maps straight to its document.
 * OK stays disabled until a row is selected, and a double-click on a row also closes the dialog
 * with OK.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace IDE
{
    /// <summary>
    /// Lets the user pick the project's main .asm file when it has several.
    /// </summary>
    public class FormChooseMainEntryFile : Form
    {
        private ListBox listFiles;
        private Button buttonOK;
        private List<IDEDocument> _files = new List<IDEDocument>();

        public Project CurProject { get; set; }

        public IDEDocument EntryFile
        {
            // Null while no row is selected.
            get { return listFiles.SelectedIndex >= 0 ? _files[listFiles.SelectedIndex] : null; }
        }

        public FormChooseMainEntryFile()
        {
            Label labelPrompt = new Label { Text = "请选择汇编程序的入口文件:", Location = new System.Drawing.Point(12, 12), AutoSize = true };
            listFiles = new ListBox { Location = new System.Drawing.Point(12, 35), Size = new System.Drawing.Size(400, 200), HorizontalScrollbar = true };
            buttonOK = new Button { Text = "确定", Location = new System.Drawing.Point(256, 245), Width = 75, DialogResult = DialogResult.OK, Enabled = false };
            Button buttonCancel = new Button { Text = "取消", Location = new System.Drawing.Point(337, 245), Width = 75, DialogResult = DialogResult.Cancel };
            listFiles.SelectedIndexChanged += delegate { buttonOK.Enabled = listFiles.SelectedIndex >= 0; };
            listFiles.DoubleClick += delegate
            {
                if (listFiles.SelectedIndex >= 0)
                {
                    // Setting DialogResult on a modal form closes it, the same as pressing OK.
                    this.DialogResult = DialogResult.OK;
                }
            };
            this.SetUpDialog("FormChooseMainEntryFile", "选择入口文件", 424, 280, buttonOK, buttonCancel, labelPrompt, listFiles, buttonOK, buttonCancel);
        }

        public void Init()
        {
            // The earlier rows and documents are both replaced, so a second Init rebuilds the list
            // from the project.
            _files = CurProject.GetFiles(".asm", null, null);
            listFiles.Items.Clear();
            foreach (IDEDocument doc in _files)
            {
                listFiles.Items.Add(doc.Path);
            }
        }
    }
}
