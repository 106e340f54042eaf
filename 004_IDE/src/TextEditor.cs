/*
 * Wraps the ZGuiDoc text editor control with the settings and marks the IDE uses. The constructor
 * fixes display and editing options and hooks the icon bar; the Do* methods forward clipboard and
 * insert commands to the active text area. The rest manages bookmarks in the document's
 * BookmarkManager: one arrow for the line passed to RunTo, one error and one warning mark, each
 * tracked in its own field so placing a new one removes the previous one. Breakpoints are
 * BreakpointBookmark entries, any number per file, added on a left click in the icon bar when the
 * static CanAddBreakpoint delegate allows it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows.Forms;
using ZGuiDoc;
using ZGuiDoc.Document;
using System.Drawing;

namespace IDE
{
    public class TextEditor : TextEditorControl
    {
        /// <summary>
        /// The last arrow, error and warning marks placed; RunTo and the Add*MarkAtLine methods
        /// remove the one held here before adding its replacement, so at most one of each stays in
        /// the document through them.
        /// </summary>
        ArrowBookmark  oldArrowBookmark = null;
        ErrorBookmark oldErrorBookmark = null;
        WarningBookmark oldWarningBookmark = null;

        /// <summary>
        /// 最大断点数
        /// </summary>
        public static int MaxBreakpointCount { get; set; }


        /// <summary>
        /// 断点增加的事件
        /// </summary>
        public event EventHandler OnBreakpointAdded;

        /// <summary>
        /// 断点移除的事件
        /// </summary>
        public event EventHandler OnBreakpointRemoved;


        /// <summary>
        /// Gate checked before any breakpoint is added; while it is null, AddBreakpointAtLine adds
        /// nothing.
        /// </summary>
        public static CanAddBreakpointDelegate CanAddBreakpoint;
        public TextEditor()
        {

            Encoding = Encoding.Default;
            ShowVRuler = false;
            ShowHRuler = false;
            ShowLineNumbers = true;         
            LineViewerStyle = LineViewerStyle.FullRow;
            IsIconBarVisible = true;
            IndentStyle = ZGuiDoc.Document.IndentStyle.Smart;
            BracketMatchingStyle = ZGuiDoc.Document.BracketMatchingStyle.After;
            ActiveTextAreaControl.TextEditorProperties.MouseWheelTextZoom = true;

            ShowMatchingBracket = true;
            EnableFolding = true;
            TabIndent = 4;

            // Runs last in the body, after the base constructor has set up ActiveTextAreaControl,
            // whose icon bar it subscribes to.
            InitBreakpointManager();
        }

        public int GetCurLineNum()
        {
            return this.ActiveTextAreaControl.TextArea.Caret.Line;
        }

        public void DoCut()
        {
            // Each Do* wrapper passes this control as sender to the active text area's clipboard
            // handler, which acts on the current selection or caret.
            ActiveTextAreaControl.TextArea.ClipboardHandler.Cut(this, new EventArgs());
        }    

        public void DoCopy()
        {
            ActiveTextAreaControl.TextArea.ClipboardHandler.Copy(this, new EventArgs());
        }

        public void DoPaste()
        {
            ActiveTextAreaControl.TextArea.ClipboardHandler.Paste(this, new EventArgs());
        }

        public void DoDelete()
        {
            ActiveTextAreaControl.TextArea.ClipboardHandler.Delete(this, new EventArgs());
        }

        public void DoSelectAll()
        {
            ActiveTextAreaControl.TextArea.ClipboardHandler.SelectAll(this, new EventArgs());
        }

        public void DoInsert(string str)
        {
            ActiveTextAreaControl.TextArea.InsertString(str);
        }

        public string GetSelectionText()
        {
           return ActiveTextAreaControl.TextArea.SelectionManager.SelectedText;
        }
        public void RunTo(int line)
        {
            if (null!= oldArrowBookmark)
            {
                Document.BookmarkManager.RemoveMark(oldArrowBookmark);
            }
            int TopLine = this.ActiveTextAreaControl.TextArea.TextView.FirstVisibleLine;
            int VisibleLinecount = this.ActiveTextAreaControl.TextArea.TextView.VisibleLineCount;
            if (line > TopLine + VisibleLinecount)
            {                
               this.ActiveTextAreaControl.ScrollTo(TopLine + VisibleLinecount + VisibleLinecount / 2);
            }
            else if (line < TopLine)
            {
                this.ActiveTextAreaControl.ScrollTo(TopLine - VisibleLinecount / 2);
            }

            // The new arrow is held in the field so the next RunTo or ClearRunMark can remove it;
            // JumpTo then moves the caret to the line.
            oldArrowBookmark = new ArrowBookmark(ActiveTextAreaControl.TextArea.Document, new TextLocation(0, line));
            Document.BookmarkManager.AddMark(oldArrowBookmark);
            ActiveTextAreaControl.JumpTo(line);
            ActiveTextAreaControl.Refresh();

        }

        public void ClearRunMark()
        {
            if (null != oldArrowBookmark)
            {
                Document.BookmarkManager.RemoveMark(oldArrowBookmark);
                ActiveTextAreaControl.TextArea.Refresh();
                oldArrowBookmark = null;
            }
        }

        /// <summary>
        /// The first value of each pair is the line and the second is the column.
        /// </summary>
        public void SetSelection(int startLine, int startColumn, int endLine, int endColumn)
        {
            TextLocation startSelection = default(TextLocation);
            TextLocation endSelection = default(TextLocation);
            startSelection.Line = startLine;
            startSelection.Column = startColumn;
            endSelection.Line = endLine;
            endSelection.Column = endColumn;
            ActiveTextAreaControl.TextArea.SelectionManager.SetSelection(startSelection, endSelection);
        }

        /// <summary>
        /// Same pattern as RunTo with an ErrorBookmark, but without the scroll step; JumpTo alone
        /// moves the caret to the line.
        /// </summary>
        public void AddErrorMarkAtLine(int lineNum)
        {
            if (null != oldErrorBookmark)
            {
                Document.BookmarkManager.RemoveMark(oldErrorBookmark);
            }
            oldErrorBookmark = new ErrorBookmark(ActiveTextAreaControl.TextArea.Document, new TextLocation(0, lineNum));
            Document.BookmarkManager.AddMark(oldErrorBookmark);
            ActiveTextAreaControl.JumpTo(lineNum);
            ActiveTextAreaControl.Refresh();
        }

        public void ClearErrorMark()
        {
            if (null != oldErrorBookmark)
            {
                Document.BookmarkManager.RemoveMark(oldErrorBookmark);
                ActiveTextAreaControl.Refresh();
            }
        }
        /// <summary>
        /// Same steps as AddErrorMarkAtLine with a WarningBookmark held in oldWarningBookmark.
        /// </summary>
        public void AddWarningMarkAtLine(int lineNum)
        {
            if (null != oldWarningBookmark)
            {
                Document.BookmarkManager.RemoveMark(oldWarningBookmark);
            }
            oldWarningBookmark = new WarningBookmark(ActiveTextAreaControl.TextArea.Document, new TextLocation(0, lineNum));
            Document.BookmarkManager.AddMark(oldWarningBookmark);
            ActiveTextAreaControl.JumpTo(lineNum);
            ActiveTextAreaControl.Refresh();
        }         

        public void ClearWarningMark()
        {
            if (null != oldWarningBookmark)
            {
                Document.BookmarkManager.RemoveMark(oldWarningBookmark);
                ActiveTextAreaControl.Refresh();
            }
        }

        public void GotoLine(int lineNum, int col)
        {
            this.ActiveTextAreaControl.JumpTo(lineNum,col);
        }

        #region 断点管理
        /// <summary>
        /// 初始化管理器
        /// </summary>
        internal void InitBreakpointManager()
        {
            // Hooks the icon bar so a mouse press there can place a breakpoint; it is called once
            // from the constructor, and a second call would subscribe the handler twice.
            this.ActiveTextAreaControl.TextArea.IconBarMargin.MouseDown += IconBarMargin_MouseDown;
        }     

        /// <summary>
        /// 响应
        /// </summary>
        private void IconBarMargin_MouseDown(AbstractMargin iconBar, Point mousepos, MouseButtons mouseButtons)
        {
            //只有鼠标左键的时候才处理
            if (mouseButtons != System.Windows.Forms.MouseButtons.Left)
            {
                return;
            }
            Rectangle realMargin = iconBar.TextArea.TextView.DrawingPosition;
            // The press's Y is made relative to the top of the text drawing area and mapped to a
            // document position; X is fixed at 0 because only the line matters.
            TextLocation pos = iconBar.TextArea.TextView.GetLogicalPosition(0, mousepos.Y - realMargin.Top);

            // Clicks that map past the document end are ignored; e.g. with 50 lines only positions
            // 0 to 49 are accepted.
            if (pos.Y >= 0 && pos.Y < iconBar.TextArea.Document.TotalNumberOfLines)
            {
                //添加断点
                ActiveTextAreaControl.JumpTo(pos.Line); 

                // The caret is moved first, then AddBreakpointAtLine applies the CanAddBreakpoint
                // gate; the icon bar is repainted either way.
                AddBreakpointAtLine(pos.Line);            
                iconBar.TextArea.Refresh(iconBar);              
            }
        }


        public bool HasBreakpoint(int lineNum)
        {
            // IsMarked screens out lines with no mark at all; the scan is still needed because the
            // same manager also holds arrow, error and warning marks, and only a
            // BreakpointBookmark counts.
            if (Document.BookmarkManager.IsMarked(lineNum))
            {
                ReadOnlyCollection<Bookmark> marks = Document.BookmarkManager.Marks;
                for (int i = 0; i < marks.Count; ++i)
                {
                    if ( (marks[i].LineNumber == lineNum)&& (null != marks[i] as BreakpointBookmark))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// 在某行添加断点
        /// </summary>
        /// <param name="lineNum"></param>
        public void AddBreakpointAtLine(int lineNum)
        {
            // A null delegate or a false result leaves the document unchanged and raises no event;
            // otherwise the new mark gets Editor set to this control before it is added.
            if (null != CanAddBreakpoint && CanAddBreakpoint())
            {
                BreakpointBookmark bookmark = new BreakpointBookmark(ActiveTextAreaControl.TextArea.Document, new TextLocation(0, lineNum));
                //设置所属的编辑器
                bookmark.Editor = this;
                //加到断点管理器中
                Document.BookmarkManager.AddMark(bookmark);
                ActiveTextAreaControl.TextArea.Refresh();
                //触发断点增加事件
                if (OnBreakpointAdded != null)
                {
                    // The event carries empty EventArgs, so a handler learns the lines only by
                    // querying the editor, for example through GetAllBreakpoints.
                    OnBreakpointAdded(this, new EventArgs());
                }
            }
        }

        public void RemoveBreakpointAtLine(int lineNum)
        {
            // Each BreakpointBookmark found on the line is removed and raises its own
            // OnBreakpointRemoved; other mark kinds on that line stay.
            ReadOnlyCollection<Bookmark> marks = Document.BookmarkManager.Marks;
            for(int i = 0; i < marks.Count; ++i)
            {
                if ((marks[i].LineNumber == lineNum) && (null != marks[i] as BreakpointBookmark))
                {
                    Document.BookmarkManager.RemoveMark(marks[i]);
                    this.ActiveTextAreaControl.TextArea.Refresh();
                    //触发断点移除事件
                    if (OnBreakpointRemoved != null)
                    {
                        OnBreakpointRemoved(this, new EventArgs());
                    }
                }
            }
        }

        public void RemoveBreakpointBookmark(BreakpointBookmark bpBookmark)
        {
            // A null argument is ignored and raises no event.
            if (null != bpBookmark)
            {
                Document.BookmarkManager.RemoveMark(bpBookmark);
                this.ActiveTextAreaControl.TextArea.Refresh();
                //触发断点移除事件
                if (OnBreakpointRemoved != null)
                {
                    OnBreakpointRemoved(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// 清除整个文件的断点
        /// </summary>
        public void ClearAllBreakpoints()
        {
            // Removes every BreakpointBookmark in the file through one predicate call, leaving
            // arrow, error and warning marks; unlike the single removals, no OnBreakpointRemoved
            // is raised.
            Predicate<Bookmark> match = delegate (Bookmark mark)
            {
                return mark as BreakpointBookmark != null;   
            };
            Document.BookmarkManager.RemoveMarks(match);
            this.ActiveTextAreaControl.TextArea.Refresh();
        }
        /// <summary>
        /// 得到所有断点
        /// </summary>
        /// <returns>断点所有行的数组</returns>
        public List<Int32> GetAllBreakpoints()
        {
            // Returns the line of each breakpoint in BookmarkManager order; a file with none
            // yields an empty list, not null.
            List<Int32> rtLines = new List<int>();

            ReadOnlyCollection<Bookmark> marks = Document.BookmarkManager.Marks;
            for (int i = 0; i < marks.Count; ++i)
            {
                if (null != marks[i] as BreakpointBookmark)
                {
                    rtLines.Add(marks[i].LineNumber);
                }
            }
            return rtLines;
        }



        #endregion
    }
}
