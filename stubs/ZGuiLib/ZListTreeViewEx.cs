// Replaces the outside library ZGuiLib: the control that hosts the tree-list view of the watch window.
using System.Windows.Forms;

namespace ZGuiLib
{
    public class ZListTreeViewEx : Control
    {
        public TreeListView TreeListView { get; } = new TreeListView();

        public ZListTreeViewEx()
        {
            TreeListView.Dock = DockStyle.Fill;
            Controls.Add(TreeListView);
        }
    }
}
