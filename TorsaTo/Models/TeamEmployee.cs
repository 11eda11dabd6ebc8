/*
 * Links an optional team or employee to a job card, with an optional ApiOperation of Add or
 * Remove.
 */
using System;

namespace TorsaTo.Models
{
    public class TeamEmployee
    {
        public Guid Oid { get; set; }
        public Guid JobCard { get; set; }
        public Guid? Team { get; set; }
        public Guid? Employee { get; set; }
        public ApiOperation? Operation { get; set; }
    }
}
