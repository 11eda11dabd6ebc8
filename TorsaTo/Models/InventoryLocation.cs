/*
 * An inventory location's name, with an optional default-location flag.
 */
using System;

namespace TorsaTo.Models
{
    public class InventoryLocation
    {
        public Guid Oid { get; set; }
        public string Location { get; set; }
        public bool? DefaultLocation { get; set; }
    }
}
