/*
 * A child stock item under an optional parent item id, with its stock code, description and
 * quantity.
 */
using System;

namespace TorsaTo.Models
{
    public class ChildItem
    {
        public Guid Oid { get; set; }
        public Guid? ParentItem { get; set; }
        public string ChildItemStockCode { get; set; }
        public string ChildItemDescription { get; set; }
        public double Quantity { get; set; }
    }
}
