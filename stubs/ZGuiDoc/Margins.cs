// Replaces the outside editor library ZGuiDoc: the painted parts of the text area (text view, icon bar, line numbers, fold margin) and bookmarks.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;
using ZGuiDoc.Document;

namespace ZGuiDoc
{
    public delegate void MarginMouseEventHandler(AbstractMargin sender, Point mousepos, MouseButtons mouseButtons);

    public abstract class AbstractMargin
    {
        protected AbstractMargin(TextArea textArea)
        {
            TextArea = textArea;
        }

        public TextArea TextArea { get; }

        /// <summary>
        /// Where the margin is drawn, in text-area coordinates.
        /// </summary>
        public Rectangle DrawingPosition { get; internal set; }
        public Size Size => DrawingPosition.Size;
        internal virtual int Width => 0;
        internal abstract void Paint(Graphics g);

        internal virtual void HandleMouseDown(MouseEventArgs e)
        {
        }

        internal int LineAtY(int y)
        {
            TextView tv = TextArea.TextView;
            return tv.GetLogicalPosition(0, y - tv.DrawingPosition.Top).Line;
        }

        /// <summary>
        /// Calls draw(line, top) for each document line shown.
        /// </summary>
        internal void ForEachRow(Action<int, int> draw)
        {
            TextView tv = TextArea.TextView;
            for (int i = 0; i <= tv.VisibleLineCount; i++)
            {
                int line = TextArea.Document.FoldingManager.LineAt(tv.FirstRow + i);
                if (line >= TextArea.Document.TotalNumberOfLines)
                {
                    break;
                }
                draw(line, tv.DrawingPosition.Top + i * tv.FontHeight);
            }
        }
    }

    public class TextView : AbstractMargin
    {
        internal const int Pad = 4, RulerHeight = 8;
        static readonly Brush CurrentLineBrush = new SolidBrush(Color.FromArgb(255, 255, 215));
        static readonly Brush SelectionBrush = new SolidBrush(Color.FromArgb(173, 214, 255));
        readonly DefaultDocument doc;
        readonly List<bool> blockState = new List<bool> { false };
        int firstRow, hOffset, maxColumns = -1;
        float charWidth = 8;

        internal TextView(TextArea area, DefaultDocument doc) : base(area)
        {
            this.doc = doc;
        }

        FoldingManager Folds => doc.FoldingManager;
        TextEditorProperties Props => TextArea.Props;
        public int FontHeight { get; private set; } = 16;
        public int FirstVisibleLine => Folds.LineAt(firstRow);
        public int VisibleLineCount => Math.Max(1, DrawingPosition.Height / FontHeight);
        internal int VisibleColumns => (int)((DrawingPosition.Width - Pad) / charWidth);
        internal int RowCount => Folds.RowCount;

        internal int FirstRow
        {
            get { return firstRow; }
            set
            {
                int v = Math.Max(0, Math.Min(value, RowCount - VisibleLineCount));
                if (v != firstRow)
                {
                    firstRow = v;
                    TextArea.Host.UpdateScrollBars();
                    TextArea.Invalidate();
                }
            }
        }

        internal int HOffset
        {
            get { return hOffset; }
            set
            {
                int v = Math.Max(0, Math.Min(value, MaxColumns + 2 - VisibleColumns));
                if (v != hOffset)
                {
                    hOffset = v;
                    TextArea.Host.UpdateScrollBars();
                    TextArea.Invalidate();
                }
            }
        }

        internal int MaxColumns
        {
            get
            {
                if (maxColumns < 0)
                {
                    for (int l = 0; l < doc.TotalNumberOfLines; l++)
                    {
                        maxColumns = Math.Max(maxColumns, VisualColumn(doc.LineText(l), int.MaxValue));
                    }
                }
                return maxColumns;
            }
        }

        internal void ResetCaches()
        {
            maxColumns = -1;
            blockState.RemoveRange(1, blockState.Count - 1);
        }

        internal void Measure()
        {
            Font f = TextArea.Font;
            using (Bitmap b = new Bitmap(1, 1))
            using (Graphics g = Graphics.FromImage(b))
            {
                charWidth = Math.Max(1f, g.MeasureString(new string('M', 40), f, int.MaxValue, StringFormat.GenericTypographic).Width / 40);
            }
            FontHeight = Math.Max(8, f.Height);
        }

        internal float CharWidth => charWidth;

        internal float X(int visualColumn)
        {
            return DrawingPosition.X + Pad + (visualColumn - hOffset) * charWidth;
        }

        int NextColumn(int v, char c)
        {
            return c == '\t' ? (v / Props.TabIndent + 1) * Props.TabIndent : v + 1;
        }

        /// <summary>
        /// Screen column of a text column (tabs expanded to TabIndent).
        /// </summary>
        internal int VisualColumn(string t, int column)
        {
            int v = 0;
            for (int i = 0; i < column && i < t.Length; i++)
            {
                v = NextColumn(v, t[i]);
            }
            return v;
        }

        internal int ColumnAt(string t, float visualColumn)
        {
            int v = 0, i = 0;
            for (; i < t.Length; i++)
            {
                int nv = NextColumn(v, t[i]);
                if ((v + nv) / 2f >= visualColumn)
                {
                    break;
                }
                v = nv;
            }
            return i;
        }

        /// <summary>
        /// x, y relative to DrawingPosition; rows below the text give lines past the end of the document.
        /// </summary>
        public TextLocation GetLogicalPosition(int x, int y)
        {
            int line = Folds.LineAt(firstRow + (int)Math.Floor((double)y / FontHeight));
            if (line < 0 || line >= doc.TotalNumberOfLines)
            {
                return new TextLocation(0, line);
            }
            return new TextLocation(ColumnAt(doc.LineText(line), (x - Pad) / charWidth + hOffset), line);
        }

        internal TextLocation PositionAt(int x, int y)
        {
            TextLocation p = GetLogicalPosition(x - DrawingPosition.X, y - DrawingPosition.Y);
            return p.Line < 0 ? new TextLocation(0, 0) : TextArea.Clamp(p.Line >= doc.TotalNumberOfLines ? new TextLocation(int.MaxValue, p.Line) : p);
        }

        /// <summary>
        /// Bottom-left corner of the character at p, in text-area coordinates.
        /// </summary>
        internal Point PointOf(TextLocation p)
        {
            return new Point((int)X(VisualColumn(doc.LineText(p.Line), p.Column)),
                DrawingPosition.Y + (Folds.RowOf(p.Line) - firstRow + 1) * FontHeight);
        }

        internal void ScrollToLine(int line)
        {
            int r = Folds.RowOf(Math.Max(0, Math.Min(line, doc.TotalNumberOfLines - 1)));
            if (r < firstRow)
            {
                FirstRow = r;
            }
            else if (r >= firstRow + VisibleLineCount)
            {
                FirstRow = r - VisibleLineCount + 1;
            }
        }

        internal void ScrollToCaret()
        {
            Caret c = TextArea.Caret;
            ScrollToLine(c.Line);
            int v = VisualColumn(doc.LineText(c.Line), c.Column);
            if (v < hOffset)
            {
                HOffset = v - VisibleColumns / 4;
            }
            else if (VisibleColumns > 2 && v > hOffset + VisibleColumns - 2)
            {
                HOffset = v - VisibleColumns + 2;
            }
        }

        bool BlockStateAt(int line)
        {
            while (blockState.Count <= line)
            {
                bool s = blockState[blockState.Count - 1];
                Props.Highlighter.Colors(doc.LineText(blockState.Count - 1), ref s);
                blockState.Add(s);
            }
            return blockState[line];
        }

        /// <summary>
        /// The bracket next to the caret (per BracketMatchingStyle) and its partner, or nothing.
        /// </summary>
        List<TextLocation> Brackets(TextLocation p)
        {
            const string pairs = "([{)]}";
            List<TextLocation> res = new List<TextLocation>();
            string t = doc.LineText(p.Line);
            int col = Props.BracketMatchingStyle == BracketMatchingStyle.After ? p.Column - 1 : p.Column;
            int k = col >= 0 && col < t.Length ? pairs.IndexOf(t[col]) : -1;
            if (k < 0)
            {
                return res;
            }
            char c = t[col], o = pairs[(k + 3) % 6];
            int dir = k < 3 ? 1 : -1, depth = 0;
            for (int line = p.Line, i = col; line >= 0 && line < doc.TotalNumberOfLines && Math.Abs(line - p.Line) < 2000; line += dir, i = -1)
            {
                string s = doc.LineText(line);
                for (i = i < 0 ? (dir > 0 ? 0 : s.Length - 1) : i; i >= 0 && i < s.Length; i += dir)
                {
                    if (s[i] == c)
                    {
                        depth++;
                    }
                    else if (s[i] == o && --depth == 0)
                    {
                        res.Add(new TextLocation(col, p.Line));
                        res.Add(new TextLocation(i, line));
                        return res;
                    }
                }
            }
            return res;
        }

        internal override void Paint(Graphics g)
        {
            Rectangle r = DrawingPosition;
            g.SetClip(r);
            TextLocation caret = TextArea.Caret.Position;
            SelectionManager sel = TextArea.SelectionManager;
            List<TextLocation> brackets = Props.ShowMatchingBracket ? Brackets(caret) : new List<TextLocation>();
            Highlighter h = Props.Highlighter;
            Font font = TextArea.Font;
            StringFormat sf = StringFormat.GenericTypographic;
            using (Brush fore = new SolidBrush(TextArea.ForeColor))
            {
                ForEachRow((line, y) =>
                {
                    string t = doc.LineText(line);
                    int[] v = new int[t.Length + 1];
                    for (int i = 0; i < t.Length; i++)
                    {
                        v[i + 1] = NextColumn(v[i], t[i]);
                    }
                    if (Props.LineViewerStyle == LineViewerStyle.FullRow && line == caret.Line)
                    {
                        g.FillRectangle(CurrentLineBrush, r.X, y, r.Width, FontHeight);
                    }
                    if (sel.HasSomethingSelected && line >= sel.SelectionStart.Line && line <= sel.SelectionEnd.Line)
                    {
                        int c0 = line == sel.SelectionStart.Line ? v[Math.Min(sel.SelectionStart.Column, t.Length)] : 0;
                        int c1 = line == sel.SelectionEnd.Line ? v[Math.Min(sel.SelectionEnd.Column, t.Length)] : v[t.Length] + 1;
                        g.FillRectangle(SelectionBrush, X(c0), y, (c1 - c0) * charWidth, FontHeight);
                    }
                    foreach (TextLocation b in brackets)
                    {
                        if (b.Line == line)
                        {
                            g.DrawRectangle(Pens.Gray, X(v[b.Column]), y, charWidth, FontHeight - 1);
                        }
                    }
                    bool inBlock = h != null && BlockStateAt(line);
                    Color[] colors = h?.Colors(t, ref inBlock);
                    for (int i = 0; i < t.Length;)
                    {
                        if (char.IsWhiteSpace(t[i]))
                        {
                            i++;
                            continue;
                        }
                        Color c = colors == null ? Color.Empty : colors[i];
                        int j = i;
                        while (j < t.Length && !char.IsWhiteSpace(t[j]) && (colors == null || colors[j] == c))
                        {
                            j++;
                        }
                        if (X(v[j]) >= r.Left && X(v[i]) <= r.Right)
                        {
                            using (Brush cb = c.IsEmpty ? null : new SolidBrush(c))
                            {
                                g.DrawString(t.Substring(i, j - i), font, cb ?? fore, X(v[i]), y, sf);
                            }
                        }
                        i = j;
                    }
                    FoldMarker folded = Folds.Markers.Find(m => m.IsFolded && m.StartLine == line);
                    if (folded != null)
                    {
                        float x = X(v[t.Length] + 1);
                        g.DrawRectangle(Pens.Gray, x, y, folded.FoldText.Length * charWidth + 2, FontHeight - 1);
                        g.DrawString(folded.FoldText, font, Brushes.Gray, x + 1, y, sf);
                    }
                    if (line == caret.Line && TextArea.Focused)
                    {
                        g.FillRectangle(fore, X(v[Math.Min(caret.Column, t.Length)]), y, 2, FontHeight);
                    }
                });
            }
            if (Props.ShowVRuler)
            {
                float x = X(Props.VRulerColumn);
                g.DrawLine(Pens.LightGray, x, r.Top, x, r.Bottom);
            }
            g.ResetClip();
        }

        internal void PaintRuler(Graphics g)
        {
            g.FillRectangle(SystemBrushes.Control, 0, 0, TextArea.Width, RulerHeight);
            for (int c = hOffset; X(c) < TextArea.Width; c++)
            {
                float x = X(c);
                g.DrawLine(Pens.Gray, x, c % 10 == 0 ? 0 : c % 5 == 0 ? RulerHeight / 2 : RulerHeight - 2, x, RulerHeight);
            }
        }
    }

    /// <summary>
    /// The bar left of the line numbers where the document's bookmarks draw themselves.
    /// </summary>
    public class IconBarMargin : AbstractMargin
    {
        internal IconBarMargin(TextArea textArea) : base(textArea)
        {
        }

        /// <summary>
        /// Raised on a click no bookmark took; mousepos is in text-area coordinates.
        /// </summary>
        public event MarginMouseEventHandler MouseDown;

        internal override int Width => TextArea.Props.IsIconBarVisible ? Math.Max(18, TextArea.TextView.FontHeight + 2) : 0;

        internal override void Paint(Graphics g)
        {
            Rectangle r = DrawingPosition;
            g.FillRectangle(SystemBrushes.Control, r);
            g.DrawLine(SystemPens.ControlDark, r.Right - 1, r.Top, r.Right - 1, r.Bottom);
            ReadOnlyCollection<Bookmark> marks = TextArea.Document.BookmarkManager.Marks;
            ForEachRow((line, y) =>
            {
                foreach (Bookmark m in marks)
                {
                    if (m.LineNumber == line)
                    {
                        m.Draw(this, g, new Point(r.X, y));
                    }
                }
            });
        }

        /// <summary>
        /// The yellow run arrow in the line whose top is y.
        /// </summary>
        public void DrawArrow(Graphics g, int y)
        {
            int h = TextArea.TextView.FontHeight, x = DrawingPosition.X + 2, w = DrawingPosition.Width - 4, m = y + h / 2, q = Math.Max(2, h / 5);
            Point[] p =
            {
                new Point(x, m - q), new Point(x + w / 2, m - q), new Point(x + w / 2, y + 2), new Point(x + w, m),
                new Point(x + w / 2, y + h - 2), new Point(x + w / 2, m + q), new Point(x, m + q)
            };
            g.FillPolygon(Brushes.Yellow, p);
            g.DrawPolygon(Pens.Black, p);
        }

        internal override void HandleMouseDown(MouseEventArgs e)
        {
            int line = LineAtY(e.Y);
            foreach (Bookmark m in TextArea.Document.BookmarkManager.Marks)
            {
                if (m.LineNumber == line && m.Click(TextArea, e))
                {
                    TextArea.Invalidate();
                    return;
                }
            }
            MouseDown?.Invoke(this, e.Location, e.Button);
        }
    }

    internal class GutterMargin : AbstractMargin
    {
        internal GutterMargin(TextArea textArea) : base(textArea)
        {
        }

        internal override int Width => TextArea.Props.ShowLineNumbers
            ? (int)(Math.Max(3, TextArea.Document.TotalNumberOfLines.ToString().Length) * TextArea.TextView.CharWidth) + 8 : 0;

        internal override void Paint(Graphics g)
        {
            Rectangle r = DrawingPosition;
            int caretLine = TextArea.Caret.Line;
            float cw = TextArea.TextView.CharWidth;
            g.DrawLine(Pens.LightGray, r.Right - 1, r.Top, r.Right - 1, r.Bottom);
            ForEachRow((line, y) =>
            {
                string n = (line + 1).ToString();
                g.DrawString(n, TextArea.Font, line == caretLine ? Brushes.Black : Brushes.Teal, r.Right - 4 - n.Length * cw, y, StringFormat.GenericTypographic);
            });
        }
    }

    /// <summary>
    /// Narrow bar with a +/- box at the first line of each fold marker; a click folds or unfolds it.
    /// </summary>
    internal class FoldMargin : AbstractMargin
    {
        internal FoldMargin(TextArea textArea) : base(textArea)
        {
        }

        internal override int Width => TextArea.Props.EnableFolding ? Math.Max(11, TextArea.TextView.FontHeight * 2 / 3) : 0;

        internal override void Paint(Graphics g)
        {
            Rectangle r = DrawingPosition;
            List<FoldMarker> markers = TextArea.Document.FoldingManager.Markers;
            int fh = TextArea.TextView.FontHeight, mx = r.X + r.Width / 2, s = Math.Min(r.Width - 2, fh - 4) / 2;
            ForEachRow((line, y) =>
            {
                FoldMarker start = markers.Find(m => m.StartLine == line);
                bool inside = markers.Exists(m => !m.IsFolded && m.StartLine < line && line <= m.EndLine);
                bool end = markers.Exists(m => !m.IsFolded && m.EndLine == line);
                int my = y + fh / 2;
                if (inside)
                {
                    g.DrawLine(Pens.Gray, mx, y, mx, end && start == null ? my : y + fh);
                }
                if (end)
                {
                    g.DrawLine(Pens.Gray, mx, my, r.Right - 1, my);
                }
                if (start != null)
                {
                    if (!start.IsFolded)
                    {
                        g.DrawLine(Pens.Gray, mx, my, mx, y + fh);
                    }
                    g.FillRectangle(Brushes.White, mx - s, my - s, 2 * s, 2 * s);
                    g.DrawRectangle(Pens.Gray, mx - s, my - s, 2 * s, 2 * s);
                    g.DrawLine(Pens.Black, mx - s + 2, my, mx + s - 2, my);
                    if (start.IsFolded)
                    {
                        g.DrawLine(Pens.Black, mx, my - s + 2, mx, my + s - 2);
                    }
                }
            });
        }

        internal override void HandleMouseDown(MouseEventArgs e)
        {
            TextArea.Document.FoldingManager.Toggle(LineAtY(e.Y));
        }
    }
}

namespace ZGuiDoc.Document
{
    /// <summary>
    /// A mark on a whole line, drawn in the icon bar; it moves with its line when lines are inserted or removed above it.
    /// </summary>
    public class Bookmark
    {
        public Bookmark(IDocument document, TextLocation location) : this(document, location, true)
        {
        }

        public Bookmark(IDocument document, TextLocation location, bool isEnabled)
        {
            Document = document;
            LineNumber = location.Line;
            IsEnabled = isEnabled;
        }

        public IDocument Document { get; }
        public int LineNumber { get; internal set; }
        public bool IsEnabled { get; }

        /// <summary>
        /// A left click removes the mark; returns whether the click was taken.
        /// </summary>
        public virtual bool Click(Control parent, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
            {
                return false;
            }
            Document.BookmarkManager.RemoveMark(this);
            return true;
        }

        /// <summary>
        /// A round mark centred in the icon bar cell whose top-left corner is p.
        /// </summary>
        public virtual void Draw(IconBarMargin margin, Graphics g, Point p)
        {
            int fh = margin.TextArea.TextView.FontHeight, d = Math.Max(4, Math.Min(margin.Size.Width, fh) - 4);
            Rectangle r = new Rectangle(p.X + (margin.Size.Width - d) / 2, p.Y + (fh - d) / 2, d, d);
            using (Brush b = new SolidBrush(IsEnabled ? Color.SteelBlue : Color.LightGray))
            {
                g.FillEllipse(b, r);
            }
            g.DrawEllipse(Pens.DimGray, r);
        }
    }
}
