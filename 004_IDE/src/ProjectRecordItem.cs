using System.Collections.Generic;

namespace IDE.Src
{
    /// <summary>
    /// A chip option value kept in the project file (record-item).
    /// </summary>
    public class ProjectRecordItem
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public string Address { get; set; }
        public string Destination { get; set; }

        /// <summary>
        /// Adds or replaces the item by Name; an item without a name is not kept.
        /// </summary>
        public static void AddProjectRecordValue(Dictionary<string, ProjectRecordItem> map, ProjectRecordItem item)
        {
            if (item.Name != null)
            {
                map[item.Name] = item;
            }
        }

        public static void AddProjectRecordValue(Dictionary<string, ProjectRecordItem> map, string recordId, string value, string destination, string address)
        {
            AddProjectRecordValue(map, new ProjectRecordItem { Name = recordId, Value = value, Destination = destination, Address = address });
        }
    }
}
