namespace IDE.Src
{
    /// <summary>
    /// A RAM segment with its read, write and value addresses.
    /// </summary>
    public class Ram
    {
        public int StartAddr { get; set; }
        public int Size { get; set; }
        public int ReadStartAddr { get; set; }
        public int WriteStartAddr { get; set; }
        public int ValueAddr { get; set; }
        public int Bank { get; set; }
        public bool Visable { get; set; }
    }
}
