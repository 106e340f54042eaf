using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace IDE
{
    /// <summary>
    /// Output lines of the build, the tools and find all. A double-click on a compiler message
    /// opens the file and marks the line; on a find-all line ("path(line): text") it jumps there.
    /// </summary>
    public class FormOutput : Form
    {
        private delegate void StringDelegate(string line);
        private FormMain _main;
        private ListBox listBoxOutput = new ListBox();
        private ContextMenuStrip menuContext = new ContextMenuStrip();
        private static readonly Regex FindLineRegex = new Regex(@"^(.+?)\((\d+)\): ");

        public FormOutput(FormMain main)
        {
            _main = main;
            this.TopLevel = false;
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "FormOutput";
            this.Text = "输出";
            listBoxOutput.Dock = DockStyle.Fill;
            listBoxOutput.IntegralHeight = false;
            listBoxOutput.HorizontalScrollbar = true;
            listBoxOutput.BorderStyle = BorderStyle.None;
            listBoxOutput.DoubleClick += ListBoxOutput_DoubleClick;
            listBoxOutput.ContextMenuStrip = menuContext;
            menuContext.Items.Add("复制", null, delegate
            {
                if (listBoxOutput.SelectedItem != null)
                {
                    Clipboard.SetText(listBoxOutput.SelectedItem.ToString());
                }
            });
            menuContext.Items.Add("清除", null, delegate { ClearMessage(); });
            this.Controls.Add(listBoxOutput);
        }

        /// <summary>
        /// Safe from any thread. Another thread posts the line and does not wait: tools run with
        /// RtRedirector.ExeCommandsSync report from a worker while the UI thread waits for them.
        /// Text with line breaks becomes several lines.
        /// </summary>
        public void AppendMessage(string line)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new StringDelegate(AppendMessage), line);
                return;
            }
            if (line == null)
            {
                return;
            }
            listBoxOutput.BeginUpdate();
            foreach (string s in line.TrimEnd('\r', '\n').Split('\n'))
            {
                listBoxOutput.Items.Add(s.TrimEnd('\r'));
            }
            listBoxOutput.EndUpdate();
            listBoxOutput.TopIndex = listBoxOutput.Items.Count - 1;
        }

        public void ClearMessage()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(ClearMessage));
                return;
            }
            listBoxOutput.Items.Clear();
        }

        private void ListBoxOutput_DoubleClick(object sender, EventArgs e)
        {
            string line = listBoxOutput.SelectedItem as string;
            if (line == null)
            {
                return;
            }
            try
            {
                AbstractCompiler compiler = _main.CompilerManager.CurrentCompiler;
                Tuple<string, string, int> loc = compiler != null ? compiler.GetMessageLocation(line) : null;
                if (loc != null)
                {
                    // Compilers report 1-based lines; editor lines are 0-based.
                    FormDocument doc = _main.DocFormManager.ShowDocument(ResolvePath(loc.Item1));
                    int lineNum = Math.Max(loc.Item3 - 1, 0);
                    if (loc.Item2.StartsWith("warn"))
                    {
                        doc.Editor.AddWarningMarkAtLine(lineNum);
                    }
                    else
                    {
                        doc.Editor.AddErrorMarkAtLine(lineNum);
                    }
                    return;
                }
                Match m = FindLineRegex.Match(line);
                if (m.Success)
                {
                    _main.DocFormManager.ShowDocument(m.Groups[1].Value).JumoTo(int.Parse(m.Groups[2].Value) - 1, 0);
                }
            }
            catch (Exception ex)
            {
                FormMain.ShowError(ex);
            }
        }

        /// <summary>
        /// A relative name is taken from the compiled project's folder. When it names a project
        /// file, that file's own path is used, so an open document is found again.
        /// </summary>
        private string ResolvePath(string file)
        {
            file = file.Trim();
            Project prj = _main.CompilerManager.CurrentProject ?? _main.PrjManager.CurProject;
            if (prj == null)
            {
                return file;
            }
            string full = Path.IsPathRooted(file) ? file : Path.Combine(Path.GetDirectoryName(prj.ProjectPath), file);
            foreach (IDEDocument doc in prj.GetFiles(null, null, null))
            {
                if (NormalPath(doc.Path) == NormalPath(full))
                {
                    return doc.Path;
                }
            }
            return full;
        }

        private static string NormalPath(string path)
        {
            try
            {
                return Path.GetFullPath(path.Replace('\\', Path.DirectorySeparatorChar)).ToLower();
            }
            catch (Exception)
            {
                return path.ToLower();
            }
        }
    }
}
