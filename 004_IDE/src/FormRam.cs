using System.Collections.Generic;
using System.Windows.Forms;
using DebugService;
using IDE.Src;

namespace IDE
{
    /// <summary>
    /// RAM view: the visible RAM segments of the chip's current RAM layout as a hex grid.
    /// </summary>
    public class FormRam : Form
    {
        private AbstractDebuger _debuger;
        private HexGridView gridRam = new HexGridView();

        public FormRam(FormMain main)
        {
            this.TopLevel = false;
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "FormRam";
            this.Text = "RAM";
            gridRam.Dock = DockStyle.Fill;
            this.Controls.Add(gridRam);
        }

        public void OnNewDebuger(AbstractDebuger d)
        {
            _debuger = d;
            d.OnDebugStart += Debuger_OnDebugStart;
            d.OnUpdateValue += delegate { gridRam.ShowValues(_debuger.Data, _debuger.OldData); };
        }

        private void Debuger_OnDebugStart(object sender, DebugEventArgs e)
        {
            Chip chip = _debuger.DebugProject.CurChip;
            RamInfo info = chip.CurRamInfo ?? (chip.RamInfoList.Count > 0 ? chip.RamInfoList[0] : null);
            List<KeyValuePair<int, int>> cells = new List<KeyValuePair<int, int>>();
            if (info != null)
            {
                foreach (Ram ram in info.Rams)
                {
                    for (int i = 0; ram.Visable && i < ram.Size; i++)
                    {
                        cells.Add(new KeyValuePair<int, int>(ram.StartAddr + i, ram.ValueAddr + i));
                    }
                }
            }
            MethodInvoker build = delegate
            {
                gridRam.Build(cells);
                gridRam.ShowValues(_debuger.Data, _debuger.OldData);
            };
            this.RunOnUi(build);
        }
    }
}
