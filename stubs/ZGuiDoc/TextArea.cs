// Replaces the outside editor library ZGuiDoc: the text area (keyboard, mouse, caret, selection, clipboard, undo).
using System;
using System.Drawing;
using System.Windows.Forms;
using ZGuiDoc.Document;
using ZGuiDoc.Gui.CompletionWindow;

namespace ZGuiDoc
{
    public partial class TextArea : Control
    {
        readonly DefaultDocument doc;
        readonly AbstractMargin[] margins;
        internal readonly TextAreaControl Host;
        internal readonly TextEditorProperties Props;
        internal CodeCompletionWindow Completion;
        internal bool InKeyPress;
        int desiredColumn = -1;
        bool dragging;

        internal TextArea(TextAreaControl host, DefaultDocument doc, TextEditorProperties props)
        {
            Host = host;
            this.doc = doc;
            Props = props;
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer
                | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
            BackColor = SystemColors.Window;
            ForeColor = SystemColors.WindowText;
            Cursor = Cursors.IBeam;
            Caret = new Caret(this);
            SelectionManager = new SelectionManager(this);
            ClipboardHandler = new ClipboardHandler(this);
            TextView = new TextView(this, doc);
            IconBarMargin = new IconBarMargin(this);
            margins = new AbstractMargin[] { IconBarMargin, new GutterMargin(this), new FoldMargin(this) };
            doc.DocumentChanged += (s, e) =>
            {
                SelectionManager.ClearSelection();
                Caret.Clamp();
                TextView.ResetCaches();
                LayoutAll();
            };
            doc.BookmarkManager.Changed += (s, e) => Invalidate();
            doc.FoldingManager.FoldingsChanged += (s, e) =>
            {
                FoldingManager f = doc.FoldingManager;
                int shown = f.LineAt(f.RowOf(Caret.Line));
                if (shown != Caret.Line)
                {
                    Caret.Position = new TextLocation(doc.LineText(shown).Length, shown);
                }
                LayoutAll();
            };
            InitToolTip();
            OptionsChanged();
        }

        public Caret Caret { get; }
        public SelectionManager SelectionManager { get; }
        public ClipboardHandler ClipboardHandler { get; }
        public TextView TextView { get; }
        public IconBarMargin IconBarMargin { get; }
        public IDocument Document => doc;

        public void Refresh(AbstractMargin margin)
        {
            Invalidate(margin.DrawingPosition);
            Update();
        }

        /// <summary>
        /// Replaces the selection (or inserts at the caret) and puts the caret after the text.
        /// </summary>
        public void InsertString(string text)
        {
            if (!Props.ReadOnly)
            {
                ReplaceSelection(text);
            }
        }

        internal void ReplaceSelection(string text)
        {
            SelectionManager s = SelectionManager;
            int a = s.HasSomethingSelected ? doc.PositionToOffset(s.SelectionStart) : Caret.Offset;
            Edit(a, s.HasSomethingSelected ? doc.PositionToOffset(s.SelectionEnd) - a : 0, text);
        }

        void Edit(int offset, int length, string text)
        {
            int end = doc.Edit(offset, length, text);
            Caret.Position = doc.OffsetToPosition(end);
        }

        void RemoveTo(TextLocation q)
        {
            int a = doc.PositionToOffset(q), b = Caret.Offset;
            if (a != b)
            {
                Edit(Math.Min(a, b), Math.Abs(a - b), "");
            }
        }

        internal void Undo(bool redo)
        {
            int offset = Props.ReadOnly ? -1 : doc.Undo(redo);
            if (offset >= 0)
            {
                Caret.Position = doc.OffsetToPosition(offset);
            }
        }

        internal TextLocation Clamp(TextLocation p)
        {
            int line = Math.Max(0, Math.Min(p.Line, doc.TotalNumberOfLines - 1));
            return new TextLocation(Math.Max(0, Math.Min(p.Column, doc.LineText(line).Length)), line);
        }

        TextLocation LineEnd(int line)
        {
            return new TextLocation(doc.LineText(line).Length, line);
        }

        internal void CaretMoved()
        {
            desiredColumn = -1;
            doc.FoldingManager.Reveal(Caret.Line);
            TextView.ScrollToCaret();
            Invalidate();
        }

        internal void OptionsChanged()
        {
            TextView.Measure();
            TextView.ResetCaches();
            LayoutAll();
        }

        internal void LayoutAll()
        {
            int top = Props.ShowHRuler ? TextView.RulerHeight : 0, x = 0, h = Math.Max(0, Height - top);
            foreach (AbstractMargin m in margins)
            {
                m.DrawingPosition = new Rectangle(x, top, m.Width, h);
                x += m.Width;
            }
            TextView.DrawingPosition = new Rectangle(x, top, Math.Max(0, Width - x), h);
            TextView.FirstRow = TextView.FirstRow;
            TextView.HOffset = TextView.HOffset;
            Host.UpdateScrollBars();
            Invalidate();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            LayoutAll();
        }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            OptionsChanged();
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            Invalidate();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(BackColor);
            TextView.Paint(g);
            foreach (AbstractMargin m in margins)
            {
                if (m.Width > 0)
                {
                    g.SetClip(m.DrawingPosition);
                    m.Paint(g);
                }
            }
            g.ResetClip();
            if (Props.ShowHRuler)
            {
                TextView.PaintRuler(g);
            }
        }

        protected override bool IsInputKey(Keys keyData)
        {
            Keys k = keyData & Keys.KeyCode;
            return (k >= Keys.PageUp && k <= Keys.Down) || k == Keys.Enter || (k == Keys.Tab && (keyData & Keys.Control) == 0)
                || (k == Keys.Escape && Completion != null) || base.IsInputKey(keyData);
        }

        /// <summary>
        /// Every character is typed into the text; none reaches the form's mnemonics (a plain letter would open a menu).
        /// </summary>
        protected override bool IsInputChar(char charCode)
        {
            return true;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            HideToolTip();
            if (!e.Handled)
            {
                e.Handled = (Completion != null && Completion.ProcessKeyDown(e.KeyData)) || ExecuteKey(e.KeyData);
                Completion?.Sync(false);
            }
        }

        /// <summary>
        /// The KeyPress event is raised before the character is inserted; a handler may set Handled to stop it.
        /// </summary>
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            CodeCompletionWindow before = Completion;
            InKeyPress = true;
            try
            {
                base.OnKeyPress(e);
            }
            finally
            {
                InKeyPress = false;
            }
            bool inserted = false;
            if (!e.Handled && e.KeyChar >= ' ' && e.KeyChar != '\x7f' && !Props.ReadOnly
                && (ModifierKeys & (Keys.Control | Keys.Alt)) != Keys.Control)
            {
                if (before == null || before != Completion || !before.ProcessChar(e.KeyChar))
                {
                    ReplaceSelection(e.KeyChar.ToString());
                    inserted = true;
                }
                e.Handled = true;
            }
            Completion?.Sync(inserted);
        }

        bool ExecuteKey(Keys k)
        {
            bool shift = (k & Keys.Shift) != 0, ctrl = (k & Keys.Control) != 0, edit = !Props.ReadOnly;
            TextLocation p = Caret.Position;
            FoldingManager f = doc.FoldingManager;
            int prev = f.LineAt(f.RowOf(p.Line) - 1), next = f.LineAt(f.RowOf(p.Line) + 1), last = doc.TotalNumberOfLines - 1;
            string t = doc.LineText(p.Line);
            Keys code = k & Keys.KeyCode;
            if ((k & Keys.Alt) != 0)
            {
                return false;
            }
            switch (code)
            {
                case Keys.Left:
                    MoveTo(ctrl ? WordEdge(p, -1) : p.Column > 0 ? new TextLocation(p.Column - 1, p.Line) : prev >= 0 ? LineEnd(prev) : p, shift);
                    break;
                case Keys.Right:
                    MoveTo(ctrl ? WordEdge(p, 1) : p.Column < t.Length ? new TextLocation(p.Column + 1, p.Line) : next <= last ? new TextLocation(0, next) : p, shift);
                    break;
                case Keys.Up:
                case Keys.Down:
                case Keys.PageUp:
                case Keys.PageDown:
                    int n = code == Keys.Up ? -1 : code == Keys.Down ? 1 : code == Keys.PageUp ? -TextView.VisibleLineCount : TextView.VisibleLineCount;
                    if (ctrl || code == Keys.PageUp || code == Keys.PageDown)
                    {
                        TextView.FirstRow += n;
                    }
                    if (!ctrl)
                    {
                        MoveVertical(n, shift);
                    }
                    break;
                case Keys.Home:
                    int indent = t.Length - t.TrimStart().Length;
                    MoveTo(ctrl ? new TextLocation(0, 0) : new TextLocation(p.Column == indent ? 0 : indent, p.Line), shift);
                    break;
                case Keys.End:
                    MoveTo(LineEnd(ctrl ? last : p.Line), shift);
                    break;
                case Keys.Back when edit && SelectionManager.HasSomethingSelected:
                    ReplaceSelection("");
                    break;
                case Keys.Back when edit:
                    RemoveTo(ctrl ? WordEdge(p, -1) : p.Column > 0 ? new TextLocation(p.Column - 1, p.Line) : p.Line > 0 ? LineEnd(p.Line - 1) : p);
                    break;
                case Keys.Delete when shift:
                case Keys.X when ctrl:
                    ClipboardHandler.Cut(this, EventArgs.Empty);
                    break;
                case Keys.Delete when edit:
                    DeleteForward(ctrl);
                    break;
                case Keys.Insert when ctrl:
                case Keys.C when ctrl:
                    ClipboardHandler.Copy(this, EventArgs.Empty);
                    break;
                case Keys.Insert when shift:
                case Keys.V when ctrl:
                    ClipboardHandler.Paste(this, EventArgs.Empty);
                    break;
                case Keys.A when ctrl:
                    ClipboardHandler.SelectAll(this, EventArgs.Empty);
                    break;
                case Keys.Z when ctrl:
                case Keys.Y when ctrl:
                    Undo(code == Keys.Y || shift);
                    break;
                case Keys.Enter when edit:
                    NewLine();
                    break;
                case Keys.Tab when edit:
                    Tab(shift);
                    break;
                default:
                    return false;
            }
            return true;
        }

        internal void MoveTo(TextLocation to, bool extend)
        {
            SelectionManager s = SelectionManager;
            if (extend)
            {
                if (!s.HasSomethingSelected)
                {
                    s.Anchor = Caret.Position;
                }
                s.Set(s.Anchor, to);
            }
            else
            {
                s.ClearSelection();
            }
            Caret.Position = to;
        }

        void MoveVertical(int n, bool extend)
        {
            TextLocation p = Caret.Position;
            FoldingManager f = doc.FoldingManager;
            int keep = desiredColumn >= 0 ? desiredColumn : TextView.VisualColumn(doc.LineText(p.Line), p.Column);
            int line = f.LineAt(Math.Max(0, Math.Min(f.RowOf(p.Line) + n, f.RowCount - 1)));
            MoveTo(new TextLocation(TextView.ColumnAt(doc.LineText(line), keep), line), extend);
            desiredColumn = keep;
        }

        static bool IsWord(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_';
        }

        TextLocation WordEdge(TextLocation p, int dir)
        {
            string t = doc.LineText(p.Line);
            int c = p.Column;
            if (dir < 0 && c == 0)
            {
                return p.Line > 0 ? LineEnd(p.Line - 1) : p;
            }
            if (dir > 0 && c >= t.Length)
            {
                return p.Line < doc.TotalNumberOfLines - 1 ? new TextLocation(0, p.Line + 1) : p;
            }
            if (dir < 0)
            {
                while (c > 0 && char.IsWhiteSpace(t[c - 1]))
                {
                    c--;
                }
                bool w = c > 0 && IsWord(t[c - 1]);
                while (c > 0 && !char.IsWhiteSpace(t[c - 1]) && IsWord(t[c - 1]) == w)
                {
                    c--;
                }
            }
            else
            {
                bool w = IsWord(t[c]);
                while (c < t.Length && !char.IsWhiteSpace(t[c]) && IsWord(t[c]) == w)
                {
                    c++;
                }
                while (c < t.Length && char.IsWhiteSpace(t[c]))
                {
                    c++;
                }
            }
            return new TextLocation(c, p.Line);
        }

        internal void DeleteForward(bool word)
        {
            TextLocation p = Caret.Position;
            if (SelectionManager.HasSomethingSelected)
            {
                ReplaceSelection("");
            }
            else if (word || p.Column < doc.LineText(p.Line).Length)
            {
                RemoveTo(word ? WordEdge(p, 1) : new TextLocation(p.Column + 1, p.Line));
            }
            else if (p.Line < doc.TotalNumberOfLines - 1)
            {
                int a = Caret.Offset;
                Edit(a, doc.GetLineSegment(p.Line + 1).Offset - a, "");
            }
        }

        /// <summary>
        /// Enter: keeps the indentation of the line (Smart); Smart indents once more after an opening brace.
        /// </summary>
        void NewLine()
        {
            string t = doc.LineText(Caret.Line), indent = "";
            if (Props.IndentStyle != IndentStyle.None)
            {
                int n = 0;
                while (n < t.Length && n < Caret.Column && (t[n] == ' ' || t[n] == '\t'))
                {
                    n++;
                }
                indent = t.Substring(0, n);
                if (Props.IndentStyle == IndentStyle.Smart && t.Substring(0, Math.Min(Caret.Column, t.Length)).TrimEnd().EndsWith("{"))
                {
                    indent += "\t";
                }
            }
            ReplaceSelection(doc.NewLine + indent);
        }

        /// <summary>
        /// Tab inserts a tab; with several lines selected (or with Shift) it indents (outdents) the lines.
        /// </summary>
        void Tab(bool outdent)
        {
            SelectionManager s = SelectionManager;
            bool has = s.HasSomethingSelected;
            if (!outdent && !(has && s.SelectionStart.Line != s.SelectionEnd.Line))
            {
                ReplaceSelection("\t");
                return;
            }
            int l0 = has ? s.SelectionStart.Line : Caret.Line, l1 = has ? s.SelectionEnd.Line : Caret.Line;
            if (has && l1 > l0 && s.SelectionEnd.Column == 0)
            {
                l1--;
            }
            string[] parts = new string[l1 - l0 + 1];
            for (int l = l0; l <= l1; l++)
            {
                string t = doc.LineText(l);
                int n = t.StartsWith("\t") ? 1 : 0;
                while (outdent && n < t.Length && n < Props.TabIndent && t[0] == ' ' && t[n] == ' ')
                {
                    n++;
                }
                parts[l - l0] = outdent ? t.Substring(n) : "\t" + t;
            }
            int a = doc.GetLineSegment(l0).Offset, oldLength = doc.LineText(Caret.Line).Length;
            LineSegment end = doc.GetLineSegment(l1);
            doc.Edit(a, end.Offset + end.Length - a, string.Join(doc.NewLine, parts));
            if (has)
            {
                SelectionManager.SetSelection(new TextLocation(0, l0), LineEnd(l1));
            }
            else
            {
                Caret.Position = new TextLocation(Caret.Column + doc.LineText(Caret.Line).Length - oldLength, Caret.Line);
            }
        }

        void SelectWord(TextLocation p)
        {
            string t = doc.LineText(p.Line);
            int a = p.Column, b = p.Column;
            while (a > 0 && IsWord(t[a - 1]))
            {
                a--;
            }
            while (b < t.Length && IsWord(t[b]))
            {
                b++;
            }
            SelectionManager.SetSelection(new TextLocation(a, p.Line), new TextLocation(b, p.Line));
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            HideToolTip();
            Completion?.Close();
            foreach (AbstractMargin m in margins)
            {
                if (m.Width > 0 && m.DrawingPosition.Contains(e.Location))
                {
                    m.HandleMouseDown(e);
                    return;
                }
            }
            if (!TextView.DrawingPosition.Contains(e.Location))
            {
                return;
            }
            TextLocation p = TextView.PositionAt(e.X, e.Y);
            if (e.Button == MouseButtons.Left && e.Clicks >= 2)
            {
                SelectWord(p);
            }
            else if (e.Button == MouseButtons.Left)
            {
                MoveTo(p, (ModifierKeys & Keys.Shift) != 0);
                dragging = true;
            }
            else if (!SelectionManager.HasSomethingSelected)
            {
                MoveTo(p, false);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Cursor c = dragging || TextView.DrawingPosition.Contains(e.Location) ? Cursors.IBeam : Cursors.Arrow;
            if (Cursor != c)
            {
                Cursor = c;
            }
            if (dragging && e.Button == MouseButtons.Left)
            {
                if (e.Y < TextView.DrawingPosition.Top)
                {
                    TextView.FirstRow--;
                }
                else if (e.Y > TextView.DrawingPosition.Bottom)
                {
                    TextView.FirstRow++;
                }
                MoveTo(TextView.PositionAt(e.X, e.Y), true);
            }
            else
            {
                HoverMove(e.Location);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            dragging = false;
        }

        /// <summary>
        /// The wheel scrolls three lines a notch; with Ctrl (and MouseWheelTextZoom) it changes the font size.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            HideToolTip();
            Completion?.Close();
            int dir = Math.Sign(e.Delta);
            Control owner = Host.Parent ?? this;
            if ((ModifierKeys & Keys.Control) != 0 && Props.MouseWheelTextZoom)
            {
                Font f = owner.Font;
                owner.Font = new Font(f.FontFamily, Math.Max(6f, Math.Min(48f, f.Size + dir)), f.Style);
            }
            else
            {
                TextView.FirstRow -= dir * Math.Max(1, Math.Abs(e.Delta) / 120) * 3;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                hoverTimer.Dispose();
                toolTip.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    public class Caret
    {
        readonly TextArea area;
        TextLocation pos;

        internal Caret(TextArea area)
        {
            this.area = area;
        }

        public event EventHandler PositionChanged;
        public int Line => pos.Line;
        public int Column => pos.Column;
        public int Offset => area.Document.PositionToOffset(pos);

        /// <summary>
        /// Setting it moves the caret (kept inside the document), unfolds its line and scrolls it into view.
        /// </summary>
        public TextLocation Position
        {
            get { return pos; }
            set
            {
                TextLocation old = pos;
                pos = area.Clamp(value);
                area.CaretMoved();
                if (TextLocation.Compare(old, pos) != 0)
                {
                    PositionChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        internal void Clamp()
        {
            pos = area.Clamp(pos);
        }
    }

    public class SelectionManager
    {
        readonly TextArea area;
        internal TextLocation Anchor;

        internal SelectionManager(TextArea area)
        {
            this.area = area;
        }

        public bool HasSomethingSelected { get; private set; }
        public TextLocation SelectionStart { get; private set; }
        public TextLocation SelectionEnd { get; private set; }

        public string SelectedText
        {
            get
            {
                if (!HasSomethingSelected)
                {
                    return "";
                }
                int a = area.Document.PositionToOffset(SelectionStart);
                return area.Document.GetText(a, area.Document.PositionToOffset(SelectionEnd) - a);
            }
        }

        /// <summary>
        /// Selects from start to end and puts the caret at end.
        /// </summary>
        public void SetSelection(TextLocation start, TextLocation end)
        {
            Set(start, end);
            Anchor = area.Clamp(start);
            area.Caret.Position = end;
        }

        internal void Set(TextLocation a, TextLocation b)
        {
            a = area.Clamp(a);
            b = area.Clamp(b);
            bool swap = TextLocation.Compare(a, b) > 0;
            SelectionStart = swap ? b : a;
            SelectionEnd = swap ? a : b;
            HasSomethingSelected = TextLocation.Compare(a, b) != 0;
            area.Invalidate();
        }

        public void ClearSelection()
        {
            if (HasSomethingSelected)
            {
                HasSomethingSelected = false;
                area.Invalidate();
            }
        }
    }

    public class ClipboardHandler
    {
        static string ownClipboard;
        readonly TextArea area;

        internal ClipboardHandler(TextArea area)
        {
            this.area = area;
        }

        public void Cut(object sender, EventArgs e)
        {
            if (area.SelectionManager.HasSomethingSelected && !area.Props.ReadOnly)
            {
                Copy(sender, e);
                area.ReplaceSelection("");
            }
        }

        /// <summary>
        /// Puts the selection on the system clipboard (and keeps it here for when that clipboard cannot be reached).
        /// </summary>
        public void Copy(object sender, EventArgs e)
        {
            string text = area.SelectionManager.SelectedText;
            if (text.Length > 0)
            {
                ownClipboard = text;
                try
                {
                    Clipboard.SetText(text);
                }
                catch (Exception)
                {
                }
            }
        }

        public void Paste(object sender, EventArgs e)
        {
            string text;
            try
            {
                text = Clipboard.ContainsText() ? Clipboard.GetText() : null;
            }
            catch (Exception)
            {
                text = ownClipboard;
            }
            if (!area.Props.ReadOnly && !string.IsNullOrEmpty(text))
            {
                area.ReplaceSelection(text);
            }
        }

        public void Delete(object sender, EventArgs e)
        {
            if (!area.Props.ReadOnly)
            {
                area.DeleteForward(false);
            }
        }

        public void SelectAll(object sender, EventArgs e)
        {
            IDocument d = area.Document;
            int last = d.TotalNumberOfLines - 1;
            area.SelectionManager.SetSelection(new TextLocation(0, 0), new TextLocation(d.GetLineSegment(last).Length, last));
        }
    }
}
