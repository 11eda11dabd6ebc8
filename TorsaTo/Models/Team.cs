/*
 * A team's id and name.
 */
using System;

namespace TorsaTo.Models
{
    public class Team
    {
        public Guid Oid { get; set; }
        public string TeamName { get; set; }
    }
}
