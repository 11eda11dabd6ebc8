/*
 * Holds only an Oid.
 */
using System;

namespace TorsaTo.Models
{
    public class QuantityOnHand
    {
        public Guid Oid { get; set; }
    }
}
