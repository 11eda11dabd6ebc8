/*
 * A dated note on a job card, with its text and a user display name.
 */
using System;

namespace TorsaTo.Models
{
    public class JobCardNote
    {
        public Guid Oid { get; set; }
        public Guid JobCard { get; set; }
        public string Description { get; set; }
        public DateTime DateTime { get; set; }
        public string UserDisplayName { get; set; }
    }
}
