/*
 * Holds the ChangesToJobCardDeleteSignatureMobile flag, VAT registration and the VAT percentage.
 */
using System;

namespace TorsaTo.Models
{
    public class Settings
    {
        public Guid Oid { get; set; }
        public bool ChangesToJobCardDeleteSignatureMobile { get; set; }
        public bool VatRegistered { get; set; }
        public double VatPercentage { get; set; }
    }
}
