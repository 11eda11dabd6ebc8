/*
 * A time log for a job card and user: start and end status ids, an in-progress flag, and optional
 * start and end dates.
 */
using System;

namespace TorsaTo.Models
{
    public class JobCardTimeLog
    {
        public Guid Oid { get; set; }
        public Guid JobCard { get; set; }
        public Guid User { get; set; }
        public Guid Status { get; set; }
        public Guid EndStatus { get; set; }
        public bool InProgress { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
    }
}
