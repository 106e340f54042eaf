namespace IDE.Src
{
    /// <summary>
    /// A simulator entry of a chip file device, matched against the connected emulator.
    /// </summary>
    public class SimulatorInfo
    {
        public int Type { get; set; }
        public int Version { get; set; }
        public bool CodeFirst { get; set; }
        public bool ConfigItem { get; set; }
        public int ConfigItemId { get; set; }
        public int FirmewareID { get; set; }
    }
}
