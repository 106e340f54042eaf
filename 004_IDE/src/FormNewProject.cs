/*
 * Dialog that collects a project name, a parent folder and a chip from an embedded FormChipSelect,
 * then builds a Project from them. ButtonOK_Click only validates and closes; nothing touches the
 * disk until GetNewProject is called, which creates the project folder and its bin folder and
 * fills in the path, chip and configuration. ProjectDir and ProjectPath are worked out again from
 * the text boxes on every read, so the validation and the project creation use the same paths.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace IDE
{
    /// <summary>
    /// Asks for the name, the parent folder and the chip of a new project. The project goes into
    /// a folder named after it: folder\name\name + Project.PRJ_EXT.
    /// </summary>
    public class FormNewProject : Form
    {
        /// <summary>
        /// Chip picker hosted inside panelChip; its Chip is null until one is picked, which
        /// ButtonOK_Click refuses.
        /// </summary>
        private FormChipSelect _chipSelect;
        private TextBox textName;
        private TextBox textDir;
        private Label labelChip;
        private Panel panelChip;

        public FormNewProject(FormMain main)
        {
            InitializeComponent();
            textDir.Text = Environment.CurrentDirectory;
            if (main.PrjManager.CurProject != null)
            {
                // The current project's file sits in its own folder, so two GetDirectoryName steps
                // give the folder that holds that folder: "C:\w\Blink\Blink.prj" becomes "C:\w".
                textDir.Text = Path.GetDirectoryName(Path.GetDirectoryName(main.PrjManager.CurProject.ProjectPath));
            }
            _chipSelect = new FormChipSelect();
            _chipSelect.Parent = panelChip;
            _chipSelect.Dock = DockStyle.Fill;
            _chipSelect.OnChipChanged += delegate { labelChip.Text = "芯片: " + _chipSelect.Chip.Name; };
            _chipSelect.Show();
            // Called after Parent and Dock are set, so the list is filled once the picker is in
            // place inside the panel.
            _chipSelect.InitView();
            // Mono's ShowDialog disables every open form, this nested one too; it is enabled again
            // once the dialog shows, so the chip can be clicked.
            this.Shown += delegate { _chipSelect.Enabled = true; };
        }

        private string ProjectDir
        {
            // Name and folder are trimmed here as in ButtonOK_Click, so a folder "C:\w" with the
            // name " Blink " gives "C:\w\Blink".
            get { return Path.Combine(textDir.Text.Trim(), textName.Text.Trim()); }
        }

        private string ProjectPath
        {
            // Leading dots are stripped from PRJ_EXT and a single dot is added back, so the file
            // name has exactly one dot whether or not the constant starts with one.
            get { return Path.Combine(ProjectDir, textName.Text.Trim() + "." + Project.PRJ_EXT.TrimStart('.')); }
        }

        /// <summary>
        /// Creates the project folder and its output folder; the project file is written by the
        /// caller's Save.
        /// </summary>
        public Project GetNewProject()
        {
            // CreateDirectory succeeds when the folder already exists; ButtonOK_Click has only
            // refused an existing project file, not an existing folder.
            Directory.CreateDirectory(ProjectDir);
            Project prj = new Project();
            prj.ProjectPath = ProjectPath;
            prj.CurFileManager.DiskDirectory = ProjectDir;
            prj.CurChip = _chipSelect.Chip;
            // The chip keeps a link back to the project that now owns it.
            prj.CurChip.CurProject = prj;
            // Cloned so that editing the project's configuration words does not change the chip's
            // default array.
            prj.ConfigValues = (uint[])prj.CurChip.DefautlConfigWord.Clone();
            prj.Configuration = Project.DEFAULT_CONFIG;
            // ProjectFileLoader keeps OutputDir as the project folder followed by a separator and
            // the folder name.
            prj.OutputDir = Path.Combine(ProjectDir, "bin");
            Directory.CreateDirectory(prj.OutputDir);
            return prj;
        }

        /// <summary>
        /// Checks run in order and only the first failure is shown; the project file check comes
        /// last because ProjectPath depends on a valid name and folder.
        /// </summary>
        private void ButtonOK_Click(object sender, EventArgs e)
        {
            string name = textName.Text.Trim();
            string error = null;
            if (name.Length == 0 || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                error = "项目名称无效";
            }
            else if (!Directory.Exists(textDir.Text.Trim()))
            {
                error = "文件夹不存在";
            }
            else if (_chipSelect.Chip == null)
            {
                error = "请选择芯片";
            }
            else if (File.Exists(ProjectPath))
            {
                error = string.Format("项目 {0} 已经存在", ProjectPath);
            }
            if (error != null)
            {
                MessageBox.Show(error, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            this.DialogResult = DialogResult.OK;
        }

        private void InitializeComponent()
        {
            Label labelName = new Label { Text = "项目名称:", Location = new System.Drawing.Point(12, 15), AutoSize = true };
            Label labelDir = new Label { Text = "位置:", Location = new System.Drawing.Point(12, 45), AutoSize = true };
            textName = new TextBox { Location = new System.Drawing.Point(80, 12), Width = 290 };
            textDir = new TextBox { Location = new System.Drawing.Point(80, 42), Width = 250 };
            Button buttonBrowse = new Button { Text = "...", Location = new System.Drawing.Point(336, 41), Width = 34 };
            buttonBrowse.Click += delegate
            {
                FolderBrowserDialog dlg = new FolderBrowserDialog();
                dlg.SelectedPath = textDir.Text;
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    textDir.Text = dlg.SelectedPath;
                }
            };
            labelChip = new Label { Text = "芯片: (未选择)", Location = new System.Drawing.Point(12, 75), AutoSize = true };
            panelChip = new Panel { Location = new System.Drawing.Point(12, 95), Size = new System.Drawing.Size(358, 240), BorderStyle = BorderStyle.FixedSingle };
            Button buttonOK = new Button { Text = "确定", Location = new System.Drawing.Point(214, 345), Width = 75 };
            buttonOK.Click += ButtonOK_Click;
            Button buttonCancel = new Button { Text = "取消", Location = new System.Drawing.Point(295, 345), Width = 75, DialogResult = DialogResult.Cancel };
            this.SetUpDialog("FormNewProject", "新建项目", 384, 380, buttonOK, buttonCancel,
                labelName, labelDir, textName, textDir, buttonBrowse, labelChip, panelChip, buttonOK, buttonCancel);
        }
    }
}
