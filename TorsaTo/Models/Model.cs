/*
 * A model's id and name, with the id of its Make.
 */
using System;

namespace TorsaTo.Models
{
    public class Model
    {
        public Guid Oid { get; set; }
        public string Name { get; set; }
        public Guid Make { get; set; }
    }
}
