// Replaces the outside editor library ZGuiDoc: the tool-tip request raised when the mouse rests over the text.
using System;
using System.Drawing;
using System.Windows.Forms;
using ZGuiDoc.Document;

namespace ZGuiDoc
{
    public delegate void ToolTipRequestEventHandler(object sender, ToolTipRequestEventArgs e);

    public class ToolTipRequestEventArgs : EventArgs
    {
        internal ToolTipRequestEventArgs(Point mousePosition, TextLocation logicalPosition, bool inDocument)
        {
            MousePosition = mousePosition;
            LogicalPosition = logicalPosition;
            InDocument = inDocument;
        }

        /// <summary>
        /// In text-area coordinates.
        /// </summary>
        public Point MousePosition { get; }
        public TextLocation LogicalPosition { get; }

        /// <summary>
        /// Whether the mouse is over a character of the document.
        /// </summary>
        public bool InDocument { get; }

        /// <summary>
        /// Set once a handler has called ShowToolTip.
        /// </summary>
        public bool ToolTipShown => ToolTipText != null;
        internal string ToolTipText { get; private set; }

        public void ShowToolTip(string text)
        {
            ToolTipText = text ?? "";
        }
    }

    public partial class TextArea
    {
        readonly Timer hoverTimer = new Timer { Interval = 500 };
        readonly ToolTip toolTip = new ToolTip();
        Point hoverPoint = new Point(-100, -100);
        bool toolTipVisible;

        /// <summary>
        /// Raised when the mouse has rested half a second over the text view.
        /// </summary>
        public event ToolTipRequestEventHandler ToolTipRequest;

        void InitToolTip()
        {
            hoverTimer.Tick += (s, e) =>
            {
                hoverTimer.Stop();
                RequestToolTip(hoverPoint);
            };
        }

        void HoverMove(Point p)
        {
            if (Math.Abs(p.X - hoverPoint.X) + Math.Abs(p.Y - hoverPoint.Y) < 4)
            {
                return;
            }
            HideToolTip();
            hoverPoint = p;
            if (ToolTipRequest != null && TextView.DrawingPosition.Contains(p))
            {
                hoverTimer.Start();
            }
        }

        internal void HideToolTip()
        {
            hoverTimer.Stop();
            if (toolTipVisible)
            {
                toolTip.Hide(this);
                toolTipVisible = false;
            }
        }

        void RequestToolTip(Point p)
        {
            Rectangle r = TextView.DrawingPosition;
            TextLocation pos = TextView.GetLogicalPosition(p.X - r.X, p.Y - r.Y);
            bool inDocument = pos.Line >= 0 && pos.Line < doc.TotalNumberOfLines
                && (p.X - r.X - TextView.Pad) / TextView.CharWidth + TextView.HOffset < TextView.VisualColumn(doc.LineText(pos.Line), int.MaxValue);
            ToolTipRequestEventArgs e = new ToolTipRequestEventArgs(p, pos, inDocument);
            ToolTipRequest?.Invoke(this, e);
            if (e.ToolTipShown && IsHandleCreated)
            {
                toolTip.Show(e.ToolTipText, this, p.X, p.Y + TextView.FontHeight);
                toolTipVisible = true;
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            HideToolTip();
            hoverPoint = new Point(-100, -100);
        }
    }
}
