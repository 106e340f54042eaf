/*
 * A close button that draws a two-pixel X over the base button face, black when enabled and gray
 * when disabled.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ZDockManager
{
	internal class DockCloseButton : DockButton
	{
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Rectangle rc = this.ClientRectangle;
			// The X is drawn 3 px in from each edge and shifted 1 px up-left. A press shifts it
			// back, so the cross seems to sink by one pixel.
			rc.Inflate(-3, -3);
			rc.Offset(-1, -1);
			if (IsMouseDown)
			{
				rc.Offset(1, 1);
			}
			Pen pen = Enabled ? new Pen(Color.Black, 2) : new Pen(Color.Gray, 2);
			e.Graphics.DrawLine(pen, new Point(rc.Left, rc.Top), new Point(rc.Right, rc.Bottom));
			e.Graphics.DrawLine(pen, new Point(rc.Left, rc.Bottom), new Point(rc.Right, rc.Top));
			pen.Dispose();
		}
	}
}
