/*
 * A piece of client equipment: ids for its client, location, make, model and type, serial and
 * descriptive text, warranty, dates and service interval.
 */
using System;

namespace TorsaTo.Models
{
    public class Equipment
    {
        public Guid Oid { get; set; }
        /// <summary>
        /// These Guid ids are not nullable, so one left unset is Guid.Empty; in the same way
        /// LastServiceDate defaults to DateTime.MinValue, while the other two dates can be null.
        /// </summary>
        public Guid Client { get; set; }
        public Guid Location { get; set; }
        public Guid Make { get; set; }
        public Guid Model { get; set; }
        public Guid EquipmentType { get; set; }
        public string SerialNumber { get; set; }
        public string Description { get; set; }
        public string ClientCompany { get; set; }
        public string LocationName { get; set; }
        public string Accessories { get; set; }
        public int Warranty { get; set; }
        public DateTime? DateManufactured { get; set; }
        public DateTime? DatePurchased { get; set; }
        public DateTime LastServiceDate { get; set; }
        public double HoursBetweenServices { get; set; }
    }
}
