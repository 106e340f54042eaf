using System.Collections.Generic;

namespace IDE.Src
{
    /// <summary>
    /// An SFR group of a chip file for the modes in Mode.
    /// </summary>
    public class SfrInfo
    {
        public List<string> Mode { get; private set; }
        public List<Sfr> Sfrs { get; private set; }

        public SfrInfo()
        {
            Mode = new List<string>();
            Sfrs = new List<Sfr>();
        }
    }
}
