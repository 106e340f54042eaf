/*
 * Marks a breakpoint line in the icon bar: Draw paints a red circle centred in the line's cell,
 * and Click hands the mark to the TextEditor held in Editor for removal.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using ZGuiDoc;
using ZGuiDoc.Document;

namespace IDE
{
    /// <summary>
    /// Breakpoint mark: a red circle in the icon bar; a left click on it removes the breakpoint.
    /// </summary>
    public class BreakpointBookmark : Bookmark
    {
        /// <summary>
        /// While this is null, Click returns false and the mark stays.
        /// </summary>
        public TextEditor Editor { get; set; }

        public BreakpointBookmark(IDocument document, TextLocation location) : base(document, location)
        {
        }

        public override bool Click(Control parent, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left && Editor != null)
            {
                Editor.RemoveBreakpointBookmark(this);
                return true;
            }
            return false;
        }

        public override void Draw(IconBarMargin margin, Graphics g, Point p)
        {
            int lineHeight = margin.TextArea.TextView.FontHeight;
            // The diameter is 2 px less than the smaller of margin width and line height, but at
            // least 2 px; e.g. width 18 and font height 16 give 14, placed at p offset by (2, 1).
            int size = Math.Max(2, Math.Min(margin.Size.Width, lineHeight) - 2);
            Rectangle rect = new Rectangle(p.X + (margin.Size.Width - size) / 2, p.Y + (lineHeight - size) / 2, size, size);
            // The old mode is put back afterwards so later drawing on the same Graphics keeps it.
            SmoothingMode oldMode = g.SmoothingMode;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.FillEllipse(Brushes.Red, rect);
            g.DrawEllipse(Pens.DarkRed, rect);
            g.SmoothingMode = oldMode;
        }
    }
}
