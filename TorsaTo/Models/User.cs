/*
 * A user id with an optional assigned inventory location id.
 */
using System;

namespace TorsaTo.Models
{
    public class User
    {
        public Guid Oid { get; set; }
        public Guid? AssignedInventoryLocation { get; set; }
    }
}
