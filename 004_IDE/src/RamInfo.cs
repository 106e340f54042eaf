using System.Collections.Generic;

namespace IDE.Src
{
    /// <summary>
    /// A RAM group of a chip file for the modes in Mode.
    /// </summary>
    public class RamInfo
    {
        public List<string> Mode { get; private set; }
        public uint StartAddr { get; set; }
        public uint Length { get; set; }
        public List<Ram> Rams { get; private set; }

        public RamInfo()
        {
            Mode = new List<string>();
            Rams = new List<Ram>();
        }
    }
}
