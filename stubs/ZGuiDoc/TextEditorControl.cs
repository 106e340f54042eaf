// Replaces the outside editor library ZGuiDoc: the editor control, its text-area host with scroll bars, and its settings.
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using ZGuiDoc.Document;

namespace ZGuiDoc
{
    public class TextEditorProperties
    {
        public bool MouseWheelTextZoom { get; set; } = true;
        internal bool ShowLineNumbers = true, IsIconBarVisible = true, ShowVRuler, ShowHRuler, ShowMatchingBracket = true, EnableFolding, ReadOnly;
        internal int TabIndent = 4, VRulerColumn = 80;
        internal LineViewerStyle LineViewerStyle = LineViewerStyle.None;
        internal IndentStyle IndentStyle = IndentStyle.Smart;
        internal BracketMatchingStyle BracketMatchingStyle = BracketMatchingStyle.After;
        internal Highlighter Highlighter;
    }

    public class TextEditorControl : UserControl
    {
        readonly DefaultDocument document = new DefaultDocument();
        readonly TextEditorProperties props = new TextEditorProperties();

        public TextEditorControl()
        {
            Font = new Font(FontFamily.GenericMonospace, 10f);
            ActiveTextAreaControl = new TextAreaControl(document, props) { Dock = DockStyle.Fill };
            Controls.Add(ActiveTextAreaControl);
            document.DocumentChanged += (s, e) => OnTextChanged(EventArgs.Empty);
        }

        public TextAreaControl ActiveTextAreaControl { get; }
        public IDocument Document => document;
        public Encoding Encoding { get; set; } = Encoding.Default;

        /// <summary>
        /// The whole document; setting it replaces the content and clears the undo history.
        /// </summary>
        public override string Text
        {
            get { return document.TextContent; }
            set
            {
                document.TextContent = value;
                if (ActiveTextAreaControl != null)
                {
                    ActiveTextAreaControl.TextArea.Caret.Position = new TextLocation(0, 0);
                }
            }
        }

        public bool ReadOnly { get { return props.ReadOnly; } set { props.ReadOnly = value; } }
        public bool ShowLineNumbers { get { return props.ShowLineNumbers; } set { props.ShowLineNumbers = value; OptionsChanged(); } }
        public bool IsIconBarVisible { get { return props.IsIconBarVisible; } set { props.IsIconBarVisible = value; OptionsChanged(); } }
        public bool ShowVRuler { get { return props.ShowVRuler; } set { props.ShowVRuler = value; OptionsChanged(); } }
        public bool ShowHRuler { get { return props.ShowHRuler; } set { props.ShowHRuler = value; OptionsChanged(); } }
        public bool ShowMatchingBracket { get { return props.ShowMatchingBracket; } set { props.ShowMatchingBracket = value; OptionsChanged(); } }
        public bool EnableFolding { get { return props.EnableFolding; } set { props.EnableFolding = value; OptionsChanged(); } }
        public int TabIndent { get { return props.TabIndent; } set { props.TabIndent = Math.Max(1, value); OptionsChanged(); } }
        public LineViewerStyle LineViewerStyle { get { return props.LineViewerStyle; } set { props.LineViewerStyle = value; OptionsChanged(); } }
        public IndentStyle IndentStyle { get { return props.IndentStyle; } set { props.IndentStyle = value; } }
        public BracketMatchingStyle BracketMatchingStyle { get { return props.BracketMatchingStyle; } set { props.BracketMatchingStyle = value; OptionsChanged(); } }

        public void Undo()
        {
            ActiveTextAreaControl.TextArea.Undo(false);
        }

        public void Redo()
        {
            ActiveTextAreaControl.TextArea.Undo(true);
        }

        /// <summary>
        /// "C" or "ASM" (any case) colour that language's keywords and comments; any other name shows plain text.
        /// </summary>
        public void SetHighlighting(string name)
        {
            props.Highlighter = Highlighter.Get(name);
            OptionsChanged();
        }

        void OptionsChanged()
        {
            ActiveTextAreaControl.TextArea.OptionsChanged();
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            ActiveTextAreaControl.TextArea.Focus();
        }
    }

    /// <summary>
    /// Holds the text area and its two scroll bars.
    /// </summary>
    public class TextAreaControl : Panel
    {
        readonly VScrollBar vbar = new VScrollBar();
        readonly HScrollBar hbar = new HScrollBar();
        bool syncing;

        internal TextAreaControl(DefaultDocument document, TextEditorProperties props)
        {
            TextEditorProperties = props;
            TextArea = new TextArea(this, document, props);
            Controls.Add(TextArea);
            Controls.Add(vbar);
            Controls.Add(hbar);
            vbar.ValueChanged += (s, e) => { if (!syncing) TextArea.TextView.FirstRow = vbar.Value; };
            hbar.ValueChanged += (s, e) => { if (!syncing) TextArea.TextView.HOffset = hbar.Value; };
        }

        public TextArea TextArea { get; }
        public TextEditorProperties TextEditorProperties { get; }

        /// <summary>
        /// Scrolls the least needed to bring the line into view.
        /// </summary>
        public void ScrollTo(int line)
        {
            TextArea.TextView.ScrollToLine(line);
        }

        public void JumpTo(int line)
        {
            JumpTo(line, 0);
        }

        public void JumpTo(int line, int column)
        {
            TextArea.Caret.Position = new TextLocation(column, line);
            TextArea.Focus();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            int w = SystemInformation.VerticalScrollBarWidth, h = SystemInformation.HorizontalScrollBarHeight;
            int cw = Math.Max(0, ClientSize.Width - w), ch = Math.Max(0, ClientSize.Height - h);
            vbar.SetBounds(cw, 0, w, ch);
            hbar.SetBounds(0, ch, cw, h);
            TextArea.SetBounds(0, 0, cw, ch);
        }

        internal void UpdateScrollBars()
        {
            TextView tv = TextArea?.TextView;
            if (tv == null)
            {
                return;
            }
            syncing = true;
            SetBar(vbar, tv.RowCount - 1, tv.VisibleLineCount, tv.FirstRow);
            SetBar(hbar, tv.MaxColumns + 2, Math.Max(1, tv.VisibleColumns), tv.HOffset);
            syncing = false;
        }

        static void SetBar(ScrollBar bar, int max, int page, int value)
        {
            bar.Minimum = 0;
            bar.Maximum = Math.Max(0, max);
            bar.LargeChange = Math.Max(1, page);
            bar.SmallChange = 1;
            bar.Value = Math.Max(0, Math.Min(value, bar.Maximum));
            bar.Enabled = max >= page;
        }
    }
}
