// Replaces the outside library ZGuiLib: list view with tree rows (+/- in the first column) and in-place editing of the value column.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Windows.Forms;

namespace ZGuiLib
{
    public class TreeListView : ListView
    {
        // Columns as the watch window fills them: SubItems[1] address ("{0:X2}H"), SubItems[2] value.
        private const int AddrColumn = 1;
        private const int ValueColumn = 2;
        private const int Indent = 16;
        private const TextFormatFlags CellText = TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine |
            TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix;
        private readonly TextBox editor = new TextBox();
        private ZListTreeViewItem editItem;

        /// <summary>Draws grid lines between rows and columns.</summary>
        public bool ShowIntervalLine { get; set; }
        /// <summary>Draws dotted lines from each child row to its parent.</summary>
        public bool ShowLevelLine { get; set; }
        /// <summary>How edited values are read: 0 hex, 1 decimal.</summary>
        public int DataDisplayFormat { get; set; }
        public event EventHandler<EventArgsValueChanged> OnValueChanged;

        public TreeListView()
        {
            View = View.Details;
            OwnerDraw = true;
            HideSelection = false;
            DoubleBuffered = true;
            editor.Visible = false;
            editor.BorderStyle = BorderStyle.FixedSingle;
            editor.KeyDown += Editor_KeyDown;
            editor.LostFocus += (s, e) => EndEdit(true);
        }

        public void AddItem(ZListTreeViewItem item)
        {
            Items.Add(item);
        }

        protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs e)
        {
            e.DrawDefault = true;
        }

        protected override void OnDrawItem(DrawListViewItemEventArgs e)
        {
        }

        protected override void OnDrawSubItem(DrawListViewSubItemEventArgs e)
        {
            Graphics g = e.Graphics;
            Rectangle r = CellBounds(e.Item, e.ColumnIndex);
            bool selected = e.Item.Selected && (FullRowSelect || e.ColumnIndex == 0);
            g.FillRectangle(selected ? SystemBrushes.Highlight : SystemBrushes.Window, r);
            Rectangle text = r;
            ZListTreeViewItem item = e.Item as ZListTreeViewItem;
            if (e.ColumnIndex == 0 && item != null)
            {
                int x = r.X + item.Level * Indent;
                if (ShowLevelLine && item.ParentItem != null)
                {
                    DrawLevelLines(g, item, r);
                }
                if (item.Children.Count > 0)
                {
                    Rectangle box = GlyphBounds(item, r);
                    g.FillRectangle(Brushes.White, box);
                    g.DrawRectangle(Pens.Gray, box);
                    int my = box.Y + box.Height / 2, mx = box.X + box.Width / 2;
                    g.DrawLine(Pens.Black, box.X + 2, my, box.Right - 2, my);
                    if (!item.Expanded)
                    {
                        g.DrawLine(Pens.Black, mx, box.Y + 2, mx, box.Bottom - 2);
                    }
                }
                text = new Rectangle(x + Indent, r.Y, Math.Max(0, r.Right - x - Indent), r.Height);
            }
            TextRenderer.DrawText(g, e.SubItem.Text, Font, text, selected ? SystemColors.HighlightText : ForeColor, CellText);
            if (ShowIntervalLine)
            {
                g.DrawLine(SystemPens.ControlLight, r.X, r.Bottom - 1, r.Right - 1, r.Bottom - 1);
                g.DrawLine(SystemPens.ControlLight, r.Right - 1, r.Y, r.Right - 1, r.Bottom - 1);
            }
        }

        // The connector of the row to its parent, plus the continuing lines of ancestors that have later siblings.
        private void DrawLevelLines(Graphics g, ZListTreeViewItem item, Rectangle r)
        {
            using (Pen pen = new Pen(Color.Gray) { DashStyle = DashStyle.Dot })
            {
                int my = r.Y + r.Height / 2;
                int px = r.X + (item.Level - 1) * Indent + 7;
                bool last = item.ParentItem.Children[item.ParentItem.Children.Count - 1] == item;
                g.DrawLine(pen, px, r.Y, px, last ? my : r.Bottom);
                g.DrawLine(pen, px, my, r.X + item.Level * Indent + (item.Children.Count > 0 ? 2 : 12), my);
                for (ZListTreeViewItem a = item.ParentItem; a.ParentItem != null; a = a.ParentItem)
                {
                    if (a.ParentItem.Children[a.ParentItem.Children.Count - 1] != a)
                    {
                        int ax = r.X + (a.Level - 1) * Indent + 7;
                        g.DrawLine(pen, ax, r.Y, ax, r.Bottom);
                    }
                }
            }
        }

        private Rectangle CellBounds(ListViewItem item, int column)
        {
            Rectangle row = item.Bounds;
            int x = row.X;
            for (int i = 0; i < column; i++)
            {
                x += Columns[i].Width;
            }
            return new Rectangle(x, row.Y, Columns[column].Width, row.Height);
        }

        private static Rectangle GlyphBounds(ZListTreeViewItem item, Rectangle cell)
        {
            return new Rectangle(cell.X + item.Level * Indent + 3, cell.Y + cell.Height / 2 - 5, 10, 10);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            EndEdit(true);
            ZListTreeViewItem item = GetItemAt(e.X, e.Y) as ZListTreeViewItem;
            if (item != null && item.Children.Count > 0 && e.Button == MouseButtons.Left)
            {
                Rectangle glyph = GlyphBounds(item, CellBounds(item, 0));
                glyph.Inflate(3, 3);
                if (glyph.Contains(e.Location))
                {
                    item.Toggle();
                    return;
                }
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            ZListTreeViewItem item = GetItemAt(e.X, e.Y) as ZListTreeViewItem;
            if (item == null || Columns.Count <= ValueColumn || item.SubItems.Count <= ValueColumn)
            {
                return;
            }
            Rectangle cell = CellBounds(item, ValueColumn);
            long value;
            // Only a cell that shows a number (not an array head or "not in scopes") can be edited.
            if (cell.Contains(e.Location) && TryParseValue(item.SubItems[ValueColumn].Text, out value))
            {
                // Hosted by the parent: Mono draws its item area over any child of the list.
                Control host = Parent ?? this;
                editItem = item;
                editor.Parent = host;
                editor.Bounds = host.RectangleToClient(RectangleToScreen(cell));
                editor.Text = item.SubItems[ValueColumn].Text;
                editor.Visible = true;
                editor.BringToFront();
                editor.Focus();
                editor.SelectAll();
            }
        }

        private void Editor_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Escape)
            {
                e.SuppressKeyPress = true;
                EndEdit(e.KeyCode == Keys.Enter);
                Focus();
            }
        }

        private void EndEdit(bool commit)
        {
            ZListTreeViewItem item = editItem;
            if (item == null)
            {
                return;
            }
            editItem = null;
            editor.Visible = false;
            long value, addr;
            if (commit && TryParseValue(editor.Text, out value) &&
                long.TryParse(item.SubItems[AddrColumn].Text.Trim().TrimEnd('H', 'h'), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out addr) &&
                OnValueChanged != null)
            {
                OnValueChanged(this, new EventArgsValueChanged((int)addr, (int)value, item.Size));
            }
        }

        // Hex accepts "5A", "5AH" and "0x5A"; decimal accepts a signed number.
        private bool TryParseValue(string text, out long value)
        {
            string s = text.Trim();
            if (DataDisplayFormat == 1)
            {
                return long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
            }
            if (s.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                s = s.Substring(2);
            }
            else if (s.EndsWith("H", StringComparison.OrdinalIgnoreCase))
            {
                s = s.Substring(0, s.Length - 1);
            }
            return long.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value);
        }
    }
}
