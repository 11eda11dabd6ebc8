/*
 * Equipment booked on a job card: the equipment id with serial, make and model text, the fault and
 * repairs done, an optional FaultType id, and optional booked-in and returned dates.
 * JobCardEquipmentDetailPage edits it.
 */
using System;

namespace TorsaTo.Models
{
    public class JobCardEquipment
    {
        public Guid Oid { get; set; }
        public Guid JobCard { get; set; }
        public Guid Equipment { get; set; }
        public string SerialNumber { get; set; }
        public string Make { get; set; }
        public string Model { get; set; }
        public string RepairsDone { get; set; }
        public string FaultDescription { get; set; }
        public string Code { get; set; }
        public Guid? FaultType { get; set; }
        public DateTime? DateBookedIn { get; set; }
        public DateTime? DateReturned { get; set; }
    }
}
