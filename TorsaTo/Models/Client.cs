/*
 * A client with contact details and a flat address, plus a derived FullName.
 */
using System;

namespace TorsaTo.Models
{
    public class Client
    {
        public Guid Oid { get; set; }
        public DateTime DateCreated { get; set; }
        public Guid? CreatedBy { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        /// <summary>
        /// Read-only and rebuilt on each get: FirstName "X" with a null LastName gives "X " trimmed
        /// to "X", and with both null the result is an empty string.
        /// </summary>
        public string FullName => $"{FirstName} {LastName}".Trim();
        public string Company { get; set; }
        public string Phone { get; set; }
        public string Cell { get; set; }
        public string Email { get; set; }
        public string LocationName { get; set; }
        public string Street { get; set; }
        public string Suburb { get; set; }
        public string City { get; set; }
        public string Province { get; set; }
        public string PostalCode { get; set; }
        public string ExternalAccountsCode { get; set; }
    }
}
