namespace IDE.Src
{
    /// <summary>
    /// A tool run from a chip file action item: path and arguments, both macro-expanded later.
    /// </summary>
    public class IdeAction
    {
        public string Name { get; set; }
        public string CommandPath { get; set; }
        public string Option { get; set; }
        public bool IgnoreErr { get; set; }
    }
}
