/*
 * Overrides for one property of one view: an optional caption and an optional Disable flag.
 */
using System;

namespace TorsaTo.Models
{
    public class MobilePropertyOverride
    {
        public Guid Oid { get; set; }
        public string ViewName { get; set; }
        public string PropertyName { get; set; }
        public string Caption { get; set; }
        public bool? Disable { get; set; }
    }
}
