/*
 * A job type name with the ids of its checklists, a list that starts empty.
 */
using System;
using System.Collections.Generic;

namespace TorsaTo.Models
{
    public class JobType
    {
        public Guid Oid { get; set; }
        public string Type { get; set; }
        public List<JobTypeJobTypesChecklistChecklists> JobTypeJobTypesChecklistChecklists { get; set; } = new List<JobTypeJobTypesChecklistChecklists>();
    }
}
