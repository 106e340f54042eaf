/*
 * A button that paints itself through DockDrawHelper, in the Down state while it is held and
 * Normal otherwise. Subclasses call base OnPaint first and then draw their glyph over that face.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ZDockManager
{
	class DockButton : Control
	{
		protected bool IsMouseDown
		{
			get;
			set;
		}

		public DockButton()
		{
			// ResizeRedraw repaints the whole face after a resize, and double buffering keeps the
			// press redraw from flickering.
			this.SetStyle(ControlStyles.UserPaint |
					 ControlStyles.ResizeRedraw |
					 ControlStyles.AllPaintingInWmPaint |
					 ControlStyles.OptimizedDoubleBuffer, true);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (IsMouseDown)
			{
				DockDrawHelper.DrawButton(e.Graphics, State.Down,ClientRectangle);
			}
			else
			{
				DockDrawHelper.DrawButton(e.Graphics, State.Normal,ClientRectangle);
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (Enabled)
			{
				base.OnMouseDown(e);
				IsMouseDown = true;
				this.Invalidate();
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (this.Enabled)
			{
				base.OnMouseUp(e);
			}
			// This is cleared even when the button is disabled, so a button disabled while held
			// does not stay drawn pressed.
			IsMouseDown = false;
			this.Invalidate();
		}
	}
}
