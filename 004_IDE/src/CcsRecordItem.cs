using System.Collections.Generic;

namespace IDE.Src
{
    /// <summary>
    /// A byte written into the CCS file at Addr (absolute file position) after a build.
    /// </summary>
    public class CcsRecordItem
    {
        public string Name { get; set; }
        public uint Addr { get; set; }
        public int? Value { get; set; }
        public string Destination { get; set; }

        /// <summary>
        /// Adds or replaces the item by Name (by address when it has no name).
        /// </summary>
        public static void AddCcsRecordValue(Dictionary<string, CcsRecordItem> map, CcsRecordItem item)
        {
            map[item.Name ?? item.Addr.ToString()] = item;
        }

        public static void AddCcsRecordValue(Dictionary<string, CcsRecordItem> map, string name, uint addr, int? value, string destination)
        {
            AddCcsRecordValue(map, new CcsRecordItem { Name = name, Addr = addr, Value = value, Destination = destination });
        }
    }
}
