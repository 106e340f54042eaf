/*
 * Modal dialog that checks a file name and an existing folder, completes the name with the
 * extension of the chosen type, and sets Path only when every check passes. Dir can be set before
 * the dialog is shown, and Path is meant to be read once DialogResult is OK.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace IDE
{
    /// <summary>
    /// Asks for the name, type and folder of a new source file. A name without an extension gets
    /// the chosen type's (".c" by default). Path is the full file path after OK.
    /// </summary>
    public class FormNewFile : Form
    {
        /// <summary>
        /// Indexed by comboType.SelectedIndex, so the order must match the items added to the combo
        /// box: index 0 is ".c", 3 is ".inc".
        /// </summary>
        private static readonly string[] Extensions = { ".c", ".h", ".asm", ".inc" };
        private TextBox textName;
        private ComboBox comboType;
        private TextBox textDir;
        private Button buttonBrowse;
        private Button buttonOK;
        private Button buttonCancel;

        public string Dir
        {
            get { return textDir.Text; }
            set { textDir.Text = value; }
        }

        public string Path { get; private set; }

        public FormNewFile()
        {
            InitializeComponent();
        }

        private void ButtonOK_Click(object sender, EventArgs e)
        {
            string name = textName.Text.Trim();
            // The directory separator is among the invalid file name characters, so a name like
            // "src/a.c" is refused rather than creating a subfolder.
            if (name.Length == 0 || name.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0)
            {
                MessageBox.Show("文件名无效", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (!Directory.Exists(Dir))
            {
                MessageBox.Show("文件夹不存在", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // The type is used only when the name has no extension: "main" with type index 1
            // becomes "main.h", while "main.txt" keeps its own.
            if (!System.IO.Path.HasExtension(name))
            {
                name += Extensions[comboType.SelectedIndex];
            }
            string path = System.IO.Path.Combine(Dir, name);
            if (File.Exists(path))
            {
                MessageBox.Show(string.Format("文件 {0} 已经存在", path), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            Path = path;
            // Setting DialogResult closes the modal dialog; every failed check above returns
            // before this, leaving the dialog open.
            this.DialogResult = DialogResult.OK;
        }

        private void InitializeComponent()
        {
            Label labelName = new Label { Text = "文件名:", Location = new System.Drawing.Point(12, 15), AutoSize = true };
            Label labelType = new Label { Text = "类型:", Location = new System.Drawing.Point(12, 45), AutoSize = true };
            Label labelDir = new Label { Text = "位置:", Location = new System.Drawing.Point(12, 75), AutoSize = true };
            textName = new TextBox { Location = new System.Drawing.Point(70, 12), Width = 300 };
            comboType = new ComboBox { Location = new System.Drawing.Point(70, 42), Width = 300, DropDownStyle = ComboBoxStyle.DropDownList };
            comboType.Items.AddRange(new object[] { "C 源文件 (.c)", "C 头文件 (.h)", "汇编源文件 (.asm)", "汇编头文件 (.inc)" });
            comboType.SelectedIndex = 0;
            textDir = new TextBox { Location = new System.Drawing.Point(70, 72), Width = 260 };
            buttonBrowse = new Button { Text = "...", Location = new System.Drawing.Point(336, 71), Width = 34 };
            buttonBrowse.Click += delegate
            {
                FolderBrowserDialog dlg = new FolderBrowserDialog();
                dlg.SelectedPath = Dir;
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    Dir = dlg.SelectedPath;
                }
            };
            buttonOK = new Button { Text = "确定", Location = new System.Drawing.Point(214, 110), Width = 75 };
            buttonOK.Click += ButtonOK_Click;
            buttonCancel = new Button { Text = "取消", Location = new System.Drawing.Point(295, 110), Width = 75, DialogResult = DialogResult.Cancel };
            this.SetUpDialog("FormNewFile", "新建文件", 384, 145, buttonOK, buttonCancel,
                labelName, labelType, labelDir, textName, comboType, textDir, buttonBrowse, buttonOK, buttonCancel);
        }
    }
}
