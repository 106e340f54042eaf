/*
 * Docks DockableWindow controls around a central client control in a WinForms main form, using
 * four DockSiteContainers on the form's edges and a list of floating forms. During a drag, OnDrag
 * works out a screen-space outline from where the pointer falls relative to 20-pixel strips along
 * the client control's edges, passes the pointer to every container, and hands the old and new
 * outlines to DockDrawHelper. OnDock draws the last outline once more and lets the containers
 * claim the window first. Otherwise it docks the window in a new DockSite on the matching edge, or
 * moves its content into a new FormFloatWindow. RectDragOutline and Offset carry state between
 * these calls: a drag is a run of OnDrag calls followed by one OnDock, which resets the outline to
 * empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;

namespace ZDockManager
{
    /// <summary>
    /// Owns the edge containers, the client control and the floating forms of one main form, and
    /// turns pointer positions from a drag into dock or float decisions.
    /// </summary>
    public class DockManager
    {
        [DllImport("User32.dll")]
        private static extern IntPtr GetWindowDC(IntPtr hwnd);

        [DllImport("gdi32.DLL")]
        private static extern int SetROP2(IntPtr hDC, int nDrawMode);

        [DllImport("User32.dll")]
        private static extern IntPtr GetDC(IntPtr hwnd);

        [DllImport("User32.dll")]
        private static extern IntPtr ReleaseDC(IntPtr hwnd, IntPtr dc);

        /// <summary>
        /// R2_NOT is the GDI mix mode that inverts the screen pixels under the pen.
        /// </summary>
        private const int R2_NOT = 6;
        private const int R2_XORPEN = 7;

        /// <summary>
        /// Created in the constructor for the main form's window handle with the R2_NOT mix mode.
        /// </summary>
        private Win32XORPenDrawer drawer;

        /// <summary>
        /// The central document control whose screen rectangle defines the drop strips; OnDrag and
        /// OnDock read its ClientRectangle, so it must be non-null before any drag.
        /// </summary>
        Control clientForm;
        Form MainForm { get; set; }

        public DockSiteContainer DockContainerLeft { get; private set; }
        public DockSiteContainer DockContainerRight { get; private set; }
        public DockSiteContainer DockContainerTop { get; private set; }
        public DockSiteContainer DockContainerBottom { get; private set; }

        internal Control ClientForm
        {
            get
            {
                return clientForm;
            }
        }

        /// <summary>
        /// Holds every FormFloatWindow created by OnDock until RemoveFloatWindow takes it out;
        /// Show/HideWindow search it to reach floating windows.
        /// </summary>
        private List<FormFloatWindow> FloatWindowList { get; set; }

        /// <summary>
        /// Screen-coordinate outline of where the dragged window would land, Empty between drags.
        /// It is a field rather than a property so that the Offset call in OnDrag changes it in
        /// place.
        /// </summary>
        internal Rectangle RectDragOutline = Rectangle.Empty;
        /// <summary>
        /// Subtracted from the pointer position only when the outline is floating, shifting the
        /// outline's corner away from the pointer by this amount.
        /// </summary>
        internal Size Offset { get; set; }

        public bool CanDock { get; set; }
        public bool CanFloat { get; set; }

        public DockManager(Form frm)
        {
            MainForm = frm;

            // MainForm must already be set, because the lookup scans its Controls; the result can
            // be null when nothing matches.
            clientForm = GetDocumentWindow();

            drawer = new Win32XORPenDrawer(MainForm.Handle, R2_NOT);

            DockContainerLeft = new DockSiteContainer();
            DockContainerBottom = new DockSiteContainer();
            DockContainerRight = new DockSiteContainer();
            DockContainerTop = new DockSiteContainer();

            DockContainerLeft.DockPosition = DockPositionType.Left;
            DockContainerRight.DockPosition = DockPositionType.Right;
            DockContainerBottom.DockPosition = DockPositionType.Bottom;
            DockContainerTop.DockPosition = DockPositionType.Top;

            // The order in which the containers join the form's controls affects how WinForms lays
            // the docked edges out against each other, so reordering can change which containers
            // span the corners.
            DockContainerLeft.Parent = MainForm;
            DockContainerRight.Parent = MainForm;
            DockContainerBottom.Parent = MainForm;
            DockContainerTop.Parent = MainForm;

            DockContainerLeft.Manager = this;
            DockContainerBottom.Manager = this;
            DockContainerRight.Manager = this;
            DockContainerTop.Manager = this;

            DockContainerLeft.Dock = DockStyle.Left;
            DockContainerRight.Dock = DockStyle.Right;
            DockContainerBottom.Dock = DockStyle.Bottom;
            DockContainerTop.Dock = DockStyle.Top;

            FloatWindowList = new List<FormFloatWindow>();
        }

        /// <summary>
        /// Replaces whatever GetDocumentWindow found and makes the control fill the space left by
        /// the edge containers.
        /// </summary>
        public void SetClientWindow(Control clientFrm)
        {
            clientForm = clientFrm;
            clientForm.Dock = DockStyle.Fill;
        }

        /// <summary>
        /// Returns the first MdiClient among the main form's direct children, otherwise the first
        /// child named "client" in any letter case, otherwise null.
        /// </summary>
        public Control GetDocumentWindow()
        {
            for (int i = 0; i < MainForm.Controls.Count; i++)
            {
                if (MainForm.Controls[i] is MdiClient)
                {
                    return MainForm.Controls[i];
                }
            }
            for (int i = 0; i < MainForm.Controls.Count; i++)
            {
                if (MainForm.Controls[i].Name.ToLower() == "client")
                {
                    return MainForm.Controls[i];
                }
            }
            return null;

        }

        /// <summary>
        /// Edge strips are tested in the order left, right, top, bottom, so a pointer in a corner
        /// where two strips overlap picks the earlier one. Example: a client area of 800x600 gives
        /// frmSize 200x150; a pointer within 20 pixels of the client's left edge yields an outline
        /// 200 wide and as tall as the client area.
        /// </summary>
        internal void OnDrag(DockableWindow window, Point pt)
        {
            // Keeps the previous outline so it can be passed to the draw helper together with the
            // new one.
            Rectangle rectOld = new Rectangle(RectDragOutline.Location, RectDragOutline.Size);
            Size panelSize = new Size(20, 20);
            Size frmSize = new Size(clientForm.ClientRectangle.Width / 4, clientForm.ClientRectangle.Height / 4);
            Rectangle rectBound = MainForm.RectangleToScreen(MainForm.ClientRectangle);
            Point pos = pt;
            Rectangle rectDocWnd = clientForm.RectangleToScreen(clientForm.ClientRectangle);


            Rectangle rectDockTop = new Rectangle(rectDocWnd.Location, new Size(rectDocWnd.Width, panelSize.Height));
            Rectangle rectDockLeft = new Rectangle(rectDocWnd.Location, new Size(panelSize.Width, rectDocWnd.Height));
            Rectangle rectDockRight = new Rectangle(new Point(rectDocWnd.Right - panelSize.Width, rectDocWnd.Top), new Size(panelSize.Width, rectDocWnd.Height));
            Rectangle rectDockBottom = new Rectangle(new Point(rectDocWnd.Left, rectDocWnd.Bottom - panelSize.Height), new Size(rectDocWnd.Width, panelSize.Height));

            if (rectDockLeft.Contains(pos))
            {
                RectDragOutline = new Rectangle(rectDockLeft.Location, new Size(frmSize.Width, rectDockLeft.Height));
            }
            else
                if (rectDockRight.Contains(pos))
                {
                    RectDragOutline = new Rectangle(new Point(rectDockRight.Right - frmSize.Width, rectDockRight.Top), new Size(frmSize.Width, rectDockRight.Height));
                }
                else
                    if (rectDockTop.Contains(pos))
                    {
                        // Top and bottom outlines span the main form's full client width, not just
                        // the client control's width.
                        RectDragOutline = new Rectangle(new Point(rectBound.Left, rectDockTop.Top), new Size(rectBound.Width, frmSize.Height));
                    }
                    else
                        if (rectDockBottom.Contains(pos))
                        {
                            RectDragOutline = new Rectangle(new Point(rectBound.Left, rectDockBottom.Bottom - frmSize.Height), new Size(rectBound.Width, frmSize.Height));
                        }
                        else
                        {
                            // An undocked window is sized from its Content, grown by 16 and 36
                            // pixels; a docked one uses its own size.
                            if (!window.IsDocked)
                            {
                                RectDragOutline = new Rectangle(pos, new Size(window.Content.Width + 16, window.Content.Height + 36));
                            }
                            else
                            {
                                RectDragOutline = new Rectangle(pos, new Size(window.Width, window.Height));
                            }
                            RectDragOutline.Offset(-Offset.Width, -Offset.Height);

                        }

            // Every container sees the pointer, whichever edge strip was matched above.
            DockContainerLeft.OnDrag(window, pos);
            DockContainerRight.OnDrag(window, pos);
            DockContainerBottom.OnDrag(window, pos);
            DockContainerTop.OnDrag(window, pos);

            DockDrawHelper.DrawDragRectangles(new Rectangle[] { rectOld, RectDragOutline }, 4);

        }

        internal void OnDock(DockableWindow window, Point pt)
        {

            // Draws the outline from the last OnDrag once more before any layout changes.
            DockDrawHelper.DrawDragRectangle(RectDragOutline, 4);

            Rectangle rectBound = MainForm.RectangleToScreen(MainForm.ClientRectangle);
            Size panelSize = new Size(20, 20);
            Size frmSize = new Size(clientForm.ClientRectangle.Width / 4, clientForm.ClientRectangle.Height / 4);
            Point pos = pt;
            Rectangle rectDocWnd = clientForm.RectangleToScreen(clientForm.ClientRectangle);


            Rectangle rectDockTop = new Rectangle(rectDocWnd.Location, new Size(rectDocWnd.Width, panelSize.Height));
            Rectangle rectDockLeft = new Rectangle(rectDocWnd.Location, new Size(panelSize.Width, rectDocWnd.Height));
            Rectangle rectDockRight = new Rectangle(new Point(rectDocWnd.Right - panelSize.Width, rectDocWnd.Top), new Size(panelSize.Width, rectDocWnd.Height));
            Rectangle rectDockBottom = new Rectangle(new Point(rectDocWnd.Left, rectDocWnd.Bottom - panelSize.Height), new Size(rectDocWnd.Width, panelSize.Height));

            // Layout is suspended while windows are re-parented so the form lays out once, at
            // ResumeLayout.
            MainForm.SuspendLayout();
            // The && chain stops at the first container that accepts the window (left, bottom,
            // right, top), and then no edge strip or float handling runs.
            if (!DockContainerLeft.OnDock(window, pos) && !DockContainerBottom.OnDock(window, pos) && !DockContainerRight.OnDock(window, pos) && !DockContainerTop.OnDock(window, pos))
            {
                if (rectDockLeft.Contains(pos))
                {
                    // The window leaves its current site before joining the new one; this branch
                    // and the others below dereference window.DockSite, so it must not be null.
                    window.DockSite.RemoveDockWindow(window);
                    DockSite site = new DockSite();
                    // Left and right sites start a quarter of the client area wide and arrange
                    // their windows vertically.
                    site.Size = new Size(frmSize.Width, frmSize.Height);
                    site.DockDirection = DockDirectionType.Vertical;
                    site.Manager = this;
                    site.AddDockWindow(window);
                    DockContainerLeft.AddDockSite(site);
                }
                else
                    if (rectDockRight.Contains(pos))
                    {
                        window.DockSite.RemoveDockWindow(window);
                        DockSite site = new DockSite();
                        site.Size = new Size(frmSize.Width, frmSize.Height);
                        site.DockDirection = DockDirectionType.Vertical;
                        site.Manager = this;
                        site.AddDockWindow(window);
                        DockContainerRight.AddDockSite(site);
                    }
                    else
                        if (rectDockTop.Contains(pos))
                        {
                            window.DockSite.RemoveDockWindow(window);
                            DockSite site = new DockSite();
                            // Top and bottom sites span the main form's width, a quarter of the
                            // client area high, arranged horizontally.
                            site.Size = new Size(rectBound.Width, frmSize.Height);
                            site.DockDirection = DockDirectionType.Horizontal;
                            site.Manager = this;
                            site.AddDockWindow(window);
                            DockContainerTop.AddDockSite(site);
                        }
                        else
                            if (rectDockBottom.Contains(pos))
                            {
                                window.DockSite.RemoveDockWindow(window);
                                DockSite site = new DockSite();
                                site.Size = new Size(rectBound.Width, frmSize.Height);
                                site.DockDirection = DockDirectionType.Horizontal;
                                site.Manager = this;
                                site.AddDockWindow(window);
                                DockContainerBottom.AddDockSite(site);
                            }
                            else
                            {
                                //float window
                                window.DockSite.RemoveDockWindow(window);
                                // Marks the window undocked so ShowWindow and HideWindow look for
                                // it in FloatWindowList.
                                window.IsDocked = false;
                                FormFloatWindow frmFloat = new FormFloatWindow();
                                frmFloat.DockWindow = window;
                                frmFloat.Manager = this;
                                window.Content.Dock = DockStyle.Fill;
                                frmFloat.Controls.Add(window.Content);
                                // As an owned form it stays above the main form and closes with
                                // it.
                                frmFloat.Owner = MainForm;
                                frmFloat.Text = window.Content.Text;
                                // Uses the floating outline from the last OnDrag, so at least one
                                // OnDrag with the pointer outside the strips must come before
                                // this.
                                frmFloat.Location = RectDragOutline.Location;
                                frmFloat.Size = RectDragOutline.Size;
                                FloatWindowList.Add(frmFloat);
                                frmFloat.Show();
                            }

            }
            MainForm.ResumeLayout();

            // Resetting means the next drag's first OnDrag passes an empty rectangle as the old
            // outline.
            RectDragOutline = Rectangle.Empty;

        }

        /// <summary>
        /// A docked window shows itself; a floating one is shown through the first float form that
        /// holds it. If none holds it, nothing happens.
        /// </summary>
        public void ShowWindow(DockableWindow wnd)
        {
            if (wnd.IsDocked)
            {
                wnd.ShowWindow();
            }
            else
            {
                for (int i = 0; i < FloatWindowList.Count; i++)
                {
                    if (FloatWindowList[i].DockWindow == wnd)
                    {
                        FloatWindowList[i].Visible = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors ShowWindow, hiding the window or its float form without closing anything.
        /// </summary>
        public void HideWindow(DockableWindow wnd)
        {
            if (wnd.IsDocked)
            {
                wnd.HideWindow();
            }
            else
            {
                for (int i = 0; i < FloatWindowList.Count; i++)
                {
                    if (FloatWindowList[i].DockWindow == wnd)
                    {
                        FloatWindowList[i].Visible = false;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Drops the form from the list before closing it, so Show/HideWindow can no longer reach
        /// it.
        /// </summary>
        internal void RemoveFloatWindow(FormFloatWindow floatWindow)
        {
            FloatWindowList.Remove(floatWindow);
            floatWindow.Close();
        }

    }
}
