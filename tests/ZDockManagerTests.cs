/*
 * Builds docking layouts on a real, shown MDI form and drives them through mouse handlers, drawer
 * clicks and the manager's hide and show calls. It then checks docked state, visibility and screen
 * rectangles. ShowMainForm creates the host and Dock places a window in a site, and the site in
 * one of the manager's edge containers. OnScreen maps bounds to screen coordinates so that
 * controls on different forms can be compared, and Drag replays a press, move and release.
 * Application.DoEvents after each action lets pending messages and layout run before the asserts
 * read sizes and visibility.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using static Tests.Reflect;
using ZDockManager;

namespace Tests
{
    /// <summary>
    /// Docks tool windows the way a host does: an MDI main form, a DockManager on it, a DockSite
    /// holding a DockableWindow added to one of the manager's edge containers.
    /// </summary>
    public class ZDockManagerTests
    {
        /// <summary>
        /// Puts one window with a multiline TextBox as content into a 200 by 150 site with the
        /// given direction and manager, then adds that site to the container.
        /// </summary>
        static DockableWindow Dock(Form form, DockManager manager, DockSiteContainer container, DockDirectionType direction)
        {
            DockableWindow window = new DockableWindow();
            window.Content = new TextBox { Multiline = true };
            DockSite site = new DockSite();
            site.Size = new Size(200, 150);
            site.DockDirection = direction;
            site.Manager = manager;
            site.AddDockWindow(window);
            container.AddDockSite(site);
            Application.DoEvents();
            return window;
        }

        static Form ShowMainForm()
        {
            // IsMdiContainer gives the form an MdiClient, which the tests use as the document
            // area. Showing the form gives the controls real screen positions.
            Form form = new Form { IsMdiContainer = true, Size = new Size(800, 600) };
            form.Show();
            return form;
        }

        static Rectangle OnScreen(Control c)
        {
            // Turns the client area into screen coordinates, so rectangles of controls under
            // different parents or forms can be tested for containment.
            return c.RectangleToScreen(c.ClientRectangle);
        }

        /// <summary>Presses at a point of c, moves to a point on the screen and releases there.</summary>
        static void Drag(Control c, Point from, Point toScreen)
        {
            // from is given in c's own coordinates while the target is on the screen, so the
            // target is converted to c's client space for the move and up events.
            Point to = c.PointToClient(toScreen);
            Call(c, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, from.X, from.Y, 0));
            Call(c, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, to.X, to.Y, 0));
            Call(c, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, to.X, to.Y, 0));
            Application.DoEvents();
        }

        [Fact]
        public void DraggingTheGripFloatsTheWindowAndDraggingItToAnEdgeDocksItAgain()
        {
            using (Form form = ShowMainForm())
            {
                DockManager manager = new DockManager(form) { CanDock = true, CanFloat = true };
                DockableWindow window = Dock(form, manager, manager.DockContainerBottom, DockDirectionType.Horizontal);
                Rectangle documents = OnScreen(form.Controls.OfType<MdiClient>().Single());
                Point middle = new Point(documents.Left + documents.Width / 2, documents.Top + documents.Height / 2);

                // Pressing at (10, 6) near the window's top edge and releasing over the middle of
                // the document area should float the window.
                Drag(window, new Point(10, 6), middle);
                // Once floating, the content's form is a separate, visible form, and the bottom
                // container hides because it no longer holds anything.
                Form floating = window.Content.FindForm();
                Assert.False(window.IsDocked);
                Assert.NotSame(form, floating);
                Assert.True(floating.Visible);
                Assert.False(manager.DockContainerBottom.Visible);

                // Dragging the floating form from (20, 5) to 5 pixels inside the document area's
                // left edge, at mid height, should dock it on the left side.
                Drag(floating, new Point(20, 5), new Point(documents.Left + 5, middle.Y));
                Assert.True(window.IsDocked);
                Assert.False(floating.Visible);
                Assert.True(OnScreen(manager.DockContainerLeft).Contains(OnScreen(window)));
                Assert.True(window.Content.Visible);
            }
        }

        [Fact]
        public void DockedWindowIsShownInsideLeftContainer()
        {
            using (Form form = ShowMainForm())
            {
                DockManager manager = new DockManager(form);
                DockableWindow window = Dock(form, manager, manager.DockContainerLeft, DockDirectionType.Vertical);

                Assert.True(window.IsDocked);
                Assert.True(window.Visible && window.Content.Visible);
                Assert.True(OnScreen(manager.DockContainerLeft).Contains(OnScreen(window)));
                // The site was 200 wide, so the docked window keeps at least that width.
                Assert.True(window.Width >= 200);
                MdiClient client = form.Controls.OfType<MdiClient>().Single();
                // The document area starts at or right of the window's right edge, so the docked
                // window takes space beside the documents without overlapping them.
                Assert.True(OnScreen(client).Left >= OnScreen(window).Right);
            }
        }

        [Fact]
        public void DrawerCollapsesSideAndExpandsItAgain()
        {
            using (Form form = ShowMainForm())
            {
                DockManager manager = new DockManager(form);
                DockableWindow window = Dock(form, manager, manager.DockContainerLeft, DockDirectionType.Vertical);
                int width = manager.DockContainerLeft.Width;
                // The drawer button is found by its type name among the window's child controls.
                Control drawer = window.Controls.Cast<Control>().Single(c => c.GetType().Name == "DockDrawerButton");
                // OnMouseClick is protected, so it is invoked through reflection to simulate a
                // click on the drawer.
                MethodInfo click = typeof(Control).GetMethod("OnMouseClick", BindingFlags.NonPublic | BindingFlags.Instance);
                int resized = 0;
                window.Resize += (s, e) => resized++;

                click.Invoke(drawer, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0) });
                Application.DoEvents();
                Assert.False(window.Expanded);
                Assert.True(resized > 0);
                Assert.False(window.Content.Visible);
                // When collapsed, the left container shrinks to a 16 pixel strip, the content
                // hides and a Resize is raised. The drawer stays visible so that it can be clicked
                // again.
                Assert.Equal(16, manager.DockContainerLeft.Width);
                Assert.True(drawer.Visible);

                click.Invoke(drawer, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0) });
                Application.DoEvents();
                Assert.True(window.Content.Visible);
                // A second click shows the content again and restores the width the container had
                // before collapsing.
                Assert.Equal(width, manager.DockContainerLeft.Width);
            }
        }

        [Fact]
        public void HideWindowAndShowWindow()
        {
            using (Form form = ShowMainForm())
            {
                DockManager manager = new DockManager(form);
                DockableWindow window = Dock(form, manager, manager.DockContainerBottom, DockDirectionType.Horizontal);

                manager.HideWindow(window);
                Application.DoEvents();
                Assert.False(window.Visible);
                // The bottom container held only this window, so hiding the window hides the
                // container as well.
                Assert.False(manager.DockContainerBottom.Visible);

                manager.ShowWindow(window);
                Application.DoEvents();
                Assert.True(window.Visible);
                // ShowWindow puts the window back inside the bottom container.
                Assert.True(OnScreen(manager.DockContainerBottom).Contains(OnScreen(window)));
            }
        }
    }
}
