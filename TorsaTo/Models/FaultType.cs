/*
 * A fault type's id and its fault text.
 */
using System;

namespace TorsaTo.Models
{
    public class FaultType
    {
        public Guid Oid { get; set; }
        public string Fault { get; set; }
    }
}
