using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using ZGuiDoc;
using ZGuiDoc.Gui.CompletionWindow;

namespace IDE
{
    /// <summary>
    /// MDI child holding one source file (or an untitled text) in a TextEditor. The title ends
    /// with " *" while the text has unsaved changes.
    /// </summary>
    public class FormDocument : Form
    {
        private bool _needSave;
        private bool _loading;
        private string _title = "";
        private DateTime _fileTime;
        /// <summary>
        /// Where the caret of any document last stood, so a jump can record where it came from.
        /// </summary>
        private static EditRollback _lastCaret;
        private ContextMenuStrip menuContext = new ContextMenuStrip();

        public TextEditor Editor { get; private set; }
        public DocumentFormManager FormManager { get; set; }

        /// <summary>
        /// Empty (never null) for an untitled document, because DocumentFormManager compares it
        /// with ToLower.
        /// </summary>
        public string FilePath { get; private set; }
        public ImageList CodeCompletionWindowImageList { get; private set; }

        public bool NeedSave
        {
            get { return _needSave; }
            set
            {
                _needSave = value;
                this.Text = _title + (_needSave ? " *" : "");
            }
        }

        public FormDocument()
        {
            FilePath = "";
            this.Size = new Size(640, 480);
            Editor = new TextEditor();
            Editor.Dock = DockStyle.Fill;
            Editor.Parent = this;
            Editor.TextChanged += Editor_TextChanged;
            Editor.Document.FoldingManager.FoldingStrategy = new ClangFoldingStrategy();

            CodeCompletionWindowImageList = new ImageList();
            CodeCompletionWindowImageList.Images.Add(new Bitmap(16, 16));
            CodeCompletionWindowImageList.Images.Add(new Bitmap(16, 16));

            menuContext.Items.Add("剪切", null, delegate { DoCut(); });
            menuContext.Items.Add("复制", null, delegate { DoCopy(); });
            menuContext.Items.Add("粘贴", null, delegate { DoPaste(); });
            menuContext.Items.Add("-");
            menuContext.Items.Add("添加到监视", null, AddToWatch_Click);

            TextArea area = Editor.ActiveTextAreaControl.TextArea;
            area.ContextMenuStrip = menuContext;
            area.KeyPress += TextArea_KeyPress;
            area.MouseUp += TextArea_MouseUp;
            area.Caret.PositionChanged += delegate
            {
                if (!_loading && FilePath != "")
                {
                    _lastCaret = new EditRollback(area.Caret.Line, area.Caret.Column, FilePath);
                }
            };
            ToolTipProvider.Attach(this, Editor);
        }

        public void OnNewDocument()
        {
            // DocumentFormManager has already given the untitled name as Text.
            _title = this.Text;
            FilePath = "";
            SetText("");
            ShowInMainWindow();
        }

        public void LoadAndShowFile(string path)
        {
            // Read first, so a missing file throws before the window is shown.
            string text = File.ReadAllText(path, Encoding.Default);
            FilePath = path;
            _title = path;
            SetText(text);
            Editor.SetHighlighting(Language);
            ShowInMainWindow();
        }

        public bool SaveDocument()
        {
            if (FilePath == "")
            {
                SaveFileDialog dlg = new SaveFileDialog();
                dlg.Filter = "C Files(*.c;*.h)|*.c;*.h|Asm Files(*.asm;*.inc)|*.asm;*.inc|All Files(*.*)|*.*";
                if (dlg.ShowDialog() != DialogResult.OK)
                {
                    return false;
                }
                FilePath = _title = dlg.FileName;
                Editor.SetHighlighting(Language);
            }
            File.WriteAllText(FilePath, Editor.Text, Encoding.Default);
            _fileTime = File.GetLastWriteTime(FilePath);
            NeedSave = false;
            return true;
        }

        /// <summary>
        /// Asks once per outside change; the answer No keeps the text in the editor as it is.
        /// </summary>
        public void Reload()
        {
            if (FilePath == "" || !File.Exists(FilePath) || File.GetLastWriteTime(FilePath) == _fileTime)
            {
                return;
            }
            _fileTime = File.GetLastWriteTime(FilePath);
            if (MessageBox.Show(string.Format("文件 {0} 已在外部被修改，是否重新加载？", FilePath), "提示",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                int line = Editor.GetCurLineNum();
                SetText(File.ReadAllText(FilePath, Encoding.Default));
                Editor.GotoLine(Math.Min(line, Editor.Document.TotalNumberOfLines - 1), 0);
            }
        }

        public void DoUndo()
        {
            Editor.Undo();
        }

        public void DoRedo()
        {
            Editor.Redo();
        }

        public void DoCut()
        {
            Editor.DoCut();
        }

        public void DoCopy()
        {
            Editor.DoCopy();
        }

        public void DoPaste()
        {
            Editor.DoPaste();
        }

        public void DoDelete()
        {
            Editor.DoDelete();
        }

        public void DoSelectAll()
        {
            Editor.DoSelectAll();
        }

        /// <summary>
        /// Puts the comment mark of the file's language at the start of each selected line, or of
        /// the caret line when nothing is selected.
        /// </summary>
        public void Comments()
        {
            int first, last;
            GetSelectedLines(out first, out last);
            for (int i = first; i <= last; i++)
            {
                Editor.Document.Insert(Editor.Document.GetLineSegment(i).Offset, CommentMark);
            }
            Editor.ActiveTextAreaControl.TextArea.Refresh();
        }

        /// <summary>
        /// Removes one comment mark from each line that starts with it after leading blanks.
        /// </summary>
        public void UnComments()
        {
            int first, last;
            GetSelectedLines(out first, out last);
            for (int i = first; i <= last; i++)
            {
                var seg = Editor.Document.GetLineSegment(i);
                string text = Editor.Document.GetText(seg);
                int pos = text.Length - text.TrimStart().Length;
                if (text.Substring(pos).StartsWith(CommentMark))
                {
                    Editor.Document.Remove(seg.Offset + pos, CommentMark.Length);
                }
            }
            Editor.ActiveTextAreaControl.TextArea.Refresh();
        }

        /// <summary>
        /// line is 0-based. A jump to the current navigation point (GoForward/GoBackward) is not
        /// recorded again; any other jump records where the caret was (in whichever document) and
        /// where it lands.
        /// </summary>
        public void JumoTo(int line, int col)
        {
            EditRollback cur = EditRollback.CurRollbackPoint;
            bool navigating = cur != null && IsThisFile(cur.FilePath) && cur.Line == line && cur.Column == col;
            if (!navigating && _lastCaret != null)
            {
                AddRollbackPoint(_lastCaret.FilePath, _lastCaret.Line, _lastCaret.Column);
            }
            line = Math.Max(0, Math.Min(line, Editor.Document.TotalNumberOfLines - 1));
            Editor.GotoLine(line, col);
            Editor.ActiveTextAreaControl.TextArea.Focus();
            if (!navigating)
            {
                AddRollbackPoint(FilePath, line, col);
            }
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == (Keys.Control | Keys.Space))
            {
                ShowCompletion('\0');
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// When the main window closes, a file of an open project is left to the main window's one
        /// save prompt for all projects.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (NeedSave && !(e.CloseReason == CloseReason.MdiFormClosing && FormManager != null
                && FormManager.MainWindow.PrjManager.GetProjectByFilePath(FilePath) != null))
            {
                DialogResult res = MessageBox.Show(string.Format("{0} 已修改，是否保存？", _title), "保存",
                    MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                try
                {
                    e.Cancel = res == DialogResult.Cancel || (res == DialogResult.Yes && !SaveDocument());
                }
                catch (Exception ex)
                {
                    FormMain.ShowError(ex);
                    e.Cancel = true;
                }
            }
            base.OnFormClosing(e);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (FormManager != null)
            {
                FormManager.RemoveDocumentForm(this);
            }
            base.OnFormClosed(e);
        }

        private string Language
        {
            get
            {
                string ext = Path.GetExtension(FilePath).ToLower();
                if (ext == ".c" || ext == ".h")
                {
                    return "C";
                }
                return (ext == ".asm" || ext == ".inc" || ext == ".ash") ? "ASM" : "";
            }
        }

        private string CommentMark
        {
            get { return Language == "ASM" ? ";" : "//"; }
        }

        private void ShowInMainWindow()
        {
            if (FormManager != null && FormManager.MainWindow != null)
            {
                this.MdiParent = FormManager.MainWindow;
            }
            this.Show();
        }

        /// <summary>
        /// Replaces the whole text without marking the document changed.
        /// </summary>
        private void SetText(string text)
        {
            _loading = true;
            Editor.Text = text;
            _loading = false;
            if (FilePath != "")
            {
                _fileTime = File.GetLastWriteTime(FilePath);
            }
            Editor.Document.FoldingManager.UpdateFoldings(FilePath, null);
            NeedSave = false;
        }

        private void Editor_TextChanged(object sender, EventArgs e)
        {
            if (_loading)
            {
                return;
            }
            if (!NeedSave)
            {
                NeedSave = true;
            }
            Editor.Document.FoldingManager.UpdateFoldings(FilePath, null);
        }

        /// <summary>
        /// A selection that ends at column 0 of a later line does not take in that line.
        /// </summary>
        private void GetSelectedLines(out int first, out int last)
        {
            TextArea area = Editor.ActiveTextAreaControl.TextArea;
            first = last = area.Caret.Line;
            if (area.SelectionManager.HasSomethingSelected)
            {
                first = area.SelectionManager.SelectionStart.Line;
                last = area.SelectionManager.SelectionEnd.Line;
                if (last > first && area.SelectionManager.SelectionEnd.Column == 0)
                {
                    last--;
                }
            }
        }

        private bool IsThisFile(string path)
        {
            return FilePath != "" && string.Equals(path, FilePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Adds a navigation point after the current one, dropping the points ahead of it. A point
        /// on the same line of the same file as the current one is not added twice.
        /// </summary>
        private void AddRollbackPoint(string path, int line, int col)
        {
            if (FormManager == null || path == "")
            {
                return;
            }
            List<EditRollback> list = FormManager.RollBackList;
            EditRollback cur = EditRollback.CurRollbackPoint;
            int index = cur == null ? -1 : list.IndexOf(cur);
            if (index >= 0)
            {
                if (string.Equals(cur.FilePath, path, StringComparison.OrdinalIgnoreCase) && cur.Line == line)
                {
                    return;
                }
                list.RemoveRange(index + 1, list.Count - index - 1);
            }
            EditRollback point = new EditRollback(line, col, path);
            list.Add(point);
            if (list.Count > 100)
            {
                list.RemoveAt(0);
            }
            EditRollback.CurRollbackPoint = point;
        }

        private void TextArea_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                TextArea area = Editor.ActiveTextAreaControl.TextArea;
                AddRollbackPoint(FilePath, area.Caret.Line, area.Caret.Column);
            }
        }

        private void TextArea_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '.')
            {
                ShowCompletion(e.KeyChar);
            }
        }

        private void ShowCompletion(char firstChar)
        {
            Form parent = (FormManager != null && FormManager.MainWindow != null) ? (Form)FormManager.MainWindow : this;
            CodeCompletionWindow.ShowCompletionWindow(parent, Editor, FilePath, new CodeCompletionProvider(this), firstChar);
        }

        /// <summary>
        /// The selected text, or else the identifier around the caret.
        /// </summary>
        private string GetWordAtCaret()
        {
            TextArea area = Editor.ActiveTextAreaControl.TextArea;
            if (area.SelectionManager.HasSomethingSelected)
            {
                return area.SelectionManager.SelectedText.Trim();
            }
            return GetWordAt(area.Caret.Position);
        }

        /// <summary>
        /// The identifier around a position of the text.
        /// </summary>
        internal string GetWordAt(ZGuiDoc.Document.TextLocation at)
        {
            string text = Editor.Document.GetText(Editor.Document.GetLineSegment(at.Line));
            int start = Math.Min(at.Column, text.Length);
            int end = start;
            while (start > 0 && (char.IsLetterOrDigit(text[start - 1]) || text[start - 1] == '_'))
            {
                start--;
            }
            while (end < text.Length && (char.IsLetterOrDigit(text[end]) || text[end] == '_'))
            {
                end++;
            }
            return text.Substring(start, end - start);
        }

        private void AddToWatch_Click(object sender, EventArgs e)
        {
            try
            {
                string word = GetWordAtCaret();
                FormMain main = FormManager.MainWindow;
                if (word.Length == 0)
                {
                    return;
                }
                if (main.Debuger == null || !main.Debuger.Debugging)
                {
                    throw new Exception("请先启动仿真，再添加监视");
                }
                // The watch window looks symbols up by 1-based source line, as the symbol files
                // give them; editor lines are 0-based.
                main._watchForm.AddToWatch(FilePath, Editor.GetCurLineNum() + 1, word);
            }
            catch (Exception ex)
            {
                FormMain.ShowError(ex);
            }
        }
    }
}
