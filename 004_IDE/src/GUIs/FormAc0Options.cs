/*
 * A borderless child page that picks the project's entry .asm file. Init fills the combo box with
 * an automatic choice followed by each .asm file of the project, and selects the file that matches
 * EntryFile, ignoring case. OnOKButtonClicked writes the chosen path back, or an empty string for
 * the automatic choice. The _files list runs parallel to the combo items, offset by one.
 */
namespace IDE.Src.GUIs
{
    using System.Collections.Generic;
    using System.Windows.Forms;

    /// <summary>
    /// Assembler settings page: the project's entry .asm file (Project.EntryFile). The first
    /// choice leaves it empty, so the build takes the only .asm file or asks for one.
    /// </summary>
    public class FormAc0Options : Form
    {
        private ComboBox comboEntryFile;
        /// <summary>
        /// _files[i] is combo item i + 1, because item 0 is the automatic choice.
        /// </summary>
        private List<string> _files = new List<string>();

        private Project CurProject { get; set; }

        public FormAc0Options()
        {
            Label labelEntry = new Label { Text = "入口文件:", Location = new System.Drawing.Point(15, 18), AutoSize = true };
            comboEntryFile = new ComboBox { Location = new System.Drawing.Point(90, 15), Width = 450, DropDownStyle = ComboBoxStyle.DropDownList };
            this.Controls.AddRange(new Control[] { labelEntry, comboEntryFile });
            this.AutoScaleMode = AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(644, 328);
            this.Name = "FormAc0Options";
            this.Text = "FormAc0Options";
            this.TopLevel = false;
            this.FormBorderStyle = FormBorderStyle.None;
        }

        /// <summary>
        /// With no project the choice is disabled.
        /// </summary>
        public void Init(Project prj)
        {
            this.CurProject = prj;
            comboEntryFile.Items.Clear();
            comboEntryFile.Items.Add("(自动选择)");
            _files.Clear();
            // The automatic choice is the default. An EntryFile that matches no listed file
            // therefore shows as automatic, and OK then saves it as empty.
            comboEntryFile.SelectedIndex = 0;
            comboEntryFile.Enabled = prj != null;
            if (prj == null)
            {
                return;
            }
            foreach (IDEDocument doc in prj.GetFiles(".asm", null, null))
            {
                _files.Add(doc.Path);
                comboEntryFile.Items.Add(doc.Path);
                if (string.Equals(doc.Path, prj.EntryFile, System.StringComparison.OrdinalIgnoreCase))
                {
                    // The index is _files.Count because of the leading automatic item; for
                    // example, a match on the third file selects index 3. When several paths
                    // match, the last one stays selected.
                    comboEntryFile.SelectedIndex = _files.Count;
                }
            }
        }

        public void OnOKButtonClicked()
        {
            if (this.CurProject != null)
            {
                // Index 0 saves an empty string. Any other index maps back by one, so index 2
                // saves _files[1].
                this.CurProject.EntryFile = comboEntryFile.SelectedIndex > 0 ? _files[comboEntryFile.SelectedIndex - 1] : "";
            }
        }
    }
}
