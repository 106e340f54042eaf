using System.Collections.Generic;
using System.Windows.Forms;
using DebugService;
using IDE.Src;

namespace IDE
{
    /// <summary>
    /// Memory view of the debugger's Data as a hex grid: the cells the view names for the chip of the
    /// debugged project are laid out when a debug session starts and refreshed on each value update.
    /// </summary>
    public abstract class FormHexView : Form
    {
        private AbstractDebuger _debuger;
        private HexGridView grid = new HexGridView();

        protected FormHexView(string name, string text)
        {
            this.TopLevel = false;
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = name;
            this.Text = text;
            grid.Dock = DockStyle.Fill;
            this.Controls.Add(grid);
        }

        public void OnNewDebuger(AbstractDebuger d)
        {
            _debuger = d;
            d.OnDebugStart += Debuger_OnDebugStart;
            d.OnUpdateValue += delegate { grid.ShowValues(_debuger.Data, _debuger.OldData); };
        }

        /// <summary>
        /// Display address and Data index of each byte shown.
        /// </summary>
        protected abstract List<KeyValuePair<int, int>> Cells(Chip chip);

        private void Debuger_OnDebugStart(object sender, DebugEventArgs e)
        {
            List<KeyValuePair<int, int>> cells = Cells(_debuger.DebugProject.CurChip);
            MethodInvoker build = delegate
            {
                grid.Build(cells);
                grid.ShowValues(_debuger.Data, _debuger.OldData);
            };
            this.RunOnUi(build);
        }
    }
}
