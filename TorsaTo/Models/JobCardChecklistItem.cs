/*
 * A filled-in checklist line under a JobCardChecklist. Unlike ChecklistItem, its order and data
 * type are required ints, and it adds a GroupOrder beside the group.
 */
using System;

namespace TorsaTo.Models
{
    public class JobCardChecklistItem
    {
        public Guid Oid { get; set; }
        public Guid JobCardChecklist { get; set; }
        public int Order { get; set; }
        public string Label { get; set; }
        public string Units { get; set; }
        public int DataType { get; set; }
        public string Value { get; set; }
        public Guid? CheckListGroup { get; set; }
        public string GroupName { get; set; }
        public int GroupOrder { get; set; }
    }
}
