/*
 * A child form that lists a chip's SFRs and, for each one, shows its address, its current byte and
 * its bit values. OnNewDebuger subscribes to a debugger. On debug start the rows are rebuilt from
 * the chip's current SFR layout, or from the first layout when none is current, and then filled.
 * Every later value update only refills them. Values are computed on the calling thread from the
 * debugger's Data and then posted to the UI thread. The shared _sfrs list lets that UI step detect
 * a rebuild and drop results that no longer match the rows.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DebugService;
using IDE.Src;

namespace IDE
{
    /// <summary>
    /// SFR view: the registers of the chip's current SFR layout with their values and bits; a
    /// value that changed since the last stop is shown in red.
    /// </summary>
    public class FormSfr : Form
    {
        /// <summary>
        /// Set by OnNewDebuger, and ShowValues reads it, so no values can be shown before a
        /// debugger is attached.
        /// </summary>
        private AbstractDebuger _debuger;
        private ListView listSfr = new ListView();
        /// <summary>
        /// Rows match this list by index. It is replaced as a whole, never changed in place, so a
        /// reference comparison shows whether a rebuild happened.
        /// </summary>
        private List<Sfr> _sfrs = new List<Sfr>();

        public FormSfr(FormMain main)
        {
            // Not top-level and without a border, so that it can be placed inside another control.
            this.TopLevel = false;
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "FormSfr";
            this.Text = "SFR";
            listSfr.Dock = DockStyle.Fill;
            listSfr.View = View.Details;
            listSfr.FullRowSelect = true;
            listSfr.GridLines = true;
            listSfr.HideSelection = false;
            listSfr.Columns.Add("名称", 90);
            listSfr.Columns.Add("地址", 50);
            listSfr.Columns.Add("数值", 50);
            listSfr.Columns.Add("位", 300);
            this.Controls.Add(listSfr);
        }

        public void OnNewDebuger(AbstractDebuger d)
        {
            _debuger = d;
            d.OnDebugStart += Debuger_OnDebugStart;
            d.OnUpdateValue += delegate { ShowValues(); };
        }

        private void Debuger_OnDebugStart(object sender, DebugEventArgs e)
        {
            Chip chip = _debuger.DebugProject.CurChip;
            // With no current layout and an empty list, info is null and the view ends up with no
            // rows.
            SfrInfo info = chip.CurSfrInfo ?? (chip.SfrInfoList.Count > 0 ? chip.SfrInfoList[0] : null);
            // A copy, so that later changes to info.Sfrs do not shift the rows.
            List<Sfr> sfrs = info != null ? new List<Sfr>(info.Sfrs) : new List<Sfr>();
            // Off the UI thread this rebuild is only queued, so the ShowValues call below still
            // reads the previous list, and its UI step then sees the lists differ and skips the
            // refill.
            this.RunOnUi(delegate
            {
                _sfrs = sfrs;
                listSfr.BeginUpdate();
                listSfr.Items.Clear();
                foreach (Sfr sfr in sfrs)
                {
                    ListViewItem item = new ListViewItem(sfr.Name);
                    // Needed so that the per-cell ForeColor set in ShowValues takes effect.
                    item.UseItemStyleForSubItems = false;
                    // Four hex digits, for example 0x81 becomes "0081", and the cell is left blank
                    // when the address is hidden.
                    item.SubItems.Add(sfr.AddrVisable ? sfr.Addr.ToString("X4") : "");
                    item.SubItems.Add("");
                    item.SubItems.Add("");
                    listSfr.Items.Add(item);
                }
                listSfr.EndUpdate();
            });
            ShowValues();
        }

        /// <summary>
        /// Reads the values on the calling thread, while OldData still holds the previous stop.
        /// A bit's Addr is its offset in the register.
        /// </summary>
        private void ShowValues()
        {
            // A snapshot of the list, so that the UI step can tell whether the rows were rebuilt
            // meanwhile.
            List<Sfr> sfrs = _sfrs;
            uint[] data = _debuger.Data;
            string[] values = new string[sfrs.Count];
            string[] bits = new string[sfrs.Count];
            bool[] changed = new bool[sfrs.Count];
            for (int i = 0; i < sfrs.Count; i++)
            {
                int k = sfrs[i].ValueAddr;
                // Only the low byte is shown, so 0x1A5 gives "A5". An index outside Data gives 0.
                uint v = (k >= 0 && k < data.Length) ? data[k] & 0xFF : 0;
                values[i] = v.ToString("X2");
                // The full words are compared, not just the masked bytes. An index outside Data
                // never counts as changed.
                changed[i] = k >= 0 && k < data.Length && data[k] != _debuger.OldData[k];
                bits[i] = "";
                foreach (Sfr bit in sfrs[i].Bits)
                {
                    // For example, v = 0xA5 and a bit at offset 2 give (0xA5 >> 2) & 1 = 1. Each
                    // entry ends with a space.
                    bits[i] += string.Format("{0}={1} ", bit.Name, (v >> bit.Addr) & 1);
                }
            }
            this.RunOnUi(delegate
            {
                if (sfrs != _sfrs || listSfr.Items.Count != sfrs.Count)
                {
                    return;
                }
                for (int i = 0; i < sfrs.Count; i++)
                {
                    ListViewItem item = listSfr.Items[i];
                    item.SubItems[2].Text = values[i];
                    item.SubItems[3].Text = bits[i];
                    // A changed value is drawn in red, otherwise in the list's own colour.
                    item.SubItems[2].ForeColor = item.SubItems[3].ForeColor = changed[i] ? Color.Red : listSfr.ForeColor;
                }
            });
        }
    }
}
