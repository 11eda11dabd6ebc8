/*
 * A checklist attached to a job card. It ties a Checklist id and a JobCard id together with a
 * status id, and its items start as an empty list.
 */
using System;
using System.Collections.Generic;

namespace TorsaTo.Models
{
    public class JobCardChecklist
    {
        public Guid Oid { get; set; }
        public Guid Checklist { get; set; }
        public Guid JobCard { get; set; }
        public string Description { get; set; }
        public Guid Status { get; set; }
        public ICollection<JobCardChecklistItem> JobCardChecklistItem { get; set; } = new List<JobCardChecklistItem>();
    }
}
