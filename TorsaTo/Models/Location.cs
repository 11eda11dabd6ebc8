/*
 * A client's site: the owning client id, an optional contact id, a name, street address parts, and
 * FullAddress and GeoCodeAddress strings.
 */
using System;

namespace TorsaTo.Models
{
    public class Location
    {
        public Guid Oid { get; set; }
        public Guid Client { get; set; }
        public Guid? ClientContact { get; set; }
        public string LocationName { get; set; }
        public string Street { get; set; }
        public string Suburb { get; set; }
        public string City { get; set; }
        public string PostalCode { get; set; }
        public string FullAddress { get; set; }
        public string GeoCodeAddress { get; set; }
    }
}
