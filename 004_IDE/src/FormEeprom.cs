using System.Collections.Generic;
using System.Windows.Forms;
using DebugService;
using IDE.Src;

namespace IDE
{
    /// <summary>
    /// EEPROM view: the chip's EEPROM bytes as the debugger reads them into Data at the EEPROM
    /// value address, as a hex grid.
    /// </summary>
    public class FormEeprom : Form
    {
        private AbstractDebuger _debuger;
        private HexGridView gridEeprom = new HexGridView();

        public FormEeprom(FormMain main)
        {
            this.TopLevel = false;
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "FormEeprom";
            this.Text = "EEPROM";
            gridEeprom.Dock = DockStyle.Fill;
            this.Controls.Add(gridEeprom);
        }

        public void OnNewDebuger(AbstractDebuger d)
        {
            _debuger = d;
            d.OnDebugStart += Debuger_OnDebugStart;
            d.OnUpdateValue += delegate { gridEeprom.ShowValues(_debuger.Data, _debuger.OldData); };
        }

        private void Debuger_OnDebugStart(object sender, DebugEventArgs e)
        {
            EEPROMInfo eeprom = _debuger.DebugProject.CurChip.EEPROM;
            List<KeyValuePair<int, int>> cells = new List<KeyValuePair<int, int>>();
            for (int i = 0; eeprom != null && i < eeprom.Size; i++)
            {
                cells.Add(new KeyValuePair<int, int>(i, eeprom.ValueAddr + i));
            }
            MethodInvoker build = delegate
            {
                gridEeprom.Build(cells);
                gridEeprom.ShowValues(_debuger.Data, _debuger.OldData);
            };
            this.RunOnUi(build);
        }
    }
}
