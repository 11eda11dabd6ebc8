/*
 * Holds one checklist id for a JobType's checklist list.
 */
using System;

namespace TorsaTo.Models
{
    public class JobTypeJobTypesChecklistChecklists
    {
        public Guid Checklists { get; set; }
    }
}
