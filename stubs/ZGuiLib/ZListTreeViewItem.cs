// Replaces the outside library ZGuiLib: a row of TreeListView that can hold child rows.
using System.Collections.Generic;
using System.Windows.Forms;

namespace ZGuiLib
{
    public class ZListTreeViewItem : ListViewItem
    {
        internal readonly List<ZListTreeViewItem> Children = new List<ZListTreeViewItem>();
        internal ZListTreeViewItem ParentItem;
        public int Level { get; set; }
        /// <summary>Size in bytes of the value the row shows.</summary>
        public int Size { get; set; }
        /// <summary>True while the child rows are shown in the list.</summary>
        public bool Expanded { get; private set; }

        /// <summary>Adds a child one level deeper; it appears in the list while this row is expanded.</summary>
        public void AddItem(ZListTreeViewItem child)
        {
            int end = SubtreeEnd();
            child.ParentItem = this;
            child.Level = Level + 1;
            Children.Add(child);
            if (Expanded && ListView != null)
            {
                child.InsertAt(ListView, end);
            }
        }

        internal void Toggle()
        {
            if (ListView == null)
            {
                return;
            }
            if (Expanded)
            {
                Prune();
                RemoveShownChildren();
                Expanded = false;
            }
            else
            {
                Expanded = true;
                int at = Index + 1;
                foreach (ZListTreeViewItem child in Children)
                {
                    at = child.InsertAt(ListView, at);
                }
            }
        }

        /// <summary>Removes the row from the list together with the child rows it shows.</summary>
        public override void Remove()
        {
            if (ListView != null)
            {
                RemoveShownChildren();
            }
            base.Remove();
        }

        private void RemoveShownChildren()
        {
            ListView lv = ListView;
            while (Index + 1 < lv.Items.Count && IsAncestorOf(lv.Items[Index + 1] as ZListTreeViewItem))
            {
                lv.Items.RemoveAt(Index + 1);
            }
        }

        // Forgets child rows that were removed from the list while shown.
        private void Prune()
        {
            Children.RemoveAll(c => c.ListView == null);
            foreach (ZListTreeViewItem child in Children)
            {
                if (child.Expanded)
                {
                    child.Prune();
                }
            }
        }

        // Inserts this row and its shown descendants at index at; returns the index after them.
        private int InsertAt(ListView lv, int at)
        {
            lv.Items.Insert(at++, this);
            if (Expanded)
            {
                foreach (ZListTreeViewItem child in Children)
                {
                    at = child.InsertAt(lv, at);
                }
            }
            return at;
        }

        // Index after the last row of this subtree that is in the list.
        private int SubtreeEnd()
        {
            if (ListView == null)
            {
                return -1;
            }
            int i = Index + 1;
            while (i < ListView.Items.Count && IsAncestorOf(ListView.Items[i] as ZListTreeViewItem))
            {
                i++;
            }
            return i;
        }

        private bool IsAncestorOf(ZListTreeViewItem item)
        {
            for (ZListTreeViewItem p = item == null ? null : item.ParentItem; p != null; p = p.ParentItem)
            {
                if (p == this)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
