/*
 * Static drawing helpers for the dock UI: reversible drag frames drawn straight onto the screen,
 * and 3D borders and push buttons painted through a Graphics. Nothing is kept between calls, so a
 * drag frame is erased only when the caller draws the same rectangles again with the same width.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZDockManager
{
    internal static class DockDrawHelper
    {
        /// <summary>
        /// Reversible frames in screen coordinates: drawing the same rectangle again erases it.
        /// Empty rectangles are skipped.
        /// </summary>
        public static void DrawDragRectangles(Rectangle[] rects, int width)
        {
            foreach (Rectangle rc in rects)
            {
                DrawDragRectangle(rc, width);
            }
        }

        public static void DrawDragRectangle(Rectangle rc, int width)
        {
            // A zero or negative size is drawn as nothing, and the matching erase call skips it in
            // the same way.
            if (rc.Width <= 0 || rc.Height <= 0)
            {
                return;
            }
            // Four strips that do not overlap, so each pixel is inverted once.
            int inner = Math.Max(0, rc.Height - 2 * width);
            ControlPaint.FillReversibleRectangle(new Rectangle(rc.Left, rc.Top, rc.Width, width), SystemColors.Control);
            ControlPaint.FillReversibleRectangle(new Rectangle(rc.Left, rc.Bottom - width, rc.Width, width), SystemColors.Control);
            // With rc 100x50 and width 3, the top and bottom strips are 100x3 and the side strips
            // are 3x44, starting 3 pixels below the top.
            ControlPaint.FillReversibleRectangle(new Rectangle(rc.Left, rc.Top + width, width, inner), SystemColors.Control);
            ControlPaint.FillReversibleRectangle(new Rectangle(rc.Right - width, rc.Top + width, width, inner), SystemColors.Control);
        }

        public static void Draw3DRectangle(Graphics g, Rectangle rc)
        {
            ControlPaint.DrawBorder3D(g, rc, Border3DStyle.RaisedInner);
        }

        public static void DrawButton(Graphics g, State state, Rectangle rc)
        {
            // State.Down draws a pressed, sunken edge; any other State draws the raised edge.
            ControlPaint.DrawBorder3D(g, rc, state == State.Down ? Border3DStyle.SunkenOuter : Border3DStyle.RaisedInner);
        }

        public static void DrawButton(Control ctrl, Graphics g, Rectangle rc, ButtonState bs, bool enabled)
        {
            g.FillRectangle(new SolidBrush(ctrl.BackColor), rc);
            // When disabled, Inactive is added to the given state, so the button is drawn greyed.
            ControlPaint.DrawButton(g, rc, enabled ? bs : bs | ButtonState.Inactive);
        }
    }
}
