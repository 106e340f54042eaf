/*
 * Subclasses TreeView with owner drawing and hot tracking on, lets the system paint every node,
 * and keeps one window message from base handling.
 */
using System.Drawing;
using System.Windows.Forms;

namespace HightLightTree
{
    public class HightLightTree : TreeView
    {
        SolidBrush brush1 = new SolidBrush(Color.FromArgb(255, 0, 0));
        Pen pen1 = new Pen(Color.FromArgb(102, 167, 232), 1);
        SolidBrush brush2 = new SolidBrush(Color.FromArgb(0, 255, 0));
        Pen pen2 = new Pen(Color.FromArgb(222, 222, 222), 1);
        SolidBrush brush3 = new SolidBrush(Color.FromArgb(0, 0, 251));
        Pen pen3 = new Pen(Color.FromArgb(112, 192, 231), 1);

        public HightLightTree()
        {
            DrawMode = TreeViewDrawMode.OwnerDrawAll;
            HotTracking = true;
            // Keeps the selected node highlighted when focus leaves the control.
            HideSelection = false;
            ShowLines = true;
            BackColor = Color.White;
            Indent = 20;
            Scrollable = true;
            BorderStyle = BorderStyle.None;
        }

        protected override void OnDrawNode(DrawTreeNodeEventArgs e)
        {
            // DrawDefault makes the system paint each node, so owner drawing changes nothing
            // visible.
            e.DrawDefault = true;
        }

        /// <summary>
        /// 屏蔽背景擦除消息
        /// </summary>
        /// <param name="m">消息体</param>
        protected override void WndProc(ref Message m)
        {
            // Returning before base.WndProc means the default handler never sees this message.
            if (m.Msg == 0x14) return;
            base.WndProc(ref m);
        }
    }
}
