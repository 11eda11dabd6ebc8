/*
 * An employee's id and full name.
 */
using System;

namespace TorsaTo.Models
{
    public class Employee
    {
        public Guid Oid { get; set; }
        public string FullName { get; set; }
    }
}
