/*
 * Three bookmark kinds for the editor's icon margin: an arrow, an error marker and a warning
 * marker. Each is built on Bookmark with the same pair of constructors. None of them acts on a
 * mouse click. They differ only in Draw: the arrow uses the margin's own arrow drawing, and the
 * other two paint a resource image sized to the margin's width.
 */
using ZGuiDoc;
using ZGuiDoc.Document;
using System.Drawing;
using System.Windows.Forms;
using DebugService;

namespace IDE
{
    public class ArrowBookmark : Bookmark
    {
        public ArrowBookmark(IDocument document, TextLocation location) : base(document, location)
        {

        }
        public ArrowBookmark(IDocument document, TextLocation location, bool isEnabled) : base(document, location, isEnabled)
        {
        }
        /// <summary>
        /// Always returns false and does nothing with the click.
        /// </summary>
        public override bool Click(Control parent, MouseEventArgs e)
        {
            return false;
        }

        public override void Draw(IconBarMargin margin, System.Drawing.Graphics g, System.Drawing.Point p)
        {
            // Only the y coordinate is passed, so the margin decides the arrow's horizontal
            // position.
            margin.DrawArrow(g, p.Y);
        }

       
    }
    public class ErrorBookmark : Bookmark
    {
        public ErrorBookmark(IDocument document, TextLocation location) : base(document, location)
        {

        }
        public ErrorBookmark(IDocument document, TextLocation location, bool isEnabled) : base(document, location, isEnabled)
        {
        }
        public override bool Click(Control parent, MouseEventArgs e)
        {
            return false;
        }

        public override void Draw(IconBarMargin margin, System.Drawing.Graphics g, System.Drawing.Point p)
        {
            // Centers a square icon, as wide as the margin, vertically in the text line. For a
            // 16-pixel font and a 12-pixel margin, (16 - 12) / 2 puts the icon 2 pixels below p.Y.
            Point ptTmp = new Point(p.X, (margin.TextArea.TextView.FontHeight - margin.Size.Width)/2 + p.Y);
            g.DrawImage(Properties.Resources.EditError,
                new Rectangle( ptTmp, new Size(margin.Size.Width, margin.Size.Width)));
        }
    }

    public class WarningBookmark : Bookmark
    {
        public WarningBookmark(IDocument document, TextLocation location) : base(document, location)
        {

        }
        public WarningBookmark(IDocument document, TextLocation location, bool isEnabled) : base(document, location, isEnabled)
        {
        }
        public override bool Click(Control parent, MouseEventArgs e)
        {
            return false;
        }

        public override void Draw(IconBarMargin margin, System.Drawing.Graphics g, System.Drawing.Point p)
        {
            // Unlike the error icon, the warning image is not centered as a square: it is
            // stretched to margin width by the full font height.
            g.DrawImage(Properties.Resources.EditWarning,
                new Rectangle(p, new Size(margin.Size.Width, margin.TextArea.TextView.FontHeight)));
        }
    }
}
