/*
 * A checklist template: a description and its items, a list that starts empty rather than null.
 */
using System;
using System.Collections.Generic;

namespace TorsaTo.Models
{
    public class Checklist
    {
        public Guid Oid { get; set; }
        public string Description { get; set; }
        public List<ChecklistItem> ChecklistItem { get; set; } = new List<ChecklistItem>();
    }
}
