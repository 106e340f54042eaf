namespace IDE.Src
{
    /// <summary>
    /// One row of the watch window. InScope and ValueVisable start true.
    /// </summary>
    public class VarItem
    {
        public string Name { get; set; }
        public string FilePath { get; set; }
        public string TypeStr { get; set; }
        public int Line { get; set; }
        public int Bank { get; set; }
        public int Addr { get; set; }
        public int Size { get; set; }
        public int ElementCount { get; set; }
        public int BitOffset { get; set; }
        public int Value { get; set; }
        public bool InScope { get; set; }
        public bool ValueVisable { get; set; }
        public bool IsArray { get; set; }
        public bool IsBit { get; set; }
        public bool IsArrayItem { get; set; }
        /// <summary>
        /// For an array element: its parent VarItem.
        /// </summary>
        public object Dat { get; set; }

        public VarItem()
        {
            InScope = true;
            ValueVisable = true;
        }
    }
}
