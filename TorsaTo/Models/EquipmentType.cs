/*
 * An equipment type's id and its type name.
 */
using System;

namespace TorsaTo.Models
{
    public class EquipmentType
    {
        public Guid Oid { get; set; }
        public string Type { get; set; }
    }
}
