/*
 * A stock line on a job card: item id and stock code, quantity, optional cost and selling prices,
 * a VAT flag with its percentage, an optional inventory location and a parent flag.
 */
using System;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace TorsaTo.Models
{
    public class JobCardItem
    {
        public Guid Oid { get; set; }
        public Guid? JobCard { get; set; }
        public DateTime DateTime { get; set; }
        public Guid? Item { get; set; }
        public string ItemStockCode { get; set; }
        public string Description { get; set; }
        public double Quantity { get; set; }
        public double? CostPrice { get; set; }
        public double? SellingPrice { get; set; }
        public bool Vat { get; set; }
        public double VatPercentage { get; set; }
        public Guid? InventoryLocation { get; set; }
        public bool IsParent { get; set; }

        /// <summary>
        /// Parent lines are shown bold; JsonIgnore keeps this display value out of the serialized
        /// item.
        /// </summary>
        [JsonIgnore]
        public FontAttributes IsParentStyle => IsParent ? FontAttributes.Bold : FontAttributes.None;
    }
}
