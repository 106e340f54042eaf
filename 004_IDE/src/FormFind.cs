/*
 * Finds and replaces text for the main window. Each action reads the dialog's fields into a
 * SearchParam, with the find text escaped so Searcher matches it literally. It then works either
 * on the active editor (the disassembly view while disassembly debugging) or, when the second
 * look-in entry is chosen and a project is open, on the project's files; a file's text comes from
 * its open document if there is one, else from disk. Find next selects a hit in an editor, find
 * all lists hits in the output window, replace acts on the selection and then finds again, and
 * replace all edits the opened documents from back to front.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ZGuiDoc;
using ZGuiDoc.Document;

namespace IDE
{
    /// <summary>
    /// Find and replace window. It searches the active document (or the disassembly view while
    /// disassembly debugging) or every file of the current project, through Searcher. Closing only
    /// hides it.
    /// </summary>
    public class FormFind : Form
    {
        /// <summary>
        /// The main window; it supplies the project and document managers, the editors and the
        /// output window.
        /// </summary>
        private FormMain _main;
        /// <summary>
        /// Shared by single-editor finds, find all and replace all; its ContentString is set before
        /// each search, so no earlier text carries over.
        /// </summary>
        private Searcher _searcher = new Searcher();
        private Label labelFind;
        private Label labelReplace;
        private Label labelLookIn;
        private TextBox textFind;
        private TextBox textReplace;
        private ComboBox comboLookIn;
        private CheckBox checkMatchCase;
        private CheckBox checkWholeWord;
        private CheckBox checkUp;
        private Button buttonFindNext;
        private Button buttonFindAll;
        private Button buttonReplace;
        private Button buttonReplaceAll;
        private Button buttonClose;

        public FormFind(FormMain main)
        {
            _main = main;
            InitializeComponent();
        }

        /// <summary>
        /// Makes no Show call; this only switches the layout to find mode and focuses the find box.
        /// </summary>
        public void ShowFindDialog()
        {
            SetReplaceMode(false);
        }

        public void ShowReplaceDialog()
        {
            SetReplaceMode(true);
        }

        /// <summary>
        /// Find and replace share one find box, so both setters fill the same field.
        /// </summary>
        public void SetFindDlgFindString(string text)
        {
            SetFindText(text);
        }

        public void SetReplaceDlgFindString(string text)
        {
            SetFindText(text);
        }

        /// <summary>
        /// A close by the user is turned into a hide, so the single instance FormMain creates keeps
        /// its text and options. Closes for other reasons, such as the application exiting, go
        /// through.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
            base.OnFormClosing(e);
        }

        private void SetReplaceMode(bool replace)
        {
            // The title also serves as the caption of the not-found message.
            this.Text = replace ? "替换" : "查找";
            labelReplace.Visible = textReplace.Visible = replace;
            buttonReplace.Visible = buttonReplaceAll.Visible = replace;
            textFind.Focus();
            // The whole find text is selected so that typing replaces it.
            textFind.SelectAll();
        }

        /// <summary>
        /// Only the first line of a multi-line selection is taken; an empty one keeps the old text.
        /// </summary>
        private void SetFindText(string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                // For example, "foo\r\nbar" becomes "foo": split at '\n', and the '\r' left by a
                // CRLF ending is trimmed.
                textFind.Text = text.Split('\n')[0].TrimEnd('\r');
                textFind.SelectAll();
            }
        }

        private bool InProject
        {
            // Index 1 is the second look-in entry added in InitializeComponent. Without a current
            // project, every search falls back to the active document.
            get { return comboLookIn.SelectedIndex == 1 && _main.PrjManager.CurProject != null; }
        }

        private SearchParam GetParam(FindWindowActionType type)
        {
            SearchParam p = new SearchParam();
            // Searcher takes a regular expression; the text is escaped so it is found literally.
            p.FindWhatString = Regex.Escape(textFind.Text);
            p.ReplaceString = textReplace.Text;
            p.MatchCase = checkMatchCase.Checked;
            p.MatchWholeWord = checkWholeWord.Checked;
            p.SearchUp = checkUp.Checked;
            // The enum member's name is passed as a string.
            p.FindType = type.ToString();
            p.LookIn = comboLookIn.Text;
            return p;
        }

        private TextEditor ActiveEditor()
        {
            // The disassembly editor wins while disassembly debugging; otherwise this returns the
            // active document's editor, or null when no document is active.
            if (Program.IsDisassemblyDebuger && _main._disassemblyForm != null)
            {
                return _main._disassemblyForm.Editor;
            }
            return _main.ActivateDocumentForm != null ? _main.ActivateDocumentForm.Editor : null;
        }

        /// <summary>
        /// Searcher needs a non-empty name for the text it searches.
        /// </summary>
        private string ActiveName()
        {
            FormDocument doc = _main.ActivateDocumentForm;
            if (Program.IsDisassemblyDebuger || doc == null)
            {
                return "Disassembly";
            }
            // An untitled document has an empty FilePath, so its window caption names it instead.
            return doc.FilePath != "" ? doc.FilePath : doc.Text;
        }

        /// <summary>
        /// Paths of the current project's documents, in the order GetFiles returns them. It is only
        /// reached when InProject holds, so CurProject is not null.
        /// </summary>
        private List<string> ProjectFiles()
        {
            List<string> files = new List<string>();
            foreach (IDEDocument doc in _main.PrjManager.CurProject.GetFiles(null, null, null))
            {
                files.Add(doc.Path);
            }
            return files;
        }

        /// <summary>
        /// The text of an open document, else the file on disk; a missing file reads as empty.
        /// </summary>
        private string ContentOf(string path)
        {
            FormDocument doc = _main.DocFormManager.FindDocumentForm(path);
            if (doc != null)
            {
                // An open document's text is preferred, so unsaved edits are searched.
                return doc.Editor.Document.TextContent;
            }
            return File.Exists(path) ? File.ReadAllText(path, Encoding.Default) : "";
        }

        /// <summary>
        /// Searches one editor from the caret (or the selection edge in the search direction), or
        /// from the start (the end when searching up), and selects the hit.
        /// </summary>
        private bool FindInEditor(TextEditor editor, string name, SearchParam p, bool fromCaret)
        {
            // The searcher scans the editor's current text; the split lines are used only to clamp
            // the start position.
            _searcher.ContentString = editor.Document.TextContent;
            string[] lines = _searcher.ContentString.Split('\n');
            TextArea area = editor.ActiveTextAreaControl.TextArea;
            TextLocation at = area.Caret.Position;
            if (area.SelectionManager.HasSomethingSelected)
            {
                // When searching down, the search starts after the selection, so the hit selected
                // by the previous find is not found again; when searching up, it starts before the
                // selection.
                at = p.SearchUp ? area.SelectionManager.SelectionStart : area.SelectionManager.SelectionEnd;
            }
            int row = fromCaret ? at.Line : (p.SearchUp ? lines.Length - 1 : 0);
            // Keeps the row inside the split text. Both a caret row and an empty split need this.
            row = Math.Max(0, Math.Min(row, lines.Length - 1));
            // A caret column beyond the line is cut to the line length; for example, column 10 on
            // "abc" becomes 3.
            int col = fromCaret ? Math.Min(at.Column, lines[row].Length) : (p.SearchUp ? lines[row].Length : 0);
            SearcherEventArgs hit = null;
            // Success is read from the callback: hit stays null when nothing matched.
            _searcher.SearchNextInFile(name, p, row, col, delegate (object s, SearcherEventArgs e) { hit = e; });
            if (hit == null)
            {
                return false;
            }
            editor.GotoLine(hit.LineNum - 1, hit.EndPos);
            editor.SetSelection(hit.LineNum - 1, hit.StartPos, hit.LineNum - 1, hit.EndPos);
            return true;
        }

        private void FindNext()
        {
            // An empty find box does nothing and shows no message.
            if (textFind.Text.Length == 0)
            {
                return;
            }
            SearchParam p = GetParam(FindWindowActionType.FIND_NEXT);
            TextEditor editor = ActiveEditor();
            string name = ActiveName();
            if (!InProject)
            {
                // The search runs from the caret first and then from the document's start (or its
                // end when searching up), so it wraps once. The not-found message comes only when
                // both searches fail, and there is no message when there is no editor at all.
                if (editor != null && !FindInEditor(editor, name, p, true) && !FindInEditor(editor, name, p, false))
                {
                    NotFound();
                }
                return;
            }

            // Project files are visited in list order (reverse order when searching up), starting
            // after the active file and ending with the active file searched from its start.
            Searcher items = new Searcher();
            List<string> files = ProjectFiles();
            foreach (string f in files)
            {
                items.AddSearchItem(f);
            }
            // The active file counts as part of the walk only when its name (its path) is one of
            // the project's files.
            bool inList = files.Count > 0 && items.FindItem(name) != null;
            if (inList)
            {
                items.SetCurItem(name);
                // The rest of the active file, from the caret, is searched before any other file.
                if (editor != null && FindInEditor(editor, name, p, true))
                {
                    return;
                }
            }
            for (int k = 0; k < files.Count; k++)
            {
                // If the active file was not found in the list, the first pass uses the list's
                // current item as it stands, without stepping.
                if (inList || k > 0)
                {
                    if (p.SearchUp)
                    {
                        // Steps back one item with wrap-around; for example, with 3 files and
                        // CurItemID 0, this gives (0 + 3 - 1) % 3 = 2.
                        items.SetCurItem(items.FindItem((items.CurItemID + files.Count - 1) % files.Count).FilePath);
                    }
                    else
                    {
                        items.SearchNextItem();
                    }
                }
                string file = items.GetCurItem().FilePath;
                // HasString checks the text first, so only files that contain a match are opened.
                // The opened document is then searched from its start (from its end when searching
                // up), so the first hit is selected.
                if (items.HasString(new StringBuilder(ContentOf(file)), p)
                    && FindInEditor(_main.DocFormManager.ShowDocument(file).Editor, file, p, false))
                {
                    return;
                }
            }
            NotFound();
        }

        /// <summary>
        /// The files to search for find all / replace all: the active document, or every project
        /// file.
        /// </summary>
        private List<string> Targets()
        {
            // In project mode all project files are searched, whether or not they are open.
            if (InProject)
            {
                return ProjectFiles();
            }
            List<string> list = new List<string>();
            // An untitled active document is left out, because find all and replace all reach
            // files by path.
            if (_main.ActivateDocumentForm != null && _main.ActivateDocumentForm.FilePath != "")
            {
                list.Add(_main.ActivateDocumentForm.FilePath);
            }
            return list;
        }

        /// <summary>
        /// Lists each hit in the output window as "path(line): text"; a double-click there jumps.
        /// </summary>
        private void FindAll()
        {
            if (textFind.Text.Length == 0)
            {
                return;
            }
            SearchParam p = GetParam(FindWindowActionType.FIND_ALL);
            // Every hit is written to the output window, which is cleared first and starts with a
            // header line naming the search text.
            FormOutput output = _main._messageInfoFrom.FrmOutput;
            _main.ShowOutputView();
            output.ClearMessage();
            output.AppendMessage(string.Format("查找全部 \"{0}\":", textFind.Text));
            // MatchedCount is read after the loop as the total for all files, so it starts from
            // zero here.
            _searcher.MatchedCount = 0;
            foreach (string file in Targets())
            {
                _searcher.ContentString = ContentOf(file);
                _searcher.SearchAllInFile(file, p, delegate (object s, SearcherEventArgs e)
                {
                    // For example, "D:\p\main.c(12): x = 1;". The line text is trimmed of its
                    // indentation.
                    output.AppendMessage(string.Format("{0}({1}): {2}", e.FilePath, e.LineNum, e.LineString.Trim()));
                });
            }
            output.AppendMessage(string.Format("共找到 {0} 处", _searcher.MatchedCount));
        }

        /// <summary>
        /// Replaces the selection when it is the search text, then finds the next one.
        /// </summary>
        private void ReplaceOne()
        {
            if (textFind.Text.Length == 0)
            {
                return;
            }
            TextEditor editor = ActiveEditor();
            // A read-only editor is not changed, but the search still moves on to the next hit.
            if (editor != null && !editor.ReadOnly)
            {
                TextArea area = editor.ActiveTextAreaControl.TextArea;
                string sel = area.SelectionManager.HasSomethingSelected ? area.SelectionManager.SelectedText : "";
                // The selection is compared with the raw find text, ignoring case unless match
                // case is checked; the whole-word option is not applied to this test.
                if (string.Equals(sel, textFind.Text, checkMatchCase.Checked ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase))
                {
                    int offset = editor.Document.PositionToOffset(area.SelectionManager.SelectionStart);
                    editor.Document.Replace(offset, sel.Length, textReplace.Text);
                    area.SelectionManager.ClearSelection();
                    // The caret goes after the inserted text when searching down, or before it
                    // when searching up, so FindNext does not match inside it. For example, with
                    // offset 10 and "ab" replaced by "xyz", the caret goes to 13, or to 10 when
                    // searching up.
                    area.Caret.Position = editor.Document.OffsetToPosition(checkUp.Checked ? offset : offset + textReplace.Text.Length);
                }
            }
            // FindNext runs even when nothing was replaced, so the first click only selects a hit.
            FindNext();
        }

        /// <summary>
        /// Project files with a hit are opened, so the replacements can be undone and are saved
        /// with the document.
        /// </summary>
        private void ReplaceAll()
        {
            if (textFind.Text.Length == 0)
            {
                return;
            }
            SearchParam p = GetParam(FindWindowActionType.REPLACE_ALL);
            int total = 0;
            foreach (string file in Targets())
            {
                // Files without a hit are skipped without being opened.
                if (!_searcher.HasString(new StringBuilder(ContentOf(file)), p))
                {
                    continue;
                }
                IDocument doc = _main.DocFormManager.ShowDocument(file).Editor.Document;
                List<SearcherEventArgs> hits = new List<SearcherEventArgs>();
                // The hits come from the opened document's live text, so the line offsets below
                // match it.
                _searcher.ContentString = doc.TextContent;
                _searcher.SearchAllInFile(file, p, delegate (object s, SearcherEventArgs e) { hits.Add(e); });
                // From the last hit back, so the offsets of the earlier hits stay valid.
                for (int i = hits.Count - 1; i >= 0; i--)
                {
                    // The line's start offset plus the hit's column gives the document offset.
                    // Because the pattern is literal, each hit is as long as the find text; a
                    // match that ignores case differs from it only in case.
                    int offset = doc.GetLineSegment(hits[i].LineNum - 1).Offset + hits[i].StartPos;
                    doc.Replace(offset, textFind.Text.Length, textReplace.Text);
                }
                // The total counts hits over all target files and is reported once at the end.
                total += hits.Count;
            }
            MessageBox.Show(string.Format("共替换 {0} 处", total), "替换", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void NotFound()
        {
            MessageBox.Show(string.Format("找不到 \"{0}\"", textFind.Text), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Look-in index 0 is the current document and index 1 the whole project, which InProject
        /// tests. The buttons run through RunOrShowError, so an error such as a failed file read
        /// shows a message instead of ending the program. Enter runs find next, and Escape only
        /// hides the window.
        /// </summary>
        private void InitializeComponent()
        {
            labelFind = new Label { Text = "查找内容:", Location = new System.Drawing.Point(12, 15), AutoSize = true };
            labelReplace = new Label { Text = "替换为:", Location = new System.Drawing.Point(12, 45), AutoSize = true };
            labelLookIn = new Label { Text = "查找范围:", Location = new System.Drawing.Point(12, 75), AutoSize = true };
            textFind = new TextBox { Location = new System.Drawing.Point(90, 12), Width = 260 };
            textReplace = new TextBox { Location = new System.Drawing.Point(90, 42), Width = 260 };
            comboLookIn = new ComboBox { Location = new System.Drawing.Point(90, 72), Width = 260, DropDownStyle = ComboBoxStyle.DropDownList };
            comboLookIn.Items.AddRange(new object[] { "当前文档", "整个项目" });
            comboLookIn.SelectedIndex = 0;
            checkMatchCase = new CheckBox { Text = "区分大小写", Location = new System.Drawing.Point(12, 105), AutoSize = true };
            checkWholeWord = new CheckBox { Text = "全字匹配", Location = new System.Drawing.Point(120, 105), AutoSize = true };
            checkUp = new CheckBox { Text = "向上查找", Location = new System.Drawing.Point(220, 105), AutoSize = true };
            buttonFindNext = new Button { Text = "查找下一个", Location = new System.Drawing.Point(365, 10), Width = 90 };
            buttonFindAll = new Button { Text = "查找全部", Location = new System.Drawing.Point(365, 40), Width = 90 };
            buttonReplace = new Button { Text = "替换", Location = new System.Drawing.Point(365, 70), Width = 90 };
            buttonReplaceAll = new Button { Text = "全部替换", Location = new System.Drawing.Point(365, 100), Width = 90 };
            buttonClose = new Button { Text = "关闭", Location = new System.Drawing.Point(365, 130), Width = 90 };
            buttonFindNext.Click += delegate { FormMain.RunOrShowError(FindNext); };
            buttonFindAll.Click += delegate { FormMain.RunOrShowError(FindAll); };
            buttonReplace.Click += delegate { FormMain.RunOrShowError(ReplaceOne); };
            buttonReplaceAll.Click += delegate { FormMain.RunOrShowError(ReplaceAll); };
            buttonClose.Click += delegate { Hide(); };

            this.Controls.AddRange(new Control[] { labelFind, labelReplace, labelLookIn, textFind, textReplace, comboLookIn,
                checkMatchCase, checkWholeWord, checkUp, buttonFindNext, buttonFindAll, buttonReplace, buttonReplaceAll, buttonClose });
            this.AcceptButton = buttonFindNext;
            this.CancelButton = buttonClose;
            this.AutoScaleMode = AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(468, 165);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Name = "FormFind";
            this.Text = "查找";
        }
    }
}
