using System.Collections.Generic;
using IDE.Src;

namespace IDE
{
    /// <summary>
    /// EEPROM view: the chip's EEPROM bytes as the debugger reads them into Data at the EEPROM
    /// value address, as a hex grid.
    /// </summary>
    public class FormEeprom : FormHexView
    {
        public FormEeprom(FormMain main) : base("FormEeprom", "EEPROM")
        {
        }

        protected override List<KeyValuePair<int, int>> Cells(Chip chip)
        {
            EEPROMInfo eeprom = chip.EEPROM;
            List<KeyValuePair<int, int>> cells = new List<KeyValuePair<int, int>>();
            for (int i = 0; eeprom != null && i < eeprom.Size; i++)
            {
                cells.Add(new KeyValuePair<int, int>(i, eeprom.ValueAddr + i));
            }
            return cells;
        }
    }
}
