/*
 * A picking slip that moves stock from one inventory location to another. Both location ids are
 * optional, and their names are carried alongside. Its items start as an empty list.
 */
using System;
using System.Collections.Generic;

namespace TorsaTo.Models
{
    public class MassInventoryMovement
    {
        public Guid Oid { get; set; }
        public string PickingSlipNumber { get; set; }
        public DateTime DateOfIssue { get; set; }
        public Guid? FromLocation { get; set; }
        public string FromLocationName { get; set; }
        public Guid? ToLocation { get; set; }
        public string ToLocationName { get; set; }
        public ICollection<MassInventoryMovementItem> MassInventoryMovementItem { get; set; } = new List<MassInventoryMovementItem>();
    }
}
