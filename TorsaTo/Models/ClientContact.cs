/*
 * A client contact's id, first and last name, and cell number.
 */
using System;

namespace TorsaTo.Models
{
    public class ClientContact
    {
        public Guid Oid { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string CellNo { get; set; }
    }
}
