using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ZDockManager
{
    /// <summary>
    /// One edge of the main form: lays out its DockSites along the edge and has a splitter on the
    /// inner side to resize them. When every shown window is collapsed only their headers (with
    /// the drawer buttons) stay; when no window is shown the container hides.
    /// </summary>
    public class DockSiteContainer : Control
    {
        private const int SPLIT = 4;
        private const int MIN_EXTENT = 24;

        private readonly List<DockSite> sites = new List<DockSite>();
        private readonly Control splitter = new Control();
        // Thickness of the sites while expanded; kept while the edge is collapsed.
        private int extent;
        private bool open;
        private bool resizing;

        internal DockPositionType DockPosition { get; set; }
        internal DockManager Manager { get; set; }

        private bool Vertical
        {
            get { return DockPosition == DockPositionType.Left || DockPosition == DockPositionType.Right; }
        }

        public DockSiteContainer()
        {
            Visible = false;
            splitter.Parent = this;
            splitter.MouseDown += (s, e) => resizing = e.Button == MouseButtons.Left;
            splitter.MouseUp += (s, e) => resizing = false;
            splitter.MouseMove += Splitter_MouseMove;
        }

        /// <summary>
        /// The first site of an empty edge gives the edge its thickness (its width for left/right,
        /// its height for top/bottom).
        /// </summary>
        public void AddDockSite(DockSite site)
        {
            if (sites.Count == 0)
            {
                extent = Math.Max(MIN_EXTENT, Vertical ? site.Width : site.Height);
            }
            site.Manager = Manager;
            sites.Add(site);
            Controls.Add(site);
            UpdateLayout();
        }

        internal void RemoveDockSite(DockSite site)
        {
            sites.Remove(site);
            Controls.Remove(site);
            UpdateLayout();
        }

        private DockSite SiteAt(Point pt)
        {
            return sites.FirstOrDefault(s => s.Visible && s.RectangleToScreen(s.ClientRectangle).Contains(pt));
        }

        internal void OnDrag(DockableWindow window, Point pt)
        {
            DockSite site = SiteAt(pt);
            if (site != null)
            {
                Manager.RectDragOutline = site.RectangleToScreen(site.ClientRectangle);
            }
        }

        /// <summary>
        /// Takes the drop when pt is over one of the sites: the window joins that site.
        /// </summary>
        internal bool OnDock(DockableWindow window, Point pt)
        {
            DockSite site = SiteAt(pt);
            if (site == null)
            {
                return false;
            }
            if (site != window.DockSite || !window.IsDocked)
            {
                window.DockSite.RemoveDockWindow(window);
                site.AddDockWindow(window);
            }
            return true;
        }

        internal void UpdateLayout()
        {
            Visible = sites.Any(s => s.HasShownWindows);
            open = sites.Any(s => s.HasExpandedWindows);
            sites.ForEach(s => s.Visible = s.HasShownWindows);
            int thick = open ? extent + SPLIT : DockSite.COLLAPSED;
            if (Vertical)
            {
                Width = thick;
            }
            else
            {
                Height = thick;
            }
            splitter.Visible = open;
            PerformLayout();
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            List<DockSite> shown = sites.FindAll(s => s.HasShownWindows);
            int split = open ? SPLIT : 0;
            int length = Vertical ? ClientSize.Height : ClientSize.Width;
            int thick = (Vertical ? ClientSize.Width : ClientSize.Height) - split;
            // The splitter is on the inner side: after the sites on the left/top edge, before them on
            // the right/bottom edge.
            int start = DockPosition == DockPositionType.Right || DockPosition == DockPositionType.Bottom ? split : 0;
            for (int i = 0, pos = 0; i < shown.Count; i++)
            {
                int len = i == shown.Count - 1 ? length - pos : length / shown.Count;
                shown[i].Bounds = Vertical ? new Rectangle(start, pos, thick, len) : new Rectangle(pos, start, len, thick);
                pos += len;
            }
            int at = start == 0 ? thick : 0;
            splitter.Bounds = Vertical ? new Rectangle(at, 0, SPLIT, length) : new Rectangle(0, at, length, SPLIT);
            splitter.Cursor = Vertical ? Cursors.VSplit : Cursors.HSplit;
        }

        private void Splitter_MouseMove(object sender, MouseEventArgs e)
        {
            if (!resizing)
            {
                return;
            }
            Point pt = PointToClient(MousePosition);
            int size;
            switch (DockPosition)
            {
                case DockPositionType.Left: size = pt.X; break;
                case DockPositionType.Top: size = pt.Y; break;
                case DockPositionType.Right: size = Width - pt.X; break;
                default: size = Height - pt.Y; break;
            }
            int max = (Vertical ? Parent.ClientSize.Width : Parent.ClientSize.Height) * 3 / 4;
            extent = Math.Max(MIN_EXTENT, Math.Min(max, size - SPLIT / 2));
            UpdateLayout();
        }
    }
}
