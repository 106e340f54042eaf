using System.Collections.Generic;
using IDE.Src;

namespace IDE
{
    /// <summary>
    /// RAM view: the visible RAM segments of the chip's current RAM layout as a hex grid.
    /// </summary>
    public class FormRam : FormHexView
    {
        public FormRam(FormMain main) : base("FormRam", "RAM")
        {
        }

        protected override List<KeyValuePair<int, int>> Cells(Chip chip)
        {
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
            return cells;
        }
    }
}
