/*
 * A stock item with code and description, and cost and selling prices that may be null.
 */
using System;

namespace TorsaTo.Models
{
    public class Item
    {
        public Guid Oid { get; set; }
        public string StockCode { get; set; }
        public string Description { get; set; }
        public double? CostPrice { get; set; }
        public double? SellingPrice { get; set; }
    }
}
