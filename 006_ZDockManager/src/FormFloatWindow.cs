using System.Drawing;
using System.Windows.Forms;

namespace ZDockManager
{
    /// <summary>
    /// Holds the content of a floating DockableWindow. Dragging the grip strip at its top drags the
    /// window like a docked one's grip: dropped on a dock zone or site it docks again, elsewhere it
    /// floats there. Closing it only hides it, so DockManager.ShowWindow can bring it back.
    /// </summary>
    internal class FormFloatWindow : Form
    {
        private const int GRIP = 10;
        private bool dragging;
        private Point dragPoint;

        public DockableWindow DockWindow { get; set; }
        public DockManager Manager { get; set; }

        public FormFloatWindow()
        {
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
            Padding = new Padding(0, GRIP, 0, 0);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            DockDrawHelper.Draw3DRectangle(e.Graphics, new Rectangle(2, 2, ClientSize.Width - 4, 3));
            DockDrawHelper.Draw3DRectangle(e.Graphics, new Rectangle(2, 6, ClientSize.Width - 4, 3));
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button == MouseButtons.Left && e.Y < GRIP)
            {
                dragging = true;
                Capture = true;
                Point pt = PointToScreen(e.Location);
                Manager.Offset = new Size(pt.X - Left, pt.Y - Top);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (dragging)
            {
                dragPoint = PointToScreen(e.Location);
                Manager.OnDrag(DockWindow, dragPoint);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (!dragging)
            {
                return;
            }
            dragging = false;
            Capture = false;
            // A click without a move leaves no outline to drop at.
            if (Manager.RectDragOutline.IsEmpty)
            {
                return;
            }
            // Dropped where the outline was last drawn: under Mono the release that ends a capture
            // can report another position than the last move.
            Manager.OnDock(DockWindow, dragPoint);
            // Docked again, or moved into a new float window: this one is done.
            if (DockWindow.Content.Parent != this)
            {
                Manager.RemoveFloatWindow(this);
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (e.CloseReason == CloseReason.UserClosing && DockWindow.Content.Parent == this)
            {
                e.Cancel = true;
                Hide();
            }
        }
    }
}
