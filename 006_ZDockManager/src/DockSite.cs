/*
 * Lays out a row or column of docked windows inside its parent container and tracks which of them
 * are hidden or collapsed. Adding, removing, showing or hiding a window, or toggling its drawer,
 * ends in Changed, which lays this site out again and then asks the parent DockSiteContainer to
 * update. OnLayout splits the site's length among the shown windows in proportion to DockScale and
 * gives the last window the remainder; a collapsed window is only 16 pixels thick.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ZDockManager
{
    /// <summary>
    /// Holds DockableWindows stacked along its DockSiteContainer's edge, sharing the length by
    /// DockScale; a collapsed window keeps only its 16-pixel header.
    /// </summary>
    public class DockSite : Control
    {
        internal const int COLLAPSED = 16;

        private readonly List<DockableWindow> windows = new List<DockableWindow>();
        /// <summary>
        /// Hidden windows stay in windows and in Controls; they only drop out of layout and out of
        /// the HasShownWindows and HasExpandedWindows tests.
        /// </summary>
        private readonly HashSet<DockableWindow> hidden = new HashSet<DockableWindow>();
        // Size of each window before its drawer collapsed it, given back on expand.
        private readonly Dictionary<DockableWindow, Size> expandedSizes = new Dictionary<DockableWindow, Size>();
        private DockManager manager;

        public DockDirectionType DockDirection { get; set; }

        public DockManager Manager
        {
            get { return manager; }
            set
            {
                manager = value;
                // Windows already added follow a new manager; windows added later get it in
                // AddDockWindow.
                windows.ForEach(w => w.Manager = value);
            }
        }

        internal bool HasShownWindows
        {
            get { return windows.Any(w => !hidden.Contains(w)); }
        }

        internal bool HasExpandedWindows
        {
            get { return windows.Any(w => !hidden.Contains(w) && w.Expanded); }
        }

        public void AddDockWindow(DockableWindow window)
        {
            window.DockSite = this;
            window.IsDocked = true;
            window.Manager = Manager;
            window.HeaderPosition = DockDirection == DockDirectionType.Vertical ? DirectionType.Left : DirectionType.Top;
            // A zero or negative scale would give the window no share of the length, or a negative
            // one, so it is set to 1.
            if (window.DockScale <= 0)
            {
                window.DockScale = 1;
            }
            // Takes the content back from a float window.
            window.Content = window.Content;
            window.Visible = true;
            window.OnDrawerButtonClicked += Window_DrawerButtonClicked;
            windows.Add(window);
            Controls.Add(window);
            Changed();
        }

        /// <summary>
        /// Also called for a window this site no longer holds (after it floated); then nothing happens.
        /// An emptied site leaves its container.
        /// </summary>
        internal void RemoveDockWindow(DockableWindow window)
        {
            if (!windows.Remove(window))
            {
                return;
            }
            hidden.Remove(window);
            expandedSizes.Remove(window);
            window.OnDrawerButtonClicked -= Window_DrawerButtonClicked;
            Controls.Remove(window);
            DockSiteContainer container = Parent as DockSiteContainer;
            // When the last window leaves, the container removes the site, and Changed is skipped
            // because nothing is left to lay out.
            if (windows.Count == 0 && container != null)
            {
                container.RemoveDockSite(this);
            }
            else
            {
                Changed();
            }
        }

        internal void ShowDockWindow(DockableWindow window)
        {
            hidden.Remove(window);
            window.Visible = true;
            Changed();
        }

        internal void HideDockWindow(DockableWindow window)
        {
            hidden.Add(window);
            window.Visible = false;
            Changed();
        }

        private void Window_DrawerButtonClicked(object sender, System.EventArgs e)
        {
            DockableWindow window = (DockableWindow)sender;
            if (window.Expanded)
            {
                Size size;
                if (!expandedSizes.TryGetValue(window, out size))
                {
                    // If no size was stored because the window was never collapsed here, the
                    // site's own size is used.
                    size = Size;
                }
                window.ShowContent(new Rectangle(window.Location, size));
            }
            else
            {
                expandedSizes[window] = window.Size;
                window.HideContent();
            }
            Changed();
        }

        private void Changed()
        {
            PerformLayout();
            DockSiteContainer container = Parent as DockSiteContainer;
            if (container != null)
            {
                container.UpdateLayout();
            }
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            bool vertical = DockDirection == DockDirectionType.Vertical;
            List<DockableWindow> shown = windows.Where(w => !hidden.Contains(w)).ToList();
            // With no shown windows scale is 0, but the loop below does not run, so there is no
            // division by it.
            float scale = shown.Sum(w => w.DockScale);
            int length = vertical ? ClientSize.Height : ClientSize.Width;
            int thick = vertical ? ClientSize.Width : ClientSize.Height;
            for (int i = 0, pos = 0; i < shown.Count; i++)
            {
                DockableWindow w = shown[i];
                // For example, with length 300 and scales 1, 1, 2, the windows get 75, 75 and
                // 300-150 = 150; giving the last window the remainder means truncation never
                // leaves a gap at the end.
                int len = i == shown.Count - 1 ? length - pos : (int)(length * w.DockScale / scale);
                // A collapsed window keeps only its header strip across the thickness, but it
                // still takes its full share of the length.
                int t = w.Expanded ? thick : COLLAPSED;
                w.Bounds = vertical ? new Rectangle(0, pos, t, len) : new Rectangle(pos, 0, len, t);
                pos += len;
            }
        }
    }
}
