using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace IDE
{
    /// <summary>
    /// Hex grid of memory bytes for the RAM and EEPROM views: 16 cells a row, each bound to an
    /// index of the debugger's Data; a byte that differs from OldData is shown in red.
    /// </summary>
    internal class HexGridView : ListView
    {
        private List<ListViewItem.ListViewSubItem> _cells = new List<ListViewItem.ListViewSubItem>();
        private List<int> _indexes = new List<int>();

        public HexGridView()
        {
            this.View = View.Details;
            this.FullRowSelect = true;
            this.GridLines = true;
            this.HideSelection = false;
            this.Font = new Font(FontFamily.GenericMonospace, 9f);
            this.Columns.Add("地址", 60);
            for (int i = 0; i < 16; i++)
            {
                this.Columns.Add(i.ToString("X"), 30);
            }
        }

        /// <summary>
        /// cells: display address and Data index of each byte.
        /// </summary>
        public void Build(List<KeyValuePair<int, int>> cells)
        {
            cells.Sort(delegate (KeyValuePair<int, int> a, KeyValuePair<int, int> b) { return a.Key.CompareTo(b.Key); });
            BeginUpdate();
            Items.Clear();
            _cells.Clear();
            _indexes.Clear();
            ListViewItem row = null;
            foreach (KeyValuePair<int, int> c in cells)
            {
                string rowText = (c.Key & ~0xF).ToString("X4");
                if (row == null || row.Text != rowText)
                {
                    row = new ListViewItem(rowText);
                    row.UseItemStyleForSubItems = false;
                    for (int i = 0; i < 16; i++)
                    {
                        row.SubItems.Add("");
                    }
                    Items.Add(row);
                }
                _cells.Add(row.SubItems[1 + (c.Key & 0xF)]);
                _indexes.Add(c.Value);
            }
            EndUpdate();
        }

        /// <summary>
        /// Reads the values on the calling thread, while OldData still holds the previous stop,
        /// and shows them on the UI thread without waiting for it.
        /// </summary>
        public void ShowValues(uint[] data, uint[] old)
        {
            int[] indexes = _indexes.ToArray();
            string[] texts = new string[indexes.Length];
            bool[] changed = new bool[indexes.Length];
            for (int i = 0; i < indexes.Length; i++)
            {
                int k = indexes[i];
                texts[i] = (k >= 0 && k < data.Length) ? (data[k] & 0xFF).ToString("X2") : "";
                changed[i] = k >= 0 && k < data.Length && data[k] != old[k];
            }
            MethodInvoker apply = delegate
            {
                if (texts.Length != _cells.Count)
                {
                    return;
                }
                for (int i = 0; i < texts.Length; i++)
                {
                    _cells[i].Text = texts[i];
                    _cells[i].ForeColor = changed[i] ? Color.Red : ForeColor;
                }
            };
            this.RunOnUi(apply);
        }
    }
}
