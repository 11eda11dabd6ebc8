/*
 * A status with a description, optional completed and default flags, and an optional color number.
 */
using System;

namespace TorsaTo.Models
{
    public class Status
    {
        public Guid Oid { get; set; }
        public string StatusDescription { get; set; }
        public bool? IsCompleted { get; set; }
        public bool? IsDefault { get; set; }
        public int? Color { get; set; }
    }
}
