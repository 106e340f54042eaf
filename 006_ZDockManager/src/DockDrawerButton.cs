/*
 * A drawer button that fills a triangle over the base button face, laid out from Direction. The
 * triangle is black when enabled and gray when disabled. Setting Direction invalidates the button
 * so the arrow redraws at once. Each case shrinks the face, nudges it 1 px up-left and undoes that
 * nudge while pressed.
 */
using System.Drawing;
using System.Windows.Forms;


namespace ZDockManager
{
	internal class DockDrawerButton : DockButton
	{
		protected DirectionType _direction;
		public DirectionType Direction
		{
			get { return _direction; }
			set { _direction = value; Invalidate(); }
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Rectangle rc = this.ClientRectangle;
			Brush br = Enabled ? Brushes.Black : Brushes.Gray;
			Point[] points = new Point[3];
			if (Direction == DirectionType.Top)
			{
				// On a 12x12 face, Inflate(-2,-3) gives (2,3,8,6) and the offset gives (1,2,8,6).
				// The points are then (1,2), (9,2) and (5,8): a flat top edge with the apex at the
				// bottom centre.
				rc.Inflate(-2, -3);
				rc.Offset(-1, -1);
				if (IsMouseDown)
				{
					rc.Offset(1, 1);
				}
				points[0].X = rc.Left; points[0].Y = rc.Top;
				points[1].X = rc.Right; points[1].Y = rc.Top;
				points[2].X = rc.Left + rc.Width / 2; points[2].Y = rc.Bottom;
			}
			else if (Direction == DirectionType.Left)
			{
				// Left and Right shrink the face more horizontally than vertically, which suits a
				// vertical flat edge with the apex at mid-height on the opposite side.
				rc.Inflate(-3, -2);
				rc.Offset(-1, -1);
				if (IsMouseDown)
				{
					rc.Offset(1, 1);
				}
				points[0].X = rc.Left; points[0].Y = rc.Top;
				points[1].X = rc.Left; points[1].Y = rc.Bottom;
				points[2].X = rc.Right; points[2].Y = rc.Top + rc.Height / 2;
			}
			else if (Direction == DirectionType.Bottom)
			{
				rc.Inflate(-2, -3);
				rc.Offset(-1, -1);
				if (IsMouseDown)
				{
					rc.Offset(1, 1);
				}
				points[0].X = rc.Left; points[0].Y = rc.Bottom;
				points[1].X = rc.Right; points[1].Y = rc.Bottom;
				points[2].X = rc.Left + rc.Width / 2; points[2].Y = rc.Top;
			}
			else if (Direction == DirectionType.Right)
			{
				rc.Inflate(-3, -2);
				rc.Offset(-1, -1);
				if (IsMouseDown)
				{
					rc.Offset(1, 1);
				}
				points[0].X = rc.Right; points[0].Y = rc.Top;
				points[1].X = rc.Right; points[1].Y = rc.Bottom;
				points[2].X = rc.Left; points[2].Y = rc.Top + rc.Height / 2;
			}
			// If Direction matches none of the four cases, all three points stay at (0,0) and the
			// fill covers no area.
			e.Graphics.FillPolygon(br, points);
		}
	}
}
