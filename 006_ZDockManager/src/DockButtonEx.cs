/*
 * A Panel drawn as a button by a DockDrawHelper overload. Mouse down sets the stored state to
 * Pushed and mouse up sets it back to Normal, and each change invalidates the panel so it
 * repaints.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ZDockManager
{
	class DockButtonEx : Panel
	{
		/// <summary>
		/// This field starts at the enum default, ButtonState.Normal, so the button is drawn
		/// unpressed until the first click.
		/// </summary>
		private ButtonState _bs;

		public ImageList ImgList { get; set; }

		public DockButtonEx()
		{
			this.SetStyle(ControlStyles.UserPaint |
					 ControlStyles.AllPaintingInWmPaint |
					 ControlStyles.OptimizedDoubleBuffer, true);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			DockDrawHelper.DrawButton(this, e.Graphics, this.ClientRectangle, _bs, this.Enabled);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			_bs = ButtonState.Pushed;
			this.Invalidate();
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			_bs = ButtonState.Normal;
			this.Invalidate();
		}
	}
}
