using System.Collections.Generic;

namespace IDE.Src
{
    /// <summary>
    /// A special function register, or one of its Bits (then Addr is the bit number).
    /// ValueVisable starts true.
    /// </summary>
    public class Sfr
    {
        public string Name { get; set; }
        public int Addr { get; set; }
        public int ReadAddr { get; set; }
        public int WriteAddr { get; set; }
        public int ValueAddr { get; set; }
        public int Bank { get; set; }
        public bool AddrVisable { get; set; }
        public bool ValueVisable { get; set; }
        public List<Sfr> Bits { get; private set; }

        public Sfr()
        {
            ValueVisable = true;
            Bits = new List<Sfr>();
        }
    }
}
