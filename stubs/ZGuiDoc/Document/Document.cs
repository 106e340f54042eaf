// Replaces the outside editor library ZGuiDoc: the display-free document model (lines, offsets, undo, bookmarks, folding, keyword rules).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Text;

namespace ZGuiDoc.Document
{
    public enum LineViewerStyle { None, FullRow }

    public enum IndentStyle { None, Smart }

    public enum BracketMatchingStyle { Before, After }

    public enum FoldType { TypeBody }

    public struct TextLocation
    {
        public TextLocation(int column, int line) : this()
        {
            Column = column;
            Line = line;
        }

        public int Line { get; set; }
        public int Column { get; set; }
        public int Y => Line;

        internal static int Compare(TextLocation a, TextLocation b)
        {
            return a.Line != b.Line ? a.Line.CompareTo(b.Line) : a.Column.CompareTo(b.Column);
        }
    }

    public class LineSegment
    {
        internal LineSegment(int offset, int length)
        {
            Offset = offset;
            Length = length;
        }

        public int Offset { get; }
        public int Length { get; }
    }

    public interface IDocument
    {
        int TotalNumberOfLines { get; }
        string TextContent { get; set; }
        LineSegment GetLineSegment(int line);
        int GetLineNumberForOffset(int offset);
        string GetText(int offset, int length);
        string GetText(LineSegment segment);
        TextLocation OffsetToPosition(int offset);
        int PositionToOffset(TextLocation position);
        void Insert(int offset, string text);
        void Remove(int offset, int length);
        void Replace(int offset, int length, string text);
        BookmarkManager BookmarkManager { get; }
        FoldingManager FoldingManager { get; }
        event EventHandler DocumentChanged;
    }

    /// <summary>
    /// Lines kept as strings; one line delimiter for the whole document (taken from the text set last).
    /// </summary>
    internal class DefaultDocument : IDocument
    {
        class UndoStep
        {
            public int Offset;
            public string Removed, Inserted;
        }

        readonly List<string> lines = new List<string> { "" };
        readonly List<UndoStep> undo = new List<UndoStep>(), redo = new List<UndoStep>();
        UndoStep mergeTarget;
        int[] starts;

        public DefaultDocument()
        {
            BookmarkManager = new BookmarkManager();
            FoldingManager = new FoldingManager(this);
        }

        public BookmarkManager BookmarkManager { get; }
        public FoldingManager FoldingManager { get; }
        public event EventHandler DocumentChanged;
        internal string NewLine { get; private set; } = Environment.NewLine;
        public int TotalNumberOfLines => lines.Count;
        int TextLength => Starts()[lines.Count - 1] + lines[lines.Count - 1].Length;

        internal string LineText(int line)
        {
            return lines[line];
        }

        public string TextContent
        {
            get { return string.Join(NewLine, lines); }
            set
            {
                value = value ?? "";
                int i = value.IndexOfAny(new[] { '\r', '\n' });
                if (i >= 0)
                {
                    NewLine = value[i] == '\r' && i + 1 < value.Length && value[i + 1] == '\n' ? "\r\n" : value[i].ToString();
                }
                lines.Clear();
                lines.AddRange(Split(value));
                starts = null;
                undo.Clear();
                redo.Clear();
                mergeTarget = null;
                BookmarkManager.MoveLines(l => Math.Min(l, lines.Count - 1));
                FoldingManager.Clear();
                OnChanged();
            }
        }

        static string[] Split(string s)
        {
            return s.Replace("\r\n", "\n").Split('\r', '\n');
        }

        int[] Starts()
        {
            if (starts == null)
            {
                starts = new int[lines.Count];
                for (int i = 1; i < lines.Count; i++)
                {
                    starts[i] = starts[i - 1] + lines[i - 1].Length + NewLine.Length;
                }
            }
            return starts;
        }

        public LineSegment GetLineSegment(int line)
        {
            return new LineSegment(Starts()[line], lines[line].Length);
        }

        public int GetLineNumberForOffset(int offset)
        {
            int i = Array.BinarySearch(Starts(), Math.Max(0, offset));
            return i >= 0 ? i : ~i - 1;
        }

        public TextLocation OffsetToPosition(int offset)
        {
            offset = Math.Max(0, Math.Min(offset, TextLength));
            int line = GetLineNumberForOffset(offset);
            return new TextLocation(Math.Min(offset - Starts()[line], lines[line].Length), line);
        }

        public int PositionToOffset(TextLocation p)
        {
            int line = Math.Max(0, Math.Min(p.Line, lines.Count - 1));
            return Starts()[line] + Math.Max(0, Math.Min(p.Column, lines[line].Length));
        }

        public string GetText(LineSegment segment)
        {
            return GetText(segment.Offset, segment.Length);
        }

        public string GetText(int offset, int length)
        {
            TextLocation a = OffsetToPosition(offset), b = OffsetToPosition(offset + Math.Max(0, length));
            if (a.Line == b.Line)
            {
                return lines[a.Line].Substring(a.Column, b.Column - a.Column);
            }
            StringBuilder sb = new StringBuilder(lines[a.Line].Substring(a.Column));
            for (int l = a.Line + 1; l < b.Line; l++)
            {
                sb.Append(NewLine).Append(lines[l]);
            }
            return sb.Append(NewLine).Append(lines[b.Line], 0, b.Column).ToString();
        }

        public void Insert(int offset, string text)
        {
            Edit(offset, 0, text);
        }

        public void Remove(int offset, int length)
        {
            Edit(offset, length, "");
        }

        public void Replace(int offset, int length, string text)
        {
            Edit(offset, length, text);
        }

        /// <summary>
        /// One undo step (characters typed in a row merge into one, split at spaces and line breaks); returns the offset after the new text.
        /// </summary>
        internal int Edit(int offset, int length, string text)
        {
            UndoStep e = Change(offset, length, text);
            UndoStep last = mergeTarget;
            if (last != null && last == (undo.Count > 0 ? undo[undo.Count - 1] : null) && e.Removed.Length == 0
                && last.Removed.Length == 0 && e.Inserted.Length == 1 && last.Offset + last.Inserted.Length == e.Offset
                && (e.Inserted + last.Inserted).IndexOfAny(new[] { '\r', '\n' }) < 0
                && !(char.IsWhiteSpace(e.Inserted[0]) && !char.IsWhiteSpace(last.Inserted[last.Inserted.Length - 1])))
            {
                last.Inserted += e.Inserted;
            }
            else if (e.Removed.Length > 0 || e.Inserted.Length > 0)
            {
                undo.Add(e);
                mergeTarget = e;
            }
            redo.Clear();
            OnChanged();
            return e.Offset + e.Inserted.Length;
        }

        /// <summary>
        /// Undoes (or redoes) one step; returns the offset after the restored text, or -1 when there is none.
        /// </summary>
        internal int Undo(bool isRedo)
        {
            List<UndoStep> from = isRedo ? redo : undo, to = isRedo ? undo : redo;
            if (from.Count == 0)
            {
                return -1;
            }
            UndoStep e = from[from.Count - 1];
            from.RemoveAt(from.Count - 1);
            Change(e.Offset, e.Inserted.Length, e.Removed);
            to.Add(new UndoStep { Offset = e.Offset, Removed = e.Inserted, Inserted = e.Removed });
            mergeTarget = null;
            OnChanged();
            return e.Offset + e.Removed.Length;
        }

        UndoStep Change(int offset, int length, string text)
        {
            TextLocation a = OffsetToPosition(offset), b = OffsetToPosition(offset + Math.Max(0, length));
            offset = PositionToOffset(a);
            UndoStep e = new UndoStep { Offset = offset, Removed = GetText(offset, PositionToOffset(b) - offset) };
            string[] parts = Split(text ?? "");
            e.Inserted = string.Join(NewLine, parts);
            string tail = lines[b.Line].Substring(b.Column);
            parts[0] = lines[a.Line].Substring(0, a.Column) + parts[0];
            parts[parts.Length - 1] += tail;
            lines.RemoveRange(a.Line, b.Line - a.Line + 1);
            lines.InsertRange(a.Line, parts);
            starts = null;
            // where the text that was on line l lives now
            int last = a.Line + parts.Length - 1, delta = parts.Length - 1 - (b.Line - a.Line);
            Func<int, int> map = l => l < a.Line ? l : l > b.Line ? l + delta
                : l == b.Line && tail.Length > 0 && (a.Column == 0 || l > a.Line) ? last : a.Line;
            BookmarkManager.MoveLines(map);
            FoldingManager.MoveLines(map);
            return e;
        }

        void OnChanged()
        {
            DocumentChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class BookmarkManager
    {
        readonly List<Bookmark> marks = new List<Bookmark>();

        internal event EventHandler Changed;

        /// <summary>
        /// A copy: callers may remove marks while walking it.
        /// </summary>
        public ReadOnlyCollection<Bookmark> Marks => new List<Bookmark>(marks).AsReadOnly();

        public void AddMark(Bookmark mark)
        {
            if (!marks.Contains(mark))
            {
                marks.Add(mark);
                Changed?.Invoke(this, EventArgs.Empty);
            }
        }

        public void RemoveMark(Bookmark mark)
        {
            if (marks.Remove(mark))
            {
                Changed?.Invoke(this, EventArgs.Empty);
            }
        }

        public void RemoveMarks(Predicate<Bookmark> match)
        {
            if (marks.RemoveAll(match) > 0)
            {
                Changed?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool IsMarked(int line)
        {
            return marks.Exists(m => m.LineNumber == line);
        }

        internal void MoveLines(Func<int, int> map)
        {
            foreach (Bookmark m in marks)
            {
                m.LineNumber = map(m.LineNumber);
            }
        }
    }

    public interface IFoldingStrategy
    {
        List<FoldMarker> GenerateFoldMarkers(IDocument document, string fileName, object parseInformation);
    }

    public class FoldMarker
    {
        /// <summary>
        /// Folds the lines after startLine up to endLine (columns and type are not used: whole lines fold).
        /// </summary>
        public FoldMarker(IDocument document, int startLine, int startColumn, int endLine, int endColumn, FoldType foldType, string foldText)
        {
            StartLine = startLine;
            EndLine = endLine;
            FoldText = foldText ?? "...";
        }

        public int StartLine { get; internal set; }
        public int EndLine { get; internal set; }
        public string FoldText { get; }
        public bool IsFolded { get; set; }
    }

    /// <summary>
    /// Holds the fold markers the strategy made (re-asked after every change) and maps display rows to
    /// document lines: the lines after the start of a folded marker up to its end line are hidden.
    /// </summary>
    public class FoldingManager
    {
        readonly IDocument document;
        List<FoldMarker> markers = new List<FoldMarker>();
        List<int> rows;
        string fileName;
        object parseInfo;

        internal FoldingManager(IDocument document)
        {
            this.document = document;
            document.DocumentChanged += (s, e) =>
            {
                rows = null;
                if (FoldingStrategy != null)
                {
                    UpdateFoldings(fileName, parseInfo);
                }
            };
        }

        internal event EventHandler FoldingsChanged;
        public IFoldingStrategy FoldingStrategy { get; set; }
        internal List<FoldMarker> Markers => markers;

        public void UpdateFoldings(string fileName, object parseInfo)
        {
            this.fileName = fileName;
            this.parseInfo = parseInfo;
            List<FoldMarker> list = FoldingStrategy?.GenerateFoldMarkers(document, fileName, parseInfo) ?? new List<FoldMarker>();
            list.RemoveAll(m => m.EndLine <= m.StartLine || m.StartLine < 0 || m.EndLine >= document.TotalNumberOfLines);
            foreach (FoldMarker m in list)
            {
                m.IsFolded |= markers.Exists(o => o.IsFolded && o.StartLine == m.StartLine);
            }
            list.Sort((x, y) => x.StartLine.CompareTo(y.StartLine));
            markers = list;
            Changed();
        }

        internal void Clear()
        {
            markers = new List<FoldMarker>();
            Changed();
        }

        internal void Toggle(int line)
        {
            FoldMarker m = markers.Find(x => x.StartLine == line);
            if (m != null)
            {
                m.IsFolded = !m.IsFolded;
                Changed();
            }
        }

        /// <summary>
        /// Unfolds every marker that hides the line.
        /// </summary>
        internal void Reveal(int line)
        {
            bool any = false;
            foreach (FoldMarker m in markers)
            {
                if (m.IsFolded && m.StartLine < line && line <= m.EndLine)
                {
                    m.IsFolded = false;
                    any = true;
                }
            }
            if (any)
            {
                Changed();
            }
        }

        void Changed()
        {
            rows = null;
            FoldingsChanged?.Invoke(this, EventArgs.Empty);
        }

        internal void MoveLines(Func<int, int> map)
        {
            foreach (FoldMarker m in markers)
            {
                m.StartLine = map(m.StartLine);
                m.EndLine = map(m.EndLine);
            }
        }

        /// <summary>
        /// Document line of each display row; null when nothing is folded (row == line).
        /// </summary>
        List<int> Rows()
        {
            if (rows == null && markers.Exists(m => m.IsFolded))
            {
                Dictionary<int, int> ends = new Dictionary<int, int>();
                foreach (FoldMarker m in markers)
                {
                    if (m.IsFolded)
                    {
                        int end;
                        ends[m.StartLine] = ends.TryGetValue(m.StartLine, out end) ? Math.Max(end, m.EndLine) : m.EndLine;
                    }
                }
                rows = new List<int>();
                for (int l = 0; l < document.TotalNumberOfLines; l++)
                {
                    rows.Add(l);
                    int end;
                    if (ends.TryGetValue(l, out end))
                    {
                        l = end;
                    }
                }
            }
            return rows;
        }

        internal int RowCount => Rows()?.Count ?? document.TotalNumberOfLines;

        /// <summary>
        /// Rows past the end give lines past the end of the document.
        /// </summary>
        internal int LineAt(int row)
        {
            List<int> r = Rows();
            return r == null || row < 0 ? row : row < r.Count ? r[row] : document.TotalNumberOfLines + row - r.Count;
        }

        internal int RowOf(int line)
        {
            List<int> r = Rows();
            if (r == null)
            {
                return line;
            }
            int i = r.BinarySearch(line);
            return i >= 0 ? i : Math.Max(0, ~i - 1);
        }
    }

    /// <summary>
    /// Keyword colouring of one language: keywords, line and block comments, strings.
    /// </summary>
    internal class Highlighter
    {
        static readonly string[] CWords = ("auto break case char const continue default do double else enum extern float for goto if "
            + "int long register return short signed sizeof static struct switch typedef union unsigned void volatile while bit sbit sfr "
            + "#include #define #undef #if #ifdef #ifndef #else #elif #endif #pragma #error #line").Split(' ');
        static readonly string[] AsmWords = ("mov movx b0mov movwf movf movlw add addwf addlw adc sub subwf sublw sbc and andwf andlw or "
            + "iorwf iorlw xor xorwf xorlw swap swapm rrc rrcm rlc rlcm rrf rlf clr clrf clrw com comf inc incf dec decf bset bclr "
            + "bsf bcf b0bset b0bclr bts0 bts1 btfsc btfss b0bts0 b0bts1 cmprs incs incms decs decms decfsz incfsz jmp goto call ret "
            + "reti retlw nop push pop sleep clrwdt org equ include end db dw ds macro endm if else endif chip").Split(' ');

        readonly HashSet<string> words;
        readonly string lineComment;
        readonly bool blockComments;
        internal static readonly Color Keyword = Color.Blue, Comment = Color.Green, Literal = Color.Brown;

        Highlighter(string[] words, bool ignoreCase, string lineComment, bool blockComments)
        {
            this.words = new HashSet<string>(words, ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);
            this.lineComment = lineComment;
            this.blockComments = blockComments;
        }

        internal static Highlighter Get(string name)
        {
            switch ((name ?? "").ToUpperInvariant())
            {
                case "C":
                    return new Highlighter(CWords, false, "//", true);
                case "ASM":
                    return new Highlighter(AsmWords, true, ";", false);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Colour of each character (Color.Empty = default); inBlock carries an open block comment to the next line.
        /// </summary>
        internal Color[] Colors(string t, ref bool inBlock)
        {
            Color[] c = new Color[t.Length];
            int i = 0;
            while (i < t.Length)
            {
                int start = i;
                Color col = Color.Empty;
                if (inBlock || (blockComments && string.CompareOrdinal(t, i, "/*", 0, 2) == 0))
                {
                    int e = t.IndexOf("*/", inBlock ? i : i + 2, StringComparison.Ordinal);
                    inBlock = e < 0;
                    i = e < 0 ? t.Length : e + 2;
                    col = Comment;
                }
                else if (string.CompareOrdinal(t, i, lineComment, 0, lineComment.Length) == 0)
                {
                    i = t.Length;
                    col = Comment;
                }
                else if (t[i] == '"' || t[i] == '\'')
                {
                    for (i++; i < t.Length && t[i] != t[start]; i++)
                    {
                        if (t[i] == '\\')
                        {
                            i++;
                        }
                    }
                    i = Math.Min(i + 1, t.Length);
                    col = Literal;
                }
                else if (char.IsLetter(t[i]) || t[i] == '_' || t[i] == '#' || t[i] == '.')
                {
                    for (i++; i < t.Length && (char.IsLetterOrDigit(t[i]) || t[i] == '_'); i++)
                    {
                    }
                    string w = t.Substring(start, i - start);
                    col = words.Contains(w) || (w[0] == '.' && words.Contains(w.Substring(1))) ? Keyword : Color.Empty;
                }
                else
                {
                    i++;
                }
                for (int k = start; k < i; k++)
                {
                    c[k] = col;
                }
            }
            return c;
        }
    }
}
