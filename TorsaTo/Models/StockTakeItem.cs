/*
 * A counted line of a stock take: optional stock take and item ids, code and description text, and
 * the quantity.
 */
using System;

namespace TorsaTo.Models
{
    public class StockTakeItem
    {
        public Guid Oid { get; set; }
        public Guid? StockTake { get; set; }
        public Guid? Item { get; set; }
        public string ItemStockCode { get; set; }
        public string ItemDescription { get; set; }
        public double Quantity { get; set; }
    }
}
