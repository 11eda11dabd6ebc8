/*
 * A make's id and name.
 */
using System;

namespace TorsaTo.Models
{
    public class Make
    {
        public Guid Oid { get; set; }
        public string Name { get; set; }
    }
}
